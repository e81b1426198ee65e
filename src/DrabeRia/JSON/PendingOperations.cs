namespace DrabeRia.JSON
{
    /// <summary>
    ///     A file rename pending until reboot.
    /// </summary>
    public class PendingOperations
    {
        public string Source { get; set; }
        public string Destination { get; set; }
    }
}
