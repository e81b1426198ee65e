namespace DrabeRia.JSON
{
    /// <summary>
    ///     A minidump file.
    /// </summary>
    public class MinidumpFile
    {
        public string FileName { get; set; }
        public string CreateTime { get; set; }
    }
}
