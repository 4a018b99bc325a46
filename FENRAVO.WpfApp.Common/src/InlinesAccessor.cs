/*
 * Exposes a List<Inline> as an attached property on TextBlock, so a text block's inlines can be
 * supplied as one value, for example through binding. Each change rebuilds the block's Inlines
 * from the new list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FENRAVO.WpfApp.Common
{
    /// <summary>
    /// 内联访问
    /// </summary>
    public static class InlinesAccessor
    {
        /// <summary>
        /// 定义Setter属性
        /// </summary>
        public static readonly DependencyProperty SetterProperty =
            DependencyProperty.RegisterAttached("Setter", typeof(List<Inline>), typeof(InlinesAccessor),
                new PropertyMetadata(null, OnInlineAccessorPropertyChanged));

        /// <summary>
        /// 获取Setter属性
        /// </summary>
        /// <param name="element">TextBlock控件</param>
        /// <returns>Inline列表</returns>
        public static List<Inline> GetSetter(TextBlock element)
        {
            // A null element gives null, and so does a stored value that is not a List<Inline>.
            return element?.GetValue(SetterProperty) as List<Inline>;
        }

        /// <summary>
        /// 设置Setter属性
        /// </summary>
        /// <param name="element">TextBlock控件</param>
        /// <param name="value">Inline列表</param>
        public static void SetSetter(TextBlock element, List<Inline> value)
        {
            // A null element is ignored without raising an error.
            element?.SetValue(SetterProperty, value);
        }

        /// <summary>
        /// 当Inline访问属性改变时的事件
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="e">参数</param>
        private static void OnInlineAccessorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var tb = d as TextBlock;
            if (tb != null) {
                // The old inlines are cleared first, so assigning null or an empty list leaves the
                // TextBlock empty. A non-empty list is added in order.
                tb.Inlines.Clear();
                (e.NewValue as List<Inline>)?.ForEach(inl => tb.Inlines.Add(inl));
            }
        }
    }
}
