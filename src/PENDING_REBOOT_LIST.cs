/*
 * Only the count and raw pointer are copied; the entries must be read manually.
 */
namespace DrabeRia.Libs {
    using System;

    public struct PENDING_REBOOT_LIST {
        public int EntryCount;
        public IntPtr PendingRebootEntry;
    }
}
