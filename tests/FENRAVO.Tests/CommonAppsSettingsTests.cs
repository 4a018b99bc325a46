/*
 * Tests how DesktopBehaviorBase loads, saves, watches and imports the product's settings files,
 * plus help URL building and file logging. The constructor points XDG_DATA_HOME at a temporary
 * root so that user settings resolve there, then computes the machine and user settings file paths
 * and creates their folders. Dispose deletes the machine file and the whole user root after each
 * test. Tests write JSON into these files directly and then check what LoadSettings, SaveSettings,
 * ShouldReloadSettings and the import methods make of it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FENRAVO.Common.Apps;
using FENRAVO.TranslationAPI;
using Newtonsoft.Json.Linq;
using Xunit;
using LogEventLevel = FENRAVO.SerilogAbstraction.LogEventLevel;

namespace FENRAVO.Tests
{
    /// <summary>
    /// Settings live under LocalApplicationData (here a fresh $XDG_DATA_HOME) and
    /// CommonApplicationData (/usr/share on Linux, written as root, removed after each test).
    /// Tests sharing those files belong to this collection.
    /// </summary>
    [Collection(SettingsFiles.Collection)]
    public class CommonAppsSettingsTests : IDisposable
    {
        /// <summary>
        /// Static, so every test in the class uses the same path; each constructor recreates it and
        /// each Dispose deletes it.
        /// </summary>
        private static readonly string sUserRoot = Path.Combine(Path.GetTempPath(), "fenravo-user-" + Guid.NewGuid().ToString("N"));

        private readonly string mMachineFile;
        private readonly string mUserFile;

        public CommonAppsSettingsTests()
        {
            // Must be set before the paths below are computed, since on Linux LocalApplicationData
            // is read from this variable.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", sUserRoot);
            // GetFolderPath answers "" for a folder that does not exist.
            Directory.CreateDirectory(sUserRoot);
            mMachineFile = Path.Combine(SettingsPath.GetMachineProductSettingsPath(), "FENRAVO.8.Translator.Machine.settings");
            mUserFile = Path.Combine(SettingsPath.GetUserLocalProductSettingsPath(), "FENRAVO.8.Translator.User.settings");
            Directory.CreateDirectory(Path.GetDirectoryName(mMachineFile));
            Directory.CreateDirectory(Path.GetDirectoryName(mUserFile));
        }

        public void Dispose()
        {
            // The machine file lies outside the temporary root, so it has to be removed on its
            // own.
            File.Delete(mMachineFile);
            Directory.Delete(sUserRoot, true);
        }

        /// <summary>
        /// Machine settings that name one server, main, as the default.
        /// </summary>
        private const string MachineJson = @"{ ""DefaultServerName"": ""main"", ""HelpRootUrl"": ""https://help/"",
            ""Servers"": { ""main"": { ""Url"": ""http://127.0.0.1:5080/"" } } }";

        private const string UserJson = @"{ ""UILanguage"": ""fr"", ""Servers"": { ""mine"": { ""Url"": ""http://mine/"" } } }";

        private static DesktopBehaviorBase<CommonSettings> NewBehavior() => new DesktopBehaviorBase<CommonSettings>("en", "tests");

        [Fact]
        public void LoadSettingsMergesMachineAndUserFilesAndMarksMachineServersReadOnly()
        {
            // With neither settings file present, LoadSettings reports false.
            Assert.False(NewBehavior().LoadSettings());

            File.WriteAllText(mMachineFile, MachineJson);
            File.WriteAllText(mUserFile, UserJson);
            var behavior = NewBehavior();
            Assert.True(behavior.LoadSettings());

            var settings = behavior.CurrentSettings;
            // UILanguage comes from the user file and the server URL from the machine file. The
            // two files are merged, and the user's server is added next to the machine's.
            Assert.Equal("fr", settings.UILanguage);
            Assert.Equal("http://127.0.0.1:5080/", settings.GetDefaultServerSettings().Url);
            // Servers from the machine file are marked read-only; those from the user file stay
            // editable.
            Assert.True(settings.Servers["main"].IsReadOnly);
            Assert.False(settings.Servers["mine"].IsReadOnly);
            // Neither file sets the purge delay, so 30 is the value the loaded settings fall back
            // to.
            Assert.Equal(30, settings.DelayBeforeTranslationHistoryPurgeInDays);
        }

        [Fact]
        public void SaveSettingsWritesOnlyWhatDiffersFromTheMachineSettings()
        {
            File.WriteAllText(mMachineFile, MachineJson);
            File.WriteAllText(mUserFile, UserJson);
            var behavior = NewBehavior();
            behavior.LoadSettings();
            behavior.CurrentSettings.UILanguage = "de";
            behavior.CurrentSettings.LogLevel = LogEventLevel.Debug;
            behavior.TranslationOptions = new TranslationOptions("en", "fr", "p1");

            // A save that writes something returns true.
            Assert.True(behavior.SaveSettings());
            var user = JObject.Parse(File.ReadAllText(mUserFile));
            Assert.Equal("de", (string)user["UILanguage"]);
            Assert.Equal("Debug", (string)user["LogLevel"]);
            // Only the user's own server is written; main, from the machine file, is left out.
            // DefaultServerName and HelpRootUrl, equal to the machine values, are left out too.
            Assert.Equal(new[] { "mine" }, ((JObject)user["Servers"]).Properties().Select(p => p.Name));
            Assert.Null(user["DefaultServerName"]);
            Assert.Null(user["HelpRootUrl"]);
            // A second save with nothing changed writes nothing and returns false.
            Assert.False(behavior.SaveSettings());

            var reloaded = NewBehavior();
            reloaded.LoadSettings();
            // The options set on the behavior are saved into the settings, so a new behavior loads
            // them back equal.
            Assert.Equal(behavior.TranslationOptions, reloaded.CurrentSettings.TranslationOptions);
        }

        [Fact]
        public void AnOutsideChangeOfTheUserFileAsksForAReload()
        {
            File.WriteAllText(mMachineFile, MachineJson);
            File.WriteAllText(mUserFile, UserJson);
            var behavior = NewBehavior();
            behavior.LoadSettings();
            Assert.False(behavior.ShouldReloadSettings);

            File.WriteAllText(mUserFile, @"{ ""UILanguage"": ""it"" }");
            // The change is noticed asynchronously, so the flag is polled up to 100 times every 50
            // ms, about 5 seconds, before the test fails.
            for (var i = 0; i < 100 && !behavior.ShouldReloadSettings; i++)
                Thread.Sleep(50);
            Assert.True(behavior.ShouldReloadSettings);
        }

        [Fact]
        public void ImportsMachineOverrideAndOldUserSettings()
        {
            var folder = Path.Combine(sUserRoot, "install");
            Directory.CreateDirectory(folder);
            var behavior = NewBehavior();
            // An override file that is not valid JSON is refused.
            File.WriteAllText(Path.Combine(folder, ".override.FENRAVO.8.Translator.Machine.settings"), "not json");
            Assert.False(behavior.ImportMachineSettings(folder));

            File.WriteAllText(Path.Combine(folder, ".override.FENRAVO.8.Translator.Machine.settings"), MachineJson);
            Assert.True(behavior.ImportMachineSettings(folder));
            // A valid override is copied verbatim to the machine settings file.
            Assert.Equal(MachineJson, File.ReadAllText(mMachineFile));

            // The older user file location under LocalApplicationData. ImportOldUserSettings takes
            // it over as the current user file and removes it, as the next asserts show.
            var oldFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "FENRAVO Desktop", "FENRAVO.Desktop.User.settings");
            Directory.CreateDirectory(Path.GetDirectoryName(oldFile));
            File.WriteAllText(oldFile, UserJson);
            Assert.True(behavior.ImportOldUserSettings());
            Assert.False(File.Exists(oldFile));
            Assert.True(behavior.LoadSettings());
            Assert.Equal("fr", behavior.CurrentSettings.UILanguage);

            // An existing user file is never overwritten.
            File.WriteAllText(oldFile, "{}");
            Assert.False(behavior.ImportOldUserSettings());
        }

        [Fact]
        public void HelpUrlTakesTheUILanguageCodeUnlessEnglishOrUnset()
        {
            var settings = new CommonSettings { HelpRootUrl = "https://help/{/langcode}/" };
            Assert.Equal("https://help//sit.html", settings.GetHelpUrl("sit.html"));
            settings.UILanguage = "de-DE";
            Assert.Equal("https://help//de/sit.html", settings.GetHelpUrl("sit.html"));
            settings.UILanguage = "en";
            Assert.Equal("https://help//sit.html", settings.GetHelpUrl("sit.html"));
            // Without a HelpRootUrl there is no help URL at all.
            Assert.Null(new CommonSettings().GetHelpUrl("sit.html"));
        }

        [Fact]
        public void LoggerProviderWritesTheDaysLogFileAtTheConfiguredLevel()
        {
            var behavior = NewBehavior();
            behavior.CurrentSettings = new CommonSettings { LogLevel = LogEventLevel.Warning };
            // The provider is built from CurrentSettings, so the Warning level set above filters
            // its default logger.
            var logger = behavior.CreateLoggerProvider().DefaultLogger;
            logger.Information("hidden information");
            logger.Warning("shown warning");

            // The log file name ends with the app name, ".Log-" and today's date as yyyyMMdd. It
            // is searched for recursively under the user settings path.
            var suffix = $"{ApplicationInformations.AppName}.Log-{DateTime.Now:yyyyMMdd}.txt";
            var logFile = Directory.GetFiles(SettingsPath.GetUserLocalProductSettingsPath(), "*", SearchOption.AllDirectories)
                .Single(f => f.EndsWith(suffix));
            // FileShare.ReadWrite lets the file be read while the logger may still hold it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var text = reader.ReadToEnd();
                Assert.Contains("shown warning", text);
                Assert.DoesNotContain("hidden information", text);
            }
        }
    }
}
