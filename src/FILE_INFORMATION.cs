/*
 * Five UTF-16 string pointers in declared order; version, date, size and MD5 hash all arrive as
 * text, so FileSize needs parsing before any arithmetic.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct FILE_INFORMATION {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string FileName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Version;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string InstallationDate;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string FileSize;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string MD5Hash;
    }
}
