/*
 * Defines the token kinds the HTML importer creates and how each one renders and describes itself.
 * A token is created from the class of the span around a text node. Import then climbs the
 * ancestor spans to collect annotations: WordToken reads lemma, alternative meanings, ambiguity
 * and the NFW flag, while the other kinds read only the lemma. Populate emits a TokenRun tagged
 * with the token, coloured by kind and flags. GetDetails and ToString build longer descriptions
 * from the same properties for display and debugging.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Documents;
using System.Windows.Media;
using FENRAVO.Common.APIService;
using FENRAVO.InteractiveTranslator;
using FENRAVO.TranslationAPI.Controls.Helpers;

namespace FENRAVO.TranslationAPI.Controls.AnnonatedText
{
    [DebuggerDisplay("{ToString()}")]
    public abstract class Token : TextFragmentBase
    {
        /// <summary>
        /// Taken from the span's id attribute; for a user-dictionary word it comes from the
        /// enclosing word span instead.
        /// </summary>
        public string Id { get; set;  }
        public string Lemma { get; set; }

        /// <summary>
        /// Null when the token was added straight to the root text instead of a segment, and
        /// Language is then null too.
        /// </summary>
        public Segment ParentSegment => Parent as Segment;
        public string Language => ParentSegment?.Language;

        #region non-implemented
        /// <summary>
        /// Called with the parent of the token's own span; each override climbs ParentNode until it
        /// reaches the enclosing fenravo_seg span or a non-span node, so the segment's attributes
        /// are never read.
        /// </summary>
        public abstract void Import(HtmlNode node);
        #endregion

        /// <summary>
        /// Default token rendering in black. Tag links the run back to this token, and
        /// AssociatedInline links the token to its run.
        /// </summary>
        public override void Populate(InlineCollection inlineCollection)
        {
            TokenRun newRun = new TokenRun(Text)
            {
                Id = Id,
                Tag = this,
                Foreground = Brushes.Black

            };
            inlineCollection.Add(newRun);

            AssociatedInline = newRun;
        }

        #region generate details block

        /// <summary>
        /// Shared colours for rendering and details: an accent for highlighted values, red for NFW
        /// words, blue for user-dictionary words, and grey for labels.
        /// </summary>
        protected static readonly Brush AccentuatedTextBrush = System.Windows.SystemColors.HotTrackBrush;
        protected static readonly Brush NFWTextBrush = Brushes.Red;
        protected static readonly Brush UserDictTextBrush = Brushes.Blue;
        protected static readonly Brush LightTextBrush = Brushes.DarkGray;

        /// <summary>
        /// Each subclass overrides this with a localized type label. AppendType skips the type line
        /// when the label is blank.
        /// </summary>
        protected virtual string GetTokenDescription()
        {
            return "Token";
        }

        /// <summary>
        /// Starts with the description, then adds each non-blank property followed by a space. A
        /// token with Text "cat" and Id "7" and no language or lemma gives: description, then ":
        /// Text:"cat" Id:"7" ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetTokenDescription());
            sb.Append(": ");
            if (!string.IsNullOrWhiteSpace(Text))
            {
                sb.Append(string.Format("Text:\"{0}\" ", Text));
            }
            if (!string.IsNullOrWhiteSpace(Id))
            {
                sb.Append(string.Format("Id:\"{0}\" ", Id));
            }
            if (!string.IsNullOrWhiteSpace(Language))
            {
                sb.Append(string.Format("Language:\"{0}\" ", Language));
            }
            if (!string.IsNullOrWhiteSpace(Lemma))
            {
                sb.Append(string.Format("Lemma:\"{0}\" ", Lemma));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Heading line of the details: bold, size 14, in the accent colour. Nothing is added for
        /// blank text.
        /// </summary>
        protected virtual void AppendText(List<Inline> toInlines)
        {
            if (!string.IsNullOrWhiteSpace(Text))
            {
                toInlines.Add(new Run(Text)
                {
                    Foreground = AccentuatedTextBrush,
                    FontWeight = System.Windows.FontWeights.Bold,
                    FontSize = 14
                });
            }
        }

        /// <summary>
        /// Turns the language code into its localized display name through APIServiceBase before
        /// showing it.
        /// </summary>
        protected virtual void AppendLanguage(List<Inline> toInlines)
        {
            if (!string.IsNullOrWhiteSpace(Language))
            {
                toInlines.Add(new Run(APIServiceBase.GetLocalizedLanguageName(Language))
                {
                    Foreground = AccentuatedTextBrush,
                    FontWeight = System.Windows.FontWeights.Bold,
                    FontSize = 14
                });
            }
        }

        protected virtual void AppendLemma(List<Inline> toInlines)
        {
            // Skipped when the lemma equals the text ignoring case. Text "Ran" with Lemma "run"
            // adds " (label: run ) " using the localized Lemma label; Text "Run" with Lemma "run"
            // adds nothing.
            if (!string.IsNullOrWhiteSpace(Lemma) && string.Compare(Lemma, Text, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                var lemma = Properties.Resources.Lemma;

                var newSpan = new Span { ToolTip = lemma };

                newSpan.Inlines.Add(new Italic(new Run(string.Format(" ({0}: ", lemma))
                {
                    Foreground = LightTextBrush
                }));
                newSpan.Inlines.Add(new Run(Lemma)
                {
                    Foreground = AccentuatedTextBrush
                });
                newSpan.Inlines.Add(new Italic(new Run(" ) ")
                {
                    Foreground = LightTextBrush
                }));
                toInlines.Add(newSpan);
            }
        }

        /// <summary>
        /// The value comes from GetTokenDescription, so each subclass's type name appears here.
        /// </summary>
        protected virtual void AppendType(List<Inline> toInlines)
        {
            var type = GetTokenDescription();
            if (!string.IsNullOrWhiteSpace(type))
            {
                var newSpan = new Span { ToolTip = Properties.Resources.Type };

                newSpan.Inlines.Add(new Italic(new Run(string.Format(" {0}: ", Properties.Resources.Type))
                {
                    Foreground = LightTextBrush
                }));
                newSpan.Inlines.Add(new Run(type)
                {
                    Foreground = AccentuatedTextBrush
                });
                toInlines.Add(newSpan);
            }
        }

        /// <summary>
        /// Order of the detail lines: text, then lemma, then type.
        /// </summary>
        public virtual IEnumerable<Inline> GetDetails()
        {
            var inlines = new List<Inline>();
            AppendText(inlines);
            AppendLemma(inlines);
            AppendType(inlines);
            return inlines;
        }

        #endregion
    }

    [DebuggerDisplay("{ToString()}")]
    public class WordToken : Token
    {
        #region implemented

        /// <summary>
        /// Value of a fenravo_altmeaning span above the word; when several are nested, the
        /// outermost one wins (see Import).
        /// </summary>
        public string AltMeanings { get; set; }
        /// <summary>
        /// Set when a fenravo_nfw_source span encloses the word. It drives the red colour in
        /// Populate and AppendText.
        /// </summary>
        public bool NFW { get; set; }
        /// <summary>
        /// Raw value attribute of the word span, turned into a label by WordTypePrettyName.
        /// </summary>
        public string WordType { get; set; }

        /// <summary>
        /// Suffix of a fenravo_amb_ class found above the word; for example, class fenravo_amb_x
        /// gives x.
        /// </summary>
        public string Amb { get; set; }
        /// <summary>
        /// Set only for words wrapped in a fenravo_ud span, and takes priority over NFW for the
        /// text colour.
        /// </summary>
        public bool UserDict { get; set; }

        /// <summary>
        /// Checks the given node, then each parent span in turn. It stops at the segment span, at
        /// the first node that is not a span, or at the top. Each node sets at most one property.
        /// Because the climb goes outward, a value on an outer span overwrites one from an inner
        /// span. Classes match by prefix, except fenravo_nfw_source, which must match exactly.
        /// </summary>
        public override void Import(HtmlNode node)
        {
            if (node != null)
            {
                var nodeName = node.Name;
                var className = node.GetAttribute("class");
                var value = node.GetAttribute("value");
                if (nodeName == "span")
                {
                    if (className == "fenravo_seg")
                        return;
                    if (className.StartsWith("fenravo_lemma"))
                        Lemma = value;
                    else if (className.StartsWith("fenravo_altmeaning"))
                        AltMeanings = value;
                    else if (className == "fenravo_nfw_source")
                        NFW = true;
                    else if (className.StartsWith("fenravo_amb_"))
                        Amb = className.Substring("fenravo_amb_".Length);

                    Import(node.ParentNode);
                }
            }
        }

        /// <summary>
        /// The token's own span supplies the word type through its value attribute; annotations
        /// from outer spans arrive later through Import.
        /// </summary>
        public WordToken(HtmlNode tokenNode)
        {
            WordType = tokenNode.GetAttribute("value");
        }

        #endregion

        #region non-implemented

        /// <summary>
        /// Blue for user-dictionary words, otherwise red for NFW words, otherwise black; everything
        /// else matches Token.Populate.
        /// </summary>
        public override void Populate(InlineCollection inlineCollection)
        {
            Brush foreground;
            if (UserDict)
                foreground = UserDictTextBrush;
            else if (NFW)
                foreground = NFWTextBrush;
            else
                foreground = Brushes.Black;

            TokenRun newRun = new TokenRun(Text)
            {
                Id = Id,
                Tag = this,
                Foreground = foreground

            };
            inlineCollection.Add(newRun);

            AssociatedInline = newRun;
        }

        /// <summary>
        /// Drops everything up to and including the first slash, unless that slash is the first
        /// character, and then trims trailing asterisks. The rest maps to a localized label. For
        /// example, "a/verb:inf*" becomes "verb:inf" and gives Type_Verb, while "/adv" keeps its
        /// slash, matches nothing, and is returned unchanged. Unknown types come back stripped; if
        /// anything throws, such as on null, the raw input is returned.
        /// </summary>
        private static string WordTypePrettyName(string wordType)
        {
            try
            {
                string type;
                int slashIndex = wordType.IndexOf('/');
                if (slashIndex > 0)
                {
                    type = wordType.Substring(slashIndex + 1);
                }
                else
                {
                    type = wordType;
                }
                
                type = type.TrimEnd(new char[] { '*' });
                switch (type)
                {
                    case "adj:base":
                        return Properties.Resources.Type_Adjective;
                    case "adj:comparative":
                        return Properties.Resources.Type_Adjective;
                    case "adj:ordinal":
                        return Properties.Resources.Type_Adjective;
                    case "adj:ppast":
                        return Properties.Resources.Type_Adjective;
                    case "adj:ppresent":
                        return Properties.Resources.Type_Adjective;
                    case "adj:superlative":
                        return Properties.Resources.Type_Adjective;

                    case "adv":
                        return Properties.Resources.Type_Adverb;

                    case "aux:inf":
                        return Properties.Resources.Type_Auxiliary;
                    case "aux:pastpart":
                        return Properties.Resources.Type_Auxiliary;
                    case "aux:plain":
                        return Properties.Resources.Type_Auxiliary;
                    case "aux:prespart":
                        return Properties.Resources.Type_Auxiliary;


                    case "conj":
                        return Properties.Resources.Type_Conjunction;
                    case "det":
                        return Properties.Resources.Type_Determiner;
                    case "intj":
                        return Properties.Resources.Type_Interjunction;

                    case "noun:acronym":
                        return Properties.Resources.Type_Acronym;
                    case "noun:common":
                        return Properties.Resources.Type_Noun;
                    case "noun:propernoun":
                        return Properties.Resources.Type_ProperNoun;

                    case "numeric":
                        return Properties.Resources.Type_Numeric;
                    case "prep":
                        return Properties.Resources.Type_Preposition;
                    case "pron":
                        return Properties.Resources.Type_Pronoun;
                    case "prtcl":
                        return Properties.Resources.Type_Particle;
                    case "punct":
                        return Properties.Resources.Type_Punctuation;
                    case "symb":
                        return Properties.Resources.Type_Symbol;
                    case "unkn":
                        return Properties.Resources.Type_Unknown;

                    case "verb:inf":
                        return Properties.Resources.Type_Verb;
                    case "verb:pastpart":
                        return Properties.Resources.Type_Verb;
                    case "verb:plain":
                        return Properties.Resources.Type_Verb;
                    case "verb:prespart":
                        return Properties.Resources.Type_Verb;

                    default:
                        return type;
                }
            }
            catch (Exception)
            {
            }
            return wordType;
        }

        /// <summary>
        /// Falls back to the generic word label when there is no word type or its pretty name is
        /// blank.
        /// </summary>
        protected override string GetTokenDescription()
        {
            if (!string.IsNullOrWhiteSpace(WordType))
            {
                var wordTypePrettyName = WordTypePrettyName(WordType);
                if (!string.IsNullOrWhiteSpace(wordTypePrettyName))
                {
                    return wordTypePrettyName;
                }
            }
            return Properties.Resources.Type_Word;
        }

        /// <summary>
        /// Unlike the base, this leaves out Language and adds WordType, NFW and Amb. The lemma is
        /// omitted only when it equals Text exactly, case included, whereas AppendLemma ignores
        /// case.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetTokenDescription());
            sb.Append(": ");
            if (!string.IsNullOrWhiteSpace(Text))
            {
                sb.Append(string.Format("Text:\"{0}\" ", Text));
            }
            if (!string.IsNullOrWhiteSpace(Id))
            {
                sb.Append(string.Format("Id:\"{0}\" ", Id));
            }
            if (!string.IsNullOrWhiteSpace(Lemma) && Lemma != Text)
            {
                sb.Append(string.Format("Lemma:\"{0}\" ", Lemma));
            }
            if (!string.IsNullOrWhiteSpace(WordType))
            {
                sb.Append(string.Format("WordType:\"{0}\" ", WordType));
            }
            if (NFW)
            {
                sb.Append(string.Format("NFW:\"{0}\" ", NFW));
            }
            if (!string.IsNullOrWhiteSpace(Amb))
            {
                sb.Append(string.Format("Amb:\"{0}\" ", Amb));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same heading as the base but red for NFW words. The user-dictionary flag does not change
        /// the colour here, unlike in Populate.
        /// </summary>
        protected override void AppendText(List<Inline> toInlines)
        {
            if (!string.IsNullOrWhiteSpace(Text))
            {
                toInlines.Add(new Run(Text)
                {
                    Foreground = NFW ? NFWTextBrush : AccentuatedTextBrush,
                    FontWeight = System.Windows.FontWeights.Bold,
                    FontSize = 14
                });
            }
        }

        /// <summary>
        /// Adds a localized ambiguity label followed by the Amb value; nothing is added when Amb is
        /// blank.
        /// </summary>
        protected virtual void AppendAmbiguity(List<Inline> toInlines)
        {
            if (!string.IsNullOrWhiteSpace(Amb))
            {
                var amb = Properties.Resources.Ambiguity;

                var newSpan = new Span { ToolTip = amb };

                newSpan.Inlines.Add(new Italic(new Run(string.Format(" {0}: ", amb))
                {
                    Foreground = LightTextBrush
                }));
                newSpan.Inlines.Add(new Run(Amb)
                {
                    Foreground = AccentuatedTextBrush
                });
                toInlines.Add(newSpan);
            }
        }

        /// <summary>
        /// The base detail sequence, with the ambiguity line added at the end.
        /// </summary>
        public override IEnumerable<Inline> GetDetails()
        {
            var inlines = new List<Inline>();
            AppendText(inlines);
            AppendLemma(inlines);
            AppendType(inlines);
            AppendAmbiguity(inlines);
            return inlines;
        }

        #endregion
    }

    [DebuggerDisplay("{ToString()}")]
    public class PonctuationToken : Token
    {
        #region implemented

        /// <summary>
        /// The token span is not read, because punctuation carries no word type.
        /// </summary>
        public PonctuationToken(HtmlNode tokenNode)
        {
        }

        /// <summary>
        /// Uses the same upward climb as WordToken, but only lemma spans are read; spans with any
        /// other class are passed through.
        /// </summary>
        public override void Import(HtmlNode node)
        {
            if (node != null)
            {
                var nodeName = node.Name;
                var className = node.GetAttribute("class");
                var value = node.GetAttribute("value");
                if (nodeName == "span")
                {
                    if (className == "fenravo_seg")
                        return;
                    if (className.StartsWith("fenravo_lemma"))
                        Lemma = value;

                    Import(node.ParentNode);
                }
            }
        }

        #endregion

        #region non-implemented

        /// <summary>
        /// Fixed label, whatever the span contained.
        /// </summary>
        protected override string GetTokenDescription()
        {
            return Properties.Resources.Type_Punctuation;
        }

        #endregion
    }

    [DebuggerDisplay("{ToString()}")]
    public class SymbolToken : Token
    {
        #region implemented

        public SymbolToken(HtmlNode tokenNode)
        {
        }

        /// <summary>
        /// Same climb as for punctuation: only lemma values are collected, and outer ones overwrite
        /// inner ones.
        /// </summary>
        public override void Import(HtmlNode node)
        {
            if (node != null)
            {
                var nodeName = node.Name;
                var className = node.GetAttribute("class");
                var value = node.GetAttribute("value");
                if (nodeName == "span")
                {
                    if (className == "fenravo_seg")
                        return;
                    if (className.StartsWith("fenravo_lemma"))
                        Lemma = value;


                    Import(node.ParentNode);
                }
            }
        }
        
        #endregion

        #region non-implemented

        /// <summary>
        /// Fixed localized label for symbols.
        /// </summary>
        protected override string GetTokenDescription()
        {
            return Properties.Resources.Type_Symbol;
        }

        #endregion
    }

    [DebuggerDisplay("{ToString()}")]
    public class NumericToken : Token
    {
        #region implemented

        public NumericToken(HtmlNode tokenNode)
        {
        }

        /// <summary>
        /// Collects only lemma values on the way up to the segment span.
        /// </summary>
        public override void Import(HtmlNode node)
        {
            if (node != null)
            {
                var nodeName = node.Name;
                var className = node.GetAttribute("class");
                var value = node.GetAttribute("value");
                if (nodeName == "span")
                {
                    if (className == "fenravo_seg")
                        return;
                    if (className.StartsWith("fenravo_lemma"))
                        Lemma = value;

                    Import(node.ParentNode);
                }
            }
        }
        
        #endregion

        #region non-implemented

        /// <summary>
        /// Fixed localized label for numbers.
        /// </summary>
        protected override string GetTokenDescription()
        {
            return Properties.Resources.Type_Numeric;
        }

        #endregion
    }

    [DebuggerDisplay("{ToString()}")]
    public class EntityToken : Token
    {
        #region implemented

        public EntityToken(HtmlNode tokenNode)
        {
        }

        /// <summary>
        /// Collects only lemma values on the way up to the segment span.
        /// </summary>
        public override void Import(HtmlNode node)
        {
            if (node != null)
            {
                var nodeName = node.Name;
                var className = node.GetAttribute("class");
                var value = node.GetAttribute("value");
                if (nodeName == "span")
                {
                    if (className == "fenravo_seg")
                        return;
                    if (className.StartsWith("fenravo_lemma"))
                        Lemma = value;

                    Import(node.ParentNode);
                }
            }
        }

        /// <summary>
        /// Entities are drawn in green; otherwise this is the same as the base run, including the
        /// Tag and AssociatedInline links.
        /// </summary>
        public override void Populate(InlineCollection inlineCollection)
        {
            TokenRun newRun = new TokenRun(Text)
            {
                Id = Id,
                Tag = this,
                Foreground = Brushes.Green,
            };
            inlineCollection.Add(newRun);

            AssociatedInline = newRun;
        }
        #endregion

        #region non-implemented

        /// <summary>
        /// Fixed localized label for entities.
        /// </summary>
        protected override string GetTokenDescription()
        {
            return Properties.Resources.Type_Entity;
        }
        #endregion
    }
}
