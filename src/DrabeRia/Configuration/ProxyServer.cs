namespace DrabeRia.Configuration
{
    /// <summary>
    ///     The proxy server the tool's requests go through, when enabled.
    /// </summary>
    public class ProxyServer
    {
        public bool EnableProxy { get; set; }

        public string Address { get; set; }

        public int Port { get; set; }

        public bool EnableAuth { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
