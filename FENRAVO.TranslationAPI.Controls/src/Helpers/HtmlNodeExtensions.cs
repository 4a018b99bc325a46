/*
 * Helpers for showing HtmlAgilityPack nodes in a WPF TreeView. Each node gets a one-line label
 * made of its name, its inner text and any class, id or value attribute. It then becomes an
 * expanded item whose Tag holds the node.
 */
using HtmlAgilityPack;
using System.Collections.Generic;
using System.Windows.Controls;

namespace FENRAVO.TranslationAPI.Controls.Helpers
{
	public static class HtmlNodeExtensions
	{
		public static string GetAttribute(this HtmlNode node, string key)
		{
			if (node.HasAttributes)
			{
				// Names are compared with ordinal equality, and the first match wins. An absent
				// attribute yields an empty string, which the label builder uses to skip it.
				foreach (var attribute in node.Attributes)
				{
					if (attribute.Name == key)
					{
						return attribute.Value;
					}
				}
			}

			return string.Empty;
		}

		public static string GetNodePrettyText(this HtmlNode node)
		{
			var display = $"[{node.Name}] \"{node.InnerText}\" ";

			var classAttribute = node.GetAttribute("class");
			if (!string.IsNullOrEmpty(classAttribute))
			{
				display += $" class:\"{classAttribute}\"";
			}

			var idAttribute = node.GetAttribute("id");
			if (!string.IsNullOrEmpty(idAttribute))
			{
				display += $" id:\"{idAttribute}\"";
			}

			var valueAttribute = node.GetAttribute("value");
			if (!string.IsNullOrEmpty(valueAttribute))
			{
				display += $" value:\"{valueAttribute}\"";
			}

			return display;
		}

		public static TreeViewItem GetTreeViewItem(this HtmlNode node)
		{
			return new TreeViewItem
			{
				Header = node.GetNodePrettyText(),
				Tag = node,
				IsExpanded = true,
			};
		}

		/// <summary>
		/// Yields each node and then all of its descendants, so the nodes in the collection are
		/// included themselves.
		/// </summary>
		public static IEnumerable<HtmlNode> DescendantsReal(this HtmlNodeCollection nodes)
		{
			foreach (var node in nodes)
			{
				yield return node;
				foreach (var child in node.Descendants())
				{
					yield return child;
				}
			}
		}
	}
}
