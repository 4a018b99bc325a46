using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace FENRAVO.WpfApp.Common
{
    /// <summary>
    /// Busy indicator: while IsActive is set, an open ring turns once per second; otherwise nothing
    /// is drawn.
    /// </summary>
    public class ProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive", typeof(bool), typeof(ProgressRing), new FrameworkPropertyMetadata(false, OnIsActiveChanged));

        private readonly RotateTransform mRotation = new RotateTransform();
        private readonly Ellipse mRing;

        public ProgressRing()
        {
            mRing = new Ellipse
            {
                Width = 32,
                Height = 32,
                StrokeThickness = 4,
                // Dash lengths count in stroke thicknesses: the circle is about 22 long, so a dash of
                // 16 and a gap of 6 leave one open quarter that shows the turn.
                StrokeDashArray = new DoubleCollection { 16, 6 },
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = mRotation,
                Visibility = Visibility.Collapsed
            };
            mRing.SetBinding(Shape.StrokeProperty, new System.Windows.Data.Binding("Foreground") { Source = this });
            AddVisualChild(mRing);
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return mRing;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            mRing.Measure(constraint);
            return mRing.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Centred in the space given, so it sits over the middle of the area it covers.
            var size = mRing.DesiredSize;
            mRing.Arrange(new Rect(new Point((arrangeBounds.Width - size.Width) / 2, (arrangeBounds.Height - size.Height) / 2), size));
            return arrangeBounds;
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ring = (ProgressRing)d;
            if ((bool)e.NewValue)
            {
                ring.mRing.Visibility = Visibility.Visible;
                ring.mRotation.BeginAnimation(RotateTransform.AngleProperty,
                    new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
            }
            else
            {
                ring.mRing.Visibility = Visibility.Collapsed;
                // A null animation stops the turn and lets the angle fall back to its base value.
                ring.mRotation.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }
    }
}
