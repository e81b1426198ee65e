/*
 * Declares the managed mirrors of native structures, plus one enum, one callback delegate and one
 * interface, for exchanging data with unmanaged code through P/Invoke. Most structs combine string
 * fields marshalled as pointers to null-terminated UTF-16 text with 4-byte BOOL flags and numeric
 * fields. Several list structs hold a count beside a raw IntPtr whose entries the marshaller does
 * not follow. Field order and packing fix the binary layout, so reordering, inserting or retyping
 * a field shifts every later offset. Structs marked Pack = 1 carry no padding, while the rest use
 * default alignment, which pads pointer-sized fields that follow a 4-byte field in 64-bit
 * processes.
 */
using DrabeRia.JSON;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace DrabeRia.Libs
{
    /// <summary>
    /// With Pack = 1 and these field types, a 64-bit process sees five string pointers (40 bytes),
    /// then the two uints at offsets 40 and 44, then six more pointers, for 96 bytes in all; with
    /// 4-byte pointers in a 32-bit process the size is 52.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct Windows_OS_INFORMATION
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Caption;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string OSArchitecture;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string BuildNumber;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string SerialNumber;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Version;

        /// <summary>
        /// The two uints sit between the string groups, so moving them changes the offsets of the
        /// six strings after them.
        /// </summary>
        public uint ServicePackMajorVersion;
        public uint ServicePackMinorVersion;

        /// <summary>
        /// Date and time values arrive as text rather than DateTime, so any parsing, and the format
        /// it assumes, is left to the reader.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string LocalDateTime;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string LastBootUpTime;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string UpTime;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Manufacturer;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Model;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Hibernation;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string FastStartup;
    }

    /// <summary>
    /// Four string pointers and nothing else make this struct exactly four pointers wide, 32 bytes
    /// in a 64-bit process, which is the stride between items in an array of them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct QUARANTINE_ITEM
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ThreatName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string CleanTime;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ObjectPath;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ObjectType;
    };

    /// <summary>
    /// Without an explicit StructLayout, C# uses sequential layout with default packing: in a
    /// 64-bit process the int sits at offset 0, four padding bytes follow, and the pointer starts
    /// at 8, for a size of 16.
    /// </summary>
    public struct QUARANTINE_LIST
    {
        public int NumOfEntry;

        /// <summary>
        /// The marshaller copies an IntPtr as a bare address and never reads what lies behind it,
        /// so entries must be walked by hand, for example with Marshal.PtrToStructure at i times
        /// the entry size for i from 0 to NumOfEntry minus one.
        /// </summary>
        public IntPtr pQuarantineItemEntries;
    };

    /// <summary>
    /// Each UnmanagedType.Bool field is a 4-byte Win32 BOOL in which any nonzero value reads as
    /// true; with Pack = 1 the size is three pointers plus five BOOLs, 24 + 20 = 44 bytes in a
    /// 64-bit process and 32 in a 32-bit one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct RTP_PROTECTION_CONFIG
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ProtectionState;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string PumHandling;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string PupHandling;

        [MarshalAs(UnmanagedType.Bool)]
        public bool AutoClean;

        [MarshalAs(UnmanagedType.Bool)]
        public bool EnableShuriken;

        [MarshalAs(UnmanagedType.Bool)]
        public bool DisableIG;

        [MarshalAs(UnmanagedType.Bool)]
        public bool EnableDDSIG;

        [MarshalAs(UnmanagedType.Bool)]
        public bool AutoGameModeSwitching;
    };

    /// <summary>
    /// This struct uses default alignment: three string pointers (24 bytes) and thirteen 4-byte
    /// BOOLs (52 bytes) give 76, which rounds up to 80 in a 64-bit process so that array elements
    /// stay 8-byte aligned.
    /// </summary>
    public struct SCAN_PARAMS
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string PumHandling;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string PupHandling;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Type;

        [MarshalAs(UnmanagedType.Bool)]
        public bool AutoClean;

        [MarshalAs(UnmanagedType.Bool)]
        public bool AutoRestart;

        [MarshalAs(UnmanagedType.Bool)]
        public bool CheckForUpdates;

        [MarshalAs(UnmanagedType.Bool)]
        public bool ScanArchives;

        [MarshalAs(UnmanagedType.Bool)]
        public bool ScanRootkit;

        [MarshalAs(UnmanagedType.Bool)]
        public bool ScanExtra;

        [MarshalAs(UnmanagedType.Bool)]
        public bool ScanMemory;

        [MarshalAs(UnmanagedType.Bool)]
        public bool ScanRegistry;

        [MarshalAs(UnmanagedType.Bool)]
        public bool ScanStartup;

        [MarshalAs(UnmanagedType.Bool)]
        public bool EnableShuriken;

        [MarshalAs(UnmanagedType.Bool)]
        public bool DisableIG;

        [MarshalAs(UnmanagedType.Bool)]
        public bool EnableDDSIG;

        [MarshalAs(UnmanagedType.Bool)]
        public bool EnableAME;
    };

    public struct SCHEDULED_SCAN
    {
        /// <summary>
        /// ScanSettings is a raw address, not an embedded struct, so the data it points to has to
        /// be read separately and is not copied along with this struct.
        /// </summary>
        public IntPtr ScanSettings;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string LastTriggeredTime;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string OriginalTriggeredTime;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Frequency;

        /// <summary>
        /// Recurrence is unsigned and RecoveryPeriod is signed; both are 4 bytes, so together with
        /// the two BOOLs they form a 16-byte tail after the four pointers.
        /// </summary>
        public uint Recurrence;

        public int RecoveryPeriod;

        [MarshalAs(UnmanagedType.Bool)]
        public bool RecoveryEnabled;

        [MarshalAs(UnmanagedType.Bool)]
        public bool RequireIdle;
    };

    public struct SCHEDULED_SCAN_LIST
    {
        public uint EntryCount;

        public IntPtr Scans;
    };

    /// <summary>
    /// Default alignment adds padding here: in a 64-bit process the two pointers fill bytes 0 to
    /// 15, the BOOL and two uints fill 16 to 27, four padding bytes push ScanPriority to 32, and
    /// the last three 4-byte fields end at 52, which rounds up to 56.
    /// </summary>
    public struct SCHEDULER_CONFIG
    {
        public IntPtr GlobalScanSettings;

        public IntPtr ScheduledScans;

        [MarshalAs(UnmanagedType.Bool)]
        public bool SwissArmyEarlyBootStart;

        public uint TotalScannedItems;

        public uint TotalThreatsDetected;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ScanPriority;

        /// <summary>
        /// LastScanTime is a 32-bit unsigned number, unlike the string time fields elsewhere in
        /// this file, and nothing here fixes its unit.
        /// </summary>
        public uint LastScanTime;

        [MarshalAs(UnmanagedType.Bool)]
        public bool IsScanRecent;

        public uint TotalScans;
    };

    public struct SECURITY_FILE_LIST
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string DisplayName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string InstallDate;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string InstalledFolder;

        /// <summary>
        /// In a 64-bit process the three strings fill bytes 0 to 23, FileCount sits at 24, padding
        /// puts pFileInfo at 32, and the struct is 40 bytes.
        /// </summary>
        public int FileCount;
        public IntPtr pFileInfo;
    };

    public struct SECURITY_PRODUCT_LIST
    {
        public int ProductCount;

        public IntPtr pItemEntries;
    };

    public struct SECURITY_SOFTWARE_ITEM
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string DisplayName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string RealProtectionStatus;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ProductUpToDate;
    };

    public struct SELF_PROTECTION_DRIVER
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string DriverState;
    };

    public struct SELF_PROTECTION_EARLY_START
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string State;
    };

    public struct SERVICE_CONFIG_SETTINGS
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string AffiliateId;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string AffiliateName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string DataPath;

        /// <summary>
        /// DelayInterval and the BOOL after it share one 8-byte slot, while LogFileBackups and
        /// LogFileSize are each followed by four padding bytes before the next pointer in a 64-bit
        /// process.
        /// </summary>
        public int DelayInterval;

        [MarshalAs(UnmanagedType.Bool)]
        public bool DelayStart;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string InstallPath;

        public int LogFileBackups;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string LogFilePath;

        public int LogFileSize;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string MaxLogLevel;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ProductBuild;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ProductCode;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ProductVersion;
    };

    public struct SERVICE_ITEM
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string State;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string PathName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Version;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string InstallationDate;

        /// <summary>
        /// MD5Hash and FileSize arrive as text, so a numeric comparison or byte-level use of either
        /// needs explicit parsing first.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string MD5Hash;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string FileSize;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ServiceType;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string StartMode;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string LaunchProtected;

        [MarshalAs(UnmanagedType.Bool)]
        public bool AcceptPause;

        [MarshalAs(UnmanagedType.Bool)]
        public bool AcceptStop;

        [MarshalAs(UnmanagedType.Bool)]
        public bool ServiceExists;

        /// <summary>
        /// ExitCode is unsigned, so native values above int.MaxValue stay positive here instead of
        /// wrapping to negative.
        /// </summary>
        public UInt32 ExitCode;
    };

    public struct SHELLEXT_BLOCKED_LIST
    {
        public int EntryCount;

        public IntPtr BlockedEntry;
    };

    public struct STARTUP_APP_LIST
    {
        public int NumOfEntry;

        public IntPtr pStartUpEntries;
    };

    /// <summary>
    /// Seven string pointers keep every field pointer-aligned, making the struct 56 bytes in a
    /// 64-bit process and 28 in a 32-bit one.
    /// </summary>
    public struct STARTUP_INFORMATION
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Command;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Location;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string InstallationDate;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string FileSize;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Version;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string MD5Hash;
    };

    public struct START_DOWNLOAD_PARAMS
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string FileName;

        /// <summary>
        /// FileSize and Range are 32-bit signed ints, so neither can hold a value above
        /// 2,147,483,647.
        /// </summary>
        public int FileSize;

        public int Range;
    };

    /// <summary>
    /// The members take the default values APPCLOSE = 0 and APPLAUNCH = 1, so their order decides
    /// the number each one carries; each also has a Text attribute string.
    /// </summary>
    public enum TRIGGER_TYPE
    {
        [Text("appClose")]
        APPCLOSE,

        [Text("appLaunch")]
        APPLAUNCH,
    };

    public struct TRY_USAGE
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string TryState;
    };

    /// <summary>
    /// ConsentPromptBehaviorAdmin marshals as a single byte, and Pack = 1 adds no padding after it,
    /// so the struct is one pointer plus one byte, 9 bytes in a 64-bit process.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct UAC_SETTINGS
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string UACEnable;

        [MarshalAs(UnmanagedType.I1)]
        public Byte ConsentPromptBehaviorAdmin;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct UPDATE_INFORMATION
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string InstallerVersion;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string ControllerVersion;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string DbVersion;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string DbclsPkgVersion;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string WacIntegration;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string MachineId;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string InstallationToken;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string LicenseState;

        /// <summary>
        /// With Pack = 1, AutoUpdateInterval follows eight string pointers, at offset 64 in a
        /// 64-bit process; the three BOOLs then place PendingInstallerPath at 80, for a size of 88.
        /// </summary>
        public uint AutoUpdateInterval;

        [MarshalAs(UnmanagedType.Bool)]
        public bool EnableAutoUpdateDbcls;

        [MarshalAs(UnmanagedType.Bool)]
        public bool EnableAutoUupdateSdkctlr;

        [MarshalAs(UnmanagedType.Bool)]
        public bool BetaOptIn;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string PendingInstallerPath;
    };

    public struct USER_ACCESS
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string LimitUserAccess;
    };

    public struct USER_ACCOUNT
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string UserName;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string AccountType;
    };

    public struct USER_ACCOUNT_LIST
    {
        public uint NumOfUserAccounts;

        public IntPtr pAccountEntry;
    };

    /// <summary>
    /// The attribute lets an instance be passed to native code as a stdcall function pointer. The
    /// managed delegate must stay referenced for as long as native code may call it, because once
    /// it is collected the native side is left with a dangling pointer. pParams is untyped, so its
    /// contents must be read by hand.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void VPN_INSTALLATION_CALLBACK(
        INSTALLATION_MSG msg,
        IntPtr pParams);

    public struct WFP_CATEGORY
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        public int EntryCount;

        public IntPtr pWfpItemList;
    };

    public struct WFP_ITEM
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Description;
    };

    public struct WFP_LIST
    {
        public int EntryCount;

        public IntPtr pWfpCategories;
    };

    public struct WINDOWS_SERVICE_LIST
    {
        public uint NumOfServices;

        public IntPtr pServiceEntry;
    };

    /// <summary>
    /// Each implementer picks T and returns its gathered records as one List&lt;T&gt;; the
    /// interface sets no rule for null or empty results.
    /// </summary>
    public interface WMI_Client_API<T>
    {
        List<T> GetManagementInformation();
    };

    /// <summary>
    /// This mirrors the Win32 level-100 workstation record. With CharSet.Unicode the two String
    /// fields marshal as pointers to UTF-16 text, and Marshal.PtrToStructure copies them into
    /// managed strings, so the native buffer can be released after the copy.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WKSTA_INFO_100
    {
        public int platform_id;
        public String computer_name;
        public String lan_group;
        public int ver_major;
        public int ver_minor;
    };

    /// <summary>
    /// A single string pointer makes the struct exactly pointer-sized, so an array of these lines
    /// up with a native array of wide-string pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct STRING_ENTRY
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string item;
    };

    /// <summary>
    /// This matches the Win32 SYSTEM_INFO layout, in which the first two ushorts share space with a
    /// DWORD union member. dwActiveProcessorMask is pointer-sized there, so UIntPtr keeps it 4
    /// bytes wide in 32-bit processes and 8 in 64-bit ones, giving totals of 36 and 48 bytes.
    /// </summary>
    public struct SYSTEM_INFO
    {
        public ushort wProcessorArchitecture;
        public ushort wReserved;
        public uint dwPageSize;
        public IntPtr lpMinimumApplicationAddress;
        public IntPtr lpMaximumApplicationAddress;
        public UIntPtr dwActiveProcessorMask;
        public uint dwNumberOfProcessors;
        public uint dwProcessorType;
        public uint dwAllocationGranularity;
        public ushort wProcessorLevel;
        public ushort wProcessorRevision;
    }
}
