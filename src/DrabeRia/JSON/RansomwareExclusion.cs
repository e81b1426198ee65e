namespace DrabeRia.JSON
{
    using System.Collections.Generic;

    /// <summary>
    ///     The ransomware protection's state and exclusions.
    /// </summary>
    public class RansomwareExclusion
    {
        public string ProtectionState { get; set; }
        public List<MalwareExclusionItem> RansomwareExclusionList { get; set; } = new List<MalwareExclusionItem>();
    }
}
