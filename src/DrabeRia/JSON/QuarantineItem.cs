/*
 * One quarantined threat as plain strings; CleanTime is a string, not a DateTime, so it is sent
 * without reformatting.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     A quarantined threat.
    /// </summary>
    public class QuarantineItem
    {
        public string ThreatName { get; set; }
        public string CleanTime { get; set; }
        public string ObjectType { get; set; }
        public string ObjectPath { get; set; }
    }
}
