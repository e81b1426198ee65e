/*
 * Holds a wide string, a count and a raw IntPtr that the marshaller does not follow.
 */
namespace DrabeRia.Libs {
    using System;
    using System.Runtime.InteropServices;

    public struct PROTECTION_INFO {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ProtectionState;

        public int EntryCount;
        public IntPtr pExclusionItem;
    }
}
