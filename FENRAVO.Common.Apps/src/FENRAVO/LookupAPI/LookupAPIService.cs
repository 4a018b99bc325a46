/*
 * Dictionary lookup client: a GET lists the supported pairs, and a POST of Source, Target and Term
 * returns the matches.
 */
using System.Threading;
using System.Threading.Tasks;
using FENRAVO.Common.APIService;
using FENRAVO.Common.Apps;
using FENRAVO.LookupAPI.Data;

namespace FENRAVO.LookupAPI
{
    public class LookupAPIService : APIServiceBase
    {
        public LookupAPIService(ServerSettings serverSettings) : base(serverSettings)
        {
        }

        /// <summary>
        /// Passes CancellationToken.None, so this request cannot be cancelled.
        /// </summary>
        public Task<LanguagePair[]> SupportedLanguagesAsync()
        {
            return GetAsync<LanguagePair[]>("api/lookup/languages", CancellationToken.None);
        }

        public Task<LookupMatch[]> LookupAsync(string source, string target, string term, CancellationToken ct)
        {
            return PostAsync<LookupMatch[]>("api/lookup", new { Source = source, Target = target, Term = term }, ct);
        }
    }
}
