/*
 * Adds the translation calls to TranslationAPIService; each one is a single JSON request through
 * APIServiceBase. The single-text and plain-string forms funnel into the array form of
 * TranslateExAsync, so all text translation is one POST to api/translate. File translation first
 * reads the input stream into memory and sends its bytes inside the JSON body. The job variant
 * posts the same body, polls the job's status until it is done, then downloads the result.
 * GetSupportedFormatsAsync is the only place that sets CanTranslateFileAsync.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FENRAVO.Common.Apps;
using FENRAVO.TranslationAPI.Data;
using FENRAVO.TranslationAPI.Multipart;

namespace FENRAVO.TranslationAPI
{
    /// <summary>
    /// Text, annotated HTML and file translation, language detection and feedback.
    /// </summary>
    public class TranslationAPIServiceEx : TranslationAPIService
    {
        public TranslationAPIServiceEx(ServerSettings serverSettings) : base(serverSettings)
        {
        }

        /// <summary>
        /// Null until GetSupportedFormatsAsync has answered.
        /// </summary>
        public bool? CanTranslateFileAsync { get; private set; }

        public async Task<TranslationFormatCapability[]> GetSupportedFormatsAsync(CancellationToken ct)
        {
            var formats = await GetAsync<FormatsResponse>("api/formats", ct).ConfigureAwait(false);
            // Overwritten on each call; a server that leaves the field out sets it back to null.
            CanTranslateFileAsync = formats.CanTranslateFileAsync;
            return formats.Formats;
        }

        public async Task<string> TranslateAsync(TranslationOptions translationOptions, string text, CancellationToken ct,
            string format = null)
        {
            return (await TranslateExAsync(translationOptions, text, ct, format).ConfigureAwait(false)).Text;
        }

        /// <summary>
        /// Result i is the Text of response i, in the order the server answers.
        /// </summary>
        public async Task<string[]> TranslateAsync(TranslationOptions translationOptions, string[] texts,
            CancellationToken ct, string format = null)
        {
            var responses = await TranslateExAsync(translationOptions, texts, ct, format).ConfigureAwait(false);
            return responses.Select(response => response.Text).ToArray();
        }

        public async Task<TranslationResponse> TranslateExAsync(TranslationOptions translationOptions, string text,
            CancellationToken ct, string format = null)
        {
            // Takes the only entry of the one-element request; an empty answer array makes this
            // indexing throw.
            return (await TranslateExAsync(translationOptions, new[] { text }, ct, format).ConfigureAwait(false))[0];
        }

        public async Task<TranslationResponse[]> TranslateExAsync(TranslationOptions translationOptions, string[] texts,
            CancellationToken ct, string format = null)
        {
            // Property names of this anonymous object become the JSON names. A null format is sent
            // as JSON null, because Json.NET's defaults include null values.
            var response = await PostAsync<TranslationsResponse>("api/translate", new
            {
                Source = translationOptions.SourceLanguage,
                Target = translationOptions.TargetLanguage,
                translationOptions.ProfileId,
                Format = format,
                Texts = texts,
            }, ct).ConfigureAwait(false);
            return response.Translations;
        }

        public Task<TranslationWithHtmlAnnotatedResult> TranslateWithHtmlAnnotationsAsync(
            TranslationOptions translationOptions, string sourceText, CancellationToken ct)
        {
            // Sends a single Text and no Format, unlike api/translate.
            return PostAsync<TranslationWithHtmlAnnotatedResult>("api/translate/html", new
            {
                Source = translationOptions.SourceLanguage,
                Target = translationOptions.TargetLanguage,
                translationOptions.ProfileId,
                Text = sourceText,
            }, ct);
        }

        /// <summary>
        /// "" when the server recognises no language.
        /// </summary>
        public async Task<string> LanguageDetectAsync(string text, CancellationToken ct)
        {
            var detection = await PostAsync<LanguageDetection>("api/detect", new { Text = text }, ct).ConfigureAwait(false);
            return detection.DetectedLanguage;
        }

        /// <summary>
        /// Returns the id the server gave the feedback, and raises its FeedbackSendt.
        /// </summary>
        public async Task<string> SendfeedbackAsync(TranslationFeedback feedback, CancellationToken ct)
        {
            // With null TranslationOptions, Source, Target and ProfileId go out as null. The enums
            // are sent as their names, e.g. "Acceptable", rather than Json.NET's default numbers.
            var response = await PostAsync<FeedbackResponse>("api/feedback", new
            {
                Source = feedback.TranslationOptions?.SourceLanguage,
                Target = feedback.TranslationOptions?.TargetLanguage,
                ProfileId = feedback.TranslationOptions?.ProfileId,
                feedback.SourceText,
                feedback.TargetText,
                feedback.SuggestedTranslation,
                feedback.Comment,
                TranslationRating = feedback.TranslationRating.ToString(),
                ProblemSeverity = feedback.ProblemSeverity.ToString(),
            }, ct).ConfigureAwait(false);
            // Reached only after the POST succeeded, so a thrown APIException or a cancellation
            // never raises the event. After ConfigureAwait(false), the handlers may run on a
            // thread-pool thread.
            feedback.RaiseFeedbackSendt();
            return response.Id;
        }

        public async Task<FileTranslationResult> TranslateFileAsync(TranslationOptions translationOptions, Stream input,
            string format, CancellationToken ct, string[] options)
        {
            // The whole input is read into memory before anything is posted.
            var request = await CreateFileRequestAsync(translationOptions, input, format, ct, options).ConfigureAwait(false);
            return await PostAsync<FileTranslationResult>("api/file/translate", request, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a translation job, reports its progression every statusRefreshPeriodicity ms
        /// until it is done, then downloads the result.
        /// </summary>
        public async Task<FileTranslationResult> TranslateFileAsyncroniouslyAsync(TranslationOptions translationOptions,
            Stream input, string format, CancellationToken ct, IProgress<AsyncFileTranslationProgression> progress,
            int statusRefreshPeriodicity, string[] options)
        {
            var request = await CreateFileRequestAsync(translationOptions, input, format, ct, options).ConfigureAwait(false);
            var job = await PostAsync<JobResponse>("api/file/jobs", request, ct).ConfigureAwait(false);
            while (true)
            {
                var progression = await GetAsync<AsyncFileTranslationProgression>($"api/file/jobs/{job.JobId}", ct)
                    .ConfigureAwait(false);
                // Every poll is reported, including the final one with Done set.
                progress?.Report(progression);
                if (progression.Done)
                    break;
                // Cancellation makes Task.Delay throw. A period of 0 polls again without waiting.
                // For example, with 1000 ms, a job done after about 3.5 s is polled about five
                // times.
                await Task.Delay(statusRefreshPeriodicity, ct).ConfigureAwait(false);
            }
            // The result is fetched only once a status has reported Done.
            return await GetAsync<FileTranslationResult>($"api/file/jobs/{job.JobId}/result", ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies from the stream's current position to its end; the stream is neither rewound nor
        /// disposed here. Json.NET writes the byte[] Content as a base64 string.
        /// </summary>
        private static async Task<object> CreateFileRequestAsync(TranslationOptions translationOptions, Stream input,
            string format, CancellationToken ct, string[] options)
        {
            var content = new MemoryStream();
            await FENRAVO.Common.StreamExtensions.CopyToAsync(input, content, ct).ConfigureAwait(false);
            return new
            {
                Source = translationOptions.SourceLanguage,
                Target = translationOptions.TargetLanguage,
                translationOptions.ProfileId,
                Format = format,
                Options = options,
                Content = content.ToArray(),
            };
        }

        /// <summary>
        /// Answer shapes of the formats, translate, feedback and job routes, used only inside this
        /// class.
        /// </summary>
        private class FormatsResponse
        {
            public bool? CanTranslateFileAsync { get; set; }
            public TranslationFormatCapability[] Formats { get; set; }
        }

        private class TranslationsResponse
        {
            public TranslationResponse[] Translations { get; set; }
        }

        private class FeedbackResponse
        {
            public string Id { get; set; }
        }

        private class JobResponse
        {
            public string JobId { get; set; }
        }
    }
}
