/*
 * Declares the Win32 LoadLibraryEx import and its search flags, so the caller can choose which
 * folders Windows searches for a module.
 */
namespace CSUACSelfElevation {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Native methods used to load the product's modules.
    /// </summary>
    internal static class NativeMethods {
        /// <summary>
        /// [Flags] lets the two values be OR-ed together into one argument.
        /// </summary>
        [Flags]
        internal enum LoadLibraryFlags : uint {
            LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR = 0x00000100,
            LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, LoadLibraryFlags dwFlags);
    }
}
