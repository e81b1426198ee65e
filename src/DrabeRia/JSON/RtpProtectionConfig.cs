/*
 * Real-time protection settings: state and handling as strings, switches as booleans; lowercase
 * names like autoClean become the same JSON keys under default Json.NET settings.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     The real-time protection settings.
    /// </summary>
    public class RtpProtectionConfig
    {
        public string ProtectionState { get; set; }
        public string PumHandling { get; set; }
        public string PupHandling { get; set; }
        public bool autoClean { get; set; }
        public bool enableShuriken { get; set; }
        public bool disableIG { get; set; }
        public bool enableDDSIG { get; set; }
        public bool autoGameModeSwitching { get; set; }
    }
}
