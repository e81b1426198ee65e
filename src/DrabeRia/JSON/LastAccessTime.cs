namespace DrabeRia.JSON
{
    /// <summary>
    ///     When the licence services were last reached.
    /// </summary>
    public class LastAccessTime
    {
        public string KeyStone { get; set; }
        public string Sirius { get; set; }
    }
}
