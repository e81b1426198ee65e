/*
 * A file name and its creation time, as two UTF-16 string pointers in that order.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct MINIDUMP_FILE {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string FileName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string CreateTime;
    }
}
