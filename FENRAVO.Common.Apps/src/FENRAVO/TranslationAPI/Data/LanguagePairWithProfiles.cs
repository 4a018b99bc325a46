/*
 * Translation language pair with its profiles; Profiles can be null.
 */
namespace FENRAVO.TranslationAPI.Data
{
    public class LanguagePairWithProfiles
    {
        public string Source { get; set; }

        public string Target { get; set; }

        public Profile[] Profiles { get; set; }
    }
}
