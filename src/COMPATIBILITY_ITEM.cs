/*
 * One compatibility entry, a name with its settings string, both marshaled as wide-string
 * pointers.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct COMPATIBILITY_ITEM {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Settings;
    }
}
