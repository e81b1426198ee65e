/*
 * P/Invoke declarations for mbcheck.dll, callable only from this assembly. The DLL and each export
 * are resolved lazily, so a missing DLL or export raises DllNotFoundException or
 * EntryPointNotFoundException at the first call that needs it. All but three return a Win32 BOOL
 * turned into bool, nonzero meaning true; those three return a string. Most pass their structure
 * by ref, so its fields go into the call and come back; the five struct calls near the end use out
 * and only receive. Four take no argument and return only a bool.
 */
namespace DrabeRia.Libs {
    using System.Runtime.InteropServices;

    /// <summary>
    /// The entry points of the native mbcheck.dll, which reads the machine for the MB-Check report.
    /// Each fills the structure it is given and returns false when it has nothing to report;
    /// the arrays and strings it hands back are freed by the caller.
    /// </summary>
    internal static class NativeMbCheckApi {
        /// <summary>
        /// Without CallingConvention these use the Winapi default, stdcall on Windows, and without
        /// SetLastError, so Marshal.GetLastWin32Error says nothing about them. The string fields of
        /// LAST_ACCESS_DATE are turned into managed strings on return.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetLastAccessDate(ref LAST_ACCESS_DATE lastAccessDate);

        /// <summary>
        /// This and GetKeystoneFailureCount take blittable one-int structs, which are pinned and
        /// written in place; what the native code leaves in the field is what the caller reads,
        /// whether the call returns true or false.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetLastLicensingError(ref LAST_LICENSING_ERROR lastLicensingError);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetKeystoneFailureCount(ref KEYSTONE_FAILURE_COUNT keystoneFailureCount);

        /// <summary>
        /// With ref, the caller's struct contents are sent in as well, so a reused variable carries
        /// its old values into the call; a new struct sends zeros and null pointers.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetProxyServerSettings(ref PROXY_SERVER_SETTINGS proxyServerSettings);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetUserAccess(ref USER_ACCESS userAccess);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetDisplayLanguage(ref DISPLAY_LANGUAGE displayLanguage);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetAutoStartService(ref AUTO_START_SERVICE autoStartService);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetSelfProtectionEarlyStart(ref SELF_PROTECTION_EARLY_START earlyStart);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetSelfProtectionDriverState(ref SELF_PROTECTION_DRIVER driverState);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetTryUsage(ref TRY_USAGE tryUsage);

        /// <summary>
        /// installPath goes out as a UTF-16 string because of CharSet.Unicode, and a null string as
        /// a null pointer.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetServiceConfigSettings(ref SERVICE_CONFIG_SETTINGS serviceConfigSettings, string installPath);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetContextMenuSettings(ref CONTEXT_MENU_SETTING contextMenuSetting);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetDataCollectionSettings(ref DATA_COLLECTION_SETTING dataCollectionSetting);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetContextEntries(ref CONTEXT_MENU_ENTRIES contextMenuEntries);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetShellExtBlockedList(ref SHELLEXT_BLOCKED_LIST blockedList);

        /// <summary>
        /// NETWORKADAPTER_LIST comes back as EntryCount and a raw NetworkAdapterEntry address; the
        /// entries themselves are not marshaled by this call.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetNetworkAdapterList(ref NETWORKADAPTER_LIST adapterList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetPendingRebootFlag(ref PENDING_REBOOT_LIST pendingRebootList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetPendingFileRenameOperations(ref PENDING_OPERATIONS_LIST pendingOperationsList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetCodePage(ref CODE_PAGE_INFO codePageInfo);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetDisplaySettings(ref DISPLAY_SETTINGS displaySettings);

        /// <summary>
        /// Takes the same STARTUP_APP_LIST type as GetStartupList below.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetDisabledStartUp(ref STARTUP_APP_LIST startupList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetStartupList(ref STARTUP_APP_LIST startupList);

        /// <summary>
        /// Shares INSTALLED_FILE_LIST with the next call: InstalledFolder comes back as a managed
        /// string, while FileCount and pFileInfo come back as plain values and the records behind
        /// pFileInfo stay in native memory.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetProgramDataFiles(ref INSTALLED_FILE_LIST fileList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetMBPrivacyProgramDataFiles(ref INSTALLED_FILE_LIST fileList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetCommonStartupInformation(ref COMMON_STARTUP_INFO startupInfo);

