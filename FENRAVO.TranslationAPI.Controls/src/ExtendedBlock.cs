using System.Windows.Documents;

namespace FENRAVO.TranslationAPI.Controls
{
   /// <summary>
   /// A source paragraph with its id (the block's Tag) and its text, as sent for translation.
   /// </summary>
   public class ExtendedBlock
   {
      public string Id { get; set; }
      public string Text { get; set; }
      public Block Item { get; set; }
   }
}
