namespace FENRAVO.TranslationAPI.Data
{
    /// <summary>
    /// DetectedLanguage is "" when nothing was recognised.
    /// </summary>
    public class LanguageDetection
    {
        public string DetectedLanguage { get; set; }
    }
}
