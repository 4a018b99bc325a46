/*
 * Shows a small always-on-top window that follows the mouse cursor. Global mouse moves and
 * activation changes from OmniTranslatorManager place the window beside the cursor, flipping it to
 * stay inside the screen's working area. SetWindowPos re-asserts topmost on mouse moves and, when
 * TopMostOnTooltip is set, on text changes and detections. Handlers are attached in OnLoaded and
 * removed in OnUnloaded.
 */
using FENRAVO.Common.Hooks;
using FENRAVO.Common.Hooks.Events;
using FENRAVO.OmniTranslator.Service.ViewModel;
using FENRAVO.WpfApp.Common;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FENRAVO.OmniTranslator.Service
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MiniWindow
    {
        private List<IDisposable> mSubs = new List<IDisposable>();

        public MainWindow()
        {
            InitializeComponent();

            // Starts minimized and sized to its content; OmniTranslatorManager shows and restores
            // it on activation.
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowState = WindowState.Minimized;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Each restore fades the window in over 250 ms, and every state change, minimize
            // included, moves it next to the cursor.
            StateChanged += (o, e) =>
            {
                if (WindowState != WindowState.Minimized)
                {
                    var animation = new DoubleAnimation
                    {
                        From = 0,
                        To = 1,
                        Duration = new Duration(TimeSpan.FromMilliseconds(250))
                    };
                    BeginAnimation(OpacityProperty, animation);
                }

                RefreshWindowPosition();
            };
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            MouseHookManager.MouseMove += OnMouseHookOnOnMouseMove;

            // Disposed on unload; the event subscriptions made here are removed in OnUnloaded.
            mSubs = new List<IDisposable>();
            OmniTranslatorManager.Instance.OmniTranslatorIsActiveChanged += OnOmniTranslatorIsActiveChanged;

            var vm = (MainViewModel)DataContext;

            // Text and detection handlers are attached only with TopMostOnTooltip set. OnUnloaded
            // removes them regardless, which C# allows for handlers never added.
            if (vm?.Behavior?.CurrentSettings != null && vm.Behavior.CurrentSettings.OmniTranslator.TopMostOnTooltip)
            {
                vm.PropertyChanged += mainViewModel_PropertyChanged;
                vm.Detected += mainViewModel_Detected;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs args)
        {
            MouseHookManager.MouseMove -= OnMouseHookOnOnMouseMove;
            OmniTranslatorManager.Instance.OmniTranslatorIsActiveChanged -= OnOmniTranslatorIsActiveChanged;
            if (DataContext is MainViewModel vm)
            {
                vm.PropertyChanged -= mainViewModel_PropertyChanged;
                vm.Detected -= mainViewModel_Detected;
            }
            mSubs.ForEach(e => e.Dispose());
        }

        /// <summary>
        /// The manager's own handler is subscribed first, so the window is already shown and
        /// restored when this repositions it.
        /// </summary>
        private void OnOmniTranslatorIsActiveChanged(object sender, ActivationEventArgs args)
        {
            if (args.IsActive)
                RefreshWindowPosition();
        }

        /// <summary>
        /// Only OriginalText and TranslatedTexts changes queue a topmost refresh on the dispatcher.
        /// </summary>
        private void mainViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MainViewModel.OriginalText):
                case nameof(MainViewModel.TranslatedTexts):
                    Dispatcher.BeginInvoke(new Action(PatchRefreshTopMost));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Queues a WPFTimer.Do call running PatchRefreshTopMost, with a 50 ms interval, a count of
        /// 20 and ApplicationIdle priority.
        /// </summary>
        private void mainViewModel_Detected(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                WPFTimer.Do(TimeSpan.FromMilliseconds(50), PatchRefreshTopMost, 20, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }));
        }

        private void OnMouseHookOnOnMouseMove(object sender, System.Windows.Forms.MouseEventArgs args)
        {

            SetWindowPositionInFollowMouseMode(args.X, args.Y);

            PatchRefreshTopMost();
        }

        private void RefreshWindowPosition()
        {
            SetWindowPositionInFollowMouseMode(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
        }

        /// <summary>
        /// Below the cursor by half a cursor height plus 25, or above it by its Height when
        /// MaxHeight would pass the working area's bottom. It sits half a cursor width to the
        /// right, shifted left by the overflow near the right edge. With a 32-pixel cursor, a
        /// 1920x1040 area at 0,0, MaxHeight 300, Height 200 and MaxWidth 400: y = 900 gives top 900
        /// - 16 - 200 = 684; x = 1700 gives dif 180 and left 1700 - 16 - 180 = 1504.
        /// </summary>
        private void SetWindowPositionInFollowMouseMode(int x, int y)
        {
            int top;
            if (y + MaxHeight > System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(x, y)).WorkingArea.Height + System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(x, y)).WorkingArea.Y)
                top = (int)(y - (System.Windows.Forms.Cursors.SizeAll.Size.Height / 2) - Height);
            else
                top = y + System.Windows.Forms.Cursors.SizeAll.Size.Height / 2 + 25;

            int left;
            if ((x + MaxWidth + System.Windows.Forms.Cursors.SizeAll.Size.Width) > System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(x, y)).WorkingArea.Width + System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(x, y)).WorkingArea.X)
            {
                var dif = x + MaxWidth - (System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(x, y)).WorkingArea.Width + System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(x, y)).WorkingArea.X);
                left = (int)(x - (System.Windows.Forms.Cursors.SizeAll.Size.Width / 2) - dif);
            }
            else
                left = x + System.Windows.Forms.Cursors.SizeAll.Size.Width / 2;

            Top = top;
            Left = left;
        }

        /// <summary>
        /// -1 is the Win32 insert-after value for the topmost band.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private const UInt32 SWP_NOSIZE = 0x0001;
        private const UInt32 SWP_NOMOVE = 0x0002;
        private const UInt32 SWP_NOACTIVATE = 0x0010;
        private const UInt32 SWP_NOREDRAW = 0x0008;
        private const UInt32 SWP_NOOWNERZORDER = 0x0200;
        private const UInt32 SWP_NOSENDCHANGING = 0x0400;

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern IntPtr SetWindowPos(IntPtr hWnd,
                     IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint wFlags);


        /// <summary>
        /// NOMOVE and NOSIZE make SetWindowPos ignore the passed bounds, and NOACTIVATE keeps focus
        /// unchanged. Before the native window exists the handle is IntPtr.Zero, and nothing is
        /// done.
        /// </summary>
        private void PatchRefreshTopMost()
        {
            var w = Window.GetWindow(this);
            if (w != null)
            {
                var wih = new WindowInteropHelper(w);
                var hWnd = wih.Handle;
                if (hWnd != IntPtr.Zero)
                {
                    SetWindowPos(hWnd, HWND_TOPMOST, (int)w.Left, (int)w.Top, (int)w.Width, (int)w.Height, SWP_NOACTIVATE | SWP_NOOWNERZORDER | SWP_NOSENDCHANGING | SWP_NOMOVE | SWP_NOSIZE | SWP_NOREDRAW);
                }
            }
        }
    }
}
