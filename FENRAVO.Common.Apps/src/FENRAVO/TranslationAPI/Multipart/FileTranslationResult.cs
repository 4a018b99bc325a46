namespace FENRAVO.TranslationAPI.Multipart
{
    /// <summary>
    /// The translated file: its format (MIME type) and bytes.
    /// </summary>
    public class FileTranslationResult
    {
        public string Format { get; set; }

        public byte[] Content { get; set; }
    }
}
