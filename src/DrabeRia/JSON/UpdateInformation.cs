/*
 * Plain settable properties, so a serializer or mapping code can fill them one at a time; until
 * set, strings stay null and the numbers and flags stay 0 or false.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     The product's versions, licence and update settings.
    /// </summary>
    public class UpdateInformation
    {
        public string InstallerVersion { get; set; }
        public string ControllerVersion { get; set; }
        public string DbVersion { get; set; }
        public string DbclsPkgVersion { get; set; }
        public string WacIntegration { get; set; }
        public string MachineId { get; set; }
        public string InstallationToken { get; set; }
        public string LicenseState { get; set; }
        /// <summary>
        /// Unsigned, so no negative interval can be stored.
        /// </summary>
        public uint AutoUpdateInterval { get; set; }
        public bool EnableAutoUpdateDbcls { get; set; }
        public bool EnableAutoUpdateSdkctlr { get; set; }
        public bool BetaOptIn { get; set; }
        public string PendingInstallerPath { get; set; }
    }
}
