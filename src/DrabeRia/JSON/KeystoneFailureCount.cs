namespace DrabeRia.JSON
{
    /// <summary>
    ///     How often the licence service failed.
    /// </summary>
    public class KeystoneFailureCount
    {
        public int count { get; set; }
    }
}
