/*
 * Extension methods that add, replace and rebuild paragraphs in a WPF BlockCollection.
 * Replacements insert the new block after the old one and then remove the old one, which keeps the
 * position. ReplaceAtIndex reads the InsertAfterId attached property from BlockExtensions to
 * choose its target.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;

namespace FENRAVO.TranslationAPI.Controls.Helpers
{
	public static class BlockCollectionExtensions
	{
		public static void AddRange(this BlockCollection @this, IEnumerable<Paragraph> paragraphs)
		{
			foreach (var p in paragraphs)
			{
				@this.Add(p);
			}
		}

		public static void ReplaceAll(this BlockCollection @this, IEnumerable<Paragraph> paragraphs)
		{
			@this.Clear();

			@this.AddRange(paragraphs);
		}

		public static void ReplaceFromList(this BlockCollection @this, List<KeyValuePair<int, Paragraph>> paragraphToReplace)
		{
			var i = 0;

			while (i < @this.Count)
			{
				// When no key matches, FirstOrDefault gives a default pair with a null Value,
				// which the check below treats as no replacement.
				var replaceWith = paragraphToReplace.FirstOrDefault(p => p.Key == i);

				if (replaceWith.Value != null)
				{
					var blockToReplace = @this.ElementAtOrDefault(i);
					if (blockToReplace != null)
					{
						@this.InsertAfter(blockToReplace, replaceWith.Value);
						@this.Remove(blockToReplace);
					}
				}

				// Used entries are removed, so afterwards only keys at or past the collection's
				// count are left, and these are appended in list order. With 3 blocks and keys 1
				// and 5, block 1 is replaced and the key-5 paragraph becomes the fourth block.
				paragraphToReplace.Remove(replaceWith);

				i++;
			}

			if (paragraphToReplace.Any())
			{
				foreach (var paragraphAdd in paragraphToReplace)
				{
					@this.Add(paragraphAdd.Value);
				}
			}
		}

		/// <summary>
		/// Rebuilds this collection in the order of source, reusing an existing block whose Tag
		/// equals the source Tag, each at most once, and adding an empty Paragraph where none matches.
		/// </summary>
		public static void RebuildTree(this BlockCollection @this, BlockCollection source)
		{
			var existingBlocks = new List<Block>(@this);

			@this.Clear();

			foreach (var sourceBlock in source)
			{
				var sourceTag = sourceBlock.Tag;

				var existingBlock = existingBlocks.FirstOrDefault(b => Equals(sourceBlock.Tag, b.Tag));
				if (existingBlock != null)
				{
					existingBlocks.Remove(existingBlock);
					existingBlock.Tag = sourceTag;

					@this.Add(existingBlock);
				}
				else
				{
					@this.Add(new Paragraph { Tag = sourceTag });

				}
			}
		}

		public static void ReplaceAtIndex(this BlockCollection @this, KeyValuePair<string, Block> blockToReplace)
		{
			// The marker is read and then cleared on the new block. An empty marker replaces the
			// block whose Tag equals the key; otherwise the block right after the one tagged with
			// the marker is replaced.
			var insertAfterId = BlockExtensions.GetInsertAfterId(blockToReplace.Value);
			BlockExtensions.SetInsertAfterId(blockToReplace.Value, string.Empty);

			if (string.IsNullOrEmpty(insertAfterId))
			{
				foreach (var block in @this)
				{
					if ((string)block.Tag == blockToReplace.Key)
					{
						@this.InsertAfter(block, blockToReplace.Value);
						@this.Remove(block);
						return;
					}
				}
			}
			else
			{
				var startReplace = false;
				foreach (var block in @this)
				{
					if (startReplace)
					{
						@this.InsertAfter(block, blockToReplace.Value);
						@this.Remove(block);
						return;
					}

					if ((string)block.Tag == insertAfterId)
					{
						startReplace = true;
					}
				}
			}

		}
	}
}
