/*
 * Attaches two values to WPF blocks through attached dependency properties: a BlockState that
 * defaults to New and an insert-after id that defaults to empty. Typed get and set helpers for
 * both work on any DependencyObject. The class also tests whether a text pointer lies inside a
 * block and reads a block's plain text.
 */
using System.Windows;
using System.Windows.Documents;

namespace FENRAVO.TranslationAPI.Controls.Helpers
{
	public static class BlockExtensions
	{
		public static readonly DependencyProperty TranslationStateProperty = DependencyProperty.RegisterAttached("TranslationState", typeof(BlockState), typeof(Block), new FrameworkPropertyMetadata(BlockState.New));
		public static readonly DependencyProperty InsertAfterIdProperty = DependencyProperty.RegisterAttached("InsertAfterId", typeof(string), typeof(Block), new FrameworkPropertyMetadata(string.Empty));

		public static bool Contains(this Block @this, TextPointer textPointer)
		{
			// Both comparisons are strict, so a pointer exactly at ContentStart or ContentEnd
			// counts as outside.
			return @this.ContentStart.CompareTo(textPointer) == -1 &&
				@this.ContentEnd.CompareTo(textPointer) == 1;
		}

		public static string GetText(this Block @this)
		{
			return new TextRange(@this.ContentStart, @this.ContentEnd).Text;
		}

		public static void SetTranslationState(this DependencyObject element, BlockState value)
		{
			element.SetValue(TranslationStateProperty, value);
		}

		public static BlockState GetTranslationState(this DependencyObject element)
		{
			return (BlockState)element.GetValue(TranslationStateProperty);
		}

		public static void SetInsertAfterId(this DependencyObject element, string value)
		{
			element.SetValue(InsertAfterIdProperty, value);
		}

		public static string GetInsertAfterId(this DependencyObject element)
		{
			return (string)element.GetValue(InsertAfterIdProperty);
		}
	}
}
