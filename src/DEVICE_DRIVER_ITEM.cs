/*
 * Native layout of one driver entry: a C# struct is sequential by default, so fields are read from
 * unmanaged memory in exactly this order.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct DEVICE_DRIVER_ITEM {
        /// <summary>
        /// Each LPWStr field is a pointer to a null-terminated UTF-16 string, which marshaling
        /// copies into a managed string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string PathName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Version;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string InstallationDate;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string State;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string MD5Hash;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string FileSize;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string RegistryPath;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ServiceType;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string StartMode;

        /// <summary>
        /// UnmanagedType.Bool marshals a four-byte Win32 BOOL, where any nonzero value becomes
        /// true.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool AcceptPause;

        [MarshalAs(UnmanagedType.Bool)]
        public bool AcceptStop;

        public uint ExitCode;

        [MarshalAs(UnmanagedType.Bool)]
        public bool RegistryExist;

        [MarshalAs(UnmanagedType.Bool)]
        public bool Exists;

        [MarshalAs(UnmanagedType.Bool)]
        public bool FileExist;
    }
}
