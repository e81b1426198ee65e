namespace DrabeRia.JSON
{
    /// <summary>
    ///     The code pages in use.
    /// </summary>
    public class CodePage
    {
        public string ACP { get; set; }
        public string MACCP { get; set; }
        public string OEMCP { get; set; }
    }
}
