namespace DrabeRia.JSON
{
    /// <summary>
    ///     An installed application.
    /// </summary>
    public class InstalledApplication
    {
        public string DisplayName { get; set; }
        public string DisplayVersion { get; set; }
    }
}
