/*
 * Lists every Windows service through a WMI query on Win32_Service and copies each instance into a
 * ServiceInfo, following the same pattern as the process reader. Flags and counters are read with
 * nullable casts, so missing values stay null. Some text fields go through GetValue and are never
 * null, while the remaining strings are cast directly and may be null.
 */
namespace DrabeRia.Libs {
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Management;

    public class Win32_Service : WMIClient, WMI_Client_API<ServiceInfo> {
        public List<ServiceInfo> GetManagementInformation() {
            List<ServiceInfo> serviceList = new List<ServiceInfo>();

            // The searcher and the collection are disposed when the try block ends, and each
            // ManagementObject is disposed after its row is copied.
            try {
                using ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Service");
                using ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
                foreach (ManagementObject managementObject in managementObjectCollection) using (managementObject) {
                    ServiceInfo service = new ServiceInfo();
                    // bool? casts give null when WMI reports no value, and throw
                    // InvalidCastException if the stored value is not a Boolean.
                    service.AcceptPause = (bool?)managementObject["AcceptPause"];
                    service.AcceptStop = (bool?)managementObject["AcceptStop"];
                    service.Caption = (string)managementObject["Caption"];
                    service.CheckPoint = (uint?)managementObject["CheckPoint"];
                    // GetValue turns a missing value into an empty string, so these fields are
                    // never null, unlike Caption or DisplayName.
                    service.CreationClassName = GetValue(managementObject, "CreationClassName");
                    service.DelayedAutoStart = (bool?)managementObject["DelayedAutoStart"];
                    service.Description = GetValue(managementObject, "Description");
                    service.DesktopInteract = (bool?)managementObject["DesktopInteract"];
                    service.DisplayName = (string)managementObject["DisplayName"];
                    service.ErrorControl = (string)managementObject["ErrorControl"];
                    service.ExitCode = (uint?)managementObject["ExitCode"];
                    // ManagementDateTimeConverter parses the DMTF date string, and a missing
                    // install date stays null.
                    service.InstallDate = GetDateTimeValue(managementObject, "InstallDate");
                    service.Name = GetValue(managementObject, "Name");
                    service.PathName = GetValue(managementObject, "PathName");
                    service.ProcessId =  (uint?)managementObject["ProcessId"];
                    service.ServiceSpecificExitCode = (uint?)managementObject["ServiceSpecificExitCode"];
                    service.ServiceType = GetValue(managementObject, "ServiceType");
                    service.Started = (bool?)managementObject["Started"];
                    service.StartMode = (string)managementObject["StartMode"];
                    service.StartName = (string)managementObject["StartName"];
                    service.State = (string)managementObject["State"];
                    service.Status = GetValue(managementObject, "Status"); 
                    service.SystemCreationClassName = GetValue(managementObject, "SystemCreationClassName");
                    service.SystemName = GetValue(managementObject, "SystemName");
                    service.TagId = (uint?)managementObject["TagId"];
                    service.WaitHint = (uint?)managementObject["WaitHint"];
                    serviceList.Add(service);
                }
            }

            catch (ManagementException ex) {
                Trace.WriteLine(ex.Message);
                throw;
            }

            return serviceList;
        }
    }
}
