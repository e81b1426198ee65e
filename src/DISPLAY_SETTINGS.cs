/*
 * Native display settings, laid out in declared order: DPI is a 32-bit int among three UTF-16
 * string pointers.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct DISPLAY_SETTINGS {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Resolution;

        public int DPI;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Orientation;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Scaling;
    }
}
