namespace DrabeRia.JSON
{
    /// <summary>
    ///     Whether the product's context menu is on.
    /// </summary>
    public class ContextMenuSetting
    {
        public string State { get; set; }
    }
}
