using System.IO;
using FENRAVO.Common.Apps;
using Xunit;

namespace FENRAVO.Tests
{
    /// <summary>
    /// Tests that write the product's settings files run one at a time in this collection. An app
    /// gets its machine settings by importing an override file, then loads them; the user file is
    /// removed first so that only the given machine settings count.
    /// </summary>
    [CollectionDefinition(Collection, DisableParallelization = true)]
    public class SettingsFiles
    {
        public const string Collection = "Settings files";

        public static DesktopBehaviorBase<SettingsBase> LoadBehavior(string machineSettingsJson)
        {
            var directory = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(directory, ".override.FENRAVO.8.Translator.Machine.settings"), machineSettingsJson);
            var userSettings = Path.Combine(SettingsPath.GetUserLocalProductSettingsPath(), "FENRAVO.8.Translator.User.settings");
            if (File.Exists(userSettings))
            {
                File.Delete(userSettings);
            }

            var behavior = new DesktopBehaviorBase<SettingsBase>("en", "FENRAVO.Tests");
            Assert.True(behavior.ImportMachineSettings(directory));
            Assert.True(behavior.LoadSettings());
            Directory.Delete(directory, true);
            return behavior;
        }
    }
}
