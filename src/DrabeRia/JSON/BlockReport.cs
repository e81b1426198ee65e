/*
 * Detection counts per protection, serialized under SystemInformationBlock's reportCount property;
 * an uncollected count serializes as 0, the same as no detections.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     The detections of each protection.
    /// </summary>
    public class BlockReport
    {
        public int AeDetections { get; set; }
        public int ArwDetections { get; set; }
        public int MwacDetections { get; set; }
        public int RtpDetections { get; set; }
        public int ScanDetections { get; set; }
    }
}
