/*
 * Native code calls it with stdcall, passing the LOG_PARAMS record by reference.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void LOG_CALLBACK(ref LOG_PARAMS logArg);
}
