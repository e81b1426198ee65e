namespace DrabeRia.JSON
{
    /// <summary>
    ///     A file of the product.
    /// </summary>
    public class FileInformation
    {
        public string FileSize { get; set; }
        public string MD5Hash { get; set; }
        public string Version { get; set; }
        public string InstallationDate { get; set; }
    }
}
