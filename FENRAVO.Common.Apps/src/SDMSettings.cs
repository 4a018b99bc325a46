using System.ComponentModel;

namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// Options for the SDM tool.
    /// </summary>
    public class SDMSettings
    {
        /// <summary>
        /// Suffix appended to the root URL specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)] // such that "null" won't be loaded from settings
        public string HelpUrlComplement { set; get; }

        /// <summary>
        /// Defaults to false; when true, diagnostic output goes to the log file.
        /// </summary>
        [DefaultValue(false)]
        public bool OutputDiagnostic { get; set; } // Redirect "debug.TXT" into the log file for an easier deployment in customer environment
    }
}
