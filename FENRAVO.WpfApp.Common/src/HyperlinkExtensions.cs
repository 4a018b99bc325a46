/*
 * Adds two attached boolean properties for Hyperlink elements that treat the link's NavigateUri as
 * a file path. Turning OpenFileOnClick on subscribes to RequestNavigate so a click opens the
 * target through Process.Start instead of navigating. Turning StandardContextMenu on gives the
 * link a new context menu with three items: open, locate in Explorer and copy the address. Each
 * item uses a lazily created static command that receives the Hyperlink as its parameter and
 * resolves the path through ExecuteOnFileName. The menu's Tag holds a marker string, so turning
 * the property off removes only a menu this class created.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;
using FENRAVO.WpfApp.Common.Properties;

namespace FENRAVO.WpfApp.Common
{
    /// <summary>
    ///     超链接扩展方法
    /// </summary>
    public static class HyperlinkExtensions
    {
        /// <summary>
        ///     是否点文件的超链接
        /// </summary>
        public static readonly DependencyProperty OpenFileOnClickProperty =
            DependencyProperty.RegisterAttached("OpenFileOnClick", typeof(bool), typeof(HyperlinkExtensions),
                new UIPropertyMetadata(false, OnOpenFileOnClickChanged));

        /// <summary>
        ///     标准右键菜单标识
        /// </summary>
        public static readonly DependencyProperty StandardContextMenuProperty =
            DependencyProperty.RegisterAttached("StandardContextMenu", typeof(bool), typeof(HyperlinkExtensions),
                new UIPropertyMetadata(false, OnStandardContextMenuChanged));

        /// <summary>
        /// The marker is an opaque tag value and is compared only by object reference. This works
        /// because the same constant instance is always assigned.
        /// </summary>
        private const string PrivateStandardContextMenuMarker = "A5D6D3A6-4E88-4A41-9FB6-5C05DC4DEE21";
        /// <summary>
        /// These fields are created on the first read of their properties and are then shared by
        /// every hyperlink in the process.
        /// </summary>
        private static RelayCommand sOpenFileCommand;
        private static RelayCommand sCopyHyperlinkCommand;
        private static RelayCommand sLocateInExplorerCommand;

        /// <summary>
        /// Failures are reported in a warning box and are not rethrown, so a bad path never escapes
        /// into the click or command handler.
        /// </summary>
        private static void OpenFile(string fileName) {
            try {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fileName));
            } catch(Exception e)
            {
                // The path is unescaped only for display, so "a%20b.txt" is shown as "a b.txt".
                var unescapedFileName = Uri.UnescapeDataString(fileName);
                MessageBox.Show(string.Format("Unable to open file \"{0}\" ({1})", unescapedFileName, e.Message), "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Opens Explorer with the file selected. Errors are shown in a warning box, just as in
        /// OpenFile.
        /// </summary>
        private static void OpenFolder(string filePath)
        {
            try
            {
                // Use /select because it will select the file we want to show.
                var args = string.Format("/select,\"{0}\"", filePath?.Replace("\"", string.Empty));
                // Quotes are stripped from the path first so they cannot end the quoted argument
                // early. C:\a\b.txt becomes /select,"C:\a\b.txt", and a null path gives
                // /select,"".
                System.Diagnostics.Process.Start("explorer.exe", args);
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("Unable to locate file \"{0}\" in Explorer ({1})", filePath, e.Message), "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Shared by all three commands. A parameter that is not a Hyperlink, or a link with no
        /// NavigateUri, makes the call do nothing. Only a null action throws.
        /// </summary>
        private static void ExecuteOnFileName(object param, Action<string> action) {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var link = param as Hyperlink;
            // LocalPath requires an absolute URI; a relative NavigateUri is used as written.
            Uri uri = link?.NavigateUri;
            if (uri != null)
            {
                action(uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString);
            }
        }

        /// <summary>
        /// 获取OpenFileOnClick属性
        /// </summary>
        /// <param name="obj">依赖对象</param>
        /// <returns>布尔值</returns>
        public static bool GetOpenFileOnClick(DependencyObject obj)
        {
            return (bool) obj.GetValue(OpenFileOnClickProperty);
        }

        /// <summary>
        /// 设置OpenFileOnClick属性
        /// </summary>
        /// <param name="obj">依赖对象</param>
        /// <param name="value">布尔值</param>
        public static void SetOpenFileOnClick(DependencyObject obj, bool value)
        {
            obj.SetValue(OpenFileOnClickProperty, value);
        }

        // What to do when the OpenFileOnClickProperty has been changed
        private static void OnOpenFileOnClickChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Elements other than Hyperlink accept the property but get no behavior from it.
            var hyperlink = sender as System.Windows.Documents.Hyperlink;

            if (hyperlink == null)
            {
                return;
            }

            if ((bool) args.NewValue)
            {
                // WPF raises this callback only when the value actually changes, so setting true
                // twice does not add the handler twice.
                hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            }
            else
            {
                hyperlink.RequestNavigate -= Hyperlink_RequestNavigate;
            }
        }

        // What to do when the hyperlink is clicked
        private static void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The path is taken the same way as in ExecuteOnFileName. Marking the event handled
            // stops it from going on to other navigation handlers.
            OpenFile(e.Uri.IsAbsoluteUri ? e.Uri.LocalPath : e.Uri.OriginalString);
            e.Handled = true;
        }

        /// <summary>
        /// Gets a value indicating whether to standardcontextmenu .
        /// </summary>
        /// <param name="obj">DependencyObject对象</param>
        /// <returns>布尔值</returns>
        public static bool GetStandardContextMenu(DependencyObject obj)
        {
            return (bool) obj.GetValue(StandardContextMenuProperty);
        }

        /// <summary>
        /// Sets the standardcontextmenu.
        /// </summary>
        /// <param name="obj">DependencyObject对象</param>
        /// <param name="value">值</param>
        public static void SetStandardContextMenu(DependencyObject obj, bool value)
        {
            obj.SetValue(StandardContextMenuProperty, value);
        }

        // What to do when the StandardContextMenuProperty has been changed
        private static void OnStandardContextMenuChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // As with OpenFileOnClick, the property does nothing on elements other than Hyperlink.
            var link = sender as Hyperlink;

            if (link == null)
            {
                return;
            }

            if ((bool) args.NewValue)
            {
                // A separate menu is built for each link, and it replaces whatever ContextMenu the
                // link already had.
                var contextMenu = new ContextMenu
                                  {
                                      Tag = PrivateStandardContextMenuMarker
                                  };
                // The bold first item marks opening the file as the main action.
                contextMenu.Items.Add(
                    new MenuItem
                    {
                        Header = Resources.Hyperlink_ContextualMenu_Open_in_default_editor,
                        FontWeight = FontWeights.Bold,
                        Command = OpenFileCommand,
                        CommandParameter = link
                    });
                contextMenu.Items.Add(
                    new MenuItem
                    {
                        Header = Resources.Hyperlink_ContextualMenu_Locate_in_Explorer,
                        Command = LocateInExplorerCommand,
                        CommandParameter = link
                    });
                contextMenu.Items.Add(
                    new MenuItem
                    {
                        Header = Resources.Hyperlink_ContextualMenu_Copy_link_address,
                        Command = CopyHyperlinkCommand,
                        CommandParameter = link
                    });

                link.ContextMenu = contextMenu;
            }
            else
            {
                // Only remove the ContextMenu if it's one previously defined as standard context menu

                if (link.ContextMenu != null &&
                    link.ContextMenu.Tag == PrivateStandardContextMenuMarker)
                {
                    // A menu assigned by other code has a different Tag, so it is left in place.
                    link.ContextMenu = null;
                }
            }
        }

        /// <summary>
        /// 打开文件命令
        /// </summary>
        public static ICommand OpenFileCommand
        {
            get
            {
                // All three commands bind their parameter to the Hyperlink itself, not to its URI,
                // so the path is read at execution time from the link's current NavigateUri.
                return sOpenFileCommand ?? (sOpenFileCommand = new RelayCommand(param => {
                    ExecuteOnFileName(param, OpenFile);
                }));
            }
        }

        /// <summary>
        /// 复制超链接命令
        /// </summary>
        public static ICommand CopyHyperlinkCommand
        {
            get
            {
                return sCopyHyperlinkCommand ?? (sCopyHyperlinkCommand = new RelayCommand(param => {
                    // Copies the local path of an absolute URI, not the original URI text.
                    ExecuteOnFileName(param, Clipboard.SetText);
                }));
            }
        }

        /// <summary>
        /// 定位到资源管理器命令
        /// </summary>
        public static ICommand LocateInExplorerCommand
        {
            get
            {
                // Selects the file in Explorer rather than opening it.
                return sLocateInExplorerCommand ?? (sLocateInExplorerCommand = new RelayCommand(param => {
                    ExecuteOnFileName(param, OpenFolder);
                }));
            }
        }
    }
}
