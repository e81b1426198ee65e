namespace DrabeRia.Libs {
    using System;

    /// <summary>
    /// A download as mbclean.dll announces it: the file, its size and the byte range of each step.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public string FileName { get; set; }

        public int FileSize { get; set; }

        public int Range { get; set; }
    }
}
