namespace DrabeRia.JSON
{
    using System;

    /// <summary>
    ///     A service the product depends on, keyed by its name in the report.
    /// </summary>
    public class DependencyItem
    {
        public string StartMode { get; set; }
        public string State { get; set; }
        public string Type { get; set; }
        public UInt32 ExitCode { get; set; }
        public bool Exists { get; set; }
        public string Path { get; set; }
    }
}
