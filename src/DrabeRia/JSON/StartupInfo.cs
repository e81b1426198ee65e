/*
 * One startup program; the report uses it for both startupList and disabledStartupList, so a
 * change here alters both JSON sections.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     A program started with Windows.
    /// </summary>
    public class StartupInfo
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public string Location { get; set; }
        public string Version { get; set; }
        public string InstallationDate { get; set; }
        public string MD5Hash { get; set; }
        public string FileSize { get; set; }
    }
}
