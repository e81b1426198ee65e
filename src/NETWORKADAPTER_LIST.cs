/*
 * EntryCount adapters lie at NetworkAdapterEntry, a raw native address the marshaler does not
 * follow.
 */
namespace DrabeRia.Libs {
    using System;

    public struct NETWORKADAPTER_LIST {
        public int EntryCount;
        public IntPtr NetworkAdapterEntry;
    }
}
