using System.ComponentModel;
using System.Diagnostics;

namespace FENRAVO.Common
{
    public static class Designer
    {
        /// <summary>
        /// True inside a designer: design-time license context, or the Visual Studio XAML designer
        /// process.
        /// </summary>
        public static bool IsInDesignMode =>
            LicenseManager.UsageMode == LicenseUsageMode.Designtime
            || Process.GetCurrentProcess().ProcessName == "XDesProc";
    }
}
