/*
 * Hosts the feedback form. The hiding DataContext property gives typed access and returns null
 * when the base DataContext holds any other type.
 */
using System.Windows.Controls;

namespace FENRAVO.TranslationAPI.Controls
{
   /// <summary>
   /// Interaction logic for SendFeedbackPanel.xaml
   /// </summary>
   public partial class SendFeedbackPanel : UserControl
   {
      public SendFeedbackPanel()
      {
         InitializeComponent();
      }

      public new TranslationFeedbackViewModel DataContext
      {
         get
         {
            return base.DataContext as TranslationFeedbackViewModel;
         }
         set
         {
            base.DataContext = value;
         }
      }
   }
}
