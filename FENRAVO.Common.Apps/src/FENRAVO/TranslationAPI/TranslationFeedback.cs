/*
 * Holds one feedback on a translation. The texts are fixed at construction; rating, severity,
 * suggestion, comment and options can be set afterwards. TranslationAPIServiceEx.SendfeedbackAsync
 * reads these values, posts them, and then calls RaiseFeedbackSendt.
 */
using System;

namespace FENRAVO.TranslationAPI
{
    public enum TranslationRating
    {
        Flawless,
        Good,
        Acceptable,
        NonNative,
        Disfluent,
        Incomprehensible,
    }

    public enum ProblemSeverity
    {
        None,
        Trivial,
        Minor,
        Normal,
        Major,
        Critical,
        Blocker,
    }

    /// <summary>
    /// A user's opinion on one translation; FeedbackSendt is raised once the server accepted it.
    /// </summary>
    public class TranslationFeedback
    {
        public TranslationFeedback(string sourceText, string targetText)
        {
            SourceText = sourceText;
            TargetText = targetText;
        }

        public string SourceText { get; }

        public string TargetText { get; }

        /// <summary>
        /// Acceptable and None are what the server receives when the caller sets nothing.
        /// </summary>
        public TranslationRating TranslationRating { get; set; } = TranslationRating.Acceptable;

        public ProblemSeverity ProblemSeverity { get; set; } = ProblemSeverity.None;

        public string SuggestedTranslation { get; set; }

        public string Comment { get; set; }

        public TranslationOptions TranslationOptions { get; set; }

        public event EventHandler FeedbackSendt;

        /// <summary>
        /// Internal, so only code in this assembly can raise FeedbackSendt.
        /// </summary>
        internal void RaiseFeedbackSendt()
        {
            FeedbackSendt?.Invoke(this, EventArgs.Empty);
        }
    }
}
