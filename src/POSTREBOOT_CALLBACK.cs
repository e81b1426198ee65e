/*
 * A stdcall function pointer; the native side passes the result struct by reference.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void POSTREBOOT_CALLBACK(ref POSTREBOOT_RESULT_PARAMS pCallbackParams);
}
