using Newtonsoft.Json;

namespace FENRAVO.TranslationAPI
{
    public enum TranslationOptionsStatus
    {
        SupportedLanguagesAreNotInitialized,
        SupportedLanguagesAreSet,
    }

    /// <summary>
    /// Language pair ("auto" as source = detect) and profile of a translation; compared by value.
    /// Only the pair and profile are stored in settings: the status is set again when the options
    /// are checked against the supported languages.
    /// </summary>
    public class TranslationOptions
    {
        [JsonConstructor]
        public TranslationOptions(string sourceLanguage, string targetLanguage, string profileId = null)
        {
            SourceLanguage = sourceLanguage;
            TargetLanguage = targetLanguage;
            ProfileId = profileId;
        }

        public TranslationOptions(TranslationOptions copyFrom, TranslationOptionsStatus status)
            : this(copyFrom.SourceLanguage, copyFrom.TargetLanguage, copyFrom.ProfileId)
        {
            Status = status;
        }

        public string SourceLanguage { get; }

        public string TargetLanguage { get; }

        public string ProfileId { get; }

        [JsonIgnore]
        public TranslationOptionsStatus Status { get; }

        public override bool Equals(object obj)
        {
            return obj is TranslationOptions other && SourceLanguage == other.SourceLanguage &&
                   TargetLanguage == other.TargetLanguage && ProfileId == other.ProfileId && Status == other.Status;
        }

        public override int GetHashCode()
        {
            return (SourceLanguage + "|" + TargetLanguage + "|" + ProfileId + "|" + Status).GetHashCode();
        }
    }
}
