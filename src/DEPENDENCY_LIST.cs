/*
 * Native count-and-pointer pair; field order is its memory layout.
 */
namespace DrabeRia.Libs {
    using System;

    public struct DEPENDENCY_LIST {
        public uint NumOfDependencies;
        public IntPtr pDependencies;
    }
}
