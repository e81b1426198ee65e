/*
 * Three UTF-16 string pointers in the order Type, Id, Value; that field order is the native
 * layout.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct EXCLUSION_ITEM {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Type;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Id;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Value;
    }
}
