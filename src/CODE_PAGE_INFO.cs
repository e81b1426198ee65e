/*
 * Holds three code page values as strings, each marshaled as a native wide-string pointer rather
 * than a number.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct CODE_PAGE_INFO {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ACP;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string MACCP;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string OEMCP;
    }
}
