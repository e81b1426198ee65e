/*
 * Lists every running process through a WMI query on Win32_Process and copies the properties of
 * each instance into a ProcessInfo. Text and date properties that may be absent go through the
 * inherited GetValue and GetDateTimeValue helpers, which give an empty string or null; the other
 * properties are unboxed with direct casts. Each ManagementObject, the result collection and the
 * searcher are disposed as the loop and the try block finish. WMI query failures are traced and
 * rethrown, so the caller gets either the full list or an exception.
 */
namespace DrabeRia.Libs {
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Management;

    public class Win32_Process : WMIClient, WMI_Client_API<ProcessInfo> {
        public List<ProcessInfo> GetManagementInformation() {
            List<ProcessInfo> processInfoList = new List<ProcessInfo>();

            // The using declarations dispose the collection and then the searcher when the try
            // block ends, after every row has been copied.
            try {
                using ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process");
                using ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
                // using (managementObject) releases each WMI object as soon as its fields are
                // copied, without waiting for the collection.
                foreach (ManagementObject managementObject in managementObjectCollection) using (managementObject) {
                    ProcessInfo item = new ProcessInfo();

                    item.Caption = GetValue(managementObject, "Caption");
                    item.CommandLine = GetValue(managementObject, "CommandLine");
                    // A (string) cast leaves null when the property is absent, whereas GetValue
                    // above gives an empty string.
                    item.CreationClassName = (string)managementObject["CreationClassName"];
                    item.CreationDate = GetDateTimeValue(managementObject, "CreationDate");
                    item.CSCreationClassName = (string)managementObject["CSCreationClassName"];
                    item.CSName = (string)managementObject["CSName"];
                    item.Description = (string)managementObject["Description"];
                    item.ExecutablePath = (string)managementObject["ExecutablePath"];
                    item.ExecutionState = (ushort?)managementObject["ExecutionState"];
                    item.Handle = (string)managementObject["Handle"];
                    // Casts to non-nullable types such as uint and ulong unbox directly: a null
                    // value throws NullReferenceException and a value of another boxed type throws
                    // InvalidCastException, and the ManagementException handler catches neither.
                    item.HandleCount = (uint)managementObject["HandleCount"];
                    item.InstallDate = GetDateTimeValue(managementObject, "InstallDate");
                    item.KernelModeTime = (ulong)managementObject["KernelModeTime"];
                    // Nullable casts such as uint? turn an absent value into null, but the boxed
                    // value must still be exactly that type.
                    item.MaximumWorkingSetSize = (uint?)managementObject["MaximumWorkingSetSize"];
                    item.MinimumWorkingSetSize = (uint?)managementObject["MinimumWorkingSetSize"];
                    item.Name = (string)managementObject["Name"];
                    item.OSCreationClassName = (string)managementObject["OSCreationClassName"];
                    item.OSName = (string)managementObject["OSName"];
                    item.OtherOperationCount = (ulong)managementObject["OtherOperationCount"];
                    item.OtherTransferCount = (ulong)managementObject["OtherTransferCount"];
                    item.PageFaults = (uint)managementObject["PageFaults"];
                    item.PageFileUsage = (uint)managementObject["PageFileUsage"];
                    item.ParentProcessId = (uint)managementObject["ParentProcessId"];
                    item.PeakPageFileUsage = (uint)managementObject["PeakPageFileUsage"];
                    item.PeakVirtualSize = (ulong)managementObject["PeakVirtualSize"];
                    item.PeakWorkingSetSize = (uint)managementObject["PeakWorkingSetSize"];
                    item.Priority = (uint)managementObject["Priority"];
                    item.PrivatePageCount = (ulong)managementObject["PrivatePageCount"];
                    item.ProcessId = (uint)managementObject["ProcessId"];
                    item.QuotaNonPagedPoolUsage = (uint)managementObject["QuotaNonPagedPoolUsage"];
                    item.QuotaPagedPoolUsage = (uint)managementObject["QuotaPagedPoolUsage"];
                    item.QuotaPeakNonPagedPoolUsage = (uint)managementObject["QuotaPeakNonPagedPoolUsage"];
                    item.QuotaPeakPagedPoolUsage = (uint)managementObject["QuotaPeakPagedPoolUsage"];
                    item.ReadOperationCount = (ulong)managementObject["ReadOperationCount"];
                    item.ReadTransferCount = (ulong)managementObject["ReadTransferCount"];
                    item.SessionId = (uint)managementObject["SessionId"];
                    item.Status = (string)managementObject["Status"];
                    item.TerminationDate = GetDateTimeValue(managementObject, "TerminationDate");
                    item.ThreadCount = (uint?)managementObject["ThreadCount"];
                    item.UserModeTime = (ulong)managementObject["UserModeTime"];
                    item.VirtualSize = (ulong?)managementObject["VirtualSize"];
                    item.WindowsVersion = (string)managementObject["WindowsVersion"];
                    item.WorkingSetSize = (ulong?)managementObject["WorkingSetSize"];
                    item.WriteOperationCount = (ulong?)managementObject["WriteOperationCount"];
                    item.WriteTransferCount = (ulong?)managementObject["WriteTransferCount"];
                    processInfoList.Add(item);
                }
            }

            catch (ManagementException ex) {
                Trace.WriteLine(ex.Message);
                throw;
            }

            return processInfoList;

        }
    }
}
