/*
 * Two 4-byte BOOL flags followed by a wide-string pointer, in the native field order; the struct
 * is passed to POSTREBOOT_CALLBACK.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;
    public struct POSTREBOOT_RESULT_PARAMS
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool bSuccess;

        [MarshalAs(UnmanagedType.Bool)]
        public bool bCanUpgrade;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string LogFileName;
    }
}
