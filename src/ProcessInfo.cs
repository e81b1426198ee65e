/*
 * A plain settable property bag with one property per Win32_Process field and no logic or
 * validation of its own. Property types follow WMI's types, so each value can be assigned with an
 * exact cast.
 */
namespace DrabeRia.Libs {
    using System;

    // A process as Win32_Process lists it from WMI.
    public class ProcessInfo {
        public string Caption { get; set; }
        public string CommandLine { get; set; }
        public string CreationClassName { get; set; }
        /// <summary>
        /// Nullable properties can record a missing value. Non-nullable ones stay 0 when never set,
        /// so for them 0 cannot be told apart from an absent value.
        /// </summary>
        public DateTime? CreationDate { get; set; }
        public string CSCreationClassName { get; set; }
        public string CSName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// WMI reports dates as DMTF strings, so a value must be converted, for example with
        /// ManagementDateTimeConverter.ToDateTime, before it is stored in these DateTime?
        /// properties.
        /// </summary>
        public string ExecutablePath { get; set; }
        public ushort? ExecutionState { get; set; }
        /// <summary>
        /// A string, as WMI types it, not a numeric handle value.
        /// </summary>
        public string Handle { get; set; }
        /// <summary>
        /// A WMI uint32 arrives boxed as uint and unboxes only to uint, so assigning it through an
        /// int cast throws InvalidCastException.
        /// </summary>
        public uint HandleCount { get; set; }
        public DateTime? InstallDate { get; set; }
        /// <summary>
        /// Counted in 100-nanosecond units, so 10,000,000 means one second of CPU time.
        /// </summary>
        public ulong KernelModeTime { get; set; }
        public uint? MaximumWorkingSetSize { get; set; }
        public uint? MinimumWorkingSetSize { get; set; }
        public string Name { get; set; }
        public string OSCreationClassName { get; set; }
        public string OSName { get; set; }
        public ulong OtherOperationCount { get; set; }
        public ulong OtherTransferCount { get; set; }
        public uint PageFaults { get; set; }
        public uint PageFileUsage { get; set; }
        public uint ParentProcessId { get; set; }
        public uint PeakPageFileUsage { get; set; }
        public ulong PeakVirtualSize { get; set; }
        public uint PeakWorkingSetSize { get; set; }
        public uint Priority { get; set; }
        public ulong PrivatePageCount { get; set; }
        public uint ProcessId { get; set; }
        public uint QuotaNonPagedPoolUsage { get; set; }
        public uint QuotaPagedPoolUsage { get; set; }
        public uint QuotaPeakNonPagedPoolUsage { get; set; }
        public uint QuotaPeakPagedPoolUsage { get; set; }
        public ulong ReadOperationCount { get; set; }
        public ulong ReadTransferCount { get; set; }
        public uint SessionId { get; set; }
        public string Status { get; set; }
        public DateTime? TerminationDate { get; set; }
        public uint? ThreadCount { get; set; }
        public ulong UserModeTime { get; set; }
        public ulong? VirtualSize { get; set; }
        public string WindowsVersion { get; set; }
        public ulong? WorkingSetSize { get; set; }
        public ulong? WriteOperationCount { get; set; }
        public ulong? WriteTransferCount { get; set; }
    }
}
