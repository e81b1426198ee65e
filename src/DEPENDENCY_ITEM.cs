/*
 * Native layout of one dependency entry, marshaled field by field in declared order, so reordering
 * or retyping a field breaks the exchange with native code.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct DEPENDENCY_ITEM {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string StartMode;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string State;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Type;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Path;

        public uint ExitCode;

        [MarshalAs(UnmanagedType.Bool)]
        public bool Exists;
    }
}
