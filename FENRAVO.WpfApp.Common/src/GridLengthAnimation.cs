/*
 * Animates a GridLength between its own From and To values, for use on grid row or column sizes.
 * GetCurrentValue reads only the numeric Value of both ends, ignoring their units and the default
 * origin and destination passed in by the clock, and always returns a star length.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace FENRAVO.WpfApp.Common
{
    public class GridLengthAnimation : AnimationTimeline
    {
        public override System.Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        /// <summary>
        /// Freezable calls this to create the new instance when the animation is cloned.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public static readonly DependencyProperty FromProperty;
        public static readonly DependencyProperty ToProperty;

        static GridLengthAnimation()
        {
            FromProperty = DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));
            ToProperty = DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));
        }

        public GridLength From
        {
            get { return (GridLength)GetValue(GridLengthAnimation.FromProperty); }
            set { SetValue(GridLengthAnimation.FromProperty, value); }
        }

        public GridLength To
        {
            get { return (GridLength)GetValue(GridLengthAnimation.ToProperty); }
            set { SetValue(GridLengthAnimation.ToProperty, value); }
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue,
            AnimationClock animationClock)
        {
            var fromVal = ((GridLength)GetValue(GridLengthAnimation.FromProperty)).Value;
            var toVal = ((GridLength)GetValue(GridLengthAnimation.ToProperty)).Value;

            // Both branches interpolate linearly from From to To: From 4, To 2 at progress 0.25
            // gives 0.75*2+2 = 3.5 star; From 1, To 3 gives 0.25*2+1 = 1.5 star.
            if (fromVal > toVal)
                return new GridLength((1 - animationClock.CurrentProgress.Value) * (fromVal - toVal) + toVal,
                    GridUnitType.Star);

            return new GridLength(animationClock.CurrentProgress.Value * (toVal - fromVal) + fromVal, GridUnitType.Star);
        }
    }
}
