namespace FENRAVO.TranslationAPI.Controls.AnnonatedText
{
    /// <summary>
    /// Use the following interface to index a segment or a token for fast retrival. We need this
    /// because the layout leaves mapping to inlines to be done by the UI, and
    /// creating a dependency on the inline-building class to segment and token is not desirable.
    /// </summary>
    public interface IAnnotatedTextIndex
    {
        /// <summary>
        /// Implementations record the token so it can be looked up quickly later without depending
        /// on the inline-building code.
        /// </summary>
        void Add(Token token);
        void Add(Segment segment);
    }
}
