/*
 * Pairs a category name with its filters; the constructor keeps the list reference it is given, so
 * later changes to that list show through Items.
 */
namespace DrabeRia.JSON
{
    using System.Collections.Generic;

    /// <summary>
    ///     A category of Windows Filtering Platform filters.
    /// </summary>
    public class WindowsFilteringPlatformCategory
    {
        public WindowsFilteringPlatformCategory(string name, List<WindowsFilteringPlatformItem> items)
        {
            this.Name = name;
            this.Items = items;
        }

        public string Name { get; set; }
        public List<WindowsFilteringPlatformItem> Items { get; set; }
    }
}
