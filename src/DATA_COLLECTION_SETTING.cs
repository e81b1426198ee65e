/*
 * Holds a data collection setting state as one wide-string pointer.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct DATA_COLLECTION_SETTING {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string State;
    }
}
