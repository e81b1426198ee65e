namespace DrabeRia.JSON
{
    using System.Collections.Generic;

    /// <summary>
    ///     The default browser and each browser's download folder.
    /// </summary>
    public class BrowserInfo
    {
        public string DefaultBrowser { get; set; }
        public List<BrowserInfoItem> BrowserList { get; set; } = new List<BrowserInfoItem>();
    }
}
