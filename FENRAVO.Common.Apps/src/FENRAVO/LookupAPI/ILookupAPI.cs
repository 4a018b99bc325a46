using System.Threading;
using System.Threading.Tasks;
using FENRAVO.LookupAPI.Data;

namespace FENRAVO.LookupAPI
{
    /// <summary>
    /// Dictionary lookup, with the application's current language pair or a given one.
    /// </summary>
    public interface ILookupAPI
    {
        Task<LanguagePair[]> GetSupportedLanguagesAsync();

        Task<LookupMatch[]> LookupAsync(string term, CancellationToken ct);

        Task<LookupMatch[]> LookupAsync(string source, string target, string term, CancellationToken ct);
    }
}
