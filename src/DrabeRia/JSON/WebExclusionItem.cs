namespace DrabeRia.JSON
{
    /// <summary>
    ///     An address excluded from web protection.
    /// </summary>
    public class WebExclusionItem
    {
        public string Type { get; set; }
        public string Id { get; set; }
        public string Address { get; set; }
    }
}
