namespace DrabeRia.Libs {
    using System;

    /// <summary>
    /// The result of the post-reboot work that completes a cleanup.
    /// </summary>
    public class PostRebootEventArgs : EventArgs
    {
        public bool CanUpgrade { get; set; }

        public bool Success { get; set; }

        public string LogFileName { get; set; }
    }
}
