using System.Linq;
using FENRAVO.TranslationAPI.Data;

namespace FENRAVO.TranslationAPI
{
    public static class LanguagePairExtensions
    {
        /// <summary>
        /// The pair translating source into target; a source of "auto" matches any pair with that
        /// target. Null when none does.
        /// </summary>
        public static LanguagePairWithProfiles GetCompatiblePair(this LanguagePairWithProfiles[] pairs, string source,
            string target)
        {
            return pairs.FirstOrDefault(pair => (source == "auto" || pair.Source == source) && pair.Target == target);
        }
    }
}
