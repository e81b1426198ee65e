namespace DrabeRia.JSON
{
    using System.Collections.Generic;

    /// <summary>
    ///     The Windows Filtering Platform filters, by category.
    /// </summary>
    public class WindowsFilteringPlatform
    {
        public List<WindowsFilteringPlatformCategory> Categories { get; set; } = new List<WindowsFilteringPlatformCategory>();
    }
}
