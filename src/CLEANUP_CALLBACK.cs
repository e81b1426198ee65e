/*
 * Stdcall callback type, meant to be handed to unmanaged code, that receives cleanup results by
 * reference.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void CLEANUP_CALLBACK(ref CLEANUP_CALLBACK_PARAMS pCallbackParams);
}
