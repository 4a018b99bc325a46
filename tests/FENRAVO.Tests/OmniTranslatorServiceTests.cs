/*
 * Covers the OmniTranslator service pieces. These are the automation rules that choose how text is
 * taken from a UI element, the mediator's handler list, hot key parsing and matching, mouse rest
 * detection, and OCR tool path resolution. Against a translation server fixture, it also covers
 * the main view model, from extracted texts to translations. Element is a minimal automation
 * element whose name and help text the rules read, and whose process is the test's own process.
 * The rules manager and the mediator are shared instances, so tests reinitialize them or register
 * on them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FENRAVO.Common.Apps;
using FENRAVO.Common.Hooks.Events;
using FENRAVO.Common.Hooks.Modules.Keyboard.Shortcut;
using FENRAVO.Common.Hooks.Modules.Mouse.Stop;
using FENRAVO.OmniTranslator.Service;
using FENRAVO.OmniTranslator.Service.Helpers.Mediator;
using FENRAVO.OmniTranslator.Service.Modules;
using FENRAVO.OmniTranslator.Service.ViewModel;
using FENRAVO.TranslationAPI;
using Newtonsoft.Json;
using UIAutomationClient;
using Xunit;

namespace FENRAVO.Tests
{
    public class OmniTranslatorServiceTests
    {
        /// <summary>
        /// Only the name and help text can be set. The process id is the current process, so rules
        /// keyed on this process's name apply to it.
        /// </summary>
        private class Element : IUIAutomationElement
        {
            public string CurrentName { get; set; }
            public string CurrentHelpText { get; set; }
            public int CurrentProcessId => Environment.ProcessId;
            public int CurrentControlType => 50004;
            public string CurrentProviderDescription => null;
            public tagRECT CurrentBoundingRectangle => default;
            public object GetCurrentPattern(int patternId) => null;
            public int[] GetRuntimeId() => null;
            public IUIAutomationElementArray FindAll(TreeScope scope, IUIAutomationCondition condition) => null;
        }

        [Fact]
        public void AutomationRulesOfTheElementsProcessDecideTheDisplayMode()
        {
            // Escaped because the process name is matched as a regular expression.
            string thisProcess = Regex.Escape(Process.GetCurrentProcess().ProcessName);
            // Rules for a process name that never matches. They are listed first, so the lookup
            // must pick rules by the element's process, not by position.
            string otherProcessRules = "{'ProcessName':'^no such process$','InternalRules':[{'MapFieldName':'','IfRegexMatch':'','ApplyMode':'None'}]}";
            var rules = AutomationRulesManager.Instance;

            // Rules of a process are tried in order and the first match decides. A Name starting
            // with Save gives UiAutomation, a HelpText containing scan gives OCR, and otherwise
            // the last rule, with an empty field name, gives UiAutomationAndOCR.
            rules.Init("[" + otherProcessRules + ",{'ProcessName':'" + thisProcess + "','InternalRules':[" +
                       "{'MapFieldName':'Name','IfRegexMatch':'(','ApplyMode':'OCR'}," +
                       "{'MapFieldName':'Name','IfRegexMatch':'^Save','ApplyMode':'UiAutomation'}," +
                       "{'MapFieldName':'HelpText','IfRegexMatch':'scan','ApplyMode':'OCR'}," +
                       "{'MapFieldName':'','IfRegexMatch':'','ApplyMode':'UiAutomationAndOCR'}]}]");
            // The invalid pattern "(" is skipped, the next rule decides.
            Assert.Equal(AutomationDisplayMode.UiAutomation, rules.GetAutomationDisplayMode(new Element { CurrentName = "Save as" }));
            // "Open" fails the Save rule and "scanned page" contains scan, so OCR is chosen.
            Assert.Equal(AutomationDisplayMode.OCR, rules.GetAutomationDisplayMode(new Element { CurrentName = "Open", CurrentHelpText = "scanned page" }));
            Assert.Equal(AutomationDisplayMode.UiAutomationAndOCR, rules.GetAutomationDisplayMode(new Element { CurrentName = "Open" }));

            // Rules of another process only: no rule applies.
            rules.Init("[" + otherProcessRules + "]");
            // OCRIfUiAutomationIsEmpty is the result when no rule applies.
            Assert.Equal(AutomationDisplayMode.OCRIfUiAutomationIsEmpty, rules.GetAutomationDisplayMode(new Element { CurrentName = "Save as" }));

            // An empty field name needs no pattern: the rule applies unconditionally.
            rules.Init("[{'ProcessName':'" + thisProcess + "','InternalRules':[{'MapFieldName':'','ApplyMode':'OCR'}]}]");
            Assert.Equal(AutomationDisplayMode.OCR, rules.GetAutomationDisplayMode(new Element { CurrentName = "Save as" }));
        }

        [Fact]
        public void MediatorHandlersMayDisposeOrRegisterWhileAMessageIsRaised()
        {
            var received = new List<string>();
            IDisposable first = null;
            // The first handler disposes its own registration and registers a new one while "a" is
            // being raised. The expected lists show that neither change alters delivery of "a". On
            // "b" the first handler is gone and the late one runs after the second.
            first = Mediator<string>.Instance.Register(m => { received.Add("first " + m); first.Dispose(); Mediator<string>.Instance.Register(n => received.Add("late " + n)); });
            Mediator<string>.Instance.Register(m => received.Add("second " + m));

            Mediator<string>.Instance.Raise("a");
            Assert.Equal(new[] { "first a", "second a" }, received);
            Mediator<string>.Instance.Raise("b");
            Assert.Equal(new[] { "first a", "second a", "second b", "late b" }, received);
        }

        [Fact]
        public void HotKeyTextIsParsedAndRaisedOncePerPressOfExactlyThatCombination()
        {
            // Modifier flags, OR'd with the key's character code to form the value OnKey receives.
            const int Shift = 0x10000, Control = 0x20000, Alt = 0x40000;
            // The text names the modifiers and the key, joined by +.
            var hotKey = new KeyboardHotKeyModule("Ctrl+Alt+O");
            int pressed = 0;
            hotKey.HotKeyPressed += (sender, args) => pressed++;

            hotKey.OnKey('O' | Control | Alt, true);
            hotKey.OnKey('O' | Control | Alt, true); // held key repeating
            Assert.Equal(1, pressed);
            // Releasing the key re-arms the hot key. Until then, a missing modifier, an extra
            // Shift or another key never count as a press.
            hotKey.OnKey('O' | Control | Alt, false);
            hotKey.OnKey('O' | Control, true);
            hotKey.OnKey('O' | Control | Alt | Shift, true);
            hotKey.OnKey('P' | Control | Alt, true);
            Assert.Equal(1, pressed);
            hotKey.OnKey('O' | Control | Alt, true);
            Assert.Equal(2, pressed);

            // Spaces around the parts and lowercase modifier names are accepted.
            var lowerCase = new KeyboardHotKeyModule(" shift + 7 ");
            lowerCase.HotKeyPressed += (sender, args) => pressed++;
            lowerCase.OnKey('7' | Shift, true);
            Assert.Equal(3, pressed);

            // Text with two non-modifier keys: pressing B or A with Ctrl raises nothing.
            var twoKeys = new KeyboardHotKeyModule("Ctrl+A+B");
            twoKeys.HotKeyPressed += (sender, args) => pressed++;
            twoKeys.OnKey('B' | Control, true);
            twoKeys.OnKey('A' | Control, true);
            Assert.Equal(3, pressed);
        }

        [Fact]
        public void MouseStopIsRaisedAfterARestNotWhileMoving()
        {
            var module = new MouseStopModule();
            var stops = new List<MouseStopEventArgs>();
            module.MouseStopped += (sender, args) => { lock (stops) stops.Add(args); };

            // Eight moves, spaced a tenth of the rest delay apart, never leave the mouse still
            // long enough to raise a stop.
            for (int i = 1; i <= 8; i++)
            {
                module.OnMouseMove(new Point(i, 10 * i));
                Thread.Sleep(MouseStopModule.RestDelayInMilliseconds / 10);
            }
            lock (stops) Assert.Empty(stops);

            // Then the test waits, in steps of a quarter delay and at most 50 of them, for the
            // stop. The extra full-delay sleep shows that no second stop follows.
            for (int wait = 0; wait < 50 && stops.Count == 0; wait++)
                Thread.Sleep(MouseStopModule.RestDelayInMilliseconds / 4);
            Thread.Sleep(MouseStopModule.RestDelayInMilliseconds);
            lock (stops)
            {
                var stop = Assert.Single(stops);
                // The stop carries the last point and a history of eight points, newest first, so
                // index 7 is the first move.
                Assert.Equal(new Point(8, 80), stop.Position);
                Assert.Equal(8, stop.LastPositions.Length);
                Assert.Equal(new Point(1, 10), stop.LastPositions[7]);
            }
        }

        [Fact]
        public void OcrToolPathIsResolvedAndAvailableOnlyWhenTheFileExists()
        {
            var behavior = new DesktopBehavior("en", "tests") { CurrentSettings = new CommonSettings() };
            // Without OCR settings the path is empty and OCR is unavailable.
            Assert.Equal(string.Empty, behavior.OCRToolCompleteFileName);
            Assert.False(behavior.OCRAvailable);

            string tool = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ocr.exe");
            File.WriteAllText(tool, "");
            try
            {
                behavior.CurrentSettings.OmniTranslator.OCR = new OCRSettings { ToolCompleteFileName = tool };
                Assert.Equal(tool, behavior.OCRToolCompleteFileName);
                Assert.True(behavior.OCRAvailable);

                behavior.CurrentSettings.OmniTranslator.OCR.ToolCompleteFileName = Path.Combine("ocr", "tool.exe");
                // A relative tool path is resolved against the installation folder. No file exists
                // there, so OCR is unavailable.
                Assert.Equal(Path.GetFullPath(Path.Combine(RegisteredApps.InstallationPath, "ocr", "tool.exe")), behavior.OCRToolCompleteFileName);
                Assert.False(behavior.OCRAvailable);
            }
            finally
            {
                File.Delete(tool);
            }
        }
    }

    /// <summary>
    /// Runs the view model against a translation server started by the fixture and shared by this
    /// class's tests.
    /// </summary>
    public class MainViewModelTests : IClassFixture<TranslationServerFixture>
    {
        private readonly TranslationServerFixture mServer;

        public MainViewModelTests(TranslationServerFixture server)
        {
            mServer = server;
        }

        [Fact]
        public async Task ShippedSettingsAndExtractedTextsReachTranslatedTextsThroughTheServer()
        {
            // Reads the override settings copied next to the test binaries and checks their
            // values, then points the default server at the fixture's URL.
            var settings = JsonConvert.DeserializeObject<CommonSettings>(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, ".override.FENRAVO.8.Translator.Machine.settings")));
            Assert.Equal("http://127.0.0.1:5080/", settings.GetDefaultServerSettings().Url);
            Assert.Equal("Ctrl+Alt+O", settings.OmniTranslator.OpenOmniTranslatorHotKey);
            Assert.Null(settings.OmniTranslator.OCR);

            settings.GetDefaultServerSettings().Url = mServer.Url;
            var behavior = new DesktopBehavior("en", "tests") { CurrentSettings = settings };
            await behavior.InitializeAsync();
            var vm = new MainViewModel(null, new MouseStopModule(), behavior, Path.GetTempPath());
            int detected = 0;
            var changed = new List<string>();
            vm.Detected += (sender, args) => detected++;
            vm.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            // The texts are shown joined by a blank line, each text gets its own translation in
            // TranslatedTexts, and Detected fires once.
            await vm.ShowAndTranslateAsync(new[] { "Hello my friend", "house" }, CancellationToken.None);
            Assert.Equal("Hello my friend" + Environment.NewLine + Environment.NewLine + "house", vm.OriginalText);
            Assert.Equal(new[] { "Bonjour mon ami", "maison" }, vm.TranslatedTexts);
            Assert.Equal(1, detected);
            Assert.Contains(nameof(MainViewModel.OriginalText), changed);
            Assert.Contains(nameof(MainViewModel.TranslatedTexts), changed);

            // With no texts, a fixed message replaces the original text, there are no
            // translations, and Detected is not raised again.
            await vm.ShowAndTranslateAsync(new string[0], CancellationToken.None);
            Assert.Equal("No data detected", vm.OriginalText);
            Assert.Empty(vm.TranslatedTexts);
            Assert.Equal(1, detected);

            // A refused translation shows the server's message in place of the translations.
            behavior.TranslationOptions = new TranslationOptions("en", "de");
            await vm.ShowAndTranslateAsync(new[] { "house" }, CancellationToken.None);
            Assert.Equal(new[] { "Unsupported language pair en-de" }, vm.TranslatedTexts);
        }
    }
}
