namespace DrabeRia.JSON
{
    /// <summary>
    ///     A program's compatibility settings.
    /// </summary>
    public class CompabilityItem
    {
        public string Name { get; set; }
        public string Settings { get; set; }
    }
}
