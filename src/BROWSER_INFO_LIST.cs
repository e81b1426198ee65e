/*
 * Header for a native browser list: an entry count, the default browser name, and a raw pointer to
 * the entries.
 */
namespace DrabeRia.Libs {
    using System;
    using System.Runtime.InteropServices;

    public struct BROWSER_INFO_LIST {
        public int EntryCount;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string DefaultBrowser;
        public IntPtr pBrowserInfo;
    }
}
