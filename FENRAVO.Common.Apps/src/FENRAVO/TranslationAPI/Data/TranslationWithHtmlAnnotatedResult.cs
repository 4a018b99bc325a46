namespace FENRAVO.TranslationAPI.Data
{
    /// <summary>
    /// Source and translation as annotated HTML (fenravo_seg / fenravo_token_* spans).
    /// </summary>
    public class TranslationWithHtmlAnnotatedResult
    {
        public string Source { get; set; }

        public string Target { get; set; }

        public LanguageDetection SourceDetectedLanguage { get; set; }
    }
}
