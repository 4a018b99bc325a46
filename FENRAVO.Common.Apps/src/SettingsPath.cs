/*
 * Builds settings folder paths by joining an operating-system special folder with
 * ApplicationInformations.ProductName. The application-level variants add AppName as a further
 * subfolder. Local, roaming and machine-wide common data folders are covered. The methods only
 * compute strings; they neither create nor check the directories.
 */
using System;
using System.IO;

namespace FENRAVO.Common.Apps
{
    public static class SettingsPath
    {
        public static string GetUserApplicationSettingsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationInformations.ProductName, ApplicationInformations.AppName);
        }
        public static string GetUserLocalProductSettingsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationInformations.ProductName);
        }
        public static string GetUserRoamingProductSettingsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationInformations.ProductName);
        }
        public static string GetMachineProductSettingsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationInformations.ProductName);
        }
        /// <summary>
        /// Appends AppName to the machine product path, so each app's folder sits inside its
        /// product folder.
        /// </summary>
        public static string GetMachineApplicationSettingsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationInformations.ProductName, ApplicationInformations.AppName);
        }
    }
}
