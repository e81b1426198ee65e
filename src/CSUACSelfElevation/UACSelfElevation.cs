namespace CSUACSelfElevation {
    using System;
    using System.Security.Principal;
    using System.Windows.Forms;

    /// <summary>
    /// Defines a set of values for the type of process token, for a User Account Control (UAC) process.
    /// </summary>
    /// <remarks>
    /// Should be in agreement with the original ShellExecuteEx enum and method defined in
    /// http://code.msdn.microsoft.com/windowsdesktop/CppRunAsSelf-54f98ec3/sourcecode?fileId=66870&pathId=924350759
    /// 
    /// Actual enum is: TOKEN_ELEVATION_TYPE.
    /// Refer: https://msdn.microsoft.com/en-us/library/windows/desktop/bb530718(v=vs.85).aspx
    /// </remarks>
    internal enum TOKEN_ELEVATION_TYPE
    {
        /// <summary>
        ///     TokenElevationTypeDefault
        ///     1
        ///     Token does not have a linked token. This value indicates that either UAC is disabled,
        ///     or the process is started by a standard user (not a member of the Administrators group).
        /// </summary>
        TokenElevationTypeDefault = 1,

        /// <summary>
        ///     TokenElevationTypeFull
        ///     2
        ///     Token is an elevated token. This value indicates that the process is started 'Run as administrator'
        ///     by a member of Administrators group, or it has UAC disabled.
        /// </summary>
        TokenElevationTypeFull = 2,

        /// <summary>
        ///     TokenElevationTypeLimited
        ///     3
        ///     Token is a limited token. This value indicates that the process started 'Run as normal' by
        ///     a member of Administrators group with UAC enabled.
        /// </summary>
        TokenElevationTypeLimited = 3
    }

    /// <summary>
    /// Defines security impersonation level values.
    /// </summary>
    internal enum SECURITY_IMPERSONATION_LEVEL
    {
        /// <summary>
        /// Anonymous
        /// </summary>
        SecurityAnonymous = 0,

        /// <summary>
        /// Identification
        /// </summary>
        SecurityIdentification = 1,

        /// <summary>
        /// Impersonation
        /// </summary>
        SecurityImpersonation = 2,

        /// <summary>
        /// Delegation
        /// </summary>
        SecurityDelegation = 3
    }

    /// <summary>
    /// Token Elevation structure.
    /// </summary>
    internal struct TOKEN_ELEVATION
    {
        /// <summary>
        ///     TokenIsElevated
        /// </summary>
        public int TokenIsElevated;
    }

    /// <summary>
    /// Sid and Attributes structure.
    /// </summary>
    internal struct SID_AND_ATTRIBUTES
    {
        /// <summary>
        /// Sid.
        /// </summary>
        public IntPtr Sid;

        /// <summary>
        /// Attributes.
        /// </summary>
        public uint Attributes;
    }

    /// <summary>
    /// Token Mandatory Label structure.
    /// </summary>
    internal struct TOKEN_MANDATORY_LABEL
    {
        /// <summary>
        /// Label.
        /// </summary>
        public SID_AND_ATTRIBUTES Label;
    }
}
