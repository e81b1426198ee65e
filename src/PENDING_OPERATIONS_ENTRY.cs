/*
 * Two wide-string pointers whose field order must match the native layout.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct PENDING_OPERATIONS_ENTRY {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Source;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Destination;
    }
}
