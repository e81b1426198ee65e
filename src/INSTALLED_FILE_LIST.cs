/*
 * A UTF-16 folder name, then FileCount records at pFileInfo, a raw native address.
 */
namespace DrabeRia.Libs {
    using System;
    using System.Runtime.InteropServices;

    public struct INSTALLED_FILE_LIST {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string InstalledFolder;

        public int FileCount;
        public IntPtr pFileInfo;
    }
}
