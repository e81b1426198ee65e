/*
 * Managed copy of the DISPLAY_SETTINGS fields, with the same names and types, for the report.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     The display settings.
    /// </summary>
    public class DisplaySettings
    {
        public string Resolution { get; set; }
        public int DPI { get; set; }
        public string Orientation { get; set; }
        public string Scaling { get; set; }
    }
}
