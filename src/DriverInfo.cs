/*
 * Plain settable properties; every boolean, number and the date are nullable, so a value the
 * source did not supply stays null instead of reading as false, 0 or a default date.
 */
namespace DrabeRia.Libs {
    using System;

    // A kernel driver as Win32_SystemDriver lists it from WMI.
    public class DriverInfo {
        public bool? AcceptPause { get; set; }
        public bool? AcceptStop { get; set; }
        public string Caption { get; set; }
        public string CreationClassName { get; set; }
        public string Description { get; set; }
        public bool? DesktopInteract { get; set; }
        public string DisplayName { get; set; }
        public string ErrorControl { get; set; }
        /// <summary>
        /// ExitCode, ServiceSpecificExitCode and TagId are unsigned, matching the uint32 properties
        /// of the WMI class.
        /// </summary>
        public uint? ExitCode { get; set; }
        public DateTime? InstallDate { get; set; }
        public string PathName { get; set; }
        public uint? ServiceSpecificExitCode { get; set; }
        public string ServiceType { get; set; }
        public bool? Started { get; set; }
        public string StartMode { get; set; }
        public string StartName { get; set; }
        public string State { get; set; }
        public string Status { get; set; }
        public string SystemCreationClassName { get; set; }
        public string SystemName { get; set; }
        public uint? TagId { get; set; }
    }
}
