namespace DrabeRia.Libs {
    using System;

    /// <summary>
    /// The result of a job that calls back when it ends.
    /// </summary>
    public class CompletionEventArgs : EventArgs {
        public bool Success { get; set; }

        public string Message { get; set; }
    }
}
