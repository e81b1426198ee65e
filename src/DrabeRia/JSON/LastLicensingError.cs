namespace DrabeRia.JSON
{
    /// <summary>
    ///     The last licensing error.
    /// </summary>
    public class LastLicensingError
    {
        public int count { get; set; }
    }
}
