/*
 * Turns HTML returned by the translation service into a tree of fragments, and keeps lookup tables
 * of tokens and segments by id for each paragraph. Import parses the HTML and walks the children
 * of /html/body. It sorts them into segments, paragraph separators, plain text, and other nodes,
 * which go to the base class's generic importer. GenerateIndex then fills TokensById and
 * SegmentsById through the IAnnotatedTextIndex methods here. When a previous text is passed, its
 * two dictionaries are reused by reference, so the index keeps growing across imports. Generate
 * later turns the fragments into WPF paragraphs, splitting at each separator.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Documents;
using FENRAVO.TranslationAPI.Controls.Helpers;

namespace FENRAVO.TranslationAPI.Controls.AnnonatedText
{
    /// <summary>
    /// Top level external class to deser from raw HTML
    /// </summary>
    [DebuggerDisplay("{Text}")]
    public class AnnotatedText : AnnotatedTextContainer, IAnnotatedTextIndex
    {
        #region ctor

        /// <summary>
        /// The root of the fragment tree has no parent. Both dictionaries start empty, and a
        /// paragraph only gets an entry when the static Import creates it.
        /// </summary>
        public AnnotatedText()
        {
            // force to null
            Parent = null;
            TokensById = new Dictionary<string, Dictionary<string, List<Token>>>();
            SegmentsById = new Dictionary<string, Dictionary<string, Segment>>();
        }

        #endregion

        #region Parsing

        /// <summary>
        /// The outer key is the paragraph id and the inner key is the token id. A list is kept
        /// because each text node under one token span becomes its own token with the same id, and
        /// every one of them is stored.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<Token>>> TokensById { get; set; }
        /// <summary>
        /// The outer key is the paragraph id and the inner key is the segment id. A later segment
        /// with the same id replaces the earlier one.
        /// </summary>
        public Dictionary<string, Dictionary<string, Segment>> SegmentsById { get; set; }

        void IAnnotatedTextIndex.Add(Token token)
        {
            // Blank ids and the id "0" are never indexed.
            if (String.IsNullOrWhiteSpace(token.Id) || token.Id == "0")
                return;

            try
            {
                Dictionary<string, List<Token>> d;
                // A token whose paragraph has no entry yet is dropped without notice, so the
                // paragraph entry must exist before GenerateIndex runs. A null ParagraphId makes
                // TryGetValue throw, and the empty catch swallows that exception.
                if (TokensById.TryGetValue(token.ParagraphId, out d))
                {
                    if (d.ContainsKey(token.Id))
                    {
                        d[token.Id].Add(token);
                    }
                    else
                    {
                        d.Add(token.Id, new List<Token> { token });
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like the token overload, with two differences: a blank segment id is skipped, and
        /// a duplicate id overwrites the stored segment instead of appending.
        /// </summary>
        void IAnnotatedTextIndex.Add(Segment segment)
        {
            try
            {
                Dictionary<string, Segment> d;
                if (SegmentsById.TryGetValue(segment.ParagraphId, out d))
                {
                    if (!String.IsNullOrWhiteSpace(segment.Id))
                    {
                        if (d.ContainsKey(segment.Id))
                        {
                            d[segment.Id] = segment;
                        }
                        else
                        {
                            d.Add(segment.Id, segment);
                        }
                    }
                }
                
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region To be implemented in derived class

        /// <summary>
        /// Always returns at least one paragraph. Fragments before the first separator go into the
        /// initial placeholder, and each separator starts a new paragraph, so n separators give n +
        /// 1 paragraphs. For example, [text, br, segment] yields two paragraphs, the second holding
        /// the segment's span. Only top-level separators split; segments render their own children
        /// through Populate.
        /// </summary>
        public List<Paragraph> Generate()
        {
            List<Paragraph> generated = new List<Paragraph>();
            Paragraph currentParagraph = new Paragraph();
            generated.Add(currentParagraph); // initial placeholder

            foreach (var f in Fragments)
            {
                if (f is ParagraphSeparatorFragment)
                {
                    currentParagraph = new Paragraph();
                    generated.Add(currentParagraph);
                }
                else
                {
                    f.Populate(currentParagraph.Inlines);
                }
            }
            return generated;
        }

        /// <summary>
        /// Unlike the protected Add, this appends without setting the fragment's Parent and does
        /// not filter out null.
        /// </summary>
        public void AddFragment(ITextFragment fragment)
        {
            Fragments.Add(fragment);
        }

        #endregion

        #region Static utility functions

        /// <summary>
        /// First adds an entry for the paragraph to both dictionaries if it is missing; an existing
        /// entry is kept as it is, not cleared. Then each top-level node is classified. A
        /// fenravo_seg span becomes a Segment filled from all its text descendants, br becomes a
        /// separator, and an unclassed text node becomes plain text. Anything else, including other
        /// spans, goes to the generic importer, so its tokens land directly in this text and not in
        /// a segment.
        /// </summary>
        static void Import(IEnumerable<HtmlNode> nodes, string language, AnnotatedText intoContainer, string paragraphIdToReplace)
        {
            if (!intoContainer.TokensById.ContainsKey(paragraphIdToReplace))
            {
                intoContainer.TokensById.Add(paragraphIdToReplace, new Dictionary<string, List<Token>>());
            }
            if (!intoContainer.SegmentsById.ContainsKey(paragraphIdToReplace))
            {
                intoContainer.SegmentsById.Add(paragraphIdToReplace, new Dictionary<string, Segment>());
            }
            // at this level, Fragment classes are only Segment & NotSignificantTextFragment
            foreach (var n in nodes)
            {
                string nodeName = n.Name;
                string className = n.GetAttribute("class");
                bool doNotProcess = false;
                if (nodeName == "span")
                {
                    if (className == "fenravo_seg")
                    {
                        string segmentId = n.GetAttribute("id");

                        Segment s = new Segment(intoContainer, segmentId, paragraphIdToReplace, language);

                        // import the Nodes below with parent = segment
                        AnnotatedTextContainer.Import(n, s, paragraphIdToReplace);

                        intoContainer.Add(s);
                        doNotProcess = true;


                        // Jumps past the doNotProcess check below, so the segment's nodes are not
                        // imported a second time into the root.
                        continue;
                    }

                    // else not a segment, will be processed below in Import (generic) as below
                }
                else if (nodeName == "br")
                {
                    ParagraphSeparatorFragment separatorFragment = new ParagraphSeparatorFragment();
                    intoContainer.Add(separatorFragment);
                    doNotProcess = true;
                }
                else if (nodeName == "#text" && string.IsNullOrEmpty(className))
                {
                    NotSignificantTextFragment textFragment = new NotSignificantTextFragment { Text = WebUtility.HtmlDecode(n.InnerText) };
                    intoContainer.Add(textFragment);
                    // nothing else
                    doNotProcess = true;
                }
                if (!doNotProcess)
                {
                    AnnotatedTextContainer.Import(n, intoContainer, paragraphIdToReplace);
                }
            }
        }

        public static Task<AnnotatedText> ImportAsync(string html, string language, string paragraphIdToReplace,
            AnnotatedText previousText)
        {
            // Runs the synchronous parse on a thread-pool thread. The task's result is null when
            // html is null or empty.
            return Task.Run(() => Import(html, language, paragraphIdToReplace, previousText));
        }

        public static AnnotatedText Import(string html, string language, string paragraphIdToReplace,
            AnnotatedText previousText, Action<HtmlNode> dump = null)
        {
            AnnotatedText result = null;
            if (!string.IsNullOrEmpty(html))
            {
                var doc = new HtmlDocument();
                doc.LoadHtml(html);

                // Only the children of body are imported. The optional dump callback receives this
                // node before any parsing, for inspection.
                var root = doc.DocumentNode.SelectSingleNode("/html/body");

                dump?.Invoke(root);

                result = new AnnotatedText();
                if (previousText != null)
                {
                    // Because the same dictionary instances are shared, the previous text and the
                    // new one both see the entries this import adds.
                    result.TokensById = previousText.TokensById;
                    result.SegmentsById = previousText.SegmentsById;
                }

                // This call creates the paragraph's dictionary entries that the indexing call
                // after it depends on; swapping the two calls would leave the index without this
                // paragraph's tokens and segments.
                AnnotatedText.Import(root.ChildNodes, language, result, paragraphIdToReplace);

                // reference the tokens to the segments
                // and the segments to the paragraphs
                result.GenerateIndex(result);
            }
            return result;
        }

        /// <summary>
        /// Produces a text holding one NotSignificantTextFragment whose Text is the input, with no
        /// tokens, no segments and empty index dictionaries.
        /// </summary>
        public static AnnotatedText CreateAnnotatedTextFromText(string text)
        {
            AnnotatedText result = new AnnotatedText();

            NotSignificantTextFragment textFragment = new NotSignificantTextFragment();
            var p = new Paragraph(new Run(text));
            textFragment.Populate(p.Inlines);
            textFragment.Text = text;
            result.AddFragment(textFragment);
            return result;
        }

        #endregion
    }
}
