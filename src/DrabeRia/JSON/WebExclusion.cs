namespace DrabeRia.JSON
{
    using System.Collections.Generic;

    /// <summary>
    ///     The web protection's state and exclusions.
    /// </summary>
    public class WebExclusion
    {
        public string ProtectionState { get; set; }
        public List<WebExclusionItem> WebExclusionList { get; set; } = new List<WebExclusionItem>();
    }
}
