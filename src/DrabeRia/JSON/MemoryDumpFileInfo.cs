namespace DrabeRia.JSON
{
    using System.Collections.Generic;

    /// <summary>
    ///     The memory dump and the minidumps.
    /// </summary>
    public class MemoryDumpFileInfo
    {
        public string DumpFile { get; set; }
        public string LastModifiedTime { get; set; }
        public List<MinidumpFile> MinidumpFileList { get; set; } = new List<MinidumpFile>();
    }
}
