/*
 * Describes one browser by name and path, both marshaled as wide-string pointers.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct BROWSER_INFO {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Path;
    }
}
