namespace FENRAVO.LookupAPI.Data
{
    /// <summary>
    /// A dictionary entry: a source term and one of its translations.
    /// </summary>
    public class LookupMatch
    {
        public string Source { get; set; }

        public string Target { get; set; }
    }
}
