using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using FENRAVO.SerilogAbstraction;
using FENRAVO.TranslationAPI;

namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// Settings every app loads: the machine file merged with the user file, as JSON with these
    /// property names. Servers are found by name; servers coming from the machine file are
    /// read-only.
    /// </summary>
    public class SettingsBase
    {
        /// <summary>
        /// File formats by name, used when the settings give none.
        /// </summary>
        public static Dictionary<string, KnownFileFormat> DefaultKnownFileFormats { get; } =
            new Dictionary<string, KnownFileFormat>
            {
                ["Text"] = new KnownFileFormat { Format = "text/plain", Extensions = new[] { ".txt" } },
                ["Html"] = new KnownFileFormat { Format = "text/html", Extensions = new[] { ".html", ".htm" } },
                ["Word"] = new KnownFileFormat
                {
                    Format = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                    Extensions = new[] { ".docx" }
                },
                ["Excel"] = new KnownFileFormat
                {
                    Format = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                    Extensions = new[] { ".xlsx" }
                },
                ["PowerPoint"] = new KnownFileFormat
                {
                    Format = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
                    Extensions = new[] { ".pptx" }
                },
            };

        public Dictionary<string, ServerSettings> Servers { get; set; }

        public string DefaultServerName { get; set; }

        public string UILanguage { get; set; }

        /// <summary>
        /// May hold a "{...langcode...}" placeholder, see CommonSettings.GetHelpUrl.
        /// </summary>
        public string HelpRootUrl { get; set; }

        /// <summary>
        /// Null means Information.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public LogEventLevel? LogLevel { get; set; }

        public Dictionary<string, KnownFileFormat> KnownFileFormats { get; set; }

        /// <summary>
        /// Default Value = 30
        /// </summary>
        [DefaultValue(30)]
        public int DelayBeforeTranslationHistoryPurgeInDays { get; set; } = 30;

        /// <summary>
        /// Language pair and profile last chosen, restored at start.
        /// </summary>
        public TranslationOptions TranslationOptions { get; set; }

        /// <summary>
        /// Null when no default server is chosen or no server has its name.
        /// </summary>
        public ServerSettings GetDefaultServerSettings()
        {
            if (DefaultServerName == null || Servers == null)
                return null;
            return Servers.TryGetValue(DefaultServerName, out var serverSettings) ? serverSettings : null;
        }

        public void SetTranslationOptions(TranslationOptions translationOptions)
        {
            TranslationOptions = translationOptions;
        }
    }
}
