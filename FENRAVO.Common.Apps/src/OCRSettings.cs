namespace FENRAVO.Common.Apps
{
    /// <summary>
    /// Settings for the external screen-text capture tool.
    /// </summary>
    public class OCRSettings
    {
        /// <summary>
        /// Contient le nom complet avec extension du fichier
        /// </summary>
        public string ToolCompleteFileName { get; set; }

        /// <summary>
        /// Tool command line parameters
        /// </summary>
        public string ToolParams {get;set;}

        /// <summary>
        /// In seconds
        /// </summary>
        public int? GracePeriod { get; set; }
    }
}
