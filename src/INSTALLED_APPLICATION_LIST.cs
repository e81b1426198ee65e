/*
 * EntryCount records lie at pApplicationInfo, a raw native address the marshaler does not follow.
 */
namespace DrabeRia.Libs {
    using System;

    public struct INSTALLED_APPLICATION_LIST {
        public int EntryCount;
        public IntPtr pApplicationInfo;
    }
}
