/*
 * Marshals one entry as a single UTF-16 string pointer, copied into EntryName.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct ENTRY_ITEM {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string EntryName;
    }
}
