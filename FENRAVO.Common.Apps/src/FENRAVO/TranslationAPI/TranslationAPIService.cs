/*
 * GetPropertiesAsync makes one GET to api/properties, with two boolean query flags. It stores the
 * returned Version in ServerVersion, overwriting it on each successful call. When ByName is asked
 * for, it sorts each pair's profiles in place before returning the pairs.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FENRAVO.Common.APIService;
using FENRAVO.Common.Apps;
using FENRAVO.TranslationAPI.Data;

namespace FENRAVO.TranslationAPI
{
    public enum ProfilesSort
    {
        NoSort,
        ByName,
    }

    /// <summary>
    /// The server's properties: its version and the language pairs it translates.
    /// </summary>
    public class TranslationAPIService : APIServiceBase
    {
        public TranslationAPIService(ServerSettings serverSettings) : base(serverSettings)
        {
        }

        /// <summary>
        /// Null until GetPropertiesAsync has answered.
        /// </summary>
        public string ServerVersion { get; private set; }

        public async Task<LanguagePairWithProfiles[]> GetPropertiesAsync(CancellationToken ct, ProfilesSort sortProfiles,
            bool withProfiles, bool withPrivateProfiles)
        {
            // Example: withProfiles true and withPrivateProfiles false give
            // api/properties?withProfiles=true&withPrivateProfiles=false. The lowercase words are
            // written out because bool.ToString gives "True".
            var properties = await GetAsync<PropertiesResponse>(
                $"api/properties?withProfiles={(withProfiles ? "true" : "false")}&withPrivateProfiles={(withPrivateProfiles ? "true" : "false")}",
                ct).ConfigureAwait(false);
            ServerVersion = properties.Version;
            if (sortProfiles == ProfilesSort.ByName)
            {
                // Pairs with null Profiles are left as they are. OrderBy is stable and uses the
                // default, culture-sensitive string comparison.
                foreach (var pair in properties.LanguagePairs.Where(pair => pair.Profiles != null))
                    pair.Profiles = pair.Profiles.OrderBy(profile => profile.Name).ToArray();
            }
            return properties.LanguagePairs;
        }

        /// <summary>
        /// Shape of the api/properties answer, read by Json.NET through its public setters.
        /// </summary>
        private class PropertiesResponse
        {
            public string Version { get; set; }
            public LanguagePairWithProfiles[] LanguagePairs { get; set; }
        }
    }
}
