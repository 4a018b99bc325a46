using System;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace FENRAVO.WpfApp.Common
{
    /// <summary>
    ///     Resize内容控制的节流
    /// </summary>
    public class ResizeThrottleContentControl : ContentControl
    {
        /// <summary>
        /// Built on each load from SizeChanged; both subscriptions below share it, so each size
        /// change reaches both the throttled and the immediate path.
        /// </summary>
        private IObservable<System.Reactive.EventPattern<SizeChangedEventArgs>> mObservable;

        /// <summary>
        /// 尺寸改变无节流的控制
        /// </summary>
        public static readonly DependencyProperty NoThrottleEnabledProperty =
            DependencyProperty.Register(nameof(NoThrottleEnabled), typeof(bool), typeof(ResizeThrottleContentControl), new PropertyMetadata(false));

        private IDisposable mSizeChangedRegistration;
        private IDisposable mSizeChangedNoThrottleRegistration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResizeThrottleContentControl"/> class.
        /// </summary>
        public ResizeThrottleContentControl() {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Clipping hides the child while it is still at its old, larger size during the
            // throttle window.
            ClipToBounds = true;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) {
            // Both registrations are created only in OnLoaded; an unload without a prior load
            // would hit null here.
            mSizeChangedRegistration.Dispose();
            mSizeChangedNoThrottleRegistration.Dispose();
        }

        /// <summary>
        /// 当加载完成时
        /// </summary>
        /// <param name="sender">事件发送源</param>
        /// <param name="e">事件参数</param>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            // Sizes the child once up front, since SizeChanged may already have fired before the
            // subscriptions exist.
            UpdateContent(true);
            mObservable =
                Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(
                    handler => SizeChanged += handler, handler => SizeChanged -= handler);

            // Throttle waits until 50 ms pass with no further size change, then resizes once on
            // the dispatcher, so UI access stays on the UI thread.
            mSizeChangedRegistration =
                mObservable.Throttle(TimeSpan.FromMilliseconds(50), new DispatcherScheduler(Dispatcher))
                    .Subscribe(args => UpdateContent(true));

            // Fires on every size change; UpdateContent ignores it unless NoThrottleEnabled is
            // set.
            mSizeChangedNoThrottleRegistration =
                mObservable.Subscribe(args => UpdateContent(false));
        }

        /// <summary>
        /// 是否无节流控制
        /// </summary>
        public bool NoThrottleEnabled {
            get => (bool)GetValue(NoThrottleEnabledProperty);
            set => SetValue(NoThrottleEnabledProperty, value);
        }

        /// <summary>
        /// The child fills the inner area, e.g. ActualWidth 300 with borders 2 and 2 gives a child
        /// width of 296; a size smaller than the borders gives 0. Non-FrameworkElement content is
        /// left alone.
        /// </summary>
        private void UpdateContent(bool throttled) {
            if (throttled || NoThrottleEnabled) {
                var content = Content as FrameworkElement;
                if (content != null) {
                    content.Width = Math.Max(0, ActualWidth - (BorderThickness.Left + BorderThickness.Right));
                    content.Height = Math.Max(0, ActualHeight - (BorderThickness.Top + BorderThickness.Bottom));
                }
            }
        }
    }
}
