namespace FENRAVO.TranslationAPI
{
    /// <summary>
    /// A file format (MIME type) the server translates, with the file extensions it comes in.
    /// </summary>
    public class TranslationFormatCapability
    {
        public string Format { get; set; }

        public string[] Extensions { get; set; }
    }
}
