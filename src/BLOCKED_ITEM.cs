/*
 * Pairs a key with a value, each marshaled as a native wide-string pointer.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct BLOCKED_ITEM {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Key;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Value;
    }
}
