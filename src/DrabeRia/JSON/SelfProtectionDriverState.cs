namespace DrabeRia.JSON
{
    /// <summary>
    ///     The self-protection driver's state.
    /// </summary>
    public class SelfProtectionDriverState
    {
        public string DriverState { get; set; }
    }
}
