/*
 * Reads and replaces the whole content of a RichTextBox as plain text. Each call builds a new
 * TextRange from the document start, or from the caret, to the document end. The setters return
 * that range so callers can style the new text further.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace FENRAVO.TranslationAPI.Controls
{
   public static class RichTextBoxExtensions
   {
      public static bool IsEmpty(this RichTextBox @this)
      {
         var range = new TextRange(@this.Document.ContentStart, @this.Document.ContentEnd);
         return range.IsEmpty;
      }

      public static string GetText(this RichTextBox @this)
      {
         var range = new TextRange(@this.Document.ContentStart, @this.Document.ContentEnd);
         var text = range.Text;
         // Only one trailing Environment.NewLine is removed, the break after the last paragraph.
         // On Windows, "Hi\r\n" becomes "Hi", while "Hi\r\n\r\n" keeps one break.
         if (text.EndsWith(Environment.NewLine))
            text = text.Remove(text.Length - Environment.NewLine.Length);
         return text;
      }

      public static string GetTextAfterCaret(this RichTextBox @this)
      {
         var range = new TextRange(@this.CaretPosition, @this.Document.ContentEnd);
         var text = range.Text;
         // Unlike GetText, this trims every trailing space, carriage return and line feed.
         return text.TrimEnd(' ', '\r', '\n');
      }

      public static TextRange SetText(this RichTextBox @this, string text)
      {
         return new TextRange(@this.Document.ContentStart, @this.Document.ContentEnd)
         {
            Text = text
         };
      }

      public static TextRange SetText(this RichTextBox @this, string text, Brush foreground)
      {
         var range = new TextRange(@this.Document.ContentStart, @this.Document.ContentEnd)
         {
            Text = text
         };
         // The colour is applied after the text is set, so it covers the runs the new text
         // created.
         range.ApplyPropertyValue(TextElement.ForegroundProperty, foreground);
         return range;
      }

      public static void SetGrayed(this RichTextBox @this)
      {
         var range = new TextRange(@this.Document.ContentStart, @this.Document.ContentEnd);
         range.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Gray);
      }

   }
}
