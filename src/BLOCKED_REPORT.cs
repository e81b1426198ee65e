/*
 * Holds five plain int detection counts, so no marshaling attributes are needed.
 */
namespace DrabeRia.Libs {
    public struct BLOCKED_REPORT {
        public int AeDetections;
        public int ArwDetections;
        public int MwacDetections;
        public int RtpDetections;
        public int ScanDetections;
    }
}
