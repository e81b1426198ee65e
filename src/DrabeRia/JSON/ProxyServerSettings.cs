/*
 * Product proxy settings for the report; it has no password field, unlike the tool's own
 * ProxyServer class.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     The product's proxy server settings.
    /// </summary>
    public class ProxyServerSettings
    {
        public bool UseProxyServer { get; set; }
        public bool ProxyNeedAuth { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyServer { get; set; }
        public string ProxyUserName { get; set; }
    }
}
