namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// The format (MIME type) in which the server translates a file of the given extension.
    /// </summary>
    public class TranslationFormat
    {
        public string Format { get; set; }

        public string Extension { get; set; }
    }
}
