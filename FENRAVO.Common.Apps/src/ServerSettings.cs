using System.ComponentModel;
using FENRAVO.TranslationAPI;

namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// A translation server as the settings name it.
    /// </summary>
    public class ServerSettings
    {
        /// <summary>
        /// Base address of the server's routes, e.g. "http://127.0.0.1:5080/".
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Sent as a bearer token when set.
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Set on the servers of the machine settings when they are loaded.
        /// </summary>
        [DefaultValue(false)]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Formats used until the server has answered with its own.
        /// </summary>
        public TranslationFormatCapability[] TranslationFormatCapabilities { get; set; }

        /// <summary>
        /// Largest request body the server accepts; null when unlimited.
        /// </summary>
        public int? RequestMaxRawBodyLengthInKB { get; set; }
    }
}
