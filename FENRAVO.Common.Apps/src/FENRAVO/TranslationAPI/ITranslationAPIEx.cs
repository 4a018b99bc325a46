/*
 * Callers give no language pair here. The read-only properties expose what is known of the server:
 * a request body limit in KB, its file formats, and whether it runs file jobs asynchronously. Text
 * goes in alone or as an array. The Ex variants return TranslationResponse objects, which also
 * carry the detected language. File translation can report AsyncFileTranslationProgression while
 * it runs.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FENRAVO.TranslationAPI.Data;
using FENRAVO.TranslationAPI.Multipart;

namespace FENRAVO.TranslationAPI
{
    /// <summary>
    /// Translation with the application's current TranslationOptions.
    /// </summary>
    public interface ITranslationAPIEx
    {
        bool CanTranslate { get; }

        TranslationOptions TranslationOptions { get; }

        int? RequestMaxRawBodyLengthInKB { get; }

        TranslationFormatCapability[] ServiceTranslationFormatCapabilities { get; }

        bool? CanTranslateFileAsync { get; }

        Task<TranslationFormatCapability[]> GetSupportedFormatsAsync(CancellationToken ct);

        /// <summary>
        /// With ProfilesSort.ByName, TranslationAPIService.GetPropertiesAsync orders each pair's
        /// profiles by name.
        /// </summary>
        Task<LanguagePairWithProfiles[]> GetPropertiesAsync(CancellationToken ct, ProfilesSort sortProfiles);

        Task<string> TranslateAsync(string textSource, CancellationToken token, string format = null);

        Task<string[]> TranslateAsync(string[] textSource, CancellationToken token, string format = null);

        Task<TranslationResponse> TranslateExAsync(string textSource, CancellationToken token, string format = null);

        Task<TranslationResponse[]> TranslateExAsync(string[] textSource, CancellationToken token, string format = null);

        Task<string> SendFeedbackAsync(TranslationFeedback feedback, CancellationToken token = default(CancellationToken));

        Task<TranslationWithHtmlAnnotatedResult> TranslateWithHtmlAnnotationsAsync(string sourceText, CancellationToken ct);

        /// <summary>
        /// statusRefreshPeriodicity and progressionMonitor match the parameters of
        /// TranslationAPIServiceEx.TranslateFileAsyncroniouslyAsync, where the period is in
        /// milliseconds.
        /// </summary>
        Task<FileTranslationResult> TranslateFileAsync(Stream inputStream, string format, CancellationToken ct,
            bool shouldBeAsync = false, IProgress<AsyncFileTranslationProgression> progressionMonitor = null,
            int statusRefreshPeriodicity = 1000, string[] options = null);
    }
}
