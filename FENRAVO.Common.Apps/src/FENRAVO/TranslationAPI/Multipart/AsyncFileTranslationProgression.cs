namespace FENRAVO.TranslationAPI.Multipart
{
    /// <summary>
    /// State of an asynchronous file translation job, as the server reports it.
    /// </summary>
    public class AsyncFileTranslationProgression
    {
        public bool Done { get; set; }

        public int? ProgressionInPercent { get; set; }

        public string ProgressionMessage { get; set; }
    }
}
