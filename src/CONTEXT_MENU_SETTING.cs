/*
 * Holds a context menu setting state as one wide-string pointer.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct CONTEXT_MENU_SETTING {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string State;
    }
}
