namespace DrabeRia.JSON
{
    /// <summary>
    ///     A reason a reboot is pending.
    /// </summary>
    public class PendingReboot
    {
        public string Name { get; set; }
    }
}
