/*
 * Shows a file translation notification bound to the given view model. Once loaded, it moves
 * itself so its bottom-right corner meets the bottom-right of the desktop work area.
 */
using FENRAVO.WpfApp.Common;
using System.Windows;

namespace FENRAVO.TranslationAPI.Controls
{
   /// <summary>
   /// Logique d'interaction pour TranslateFileNotificationMiniWindow.xaml
   /// </summary>
   public partial class TranslateFileNotificationMiniWindow : MiniWindow
   {
      private TranslateFileNotificationViewModel DataContext
      {
         get { return base.DataContext as TranslateFileNotificationViewModel; }
         set { base.DataContext = value; }
      }

      protected override void OnLoadedAsync(object sender, RoutedEventArgs e)
      {
         base.OnLoadedAsync(sender, e);

         var workArea = SystemParameters.WorkArea;
         this.Left = workArea.Right - this.Width;
         this.Top = workArea.Bottom - this.Height;

      }

      public TranslateFileNotificationMiniWindow(TranslateFileNotificationViewModel viewModel)
      {
         // The view model is set before InitializeComponent, so bindings created from the markup
         // resolve against it.
         DataContext = viewModel;
         InitializeComponent();
      }
   }
}
