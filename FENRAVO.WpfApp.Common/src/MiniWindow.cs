/*
 * Base window that closes itself when Escape is pressed. When AutoClose is set, it also closes
 * when it loses activation. The Closing handler sets a flag so that the deactivation that may
 * follow does not call Close a second time. Subclasses override OnLoadedAsync to do work once the
 * window has loaded.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;

namespace FENRAVO.WpfApp.Common
{
    /// <summary>
    /// 迷你窗口
    /// </summary>
    public class MiniWindow : MetroWindow
    {
        /// <summary>
        /// Set once the window starts closing and never reset. OnDeactivated checks it.
        /// </summary>
        private bool mIsClosing;

        private bool mAutoClose;

        /// <summary>
        /// 初始化一个新的<see cref="MiniWindow"/>类
        /// </summary>
        public MiniWindow() {
            Loaded += OnLoadedAsync;
            Closing += OnClosing;
            // PreviewKeyDown is a tunneling event, so Escape reaches this window first, before the
            // focused child gets it.
            PreviewKeyDown += HandleEsc;
        }

        private void OnClosing(object sender, CancelEventArgs e) {
            mIsClosing = true;
        }

        private void HandleEsc(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                Close();
            }
        }

        /// <summary>
        /// 当加载完毕时
        /// </summary>
        /// <param name="sender">事件发送源</param>
        /// <param name="e">事件参数</param>
        protected virtual async void OnLoadedAsync(object sender, RoutedEventArgs e) { }

        /// <summary>
        /// 是否自动关闭
        /// </summary>
        public bool AutoClose {
            get => mAutoClose;
            set {
                // Returning early on an unchanged value keeps the Deactivated handler from being
                // attached twice or detached when it was never attached.
                if (mAutoClose == value) {
                    return;
                }

                if (value) {
                    Deactivated += OnDeactivated;
                } else {
                    Deactivated -= OnDeactivated;
                }
                mAutoClose = value;
            }
        }

        private void OnDeactivated(object sender, EventArgs e) {
            var miniWindow = sender as MiniWindow;
            if (miniWindow != null && !miniWindow.mIsClosing) {
                try {
                    // Any exception from this Close call is caught and discarded.
                    miniWindow.Close();
                } catch(Exception)
                {
                }
            }
        }
    }
}
