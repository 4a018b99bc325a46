/*
 * Checks two view models without any server. TranslationOptionsViewModel gets language pairs with
 * profiles, and the test follows its options, languages and profiles as the selection changes.
 * TranslationFeedbackViewModel is bound to a feedback object; the test checks that values are
 * copied in, edits are written back and change notices are raised.
 */
using System.Collections.Generic;
using System.Linq;
using FENRAVO.TranslationAPI;
using FENRAVO.TranslationAPI.Controls;
using FENRAVO.TranslationAPI.Data;
using Xunit;

namespace FENRAVO.Tests
{
    public class TranslationViewModelTests
    {
        /// <summary>
        /// Builds a pair whose profiles keep the given order; with no tuples, Profiles is an empty
        /// array.
        /// </summary>
        private static LanguagePairWithProfiles Pair(string source, string target, params (string Id, string Name)[] profiles)
        {
            return new LanguagePairWithProfiles
            {
                Source = source,
                Target = target,
                Profiles = profiles.Select(p => new Profile { Id = p.Id, Name = p.Name }).ToArray()
            };
        }

        [Fact]
        public void OptionsFollowTheSelectionAmongThePairs()
        {
            var vm = new TranslationOptionsViewModel(new TranslationOptions("en", "fr", "id2"));
            vm.TakeIntoAccount(new[]
            {
                Pair("en", "fr", ("id1", "General"), ("id2", "General"), ("id3", "Legal")),
                Pair("fr", "en", ("id4", "General")),
                Pair("en", "de")
            });

            // The given selection is kept; profiles sharing a name are flagged.
            Assert.Equal(new TranslationOptions("en", "fr", "id2"), vm.TranslationOptions);
            // The flags follow profile order: the two en to fr profiles named General are
            // duplicates, and Legal is not.
            Assert.Equal(new[] { true, true, false }, vm.Profiles.Select(p => p.Duplicated));
            Assert.Equal(new[] { "de", "en", "fr" }, vm.TargetLanguages.Select(l => l.Code).OrderBy(c => c));
            // Targets include every language seen in any pair, but only de and fr are compatible
            // with source en; the only source compatible with target fr is en.
            Assert.Equal(new[] { "de", "fr" }, vm.TargetLanguages.Where(l => l.CompatibleLanguage).Select(l => l.Code).OrderBy(c => c));
            Assert.Equal(new[] { "en" }, vm.SourceLanguages.Where(l => l.CompatibleLanguage).Select(l => l.Code));

            // The reverse pair exists: the exchange takes the first profile of fr->en.
            Assert.True(vm.CanExchangeLanguages());
            // The exchange swaps source and target and takes id4, the first profile of fr to en,
            // because id2 belongs only to en to fr.
            vm.OnExchangeLanguages();
            Assert.Equal(new TranslationOptions("fr", "en", "id4"), vm.TranslationOptions);

            // A combo box clearing its selection changes nothing.
            vm.SourceLanguage = null;
            // A null selection is ignored, so the source stays fr.
            Assert.Equal("fr", vm.SourceLanguage.Code);

            // en->en is no pair: no profile, no exchange.
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Choosing en as the source against target en matches no pair, so the profile becomes
            // none, Profiles empties, exchange is refused and TranslationOptions is announced.
            vm.SourceLanguage = vm.SourceLanguages.Single(l => l.Code == "en");
            Assert.Equal(new TranslationOptions("en", "en"), vm.TranslationOptions);
            Assert.Empty(vm.Profiles);
            Assert.False(vm.CanExchangeLanguages());
            Assert.Contains("TranslationOptions", changed);
        }

        [Fact]
        public void FeedbackModelFeedsItsOptionsAndTakesTheEdits()
        {
            var vm = new TranslationFeedbackViewModel();
            // Before any model is set, the rating is Acceptable, the severity is None and there is
            // no source text.
            Assert.Equal((TranslationRating.Acceptable, ProblemSeverity.None, null), (vm.TranslationRating, vm.ProblemSeverity, vm.SourceText));

            var feedback = new TranslationFeedback("house", "maison") { TranslationOptions = new TranslationOptions("en", "fr", "p1") };
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Setting Model copies the texts and options into the view model and raises notices
            // for its properties, Comment among them.
            vm.Model = feedback;

            Assert.Equal(("house", "maison"), (vm.SourceText, vm.TargetText));
            Assert.Equal(new TranslationOptions("en", "fr", "p1"), vm.TranslationOptionsVievModel.TranslationOptions);
            Assert.Contains("Comment", changed);

            // The setters write straight through to the bound feedback object.
            vm.Comment = "ok";
            vm.TranslationRating = TranslationRating.Good;
            Assert.Equal(("ok", TranslationRating.Good), (feedback.Comment, feedback.TranslationRating));

            changed.Clear();
            // Assigning the same model again raises no notifications.
            vm.Model = feedback;
            Assert.Empty(changed);
        }
    }
}
