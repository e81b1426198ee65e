/*
 * Settings of one scan, used both for the scheduler's global settings and for each scheduled scan;
 * Json.NET keys follow each name's casing, so AutoClean and enableShuriken differ in case.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     The settings of a scan.
    /// </summary>
    public class ScanSettings
    {
        public string PumHandling { get; set; }
        public string PupHandling { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Unset booleans serialize as false, the same as a switched-off option.
        /// </summary>
        public bool AutoClean { get; set; }
        public bool AutoRestart { get; set; }
        public bool CheckForUpdates { get; set; }
        public bool ScanArchives { get; set; }
        public bool ScanRootkit { get; set; }
        public bool ScanExtra { get; set; }
        public bool ScanMemory { get; set; }
        public bool ScanRegistry { get; set; }
        public bool ScanStartup { get; set; }
        public bool enableShuriken { get; set; }
        public bool disableIG { get; set; }
        public bool enableDDSIG { get; set; }
        public bool enableAME { get; set; }
    }
}
