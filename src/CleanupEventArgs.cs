namespace DrabeRia.Libs {
    using System;

    /// <summary>
    /// The result of a cleanup, as mbclean.dll reports it.
    /// </summary>
    public class CleanupEventArgs : EventArgs
    {
        public bool NeedReboot { get; set; }

        public string LogFileName { get; set; }

        public bool Success { get; set; }

        public bool BackupSucceeded { get; set; }

        public bool MB4MigrationSucceeded { get; set; }

        /// <summary>
        /// True when the cleanup needed a reboot and the post-reboot work could not be prepared.
        /// </summary>
        public bool PreparePostRebootFailure { get; set; }
    }
}
