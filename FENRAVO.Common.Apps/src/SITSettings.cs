using System.ComponentModel;
using Newtonsoft.Json;

namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// Selection translation options. The defaults are set both as initializers and as DefaultValue
    /// attributes, and the two must stay equal, or values left out when saving load back wrong.
    /// </summary>
    public class SITSettings
    {
        /// <summary>
        /// Suffix appended to the root URL specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)] // such that "null" won't be loaded from settings
        public string HelpUrlComplement { set; get; }

        /// <summary>
        /// Suffix appended to the root URL specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)] // such that "null" won't be loaded from settings
        public string HistoryHelpUrlComplement { set; get; }

        /// <summary>
        /// Default Value = true
        /// </summary>
        [DefaultValue(true)]
        public bool AutomaticTranslation { get; set; } = true;

        /// <summary>
        /// Default Value = 1000 ms
        /// </summary>
        [DefaultValue(1000)]
        public int AutomaticTranslationDelay { get; set; } = 1000;

        /// <summary>
        /// Default Value = false
        /// </summary>
        [DefaultValue(false)]
        public bool ReplaceSpaceByNbsp { get; set; } = false;

        /// <summary>
        /// List of applying changes in parameters
        /// 
        /// </summary>
        [DefaultValue(ReactionOnSettingsChange.DoNothing)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ReactionOnSettingsChange ReactionOnSettingsChange { get; set; }
    }
}
