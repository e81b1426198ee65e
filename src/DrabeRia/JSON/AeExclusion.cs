namespace DrabeRia.JSON
{
    using System.Collections.Generic;

    /// <summary>
    ///     The exploit protection's state and exclusions.
    /// </summary>
    public class AeExclusion
    {
        public string ProtectionState { get; set; }
        public List<AeExclusionItem> AeExclusionList { get; set; } = new List<AeExclusionItem>();
    }
}
