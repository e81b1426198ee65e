/*
 * Keeps a filter's name and description exactly as passed, nulls included; the public setters let
 * either be replaced later.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     A Windows Filtering Platform filter.
    /// </summary>
    public class WindowsFilteringPlatformItem
    {
        public WindowsFilteringPlatformItem(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }

        public string Name { get; set; }
        public string Description { get; set; }
    }
}
