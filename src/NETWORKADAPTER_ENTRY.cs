/*
 * Two UTF-16 strings, then Disabled as a 4-byte Win32 BOOL where any nonzero value reads as true.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct NETWORKADAPTER_ENTRY {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string MACAddress;

        [MarshalAs(UnmanagedType.Bool)]
        public bool Disabled;
    }
}
