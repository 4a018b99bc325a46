using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FENRAVO.TranslationAPI.Controls.AnnonatedText
{
    /// <summary>
    /// Contract for a piece of text that renders itself into document inlines and keeps links to
    /// both its container and its rendered inline.
    /// </summary>
    public interface ITextFragment
    {
        /// <summary>
        /// Text for this element.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Pargraph containing this fragment.
        /// </summary>
        string ParagraphId { get; }

        /// <summary>
        /// Set by parent after it'stext has been populated. Allows for quick back and forth acess
        /// between typography and flow.
        /// </summary>
        [DefaultValue(null)]
        AnnotatedTextContainer Parent { get; set; }

        /// <summary>
        /// The inline this fragment produced, kept so the flow document can be mapped back to the
        /// fragment.
        /// </summary>
        Inline AssociatedInline { get; set; }
        /// <summary>
        /// Populate the content into an inline collection. For eg, Tokens generally will add one
        /// run of text.
        /// </summary>
        void Populate(InlineCollection inlineCollection);
    }
}
