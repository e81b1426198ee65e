/*
 * Native count-and-pointer pair whose field order fixes its memory layout.
 */
namespace DrabeRia.Libs {
    using System;

    public struct DEVICE_DRIVER_LIST {
        public uint NumOfDrivers;
        public IntPtr pDriverEntry;
    }
}
