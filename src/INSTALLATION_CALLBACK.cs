/*
 * Called from native code with stdcall; pParams arrives as a raw pointer the runtime leaves
 * uninterpreted.
 */
namespace DrabeRia.Libs {
    using System;
    using System.Runtime.InteropServices;

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void INSTALLATION_CALLBACK(INSTALLATION_MSG msg, IntPtr pParams);
}
