/*
 * Sets the FontSize of text elements from two attached values, a base size and a scale, so a
 * subtree can be resized from one place. Both properties share one change callback, which
 * multiplies the element's current base by its current scale and writes the product into FontSize.
 * Only TextBlock, TextBoxBase and TextElement are resized; other elements ignore the values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace FENRAVO.WpfApp.Common
{
    public class GlobalFontSize : DependencyObject
    {
        /// <summary>
        /// The default of 0 leaves FontSize untouched until a positive base arrives; Inherits makes
        /// the callback also run on descendants whose inherited value changes.
        /// </summary>
        public static readonly DependencyProperty BaseFontSizeProperty =
            DependencyProperty.RegisterAttached("BaseFontSize", typeof (double), typeof (GlobalFontSize),
                new FrameworkPropertyMetadata(0D, FrameworkPropertyMetadataOptions.Inherits, UpdateFontSize()));

        /// <summary>
        /// Not inherited, so it is set per element; the default of 1 leaves the base size
        /// unchanged.
        /// </summary>
        public static readonly DependencyProperty FontSizeScaleProperty =
            DependencyProperty.RegisterAttached("FontSizeScale", typeof(double), typeof(GlobalFontSize),
                new FrameworkPropertyMetadata(1D, UpdateFontSize()));

        public static double GetBaseFontSize(DependencyObject obj)
        {
            return (double)obj.GetValue(BaseFontSizeProperty);
        }

        public static void SetBaseFontSize(DependencyObject obj, double value)
        {
            obj.SetValue(BaseFontSizeProperty, value);
        }

        public static double GetFontSizeScale(DependencyObject obj)
        {
            return (double)obj.GetValue(FontSizeScaleProperty);
        }

        public static void SetFontSizeScale(DependencyObject obj, double value)
        {
            obj.SetValue(FontSizeScaleProperty, value);
        }

        // ReSharper disable once InconsistentNaming
        static PropertyChangedCallback UpdateFontSize()
        {
            return (s, a) =>
            {
                // For example, a base of 12 and a scale of 1.5 give 18; a zero or negative product
                // skips the write and the element keeps its old FontSize.
                var targetFontSize = GetBaseFontSize(s)*GetFontSizeScale(s);
                if (targetFontSize <= 0) return;

                TextBlock textBlock;
                if ((textBlock = s as TextBlock) != null)
                {
                    textBlock.FontSize = targetFontSize;
                    return;
                }

                TextBoxBase textBoxBase;
                if ((textBoxBase = s as TextBoxBase) != null)
                {
                    textBoxBase.FontSize = targetFontSize;
                    return;
                }

                TextElement textElement;
                if ((textElement = s as TextElement) != null)
                {
                    textElement.FontSize = targetFontSize;
                }
            };
        }
    }
}
