namespace DrabeRia.JSON
{
    using System.Collections.Generic;

    /// <summary>
    ///     The compatibility settings at one registry location.
    /// </summary>
    public class CompabilityEntry
    {
        public string Location { get; set; }
        public List<CompabilityItem> EntryList { get; set; } = new List<CompabilityItem>();
    }
}
