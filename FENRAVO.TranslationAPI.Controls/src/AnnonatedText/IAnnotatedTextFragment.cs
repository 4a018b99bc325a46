/*
 * Defines text fragments that turn themselves into WPF inlines. Populate appends a
 * NotSignificantRun whose Tag is the fragment, so each inline can be traced back to the fragment
 * that made it. The paragraph separator reports a fixed string as its text and records the run it
 * created; the plain fragment does not record its run.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Documents;
using FENRAVO.InteractiveTranslator;

namespace FENRAVO.TranslationAPI.Controls.AnnonatedText
{
	[DebuggerDisplay("Paragraph Separator")]
	public class ParagraphSeparatorFragment : ITextFragment
	{
		public string Text
		{
			get { return "<br/>"; }
			// The setter ignores assignments, so the separator's text stays fixed.
			set { }
		}

		public string ParagraphId { get; set; }

		[DefaultValue(null)]
		public AnnotatedTextContainer Parent { get; set; }
		
		public Inline AssociatedInline { get; set; }

		public virtual void Populate(InlineCollection inlineCollection)
		{
			var inline = new NotSignificantRun(Text)
			{
				Tag = this
			};
			inlineCollection.Add(inline);
			this.AssociatedInline = inline;
		}
	}

	[DebuggerDisplay("Text:{Text}")]
	public abstract class TextFragmentBase : ITextFragment
	{
		public abstract void Populate(InlineCollection inlineCollection);
		
		public string Text { get; set; }
		
		public string ParagraphId { get; set; }

		[DefaultValue(null)]
		public AnnotatedTextContainer Parent { get; set; }		

		public Inline AssociatedInline { get; set; }
	}

	public class NotSignificantTextFragment : TextFragmentBase
	{
		public override void Populate(InlineCollection inlineCollection)
		{
			var run = new NotSignificantRun(this.Text)
			{
				Tag = this
			};
			inlineCollection.Add(run);
		}

	}

}
