/*
 * Paints one frozen solid brush as the background of a list of inlines. When the list is replaced,
 * the old inlines lose the background, so at most one group stays highlighted per instance.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;

namespace FENRAVO.TranslationAPI.Controls
{
   public class InlineHighlighter
   {
      private readonly Brush mHighlightedBrush;
      private List<Inline> mInlines;

      public InlineHighlighter(Color color)
      {
         mHighlightedBrush = new SolidColorBrush(color);
         // Freezing makes the brush immutable, so the one instance can be assigned to many
         // inlines.
         mHighlightedBrush.Freeze();
      }

      public List<Inline> Inlines
      {
         get
         {
            return mInlines;
         }
         set
         {
            // Clearing the local value lets the old inlines fall back to their inherited or styled
            // background. Null entries are skipped in both loops.
            if (mInlines != null)
            {
               foreach (var inline in mInlines)
               {
                  inline?.ClearValue(TextElement.BackgroundProperty);
               }
            }
            mInlines = value;
            if (mInlines != null)
            {
               foreach (var inline in mInlines)
               {
                  if (inline != null)
                     inline.Background = mHighlightedBrush;
               }
            }
         }
      }
   }
}
