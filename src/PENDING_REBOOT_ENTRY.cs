/*
 * Holds a single wide-string pointer, so the whole entry is one pointer wide.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct PENDING_REBOOT_ENTRY {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;
    }
}
