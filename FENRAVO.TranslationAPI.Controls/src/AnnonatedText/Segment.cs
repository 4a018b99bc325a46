/*
 * A segment is both a container and a fragment: it sits in its parent's fragment list and holds
 * its own tokens and text. It carries the id, paragraph id and language given by the importer.
 */
using System.Diagnostics;
using System.Windows.Documents;
using FENRAVO.InteractiveTranslator;

namespace FENRAVO.TranslationAPI.Controls.AnnonatedText
{
    /// <summary>
    /// A logical segment of analyzed text
    /// </summary>
    [DebuggerDisplay("{Text}")]
    public class Segment : AnnotatedTextContainer, ITextFragment
    {
        #region implemented for subclass

        public string Language { get; set; }

        public string Id { get; private set; }

        public Inline AssociatedInline { get; set; }
        public string ParagraphId { get; set; }

        public Segment(AnnotatedTextContainer parent, string id, string paragraphId, string language)
        {
            Parent = parent;
            Id = id;
            ParagraphId = paragraphId;
            Language = language;
        }

        /// <summary>
        /// Wraps all child fragments in one SegmentSpan whose Tag points back to this segment, so a
        /// click on the span can be traced to the segment.
        /// </summary>
        public override void Populate(InlineCollection inlineCollection)
        {
            SegmentSpan newSpan = new SegmentSpan { Id = Id, Tag = this };

            inlineCollection.Add(newSpan);

            foreach (var f in Fragments)
            {
                f.Populate(newSpan.Inlines);
            }
            // Stays null until Populate runs and is replaced on each call, so it always refers to
            // the most recent span.
            AssociatedInline = newSpan;
        }

        #endregion
    }
}
