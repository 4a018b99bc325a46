using System.ComponentModel;
using Newtonsoft.Json;

namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// Quick file translation options, including connection tuning for its HTTP traffic.
    /// </summary>
    public class QFTSettings
    {
        private const int OneMinuteInMilliseconds = 60000;

        /// <summary>
        /// Suffix appended to the root URL specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)] // such that "null" won't be loaded from settings
        public string HelpUrlComplement { set; get; }

        /// <summary>
        /// Suffix appended to the root URL specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)] // such that "null" won't be loaded from settings
        public string FilesSearchHelpUrlComplement { set; get; }

        /// <summary>
        /// Suffix appended to the root URL specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)] // such that "null" won't be loaded from settings
        public string FilesTranslationHelpUrlComplement { set; get; }

        /// <summary>
        /// Suffix appended to the root URL specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)] // such that "null" won't be loaded from settings
        public string MiniPopupHelpUrlComplement { set; get; }

        /// <summary>
        /// Default is 1024 connections per endpoint.
        /// </summary>
        [DefaultValue(1024)]
        public int DefaultConnectionLimit { get; set; } = 1024;

        /// <summary>
        /// The keep-alive time and interval below only matter when this is true.
        /// </summary>
        [DefaultValue(true)]
        public bool TcpKeepAliveEnabled { get; set; } = true;

        /// <summary>
        /// Unit : milli-second
        /// </summary>
        [DefaultValue(10 * OneMinuteInMilliseconds)]
        public int TcpKeepAliveTimeInMillisecondes { get; set; } = 10 * OneMinuteInMilliseconds;

        /// <summary>
        /// Unit : milli-second
        /// </summary>
        [DefaultValue(OneMinuteInMilliseconds)]
        public int TcpKeepAliveIntervalInMillisecondes { get; set; } = OneMinuteInMilliseconds;

        /// <summary>
        /// Used to decide the output file name in the mini-popup; This filename is still subject to the safe-naming rule introduced in Gen8.0
        /// </summary>
        public string TargetFileNamePatternInMiniPopup { get; set; }

        /// <summary>
        /// List of applying changes in parameters
        /// 
        /// </summary>
        [DefaultValue(ReactionOnSettingsChange.DoNothing)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ReactionOnSettingsChange ReactionOnSettingsChange { get; set; }
    }
}
