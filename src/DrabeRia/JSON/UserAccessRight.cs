namespace DrabeRia.JSON
{
    /// <summary>
    ///     Whether access to the product is limited.
    /// </summary>
    public class UserAccessRight
    {
        public string LimitUserAccess { get; set; }
    }
}
