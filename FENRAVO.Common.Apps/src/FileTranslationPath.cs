using System;
using System.Collections.Generic;
using System.Linq;
using FENRAVO.TranslationAPI;

namespace FENRAVO.Common.Apps
{
    public static class FileTranslationPath
    {
        /// <summary>
        /// The format of the known file format having this extension, when the server translates
        /// it; otherwise the server's own format for the extension. Null when the server
        /// translates neither, or its capabilities are unknown. Extensions compare ignoring case.
        /// </summary>
        public static TranslationFormat GetSupportedTranslationFormat(string inputExtension,
            Dictionary<string, KnownFileFormat> knownFileFormats, TranslationFormatCapability[] capabilities)
        {
            if (capabilities == null)
                return null;

            var knownFileFormat = knownFileFormats?.Values.FirstOrDefault(known => HasExtension(known.Extensions, inputExtension));
            var capability = capabilities.FirstOrDefault(c => knownFileFormat != null && c.Format == knownFileFormat.Format)
                             ?? capabilities.FirstOrDefault(c => HasExtension(c.Extensions, inputExtension));
            return capability == null
                ? null
                : new TranslationFormat { Format = capability.Format, Extension = inputExtension };
        }

        private static bool HasExtension(string[] extensions, string extension)
        {
            return extensions != null && extensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
        }
    }
}
