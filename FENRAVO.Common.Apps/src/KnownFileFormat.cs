namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// A file format (MIME type) and the file extensions that denote it.
    /// </summary>
    public class KnownFileFormat
    {
        public string Format { get; set; }

        public string[] Extensions { get; set; }
    }
}
