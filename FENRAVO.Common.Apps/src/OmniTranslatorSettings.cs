using System.ComponentModel;

namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// Screen-text translator options; TopMostOnTooltip defaults to true both in code and in the
    /// serializer default.
    /// </summary>
    public class OmniTranslatorSettings
    {
        /// <summary>Default Value = true</summary>
        [DefaultValue(true)]
        public bool TopMostOnTooltip { get; set; } = true;
        /// <summary>
        /// The hotkey is kept as text; parsing it is up to the caller.
        /// </summary>
        public string OpenOmniTranslatorHotKey { get; set; }

        /// <summary>
        /// In development mode, a debugger window shows up.
        /// </summary>
        public bool? DebugMode { get; set; }

        /// <summary>
        /// Visual Aide showing the Omni-Translator OCR frame
        /// </summary>
        public bool? DrawVisualCue { get; set; }

        /// <summary>
        /// Null unless present in loaded settings, unlike the CommonSettings sections, which start
        /// as new instances.
        /// </summary>
        public OCRSettings OCR { get; set; }
    }
}
