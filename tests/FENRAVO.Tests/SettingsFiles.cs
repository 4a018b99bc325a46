using System;
using System.IO;
using FENRAVO.Common.Apps;
using Xunit;

namespace FENRAVO.Tests
{
    /// <summary>
    /// Tests that write the product's settings files run one at a time in this collection.
    /// LoadBehavior starts an app as it starts: it imports an override file as machine settings
    /// and loads them, with a fresh $XDG_DATA_HOME holding no user file, then removes what it wrote.
    /// </summary>
    [CollectionDefinition(Collection, DisableParallelization = true)]
    public class SettingsFiles
    {
        public const string Collection = "Settings files";

        public static DesktopBehaviorBase<CommonSettings> LoadBehavior(string machineSettingsJson)
        {
            var directory = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", directory);
            File.WriteAllText(Path.Combine(directory, ".override.FENRAVO.8.Translator.Machine.settings"), machineSettingsJson);

            var behavior = new DesktopBehaviorBase<CommonSettings>("en", "tests");
            Assert.True(behavior.ImportMachineSettings(directory));
            Assert.True(behavior.LoadSettings());
            Directory.Delete(directory, true);
            File.Delete(Path.Combine(SettingsPath.GetMachineProductSettingsPath(), "FENRAVO.8.Translator.Machine.settings"));
            return behavior;
        }
    }
}
