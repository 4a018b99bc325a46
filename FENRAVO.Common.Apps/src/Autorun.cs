/*
 * Turns logon start-up for the current process on or off by writing or removing a value under the
 * current user's Run registry key; any failure is logged, not thrown.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;
using FENRAVO.SerilogAbstraction;

namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// Autorun related settings.
    /// </summary>
    public static class Autorun
    {
        /// <summary>
        /// Switch name added to the start-up command, so by default the stored command is the
        /// quoted executable path followed by --NoMessageOnMultiAppInstanceShutdown.
        /// </summary>
        public static string NoMessageOnMultiAppInstanceShutdown { get; set; } = nameof(NoMessageOnMultiAppInstanceShutdown);

        /// <summary>
        ///     Adds the current process to the Windows start-up.
        /// </summary>
        public static void SetSettingForCurrentProcess(bool? active)
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (key != null)
                {
                    // Only true enables start-up; false and null both go to removal.
                    if (active != null && (bool)active)
                    {
                        var executableLocation = Assembly.GetEntryAssembly().Location;

                        key.SetValue(Process.GetCurrentProcess().ProcessName,
                                     String.Format("\"{0}\" --{1}",
                                                   executableLocation,
                                                   NoMessageOnMultiAppInstanceShutdown));
                    }
                    else
                    {
                        // The value name is the process name, as written above; passing false
                        // avoids an exception when the value is already absent.
                        key.DeleteValue(Process.GetCurrentProcess().ProcessName, false);
                    }
                }
            }
            catch (Exception exception)
            {
                FENRAVO.SerilogAbstraction.Logger.Error(exception, "SetSettingForCurrentProcess Failed to set AutoRun to {active}", active);
            }
        }
    }
}
