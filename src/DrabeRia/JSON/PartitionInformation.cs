/*
 * One partition's details; FreeSpacePercentage is an int while Size is a string, so the report
 * passes Size through without any unit conversion.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     A disk partition.
    /// </summary>
    public class PartitionInformation
    {
        public string DriveLetter { get; set; }
        public string DriveType { get; set; }
        public string FileSystem { get; set; }
        public int FreeSpacePercentage { get; set; }
        public bool IsSystemPartition { get; set; }
        public string PhysicalDisk { get; set; }
        public string Size { get; set; }
    }
}
