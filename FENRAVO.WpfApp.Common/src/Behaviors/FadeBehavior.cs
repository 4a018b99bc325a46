/*
 * Fades an element's opacity between a mouse-out level and a mouse-in level as the pointer enters
 * and leaves it. Attaching sets the element to the mouse-out level and subscribes to MouseEnter
 * and MouseLeave. Each of those events starts a DoubleAnimation on the element's own Opacity
 * property, and that animation replaces any animation already running there.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;

namespace FENRAVO.WpfApp.Common.Behaviors
{
    public class FadeBehavior : Behavior<UIElement>
    {
        /// <summary>
        /// Defaults to 0, so an element with no MouseOutOpacity set stays fully transparent until
        /// the pointer enters it.
        /// </summary>
        private double mMouseOutOpacity;
        private double mMouseInOpacity = 1.0;
        private int mDuration = 200;

        private void Animate(bool show)
        {
            // mDuration is read on every call, so a change to Duration takes effect on the next
            // fade; the default 200 gives a fifth of a second.
            TimeSpan duration = new TimeSpan(0, 0, 0, 0, mDuration);
            var animation = new DoubleAnimation
            {
                Duration = new Duration(duration),
            };

            // From is set explicitly rather than taken from the current value, so leaving halfway
            // through a fade-in jumps to the in level and then fades out.
            if (show)
            {
                animation.From = mMouseOutOpacity;
                animation.To = mMouseInOpacity;
            }
            else
            {
                animation.From = mMouseInOpacity;
                animation.To = mMouseOutOpacity;
            }

            AssociatedObject.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        public double MouseOutOpacity
        {
            get { return mMouseOutOpacity; }
            set
            {
                mMouseOutOpacity = value;
                // Before attachment there is no element, and OnAttached applies the value later;
                // after attachment the new level is pushed to the element at once.
                if (AssociatedObject != null)
                    AssociatedObject.Opacity = mMouseOutOpacity;
            }
        }

        public double MouseInOpacity
        {
            get { return mMouseInOpacity; }
            set { mMouseInOpacity = value; }
        }

        // duration in milliseconds
        public int Duration
        {
            get { return mDuration; }
            set { mDuration = value; }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Gives the element its resting level before the first hover.
            AssociatedObject.Opacity = mMouseOutOpacity;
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
