using FENRAVO.Common;

namespace FENRAVO.TranslationAPI.Data
{
    /// <summary>
    /// A translation profile of a language pair; a private one is shown only to its owners.
    /// </summary>
    public class Profile : NotifyPropertyChangedBase
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool Private { get; set; }
    }
}
