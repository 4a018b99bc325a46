/*
 * Groups each feature's settings in its own object and builds localized help URLs from the root
 * URL and a per-feature suffix.
 */
using System;

namespace FENRAVO.Common.Apps
{
    public class CommonSettings : SettingsBase
    {
        private static string ExtractLangCode(string s)
        {
            // Keeps the text before the first '-' or '_', so "fr-FR" gives "fr"; a string with no
            // separator, or one starting with a separator, is returned whole.
            int separatorIndex = s.IndexOfAny(new[] { '-', '_' });
            if (separatorIndex > 0)
                return s.Substring(0, separatorIndex);
            else
                return s;
        }

        public string GetHelpUrl(string helpUrlComplement)
        {
            // With no root URL the result is null, whatever the complement.
            if (string.IsNullOrWhiteSpace(HelpRootUrl))
                return null;

            var result = HelpRootUrl + helpUrlComplement;
            // Any failure while replacing is swallowed, and the plain concatenation is returned.
            try
            {
                // Matches a brace group containing "langcode" and captures the text around it; for
                // example "{/langcode}" has pre "/" and an empty post.
                var rx = new System.Text.RegularExpressions.Regex(
@"\{(?<pre>.*?)(?<langcode>langcode)(?<post>.*?)\}"
);
                // For no language, or for English, the whole brace group is removed; otherwise it
                // becomes pre + code + post, so "help{/langcode}/x" with "de-DE" gives
                // "help/de/x".
                if (string.IsNullOrWhiteSpace(UILanguage) || string.Equals("en", UILanguage, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = rx.Replace(result,
    ""
);
                }
                else
                {
                    result = rx.Replace(result,
    @"${pre}" + ExtractLangCode(UILanguage) + @"${post}"
);
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        public bool? Autorun { get; set; }

        public string TranslateSelectionHotKey { get; set; }

        public string LookupSelectionHotKey { get; set; }

        public TrayIconSettings TrayIcon { get; set; } = new TrayIconSettings();

        public OmniTranslatorSettings OmniTranslator { get; set; } = new OmniTranslatorSettings(); // Omni-Translator Settings

        public QFTSettings QFT { get; set; } = new QFTSettings();

        public SITSettings SIT { get; set; } = new SITSettings();

        public OfficePlugInSettings OfficePlugin { get; set; } = new OfficePlugInSettings();

        public SDMSettings SDM { get; set; } = new SDMSettings();
    }
}
