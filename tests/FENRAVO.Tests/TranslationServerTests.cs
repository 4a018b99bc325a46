/*
 * Drives DesktopBehaviorBase against the server that the shared fixture runs. Each test loads a
 * behavior from JSON settings that point at the fixture's URL and initializes it. The tests then
 * cover translation, annotated HTML, file translation, feedback, lookup, parameter testing and a
 * failed connection. Expected strings are what that server answers for these inputs, so changing
 * its data means changing these assertions. Membership in the SettingsFiles collection keeps these
 * tests from running in parallel with the others in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FENRAVO.Common.Apps;
using FENRAVO.TranslationAPI;
using FENRAVO.TranslationAPI.Controls.AnnonatedText;
using FENRAVO.TranslationAPI.Multipart;
using Xunit;

namespace FENRAVO.Tests
{
    /// <summary>
    /// 002's translation and lookup, through DesktopBehaviorBase as an app calls it, against the
    /// stand-in server.
    /// </summary>
    [Collection(SettingsFiles.Collection)]
    public class TranslationServerTests : IClassFixture<TranslationServerFixture>
    {
        private readonly TranslationServerFixture mServer;

        public TranslationServerTests(TranslationServerFixture server)
        {
            mServer = server;
        }

        /// <summary>
        /// Adds each report to the list on the calling thread, with no posting through a
        /// synchronization context as Progress&lt;T&gt; does, so the list can be checked right
        /// after the awaited call.
        /// </summary>
        private class Recorder<T> : IProgress<T>
        {
            public readonly List<T> Reports = new List<T>();
            public void Report(T value) => Reports.Add(value);
        }

        /// <summary>
        /// Doubled braces are literal braces in the interpolated strings; with the defaults the
        /// JSON names one server at the fixture URL, makes it the default, and sets options en to
        /// fr. StatusChanged is hooked before InitializeAsync so the status raised during
        /// initialization is caught; if none is raised, status stays null and the assertion throws.
        /// </summary>
        private async Task<DesktopBehaviorBase<CommonSettings>> StartAsync(string source = "en", string target = "fr")
        {
            var behavior = SettingsFiles.LoadBehavior(
                $"{{\"Servers\":{{\"Stand-in\":{{\"Url\":\"{mServer.Url}\"}}}},\"DefaultServerName\":\"Stand-in\"," +
                $"\"TranslationOptions\":{{\"SourceLanguage\":\"{source}\",\"TargetLanguage\":\"{target}\"}}}}");
            Status status = null;
            behavior.StatusChanged += (sender, s) => status = s;
            await behavior.InitializeAsync();
            Assert.True(status.Connected);
            return behavior;
        }

        [Fact]
        public async Task InitializedBehaviorTranslatesTextsAndReportsTheDetectedLanguage()
        {
            var behavior = await StartAsync();
            var api = behavior.TranslationAPI;

            Assert.True(api.CanTranslate);
            // The batch overload returns one translation per input in input order; Zork comes back
            // unchanged.
            Assert.Equal("Le chat est petit.", await api.TranslateAsync("The cat is small.", CancellationToken.None));
            Assert.Equal(new[] { "Bonjour mon ami", "Zork" },
                await api.TranslateAsync(new[] { "Hello my friend", "Zork" }, CancellationToken.None));

            // With auto as the source, TranslateExAsync also reports the detected language, here
            // fr for le chien.
            behavior.TranslationOptions = new TranslationOptions("auto", "en");
            var response = await api.TranslateExAsync("le chien", CancellationToken.None);
            Assert.Equal("the dog", response.Text);
            Assert.Equal("fr", response.DetectedLanguage);
        }

        [Fact]
        public async Task TranslateWithoutDefaultServerOrSupportedPairIsRefused()
        {
            // en to de is not among the pairs the server lists (en>fr and fr>en), so CanTranslate
            // is false although initialization succeeded.
            var behavior = await StartAsync("en", "de");
            Assert.False(behavior.TranslationAPI.CanTranslate);

            // With the default server name cleared, the call throws APIException.
            behavior.CurrentSettings.DefaultServerName = null;
            await Assert.ThrowsAsync<APIException>(() => behavior.TranslationAPI.TranslateAsync("cat", CancellationToken.None));
        }

        [Fact]
        public async Task TranslateWithHtmlAnnotationsAnnotatesSegmentsTokensLemmasAndUnknownWords()
        {
            var behavior = await StartAsync();

            var result = await behavior.TranslationAPI.TranslateWithHtmlAnnotationsAsync("Houses is, Zork", CancellationToken.None);

            Assert.Equal("en", result.SourceDetectedLanguage.DetectedLanguage);
            Assert.StartsWith("<html><body><span class=\"fenravo_seg\" id=\"1\">", result.Source);
            // Token ids read segment_token, so 1_1 is the first token of segment 1; the lemma span
            // wraps the word span, whose value holds noun:common.
            Assert.Contains("<span class=\"fenravo_lemma\" value=\"house\"><span class=\"fenravo_token_word\" id=\"1_1\" value=\"noun:common\">Houses</span></span>", result.Source);
            Assert.Contains("<span class=\"fenravo_lemma\" value=\"maison\"><span class=\"fenravo_token_word\" id=\"1_1\" value=\"noun:common\">Maisons</span></span>", result.Target);
            Assert.Contains("<span class=\"fenravo_token_punctuation\" id=\"1_3\">,</span>", result.Target);
            // A word whose value is unkn is wrapped in a fenravo_nfw_source span on the source
            // side.
            Assert.Contains("<span class=\"fenravo_nfw_source\"><span class=\"fenravo_token_word\" id=\"1_4\" value=\"unkn\">Zork</span></span>", result.Source);
            // As the panel imports it: accented lemmas arrive as they are.
            var est = (WordToken)AnnotatedText.Import(result.Target, "fr", "p1", null).TokensById["p1"]["1_2"].Single();
            Assert.Equal(("est", "être"), (est.Text, est.Lemma));
        }

        [Fact]
        public async Task FilesAreTranslatedAtOnceOrAsAJobInTheFormatTheServerSupports()
        {
            var behavior = await StartAsync();
            var api = behavior.TranslationAPI;

            var formats = await api.GetSupportedFormatsAsync(CancellationToken.None);
            Assert.Equal(".txt", Assert.Single(formats).Extensions.Single());
            var format = behavior.GetSupportedTranslationFormat(".txt");
            Assert.Equal("text/plain", format.Format);
            Assert.Null(behavior.GetSupportedTranslationFormat(".docx"));

            var input = Encoding.UTF8.GetBytes("the cat\nthe dog is small");
            // Without the extra arguments, the file goes in a single call and Content holds the
            // translated bytes.
            var result = await api.TranslateFileAsync(new MemoryStream(input), format.Format, CancellationToken.None);
            Assert.Equal("le chat\nle chien est petit", Encoding.UTF8.GetString(result.Content));

            var progress = new Recorder<AsyncFileTranslationProgression>();
            // With the extra arguments the recorder receives 40, 80 and 100 percent, the last one
            // flagged Done, and the content equals the single-call result.
            result = await api.TranslateFileAsync(new MemoryStream(input), format.Format, CancellationToken.None,
                true, progress, 10);
            Assert.Equal(new int?[] { 40, 80, 100 }, progress.Reports.Select(p => p.ProgressionInPercent));
            Assert.True(progress.Reports.Last().Done);
            Assert.Equal("le chat\nle chien est petit", Encoding.UTF8.GetString(result.Content));
        }

        [Fact]
        public async Task SendFeedbackReturnsTheNewIdTheServerGives()
        {
            var behavior = await StartAsync();
            var feedback = new TranslationFeedback("the cat", "le chat")
            {
                TranslationOptions = behavior.TranslationOptions,
                SuggestedTranslation = "la chatte",
            };

            // Sending the same feedback twice must yield two different non-empty ids, so each call
            // creates a new entry on the server.
            var first = await behavior.TranslationAPI.SendFeedbackAsync(feedback);
            var second = await behavior.TranslationAPI.SendFeedbackAsync(feedback);

            Assert.False(string.IsNullOrEmpty(first));
            Assert.NotEqual(first, second);
        }

        [Fact]
        public async Task LookupWithAutoSourceDetectsTheLanguageOfTheTerm()
        {
            var behavior = await StartAsync("auto", "en");

            // With source auto, the lookup of chien returns exactly one match, chien to dog.
            var matches = await behavior.LookupAPI.LookupAsync("chien", CancellationToken.None);

            var match = Assert.Single(matches);
            Assert.Equal("chien", match.Source);
            Assert.Equal("dog", match.Target);
        }

        [Fact]
        public async Task TestParametersReturnsTheServerVersionAndPairs()
        {
            // TestParameters is static and takes only server settings, so it queries a server
            // without loading or initializing a behavior.
            var properties = await DesktopBehaviorBase<CommonSettings>.TestParameters(
                new ServerSettings { Url = mServer.Url }, CancellationToken.None);

            Assert.Equal("1.0.0", properties.Version);
            // Pairs are compared in the server's order, each joined as source>target.
            Assert.Equal(new[] { "en>fr", "fr>en" }, properties.LanguagePairs.Select(p => p.Source + ">" + p.Target));
        }

        [Fact]
        public async Task InitializeAgainstAClosedPortRaisesAFailedStatus()
        {
            // A port released right after binding to port 0 has no listener, so connecting to it
            // fails.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var statuses = new List<Status>();

            var behavior = SettingsFiles.LoadBehavior(
                $"{{\"Servers\":{{\"Closed\":{{\"Url\":\"http://127.0.0.1:{port}/\"}}}},\"DefaultServerName\":\"Closed\"}}");
            behavior.StatusChanged += (sender, status) => statuses.Add(status);
            await behavior.InitializeAsync();

            // A failed connection raises StatusChanged exactly once, with Connected false and the
            // exception attached.
            var failed = Assert.Single(statuses);
            Assert.False(failed.Connected);
            Assert.NotNull(failed.Exception);
        }
    }
}
