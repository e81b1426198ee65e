namespace DrabeRia.Libs {
    using DrabeRia.Configuration;

    /// <summary>
    /// The settings of the running tool, shared by the library's jobs.
    /// </summary>
    public static class ConfigData {
        public static bool UseStaging { get; set; }

        public static bool UseBeta { get; set; }

        public static bool CleanBackup { get; set; }

        public static ProxyServer proxyServer { get; set; } = new ProxyServer();

        public static string TicketId { get; set; }

        public static string EmailAddress { get; set; }

        public static string GroupId { get; set; }

        public static string DuckworthId { get; set; }

        /// <summary>
        /// When set (e.g. http://127.0.0.1:8765), the scheme, host and port of every URL the web client
        /// is given are replaced by it, so that requests reach a server on this machine. Empty by default.
        /// </summary>
        public static string ServiceUrlOverride { get; set; } = "";
    }
}
