namespace DrabeRia.JSON
{
    /// <summary>
    ///     An application excluded from exploit protection.
    /// </summary>
    public class AeExclusionItem
    {
        public string Hash { get; set; }
        public string Id { get; set; }
        public string Path { get; set; }
    }
}
