namespace DrabeRia.JSON
{
    /// <summary>
    ///     The state of the product's trial.
    /// </summary>
    public class TryUsage
    {
        public string TryState { get; set; }
    }
}
