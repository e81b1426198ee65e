namespace DrabeRia.JSON
{
    /// <summary>
    ///     A browser's download folder.
    /// </summary>
    public class BrowserInfoItem
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }
}
