/*
 * Top-level count plus a raw pointer to the compatibility entry groups.
 */
namespace DrabeRia.Libs {
    using System;

    public struct COMPATIBILITY_LIST {
        public int EntryCount;
        public IntPtr pCompatibilityEntries;
    }
}
