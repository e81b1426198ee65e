namespace DrabeRia.JSON
{
    /// <summary>
    ///     Whether self-protection starts early.
    /// </summary>
    public class SelfProtectionEarlyStart
    {
        public string State { get; set; }
    }
}
