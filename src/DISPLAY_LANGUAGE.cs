/*
 * Native language entry: a 32-bit id followed by a UTF-16 string pointer.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct DISPLAY_LANGUAGE {
        public int LanguageId;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string LanguageName;
    }
}
