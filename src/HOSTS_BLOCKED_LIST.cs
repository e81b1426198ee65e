/*
 * EntryCount entries lie at BlockedEntry, a native address the marshaler copies without following.
 */
namespace DrabeRia.Libs {
    using System;

    public struct HOSTS_BLOCKED_LIST {
        public int EntryCount;
        public IntPtr BlockedEntry;
    }
}
