/*
 * Source and target language of a pair the lookup supports.
 */
namespace FENRAVO.LookupAPI.Data
{
    public class LanguagePair
    {
        public string Source { get; set; }

        public string Target { get; set; }
    }
}
