namespace DrabeRia.JSON
{
    /// <summary>
    ///     The product's display language.
    /// </summary>
    public class DisplayLanguage
    {
        public int LanguageId { get; set; }
        public string LanguageName { get; set; }
    }
}
