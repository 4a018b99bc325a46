/*
 * One translated text and the language the server detected.
 */
namespace FENRAVO.TranslationAPI.Data
{
    public class TranslationResponse
    {
        public string Text { get; set; }

        public string DetectedLanguage { get; set; }
    }
}
