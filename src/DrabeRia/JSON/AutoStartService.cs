namespace DrabeRia.JSON
{
    /// <summary>
    ///     Whether the product starts with Windows.
    /// </summary>
    public class AutoStartService
    {
        public string State { get; set; }
    }
}
