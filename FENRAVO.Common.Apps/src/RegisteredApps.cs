using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using FENRAVO.SerilogAbstraction;

namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// The suite's applications, installed side by side in one folder.
    /// </summary>
    public static class RegisteredApps
    {
        private const string SITFileName = "FENRAVO.SIT.exe";

        /// <summary>
        /// Folder of the running application.
        /// </summary>
        public static string InstallationPath => ApplicationInformations.CommonInstallationPath;

        public static bool CanStartSIT => File.Exists(Path.Combine(InstallationPath, SITFileName));

        /// <summary>
        /// Starts SIT on the text, which it reads from a temporary UTF-8 file:
        /// --source xx --target yy --input "file".
        /// </summary>
        public static RunResult StartSIT(string text, string sourceLanguage, string targetLanguage)
        {
            try
            {
                var inputFileName = Path.GetTempFileName();
                File.WriteAllText(inputFileName, text ?? string.Empty, Encoding.UTF8);
                Process.Start(Path.Combine(InstallationPath, SITFileName),
                    $"--source {sourceLanguage} --target {targetLanguage} --input \"{inputFileName}\"");
                return RunResult.Ok;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Unable to start SIT");
                return RunResult.Error;
            }
        }
    }
}
