/*
 * A dump file's name and modification time as UTF-16 strings, then EntryCount entries at
 * pMinidumpFileList, a raw native address.
 */
namespace DrabeRia.Libs {
    using System;
    using System.Runtime.InteropServices;

    public struct MEMORY_DUMP_FILE_INFORMATION {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string DumpFile;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string LastModifiedTime;

        public int EntryCount;
        public IntPtr pMinidumpFileList;
    }
}
