/*
 * Groups the exclusions of four protections; each is created with the object, so a new report
 * carries all four sections, even when empty.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     The exclusions configured for each protection.
    /// </summary>
    public class ConfiguredExclusion
    {
        public AeExclusion aeExclusion { get; set; } = new AeExclusion();
        public RansomwareExclusion arwExclusion { get; set; } = new RansomwareExclusion();
        public MalwareExclusion malwareExclusion { get; set; } = new MalwareExclusion();
        public WebExclusion mwacExclusion { get; set; } = new WebExclusion();
    }
}
