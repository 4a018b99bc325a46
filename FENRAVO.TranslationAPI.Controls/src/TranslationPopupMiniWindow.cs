/*
 * Shows a source text and its translation in a small popup, with localized names for both
 * languages. Update stores the four values and redraws. Refresh runs again on load, so values
 * passed before the window appears are still shown. The button, visible only when
 * RegisteredApps.CanStartSIT is true, passes the source text and both languages to
 * RegisteredApps.StartSIT.
 */
using FENRAVO.Common.APIService;
using FENRAVO.Common.Apps;
using FENRAVO.WpfApp.Common;
using System;
using System.Windows;
using System.Windows.Documents;

namespace FENRAVO.TranslationAPI.Controls
{
   /// <summary>
   /// Logique d'interaction pour TranslationPopupMiniWindow.xaml
   /// </summary>
   public partial class TranslationPopupMiniWindow : MiniWindow
   {
      private string mInput;
      private string mOutput;
      private string mSourceLang;
      private string mTargetLang;

      private Visibility OpenInSITVisibility => RegisteredApps.CanStartSIT ? Visibility.Visible : Visibility.Collapsed;

      public TranslationPopupMiniWindow()
      {
         InitializeComponent();
         mOpenInSITButton.Visibility = OpenInSITVisibility;
      }

      public void ShowCtrlV(Boolean shown)
      {
         mStatusbarTextBlock.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
      }

      public void Update(String input, String output, String sourceLang, String targetLang)
      {
         mInput = input;
         mOutput = output;
         mSourceLang = sourceLang;
         mTargetLang = targetLang;

         Refresh();
      }

      private void Refresh()
      {
         mSourceLanguePrettyName.Text = APIServiceBase.GetLocalizedLanguageName(mSourceLang);
         mTargetLanguePrettyName.Text = APIServiceBase.GetLocalizedLanguageName(mTargetLang);

         // Both documents are cleared first, so repeated updates replace the text rather than
         // append to it.
         mSourceRichTextBox.Document.Blocks.Clear();
         if (mInput != null)
            mSourceRichTextBox.Document.Blocks.Add(new Paragraph(new Run(mInput)));

         mTargetRichTextBox.Document.Blocks.Clear();
         // A null output shows and activates the progress ring until a later Update supplies a
         // non-null output. Any non-null output, even an empty one, hides the ring.
         if (mOutput != null)
         {
            mTargetRichTextBox.Document.Blocks.Add(new Paragraph(new Run(mOutput)));
            mProgressRing.IsActive = false;
            mProgressRing.Visibility = Visibility.Collapsed;
         }
         else
         {
            mProgressRing.IsActive = true;
            mProgressRing.Visibility = Visibility.Visible;
         }
      }

      protected override void OnLoadedAsync(object sender, RoutedEventArgs e)
      {
         Refresh();
      }

      private void OnOpenInSIT(object sender, RoutedEventArgs e)
      {
         RegisteredApps.StartSIT(mInput, mSourceLang, mTargetLang);
      }
   }
}
