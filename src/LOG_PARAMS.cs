/*
 * Native layout in field order: two UTF-16 string pointers, the int line number, then Level as a
 * 4-byte int.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;
    public struct LOG_PARAMS
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string LogEntry;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string FunctionName;

        public int LineNo;

        public LOG_LEVEL Level;
    }
}
