using System.ComponentModel;
using Newtonsoft.Json;

namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// Tray icon options; each help suffix is appended to HelpRootUrl by CommonSettings.GetHelpUrl.
    /// </summary>
    public class TrayIconSettings
    {
        /// <summary>
        /// Suffix appended to the root url specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)] // such that "null" won't be loaded from settings
        public string HelpUrlComplement { set; get; }

        /// <summary>
        /// Suffix for the "General Settings" help button, appended to the root url specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)]
        public string GeneralHelpUrlComplement { set; get; }

        /// <summary>
        /// Suffix for the "Settings" help button, appended to the root url specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)]
        public string ServersHelpUrlComplement { set; get; }

        /// <summary>
        /// Suffix for the "Omni-Translator Settings" help button, appended to the root url specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)]
        public string OmniTranslatorHelpUrlComplement { set; get; }

        /// <summary>
        /// List of applying changes in parameters
        /// 
        /// </summary>
        [DefaultValue(ReactionOnSettingsChange.DoNothing)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ReactionOnSettingsChange ReactionOnSettingsChange { get; set; }
    }
}
