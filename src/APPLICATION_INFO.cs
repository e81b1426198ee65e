/*
 * Carries an application's display name and version as two native wide-string pointers for
 * interop.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct APPLICATION_INFO {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string DisplayName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string DisplayVersion;
    }
}
