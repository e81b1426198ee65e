namespace DrabeRia.JSON
{
    using System.Collections.Generic;

    /// <summary>
    ///     An installed product and its files, keyed by file name.
    /// </summary>
    public class SecurityFileformation
    {
        public string InstalledFolder { get; set; }
        public string DisplayName { get; set; }
        public string InstallationDate { get; set; }
        public Dictionary<string, FileInformation> FileList { get; set; } = new Dictionary<string, FileInformation>();
    }
}
