namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Native layout: two 4-byte BOOL flags, the port as a 32-bit int, then the server and user
    /// name as wide-string pointers.
    /// </summary>
    public struct PROXY_SERVER_SETTINGS {
        [MarshalAs(UnmanagedType.Bool)]
        public bool UseProxyServer;

        [MarshalAs(UnmanagedType.Bool)]
        public bool ProxyNeedAuth;

        public int ProxyPort;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ProxyServer;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ProxyUserName;
    }
}
