namespace DrabeRia.JSON
{
    /// <summary>
    ///     The product service's configuration.
    /// </summary>
    public class ServiceConfig
    {
        public int DelayInterval { get; set; }
        public bool DelayStart { get; set; }
        public string MaxLogLevel { get; set; }
    }
}
