/*
 * Two times as UTF-16 strings in field order, KeyStoneLastAccessTime then SirusLastAccessTime;
 * turning them into dates is left to the reader.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct LAST_ACCESS_DATE {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string KeyStoneLastAccessTime;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string SirusLastAccessTime;
    }
}
