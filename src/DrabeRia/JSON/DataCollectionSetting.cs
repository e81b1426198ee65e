namespace DrabeRia.JSON
{
    /// <summary>
    ///     Whether usage data collection is on.
    /// </summary>
    public class DataCollectionSetting
    {
        public string State { get; set; }
    }
}
