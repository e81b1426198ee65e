/*
 * One scheduled scan with its timing fields and its own ScanSettings, created with the object so
 * Settings is not null until replaced. Recurrence is unsigned, RecoveryPeriod signed.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     A scheduled scan.
    /// </summary>
    public class ScheduledScan
    {
        public string LastTriggeredTime { get; set; }
        public string OriginalTriggeredTime { get; set; }
        public string TriggeredFrequency { get; set; }
        public uint Recurrence { get; set; }
        public int RecoveryPeriod { get; set; }
        public bool RecoveryEnabled { get; set; }
        public bool RequireIdle { get; set; }
        public ScanSettings Settings { get; set; } = new ScanSettings();
    }
}
