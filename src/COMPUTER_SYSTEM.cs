/*
 * Describes the computer's name, domain, user, domain role and account type, all as native
 * wide-string pointers.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Pack = 1 removes padding between fields; CharSet only matters for strings lacking an
    /// explicit MarshalAs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct COMPUTER_SYSTEM {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Domain;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string UserName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string DomainRole;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string AccountType;
    }
}
