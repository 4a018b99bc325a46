/*
 * Animates an Opacity dependency property on the behavior itself, not on the element, between a
 * mouse-out and a mouse-in level as the pointer enters and leaves the attached element. The
 * element's own opacity is never changed, so any visible effect comes from whatever reads or binds
 * to this property. Fade-in and fade-out have separate durations, and the write-only Duration sets
 * both at once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;

namespace FENRAVO.WpfApp.Common.Behaviors
{
    public class PanelFadeBehavior : Behavior<UIElement>
    {
        /// <summary>
        /// The registered default of 0.0 matches the default mouse-out level, so a bound target
        /// starts hidden until the first MouseEnter.
        /// </summary>
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(PanelFadeBehavior), new FrameworkPropertyMetadata(0.0));

        private double mMouseOutOpacity;
        private double mMouseInOpacity = 1.0;
        private TimeSpan mInDuration = TimeSpan.FromMilliseconds(200);    // In animation duration.
        private TimeSpan mOutDuration = TimeSpan.FromMilliseconds(200);   // Out animation duration.

        private void Animate(bool show)
        {
            var animation = show ? new DoubleAnimation {Duration = mInDuration,  From = mMouseOutOpacity, To = mMouseInOpacity} :
                                   new DoubleAnimation {Duration = mOutDuration, From = mMouseInOpacity, To = mMouseOutOpacity };
            // Behavior is itself Animatable, so the animation runs on this object's own Opacity;
            // starting a new one replaces the one running.
            BeginAnimation(OpacityProperty, animation);
        }

        public double Opacity
        {
            get { return (double) GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public double MouseOutOpacity
        {
            get { return mMouseOutOpacity; }
            // Unlike the element-level fade, this does not update Opacity; the new level shows
            // only after the next fade out.
            set { mMouseOutOpacity = value; }
        }

        public double MouseInOpacity
        {
            get { return mMouseInOpacity; }
            set { mMouseInOpacity = value; }
        }

        // duration of In animation.
        public TimeSpan InDuration
        {
            get { return mInDuration; }
            set { mInDuration = value; }
        }

        // duration of Out animation.
        public TimeSpan OutDuration
        {
            get { return mOutDuration; }
            set { mOutDuration = value; }
        }

        public TimeSpan Duration
        {
            // Assigning 300 ms here sets both InDuration and OutDuration to 300 ms.
            set { mInDuration = mOutDuration = value; }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseEnter += AssociatedObjectMouseEnter;
            AssociatedObject.MouseLeave += AssociatedObjectMouseLeave;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseEnter -= AssociatedObjectMouseEnter;
            AssociatedObject.MouseLeave -= AssociatedObjectMouseLeave;
        }

        private void AssociatedObjectMouseLeave(object sender, MouseEventArgs e)
        {
            Animate(false);
        }

        private void AssociatedObjectMouseEnter(object sender, MouseEventArgs e)
        {
            Animate(true);
        }
    }
}
