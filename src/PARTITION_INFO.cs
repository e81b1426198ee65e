/*
 * Mirrors a native partition record in sequential layout; each string field is a pointer to a wide
 * string, and Size arrives as text, not a number.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct PARTITION_INFO {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string DriveLetter;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string DriveType;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string FileSystem;

        public int FreeSpacePercentage;

        [MarshalAs(UnmanagedType.Bool)]
        public bool SystemPartition;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string PhysicalDisk;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Size;
    }
}
