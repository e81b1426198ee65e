namespace DrabeRia.JSON
{
    /// <summary>
    ///     A network adapter.
    /// </summary>
    public class NetworkAdapter
    {
        public string Name { get; set; }
        public string MACAddress { get; set; }
        public bool Disabled { get; set; }
    }
}
