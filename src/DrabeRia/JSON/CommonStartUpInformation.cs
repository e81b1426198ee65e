namespace DrabeRia.JSON
{
    /// <summary>
    ///     The common startup folder.
    /// </summary>
    public class CommonStartUpInformation
    {
        public string FolderName { get; set; }
        public bool Exists { get; set; }
    }
}
