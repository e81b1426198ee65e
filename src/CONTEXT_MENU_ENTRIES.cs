/*
 * Count plus a raw pointer to context menu entry data, left for the caller to read.
 */
namespace DrabeRia.Libs {
    using System;
    public struct CONTEXT_MENU_ENTRIES {
        public int EntryCount;
        public IntPtr EntryItem;
    };
}
