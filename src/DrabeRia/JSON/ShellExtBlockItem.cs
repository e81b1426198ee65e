namespace DrabeRia.JSON
{
    /// <summary>
    ///     A blocked shell extension.
    /// </summary>
    public class ShellExtBlockItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
