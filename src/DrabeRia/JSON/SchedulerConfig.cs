/*
 * Scheduler state for the report: global ScanSettings, running totals and the list of scheduled
 * scans, each of which holds its own ScanSettings copy.
 */
namespace DrabeRia.JSON
{
    using System.Collections.Generic;

    /// <summary>
    ///     The scan scheduler: global settings, statistics and scheduled scans.
    /// </summary>
    public class SchedulerConfig
    {
        public bool SwissArmyEarlyBootStartSet { get; set; }
        public uint TotalScannedItems { get; set; }
        public uint TotalThreatsDetected { get; set; }
        public string ScanPriority { get; set; }
        /// <summary>
        /// LastScanTime is an unsigned number rather than a date string, and it is serialized as
        /// that number.
        /// </summary>
        public uint LastScanTime { get; set; }
        public bool IsRecentScan { get; set; }
        public uint TotalNumberOfScans { get; set; }
        public ScanSettings GlobalScanSettings { get; set; } = new ScanSettings();
        public List<ScheduledScan> ScheduledScans { get; set; } = new List<ScheduledScan>();
    }
}
