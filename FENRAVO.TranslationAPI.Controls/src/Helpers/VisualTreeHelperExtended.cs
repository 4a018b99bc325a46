using System.Windows;
using System.Windows.Media;

namespace FENRAVO.TranslationAPI.Controls.Helpers
{
		public static class VisualTreeHelperExtended
    {
		/// <summary>
		/// Returns the first descendant of type T, searching depth-first; when childName is set,
		/// the element's Name must also match. Returns null when nothing matches.
		/// </summary>
		public static T FindChild<T>(this DependencyObject parent, string childName)
		   where T : DependencyObject
		{
			// Confirm parent is valid.
			if (parent == null) return null;

			T foundChild = null;

			var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
			for (var i = 0; i < childrenCount; i++)
			{
				// A child of type T whose name does not match is still searched, because a match
				// may lie below it.
				var child = VisualTreeHelper.GetChild(parent, i);
				// If the child is not of the request child type child
				if (!(child is T))
				{
					//recursively drill down the tree
					foundChild = FindChild<T>(child, childName);

					// If the child is found, break so we do not overwrite the found child. 
					if (foundChild != null) break;
				}
				else if (!string.IsNullOrEmpty(childName))
				{
					// A T that is not a FrameworkElement has no Name, so it never matches a name
					// search.
					var frameworkElement = child as FrameworkElement;
					// If the child's name is set for search
					if (frameworkElement != null && frameworkElement.Name == childName)
					{
						// if the child's name is of the request name
						foundChild = (T)child;
						break;
					}
					else
					{
						// recursively drill down the tree
						foundChild = FindChild<T>(child, childName);

						// If the child is found, break so we do not overwrite the found child. 
						if (foundChild != null) break;
					}
				}
				else
				{
					// child element found.
					foundChild = (T)child;
					break;
				}

			}

			return foundChild;
		}
	}
}
