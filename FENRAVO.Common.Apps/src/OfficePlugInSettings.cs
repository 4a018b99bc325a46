using System.ComponentModel;
using Newtonsoft.Json;

namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// Office add-in options. The Outlook banner text default appears twice and both copies must
    /// match.
    /// </summary>
    public class OfficePlugInSettings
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
        public string WordHelpUrlComplement { set; get; }

        /// <summary>
        /// Suffix appended to the root URL specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)] // such that "null" won't be loaded from settings
        public string ExcelHelpUrlComplement { set; get; }

        /// <summary>
        /// Suffix appended to the root URL specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)] // such that "null" won't be loaded from settings
        public string PowerPointHelpUrlComplement { set; get; }

        /// <summary>
        /// Suffix appended to the root URL specified in the Application Parameters
        /// </summary>
        [DefaultValue(null)] // such that "null" won't be loaded from settings
        public string OutlookHelpUrlComplement { set; get; }

        /// <summary>
        /// Defaults to true, so the original message is kept unless turned off.
        /// </summary>
        [DefaultValue(true)]
        public bool OutlookKeepOriginal { get; set; } = true;

        [DefaultValue("Message translated with FENRAVO v8")]
        public string OutlookBannerText { get; set; } = "Message translated with FENRAVO v8";

        /// <summary>
        /// No DefaultValue attribute, so it is always written out and starts as false.
        /// </summary>
        public bool OutlookKeepOldTrans { get; set; }

        /// <summary>
        /// In case of Alias, ...this should be set to True
        /// </summary>
        [DefaultValue(false)]
        public bool SecurizeFileNaming { get; set; }

        /// <summary>
        /// When SecurizeFileNaming flag is set to True, some parts of the filename extension can be replaced by their equivalent if the filename, in order to remain windows filesystem complaint.
        /// </summary>
        /// <example>
        /// {DocumentName}.{SourceLang}-{TargetLang}.{TargetExt}
        /// </example>
        [DefaultValue(null)]
        public string SecurizedFileNamePattern { get; set; }

        /// <summary>
        /// List of applying changes in parameters
        /// 
        /// </summary>
        [DefaultValue(ReactionOnSettingsChange.DoNothing)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ReactionOnSettingsChange ReactionOnSettingsChange { get; set; }
    }
}
