/*
 * Names a startup folder and flags, as a 4-byte BOOL, whether it exists.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct COMMON_STARTUP_INFO {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string FolderName;

        [MarshalAs(UnmanagedType.Bool)]
        public bool Exist;
    }
}
