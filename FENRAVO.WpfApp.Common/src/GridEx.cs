using System.Windows;
using System.Windows.Controls;

namespace FENRAVO.WpfApp.Common
{
    /// <summary>
    /// Class to support margins around the cells of a Grid
    /// </summary>
    public class GridEx : Grid
    {
        public static readonly DependencyProperty CellMarginProperty =
           DependencyProperty.Register("CellMargin", typeof(Thickness), typeof(GridEx),
           new FrameworkPropertyMetadata(new Thickness(0)) { AffectsArrange = true, AffectsMeasure = true });

        public static readonly DependencyProperty ColumnSpacingProperty =
           DependencyProperty.Register("ColumnSpacing", typeof(double), typeof(GridEx),
           new FrameworkPropertyMetadata((double)0) { AffectsArrange = true, AffectsMeasure = true });

        public static readonly DependencyProperty RowSpacingProperty =
           DependencyProperty.Register("RowSpacing", typeof(double), typeof(GridEx),
           new FrameworkPropertyMetadata((double)0) { AffectsArrange = true, AffectsMeasure = true });

        public Thickness CellMargin
        {
            get
            {
                return (Thickness)GetValue(CellMarginProperty);
            }
            set
            {
                SetValue(CellMarginProperty, value);
                // Bindings, styles and XAML set the value without calling this setter. Those
                // changes reach the children through AffectsMeasure and MeasureOverride.
                UpdateChildMargins();
            }
        }

        public double ColumnSpacing
        {
            get
            {
                return (double)GetValue(ColumnSpacingProperty);
            }
            set
            {
                SetValue(ColumnSpacingProperty, value);
                UpdateChildMargins();
            }
        }

        public double RowSpacing
        {
            get
            {
                return (double)GetValue(RowSpacingProperty);
            }
            set
            {
                SetValue(RowSpacingProperty, value);
                UpdateChildMargins();
            }
        }

        /// <summary>
        /// Update the margins of the child of the Grid to support spacing
        /// </summary>
        public void UpdateChildMargins()
        {
            // The outer edges are found from the highest row and column a child covers, spans
            // included, not from the row and column definitions.
            var maxColumn = 0;
            var maxRow = 0;

            // Work out how many columns and rows we have
            foreach (UIElement o in InternalChildren)
            {
                var row = GetRow(o) + GetRowSpan(o) - 1;
                var col = GetColumn(o) + GetColumnSpan(o) - 1;
                if (row > maxRow)
                    maxRow = row;
                if (col > maxColumn)
                    maxColumn = col;
            }
            // Update the margins of each cell based on the spacing and margin property values 
            foreach (var child in InternalChildren)
            {
                // Elements without a Margin are skipped but still count toward the highest row and
                // column above.
                var element = child as FrameworkElement;
                if (element == null) 
                    continue;

                var row = GetRow(element);
                var col = GetColumn(element);

                // Adjust spacing for grid cells (append half of ColumnSpacing and RowSpacing to each side of cell)
                var left = 0.5f;
                var top = 0.5f;
                var right = 0.5f;
                var bottom = 0.5f;

                // Outer edges get no spacing, so spacing appears only between cells. With
                // ColumnSpacing 10 and three columns, the gaps are 0 | 5+5 | 5+5 | 0.
                if (row == 0)
                    top = 0;
                if (row + GetRowSpan(element) - 1 == maxRow)
                    bottom = 0;
                if (col == 0)
                    left = 0;
                if (col + GetColumnSpan(element) - 1 == maxColumn)
                    right = 0;

                var existing = CellMargin;
                var rowSpacing = RowSpacing;
                var colSpacing = ColumnSpacing;
                // This replaces any Margin set on the child. CellMargin is added on every side
                // before the spacing share.
                element.Margin = new Thickness(existing.Left + (colSpacing * left), existing.Top + (rowSpacing * top),
                    existing.Right + (colSpacing * right), existing.Bottom + (rowSpacing * bottom));
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // This runs on every measure, so added children and changed spacing get new margins
            // before layout.
            UpdateChildMargins();
            return base.MeasureOverride(availableSize);
        }
    }
}
