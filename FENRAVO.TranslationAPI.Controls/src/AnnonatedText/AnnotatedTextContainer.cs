/*
 * Base for both the root text and segments. It holds an ordered list of fragments, exposes their
 * joined text, renders them into WPF inlines, and walks them to fill an IAnnotatedTextIndex. The
 * static Import flattens an HTML subtree into one fragment per text node. It picks a token type
 * from the class of the text's parent span, then lets the token climb the ancestors for extra
 * attributes. Fragments normally join a container through Add, which also sets their Parent, so a
 * token's ParentSegment and Language depend on which container received it.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Documents;
using FENRAVO.TranslationAPI.Controls.Helpers;

namespace FENRAVO.TranslationAPI.Controls.AnnonatedText
{
    /// <summary>
    /// A container of AnnotatedText fragments
    /// </summary>
    public abstract class AnnotatedTextContainer
    {
        #region Mandatory implementation for derived classes

        /// <summary>
        /// Rebuilt on every read by joining each fragment's Text in order. A segment contributes
        /// its own joined text, so the root's Text is the whole document text.
        /// </summary>
        public string Text
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (var f in Fragments)
                {
                    sb.Append(f.Text);
                }
                return sb.ToString();
            }
        }

        [DefaultValue(null)]
        public AnnotatedTextContainer Parent { get; set; }

        /// <summary>
        /// By default each fragment's inlines are appended straight into the given collection.
        /// Segment overrides this to wrap them in a span.
        /// </summary>
        public virtual void Populate(InlineCollection inlineCollection)
        {
            foreach (var f in Fragments)
            {
                f.Populate(inlineCollection);
            }
        }

        #endregion

        #region globals

        /// <summary>
        /// Kept in document order; Text, Populate, GenerateIndex and AnnotatedText.Generate all
        /// depend on that order.
        /// </summary>
        protected readonly List<ITextFragment> Fragments = new List<ITextFragment>();

        #endregion

        #region To be invoked by subclass

        /// <summary>
        /// Null fragments are ignored. Setting Parent here is what links a token to its segment.
        /// </summary>
        protected void Add(ITextFragment textFragment)
        {
            if (textFragment != null)
            {
                Fragments.Add(textFragment);
                textFragment.Parent = this;
            }
        }

        /// <summary>
        /// Indexes the tokens and segments directly in this container, then recurses into each
        /// segment after indexing it. Plain text and separators are skipped.
        /// </summary>
        protected void GenerateIndex(IAnnotatedTextIndex intoIndex)
        {
            foreach (var f in Fragments)
            {
                if (f is Token)
                {
                    intoIndex.Add(f as Token);
                }
                else if (f is Segment)
                {
                    var s = f as Segment;
                    intoIndex.Add(s);
                    s.GenerateIndex(intoIndex);
                }
            }
        }

        #endregion

        #region Static utility functions

        /// <summary>
        /// Descendants excludes the node itself and yields text nodes at any depth in document
        /// order. Nested markup is therefore flattened: each text node becomes exactly one fragment
        /// in intoContainer.
        /// </summary>
        public static void Import(HtmlNode node, AnnotatedTextContainer intoContainer, string paragraphId)
        {
            var nodeList = node.Descendants().Where(x => x.Name == "#text");

            foreach (var n in nodeList)
            {
                string text = WebUtility.HtmlDecode(n.InnerText);
                var p = n.ParentNode;
                
                Token tok = null;
                // Only a text node whose direct parent is a span can become a token. Text inside
                // any other element, or inside a span with an unlisted class, falls through to the
                // plain-text branch.
                if (p.Name == "span")
                {
                    var c = p.GetAttribute("class");
                    var i = p.GetAttribute("id");
                    // HTML Text is in an annotated span, create a new token
                    switch (c)
                    {
                        // Here the text's parent is the user-dictionary span, so the token comes
                        // from the span above it. p moves up one level; if that span is not a word
                        // token, tok stays null and the text is added as plain text.
                        case "fenravo_ud": // possibly a user-defined word
                            p = n.ParentNode.ParentNode; // look up the ud node
                            c = p != null ? p.GetAttribute("class") : null;
                            if (c == "fenravo_token_word")
                            {
                                i = n.ParentNode.ParentNode.GetAttribute("id");
                                if (String.Equals(n.ParentNode.ParentNode.GetAttribute("value"), "*") || i.EndsWith("_0"))
                                {
                                    tok = new WordToken(p) { Id = i, Text = text, ParagraphId = paragraphId, UserDict = true };
                                }
                                else
                                    tok = new WordToken(p) { Id = i, Text = text, ParagraphId = paragraphId, UserDict = true };
                            }
                            break;
                        case "fenravo_token_word":
                            if (String.Equals(n.ParentNode.GetAttribute("value"), "*") || i.EndsWith("_0"))
                            {
                                tok = new WordToken(p) { Id = i, Text = text, ParagraphId = paragraphId };
                            }
                            else
                                tok = new WordToken(p) { Id = i, Text = text, ParagraphId = paragraphId };
                            break;
                        case "fenravo_token_punctuation":
                            tok = new PonctuationToken(p) { Id = i, Text = text, ParagraphId = paragraphId };
                            break;
                        // Class names are compared case-sensitively, so only this exact spelling
                        // yields a SymbolToken.
                        case "fenravo_token_Symbol":
                            tok = new SymbolToken(p) { Id = i, Text = text, ParagraphId = paragraphId };
                            break;
                        case "fenravo_token_numeric":
                            tok = new NumericToken(p) { Id = i, Text = text, ParagraphId = paragraphId };
                            break;
                        case "fenravo_token_entity":
                            tok = new EntityToken(p) { Id = i, Text = text, ParagraphId = paragraphId };
                            break;
                        default:
                            break;
                    }
                }
                if (tok != null)
                {
                    // The climb starts above the token's own span, whose class and value have
                    // already been used. In the fenravo_ud case p has moved up, so the climb
                    // begins at the word span's parent.
                    tok.Import(p.ParentNode); // process all nodes up the chain
                    intoContainer.Add(tok); // add the text to the current segment
                }
                else
                {
                    intoContainer.Add(
                        new NotSignificantTextFragment() { Text = text, ParagraphId = paragraphId});
                    // add the text to the current segment
                }
            }
        }

        #endregion
    }
}
