/*
 * Plain settable properties for the report. Times such as LocalDateTime, LastBootUpTime and UpTime
 * are strings in whatever format the filling code writes, the service pack numbers are unsigned,
 * and the two flags read false until set.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     The Windows installation.
    /// </summary>
    public class WindowsOSInformation
    {
        public string BuildNumber { get; set; }
        public string Caption { get; set; }
        public string OsArchitecture { get; set; }
        public string SerialNumber { get; set; }
        public uint ServicePackMajorVersion { get; set; }
        public uint ServicePackMinorVersion { get; set; }
        public string Version { get; set; }
        public string LocalDateTime { get; set; }
        public string LastBootUpTime { get; set; }
        public string UpTime { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Hibernation { get; set; }
        public string FastStartup { get; set; }
        public bool IsEmbeddedXP { get; set; }
        public bool IsW10Preview { get; set; }
    }
}
