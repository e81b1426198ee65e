/*
 * Each flag is marshaled as a 4-byte Win32 BOOL, so the native layout is four 4-byte fields: three
 * flags, then CloseNotifyTimeout.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    public struct NOTIFICATION_SETTINGS {
        [MarshalAs(UnmanagedType.Bool)]
        public bool NotifyWhenFullUpdatesAvailable;

        [MarshalAs(UnmanagedType.Bool)]
        public bool WarnWhenDefsAreOutOfDate;

        [MarshalAs(UnmanagedType.Bool)]
        public bool ShowSystemTrayNotification;

        public int CloseNotifyTimeout;
    }
}
