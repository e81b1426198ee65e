/*
 * Lists every system driver reported by the WMI class Win32_SystemDriver and copies each instance
 * into a DriverInfo, using the same pattern as the service reader: nullable casts for flags and
 * codes, GetValue for text fields that must not be null, and plain string casts elsewhere.
 */
namespace DrabeRia.Libs {
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Management;

    public class Win32_SystemDriver : WMIClient, WMI_Client_API<DriverInfo>
    {
        public List<DriverInfo> GetManagementInformation() {
            List<DriverInfo> driverInfoList = new List<DriverInfo>();
            // The searcher and the collection are disposed at the end of the try block, and each
            // ManagementObject after its row is copied.
            try {
                using ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_SystemDriver");
                using ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
                foreach (ManagementObject managementObject in managementObjectCollection) using (managementObject) {
                    DriverInfo driverInfo = new DriverInfo();
                    // Nullable casts keep absent values as null; a value of another boxed type
                    // throws InvalidCastException, which the handler below does not catch.
                    driverInfo.AcceptPause = (bool?)managementObject["AcceptPause"];
                    driverInfo.AcceptStop = (bool?)managementObject["AcceptStop"];
                    driverInfo.Caption = (string)managementObject["Caption"];
                    driverInfo.CreationClassName = GetValue(managementObject, "CreationClassName");
                    driverInfo.Description = GetValue(managementObject, "Description");
                    driverInfo.DesktopInteract = (bool?)managementObject["DesktopInteract"];
                    driverInfo.DisplayName = (string)managementObject["DisplayName"];
                    driverInfo.ErrorControl = (string)managementObject["ErrorControl"];
                    driverInfo.ExitCode = (uint?)managementObject["ExitCode"];
                    // Parsed from the DMTF date text that WMI returns, and null when the driver
                    // has no install date.
                    driverInfo.InstallDate = GetDateTimeValue(managementObject, "InstallDate");
                    driverInfo.PathName = GetValue(managementObject, "PathName");
                    driverInfo.ServiceSpecificExitCode = (uint?)managementObject["ServiceSpecificExitCode"];
                    driverInfo.ServiceType = GetValue(managementObject, "ServiceType");
                    driverInfo.Started = (bool?)managementObject["Started"];
                    driverInfo.StartMode = (string)managementObject["StartMode"];
                    driverInfo.StartName = (string)managementObject["StartName"];
                    driverInfo.State = (string)managementObject["State"];
                    // Status and the system names come back as empty strings rather than null when
                    // absent.
                    driverInfo.Status = GetValue(managementObject, "Status");
                    driverInfo.SystemCreationClassName = GetValue(managementObject, "SystemCreationClassName");
                    driverInfo.SystemName = GetValue(managementObject, "SystemName");
                    driverInfo.TagId = (uint?)managementObject["TagId"];
                    driverInfoList.Add(driverInfo);
                }
            }

            catch (ManagementException ex) {
                // WMI errors are traced and rethrown unchanged, so the caller gets either the full
                // list or the exception.
                Trace.WriteLine(ex.Message);
                throw;
            }
            return driverInfoList;
        }
    }
}
