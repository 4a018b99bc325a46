/*
 * Code-behind for a WPF options panel that forwards UI events to a TranslationOptionsViewModel
 * held as its data context. On load it gives the view model the two language CollectionViewSource
 * resources. The command handlers for swapping languages and copying a profile call the view
 * model, and they do nothing when the data context is not that type.
 */
namespace FENRAVO.TranslationAPI.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using FENRAVO.TranslationAPI.Data;

    /// <summary>
    /// Interaction logic for TranslationOptionsPanel.xaml
    /// </summary>
    public partial class TranslationOptionsPanel : UserControl
    {
        public TranslationOptionsPanel()
        {
            this.InitializeComponent();
            this.Loaded += this.TranslationOptionsPanel_Loaded;
        }

        /// <summary>
        /// Hides the base DataContext; reading it gives null whenever the context holds any other
        /// type.
        /// </summary>
        public TranslationOptionsViewModel DataContext
        {
            get { return base.DataContext as TranslationOptionsViewModel; }

            set { base.DataContext = value; }
        }

        private void TranslationOptionsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // FindResource throws if a key is missing; "as" gives null if the resource is not a
            // CollectionViewSource.
            if (this.DataContext != null)
            {
                this.DataContext.SourceLanguagesViewSource = this.FindResource("SourceLanguagesViewSource") as System.Windows.Data.CollectionViewSource;
                this.DataContext.TargetLanguagesViewSource = this.FindResource("TargetLanguagesViewSource") as System.Windows.Data.CollectionViewSource;
            }
        }

        private void OnExchangeLanguages(object sender, RoutedEventArgs e)
        {
            this.DataContext?.OnExchangeLanguages();
        }

        private void OnExchangeLanguagesCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // With no view model, CanExecute keeps its default false, so the command stays
            // disabled.
            if (this.DataContext != null)
            {
                e.CanExecute = this.DataContext.CanExchangeLanguages();
            }
        }

        private void CopyProfileIdToClipboard(object sender, ExecutedRoutedEventArgs e)
        {
            // The profile is taken from the ComboBoxItem that raised the command; any other source
            // passes a null profile on.
            var profile = (e.OriginalSource as ComboBoxItem)?.DataContext as Profile;

            this.DataContext?.CopyProfileToClipboard(profile);
        }

        /// <summary>
        /// Copy.OnCanExecute
        /// </summary>
        /// <param name="sender">
        /// Sender object
        /// </param>
        /// <param name="e">
        /// Arguments.
        /// </param>
        private void CopyProfileIdToClipboard_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
