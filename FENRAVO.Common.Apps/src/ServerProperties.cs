/*
 * Pairs a server's version string with its language pairs, both set once through the constructor.
 */
using System;
using FENRAVO.TranslationAPI.Data;

namespace FENRAVO.Common.Apps
{
    public class ServerProperties
    {
        public string Version { get; }

        public LanguagePairWithProfiles[] LanguagePairs { get; }

        public ServerProperties(string version, LanguagePairWithProfiles[] languagePairs)
        {
            Version = version;
            LanguagePairs = languagePairs;
        }
    }
}
