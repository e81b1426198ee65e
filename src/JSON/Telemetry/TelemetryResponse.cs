namespace DrabeRia.Libs.JSON.Telemetry
{
    /// <summary>
    ///     The metrics service's answer to a record.
    /// </summary>
    public class TelemetryResponse
    {
        public string status { get; set; }
    }
}
