namespace DrabeRia.JSON
{
    /// <summary>
    ///     A firewall, anti-malware or anti-virus product registered on the machine.
    /// </summary>
    public class SecurityProductInformation
    {
        public string DisplayName { get; set; }
        public string ProtectionStatus { get; set; }
        public string ProductUpToDate { get; set; }
    }
}
