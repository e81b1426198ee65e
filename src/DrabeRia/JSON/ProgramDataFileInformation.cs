namespace DrabeRia.JSON
{
    using System.Collections.Generic;

    /// <summary>
    ///     A product's data folder and its files, keyed by file name.
    /// </summary>
    public class ProgramDataFileInformation
    {
        public string InstalledFolder { get; set; }
        public Dictionary<string, FileInformation> FileList { get; set; } = new Dictionary<string, FileInformation>();
    }
}