        /// <summary>
        /// EntryCount and pApplicationInfo come back as raw values; the application records are not
        /// marshaled by this call.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetInstalledApplicationList(ref INSTALLED_APPLICATION_LIST applicationList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetPartitionInformation(ref PARTITION_INFO_LIST partitionList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetBlockedCount(ref BLOCKED_REPORT blockedReport);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetBrowserDownloadDirs(ref BROWSER_INFO_LIST browserInfoList);

        /// <summary>
        /// DumpFile and LastModifiedTime are copied into managed strings; pMinidumpFileList comes
        /// back as a raw address with EntryCount beside it.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetMemoryDumpFileInfo(ref MEMORY_DUMP_FILE_INFORMATION memoryDumpFile);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetWFPResults(ref WFP_LIST wfpList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetServiceList(ref WINDOWS_SERVICE_LIST serviceList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetDeviceDriverList(ref DEVICE_DRIVER_LIST driverList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetDependencies(ref DEPENDENCY_LIST dependencyList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetUserAccountList(ref USER_ACCOUNT_LIST userAccountList);

        /// <summary>
        /// This and the next two calls fill the same SECURITY_PRODUCT_LIST type.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetLogAntiVirusInformation(ref SECURITY_PRODUCT_LIST productList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetLogAntiMalwareInformation(ref SECURITY_PRODUCT_LIST productList);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetLogFireWallInformation(ref SECURITY_PRODUCT_LIST productList);

        /// <summary>
        /// Shares DRABERIA_INSTALLED_SOFTWARE with GetDraberiaPrivacyFiles.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetDraberiaFiles(ref DRABERIA_INSTALLED_SOFTWARE software);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetDraberiaPrivacyFiles(ref DRABERIA_INSTALLED_SOFTWARE software);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetCompatibilityList(ref COMPATIBILITY_LIST compatibilityList);

        /// <summary>
        /// type is a second argument passed by value as the enum's underlying integer, so one entry
        /// point and one structure type are used for each PROTECTION_TYPE value.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetProtectionInfo(ref PROTECTION_INFO protectionInfo, PROTECTION_TYPE type);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetSchedulerConfig(ref SCHEDULER_CONFIG schedulerConfig);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetQuarantineList(ref QUARANTINE_LIST quarantineList);

        /// <summary>
        /// Being by ref, the four 4-byte fields of NOTIFICATION_SETTINGS are sent in as well as
        /// read back.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetNotificationSettings(ref NOTIFICATION_SETTINGS notificationSettings);

        /// <summary>
        /// EntryCount and BlockedEntry come back as raw values; the entries stay in native memory.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetBlockedListFromHostFile(ref HOSTS_BLOCKED_LIST blockedList);

        /// <summary>
        /// out sends nothing in: the caller need not initialize the variable, and the struct holds
        /// only what comes back from the native code.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetComputerSystem(out COMPUTER_SYSTEM computerSystem);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetUpdateInformation(out UPDATE_INFORMATION updateInformation);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetRTPProtectedConfig(out RTP_PROTECTION_CONFIG rtpProtectionConfig);

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetLogUACStatus(out UAC_SETTINGS uacSettings);

        /// <summary>
        /// As with the other out calls, the compiler treats osInformation as assigned even when the
        /// call returns false.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetLogWindowsOSInformation(out Windows_OS_INFORMATION osInformation);

        /// <summary>
        /// These four parameterless calls return only the BOOL, marshaled as a 4-byte value where
        /// nonzero means true.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsEmbeddedXP();

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWin10PreviewEnabled();

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool QueryWmiStatus();

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetKovterInfection();

        /// <summary>
        /// The marshaler copies the returned UTF-16 string and then frees the native buffer with
        /// CoTaskMemFree, so the DLL has to allocate it from the COM task allocator; a null return
        /// becomes a null string.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        internal static extern string GetInstallationToken();

        /// <summary>
        /// Same string marshaling as GetInstallationToken; each call yields a new managed string.
        /// </summary>
        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        internal static extern string GetMachineId();

        [DllImport("mbcheck.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        internal static extern string GetMachineIdV3();
    }
}
