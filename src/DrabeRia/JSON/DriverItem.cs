/*
 * One driver's details for the report's driverList, whose dictionary key supplies the driver's
 * name.
 */
namespace DrabeRia.JSON
{
    using System;

    /// <summary>
    ///     A driver of the product, keyed by its name in the report.
    /// </summary>
    public class DriverItem
    {
        public string PathName { get; set; }
        public string Version { get; set; }
        public string InstallationDate { get; set; }
        public string State { get; set; }
        public string MD5Hash { get; set; }
        public string FileSize { get; set; }
        public string RegistryPath { get; set; }
        public string ServiceType { get; set; }
        public string StartMode { get; set; }
        public bool AcceptPause { get; set; }
        public bool AcceptStop { get; set; }
        public UInt32 ExitCode { get; set; }
        public bool RegistryExist { get; set; }
        public bool Exists { get; set; }
        /// <summary>
        /// Of DEVICE_DRIVER_ITEM's fields, only Name is absent here and only this one is renamed,
        /// from FileExist; the JSON key follows this name.
        /// </summary>
        public bool DriverFileExists { get; set; }
    }
}
