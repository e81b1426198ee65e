/*
 * Groups compatibility items under one location: a count plus a raw pointer to the items.
 */
namespace DrabeRia.Libs {
    using System;
    using System.Runtime.InteropServices;

    public struct COMPATIBILITY_ENTRIES {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Location;

        public int EntryCount;

        public IntPtr pCompatibilityItem;
    }
}
