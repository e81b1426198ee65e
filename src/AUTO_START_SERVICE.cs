/*
 * Holds an auto-start service state as one native wide-string pointer.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct AUTO_START_SERVICE {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string State;
    }
}
