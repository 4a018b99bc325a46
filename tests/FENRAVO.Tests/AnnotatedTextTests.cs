/*
 * Checks that AnnotatedText.Import turns the server's annotated HTML into plain text plus indexes
 * of segments and tokens, keyed first by paragraph id and then by element id. The test imports one
 * paragraph and inspects the token types it gets. It then imports a second paragraph on top of the
 * first result and checks that the indexes are shared. Last, it checks that an empty input gives
 * null.
 */
using System.Linq;
using FENRAVO.TranslationAPI.Controls.AnnonatedText;
using Xunit;

namespace FENRAVO.Tests
{
    public class AnnotatedTextTests
    {
        // The stand-in server's form: one fenravo_seg per line joined by br, each token span inside
        // a fenravo_lemma (known word) or fenravo_nfw_source (unknown word) span.
        private const string Html =
            "<html><body><span class=\"fenravo_seg\" id=\"1\">" +
            "<span class=\"fenravo_lemma\" value=\"house\"><span class=\"fenravo_token_word\" id=\"1_1\" value=\"noun\">Houses</span></span> " +
            "<span class=\"fenravo_token_numeric\" id=\"1_2\">2</span> " +
            "<span class=\"fenravo_nfw_source\"><span class=\"fenravo_token_word\" id=\"1_3\" value=\"unkn\">zorg</span></span>" +
            "<span class=\"fenravo_token_punctuation\" id=\"1_4\">.</span></span><br>" +
            "<span class=\"fenravo_seg\" id=\"2\"><span class=\"fenravo_token_Symbol\" id=\"2_1\">&amp;</span></span></body></html>";

        [Fact]
        public void ImportReadsSegmentsTokensAndKeepsOtherParagraphs()
        {
            var text = AnnotatedText.Import(Html, "en", "p1", null);

            // The token texts and the spaces between spans are joined, and the br between the two
            // segments comes out as a self-closing br. So segment 1 reads "Houses 2 zorg." and
            // segment 2 reads "&", with &amp; appearing as a plain &.
            Assert.Equal("Houses 2 zorg.<br/>&", text.Text);
            Assert.Equal(new[] { "1", "2" }, text.SegmentsById["p1"].Keys.OrderBy(k => k));

            var tokens = text.TokensById["p1"];
            var house = Assert.IsType<WordToken>(tokens["1_1"].Single());
            // A word inside a fenravo_lemma span takes its lemma from that span's value attribute,
            // its word type from its own value attribute, and its language from the language
            // passed to Import.
            Assert.Equal(("Houses", "house", "noun", false, "en"), (house.Text, house.Lemma, house.WordType, house.NFW, house.Language));
            // Inside fenravo_nfw_source the word is flagged NFW and gets no lemma.
            var unknown = Assert.IsType<WordToken>(tokens["1_3"].Single());
            Assert.True(unknown.NFW);
            Assert.Null(unknown.Lemma);
            Assert.IsType<NumericToken>(tokens["1_2"].Single());
            Assert.IsType<PonctuationToken>(tokens["1_4"].Single());
            Assert.Equal("&", Assert.IsType<SymbolToken>(tokens["2_1"].Single()).Text);

            // A later paragraph imported over the previous text shares its indexes.
            var next = AnnotatedText.Import(Html, "en", "p2", text);
            // Because the earlier result is passed as the last argument, the new text holds both
            // paragraph keys. The p1 tokens are the very same instances, not copies.
            Assert.Equal(new[] { "p1", "p2" }, next.TokensById.Keys.OrderBy(k => k));
            Assert.Same(house, next.TokensById["p1"]["1_1"].Single());

            Assert.Null(AnnotatedText.Import("", "en", "p3", null));
        }
    }
}
