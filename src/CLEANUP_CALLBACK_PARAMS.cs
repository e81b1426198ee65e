/*
 * Cleanup outcome passed to CLEANUP_CALLBACK: success, reboot, backup and migration flags, a
 * removed component id and a log file name.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;
    public struct CLEANUP_CALLBACK_PARAMS
    {
        /// <summary>
        /// Each flag here is marshaled as a 4-byte Win32 BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool bSuccess;

        [MarshalAs(UnmanagedType.Bool)]
        public bool bNeedReboot;

        public int RemovedComponentId;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string LogFileName;

        [MarshalAs(UnmanagedType.Bool)]
        public bool bBackupSucceeded;

        [MarshalAs(UnmanagedType.Bool)]
        public bool bMB4MigrationSucceeded;
    }
}
