using System.Windows.Documents;

namespace FENRAVO.TranslationAPI.Controls.Helpers
{
	public static class TextPointerExtensions
	{
		/// <summary>
		/// Moves forward by count insertion positions; it stops at the last one when fewer remain.
		/// </summary>
		public static TextPointer MoveNext(this TextPointer @this, int count)
		{
			return Move(@this, count, LogicalDirection.Forward);
		}

		/// <summary>
		/// Moves backward by count insertion positions; it stops at the first one when fewer remain.
		/// </summary>
		public static TextPointer MovePrev(this TextPointer @this, int count)
		{
			return Move(@this, count, LogicalDirection.Backward);
		}

		private static TextPointer Move(TextPointer pointer, int count, LogicalDirection direction)
		{
			for (var i = 0; i < count && pointer != null; i++)
			{
				var next = pointer.GetNextInsertionPosition(direction);
				if (next == null)
				{
					break;
				}
				pointer = next;
			}
			return pointer;
		}
	}
}
