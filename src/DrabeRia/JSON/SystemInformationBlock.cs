/*
 * Gathers the whole machine report in one object that Json.NET serializes as a single document.
 * Every nested object, list and dictionary is created with the block, so a section that is never
 * filled still serializes as an empty object, an empty array or default values instead of null,
 * and the code filling it can add items without null checks. Only the four leading strings
 * report_type, ticket_number, group_id and machineId start out null. With no naming attributes,
 * each property name is its JSON key as written, so renaming a property changes the report the
 * server receives.
 */
namespace DrabeRia.JSON
{
    using System.Collections.Generic;

    /// <summary>
    ///     The MB-Check report: everything SendMbCheckJson collects about the machine.
    /// </summary>
    public class SystemInformationBlock
    {
        public string report_type { get; set; }
        public string ticket_number { get; set; }
        public string group_id { get; set; }
        public string machineId { get; set; }
        /// <summary>
        /// Both flags default to false, which the report cannot tell apart from a check that ran
        /// and found false.
        /// </summary>
        public bool isWmiRunning { get; set; }
        public bool isKovterInfected { get; set; }
        /// <summary>
        /// Keyed by service name; Dictionary.Add throws on a duplicate name while the indexer
        /// overwrites it, and Json.NET writes the dictionary as a JSON object whose keys are the
        /// names.
        /// </summary>
        public Dictionary<string, ServiceItem> serviceList { get; set; } = new Dictionary<string, ServiceItem>();
        public Dictionary<string, DriverItem> driverList { get; set; } = new Dictionary<string, DriverItem>();
        public List<UserAccountList> userAccountList { get; set; } = new List<UserAccountList>();
        public UserAccessControlInformation uacInformation { get; set; } = new UserAccessControlInformation();
        public WindowsOSInformation windowsOSInformation { get; set; } = new WindowsOSInformation();
        /// <summary>
        /// The three security-product lists share one type and differ only by key.
        /// </summary>
        public List<SecurityProductInformation> firewallProductList { get; set; } = new List<SecurityProductInformation>();
        public List<SecurityProductInformation> antiMalwareProductList { get; set; } = new List<SecurityProductInformation>();
        public List<SecurityProductInformation> antiVirusProductList { get; set; } = new List<SecurityProductInformation>();
        /// <summary>
        /// installedFileList and installedMBPrivacyFileList share SecurityFileformation, and each
        /// entry keeps its own file dictionary.
        /// </summary>
        public List<SecurityFileformation> installedFileList { get; set; } = new List<SecurityFileformation>();
        public ServiceConfig serviceConfigSettings { get; set; } = new ServiceConfig();
        public List<SecurityFileformation> installedMBPrivacyFileList { get; set; } = new List<SecurityFileformation>();
        public Computer computerSystem { get; set; } = new Computer();
        public List<StartupInfo> startupList { get; set; } = new List<StartupInfo>();
        public UpdateInformation updateInformation { get; set; } = new UpdateInformation();
        public List<CompabilityEntry> compatibilityFileList { get; set; } = new List<CompabilityEntry>();
        public ConfiguredExclusion configuredExclusion { get; set; } = new ConfiguredExclusion();
        public RtpProtectionConfig rtpProtectionConfig { get; set; } = new RtpProtectionConfig();
        /// <summary>
        /// Serialized under schedulerParam, the property name, not under SchedulerConfig.
        /// </summary>
        public SchedulerConfig schedulerParam { get; set; } = new SchedulerConfig();
        public List<QuarantineItem> quarantineItemList { get; set; } = new List<QuarantineItem>();
        public NotificationSettings notificationSettings { get; set; } = new NotificationSettings();
        /// <summary>
        /// Like contextMenuList, this holds bare strings, serialized as a JSON array of strings.
        /// </summary>
        public List<string> hostsBlockedList { get; set; } = new List<string>();
        public LastAccessTime lastAccessTime { get; set; } = new LastAccessTime();
        public LastLicensingError lastLicensingError { get; set; } = new LastLicensingError();
        public KeystoneFailureCount keystoneFailureCount { get; set; } = new KeystoneFailureCount();
        public ProxyServerSettings proxyServerSettings { get; set; } = new ProxyServerSettings();
        public UserAccessRight userAccessRight { get; set; } = new UserAccessRight();
        public DisplayLanguage displayLanguage { get; set; } = new DisplayLanguage();
        public AutoStartService autoStartService { get; set; } = new AutoStartService();
        public SelfProtectionEarlyStart selfProtectionEarlyStart { get; set; } = new SelfProtectionEarlyStart();
        public SelfProtectionDriverState selfProtectionDriverState { get; set; } = new SelfProtectionDriverState();
        public TryUsage tryUsage { get; set; } = new TryUsage();
        public ContextMenuSetting contextMenuSetting { get; set; } = new ContextMenuSetting();
        public DataCollectionSetting dataCollectionSetting { get; set; } = new DataCollectionSetting();
        public List<string> contextMenuList { get; set; } = new List<string>();
        public List<ShellExtBlockItem> shellExtBlockList { get; set; } = new List<ShellExtBlockItem>();
        public List<NetworkAdapter> networkAdapterList { get; set; } = new List<NetworkAdapter>();
        public List<PendingReboot> pendingRebootList { get; set; } = new List<PendingReboot>();
        public List<PendingOperations> pendingOperationsList { get; set; } = new List<PendingOperations>();
        public CodePage codePage { get; set; } = new CodePage();
        public DisplaySettings displaySettings { get; set; } = new DisplaySettings();
        public List<StartupInfo> disabledStartupList { get; set; } = new List<StartupInfo>();
        /// <summary>
        /// programDataFileList and mbprivacyProgramDataFileList share one type, each a folder plus
        /// its files keyed by file name.
        /// </summary>
        public ProgramDataFileInformation programDataFileList { get; set; } = new ProgramDataFileInformation();
        public ProgramDataFileInformation mbprivacyProgramDataFileList { get; set; } = new ProgramDataFileInformation();
        public CommonStartUpInformation commonStartUpInfo { get; set; } = new CommonStartUpInformation();
        public List<InstalledApplication> installedApplicationList { get; set; } = new List<InstalledApplication>();
        /// <summary>
        /// Keyed by dependency name, like serviceList and driverList.
        /// </summary>
        public Dictionary<string, DependencyItem> dependencyList { get; set; } = new Dictionary<string, DependencyItem>();
        public List<PartitionInformation> partitionInformationList { get; set; } = new List<PartitionInformation>();
        /// <summary>
        /// The JSON key is reportCount, not the type name BlockReport.
        /// </summary>
        public BlockReport reportCount { get; set; } = new BlockReport();
        public BrowserInfo browserInfo { get; set; } = new BrowserInfo();
        public MemoryDumpFileInfo memoryDumpFileInfo { get; set; } = new MemoryDumpFileInfo();
        /// <summary>
        /// wfpFilters keeps its abbreviated name as the JSON key; its object is created empty, like
        /// the other sections.
        /// </summary>
        public WindowsFilteringPlatform wfpFilters { get; set; } = new WindowsFilteringPlatform();
    }
}
