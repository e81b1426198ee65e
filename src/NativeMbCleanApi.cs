/*
 * Declares the P/Invoke entry points into mbclean.dll, each bound by name to the native export of
 * the same name. CharSet.Unicode passes strings as UTF-16 pointers, and every bool, whether
 * returned or passed, crosses as a 4-byte Win32 BOOL. The marshaller keeps a callback delegate
 * alive only until the call returns, so a caller whose callback may fire later must hold its own
 * reference to it.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// The calls MbCleanFactory makes into mbclean.dll, the native engine that removes and installs the product.
    /// </summary>
    internal static class NativeMbCleanApi
    {
        /// <summary>
        /// The DLL is loaded at the first call through the Windows DLL search, so a missing file
        /// only shows up there, as a DllNotFoundException.
        /// </summary>
        const string MbCleanDll = "mbclean.dll";

        [DllImport(MbCleanDll, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool RegisterLogCallback(LOG_CALLBACK callback);

        /// <summary>
        /// Arguments bind by position, not by name, so their order and count must match the native
        /// signature; a null mbl4Version is passed as a null pointer.
        /// </summary>
        [DllImport(MbCleanDll, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DoCleanupAsyncV3(uint deleteComponentId, CLEANUP_CALLBACK callback,
            [MarshalAs(UnmanagedType.Bool)] bool backup, string mbl4Version,
            [MarshalAs(UnmanagedType.Bool)] bool isRepairCleanup, [MarshalAs(UnmanagedType.Bool)] bool skipMB4Uninstaller);

        [DllImport(MbCleanDll, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PreparePostReboot();

        [DllImport(MbCleanDll, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ProcessPostRebootAsync(POSTREBOOT_CALLBACK callback);

        [DllImport(MbCleanDll, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DoDownloadInstallation(INSTALLATION_CALLBACK callback, [MarshalAs(UnmanagedType.Bool)] bool abortInstall);

        [DllImport(MbCleanDll, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DoDownloadBetaInstallation(INSTALLATION_CALLBACK callback, [MarshalAs(UnmanagedType.Bool)] bool abortInstall);

        [DllImport(MbCleanDll, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DoVPNDownloadInstallation(VPN_INSTALLATION_CALLBACK callback, [MarshalAs(UnmanagedType.Bool)] bool abortInstall);

        [DllImport(MbCleanDll, CharSet = CharSet.Unicode)]
        public static extern void CancelDownload();

        [DllImport(MbCleanDll, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsPostReboot();

        [DllImport(MbCleanDll, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool isTamperProtectionActive();

        /// <summary>
        /// The StringBuilder crosses as a writable buffer sized by its Capacity, and no length is
        /// passed, so the caller must allocate enough capacity before the call.
        /// </summary>
        [DllImport(MbCleanDll, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool LoadProductInfo(StringBuilder productInfo);
    }
}
