using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using FENRAVO.Common.APIService;
using FENRAVO.TranslationAPI.Data;
using FENRAVO.WpfApp.Common;

namespace FENRAVO.TranslationAPI.Controls
{
   /// <summary>
   /// Source language, target language and profile chosen among the language pairs of a server. A
   /// language is compatible when a pair joins it with the selection on the other side; the
   /// profiles are those of the selected pair.
   /// </summary>
   public class TranslationOptionsViewModel : ViewModelBase
   {
      private LanguagePairWithProfiles[] mLanguagePairs = new LanguagePairWithProfiles[0];
      private TranslationOptions mTranslationOptions;
      private Language mSourceLanguage;
      private Language mTargetLanguage;
      private UIProfile mProfile;
      private CollectionViewSource mSourceLanguagesViewSource;
      private CollectionViewSource mTargetLanguagesViewSource;

      public TranslationOptionsViewModel(TranslationOptions translationOptions)
      {
         mTranslationOptions = translationOptions;
      }

      public ObservableCollection<Language> SourceLanguages { get; } = new ObservableCollection<Language>();
      public ObservableCollection<Language> TargetLanguages { get; } = new ObservableCollection<Language>();
      public ObservableCollection<UIProfile> Profiles { get; } = new ObservableCollection<UIProfile>();

      /// <summary>
      /// The selected source, target and profile; until TakeIntoAccount, the options given at
      /// construction.
      /// </summary>
      public TranslationOptions TranslationOptions
      {
         get
         {
            return mTranslationOptions;
         }
      }

      public CollectionViewSource SourceLanguagesViewSource
      {
         get
         {
            return mSourceLanguagesViewSource;
         }
         set
         {
            mSourceLanguagesViewSource = value;
            mSourceLanguagesViewSource.Source = SourceLanguages;
         }
      }

      public CollectionViewSource TargetLanguagesViewSource
      {
         get
         {
            return mTargetLanguagesViewSource;
         }
         set
         {
            mTargetLanguagesViewSource = value;
            mTargetLanguagesViewSource.Source = TargetLanguages;
         }
      }

      public Language SourceLanguage
      {
         get
         {
            return mSourceLanguage;
         }
         set
         {
            // A combo box pushes null while its items are refilled; the selection is kept.
            if (value == null || Equals(value, mSourceLanguage))
            {
               return;
            }
            mSourceLanguage = value;
            RaisePropertyChanged("SourceLanguage");
            Refresh(mProfile?.Id);
         }
      }

      public Language TargetLanguage
      {
         get
         {
            return mTargetLanguage;
         }
         set
         {
            if (value == null || Equals(value, mTargetLanguage))
            {
               return;
            }
            mTargetLanguage = value;
            RaisePropertyChanged("TargetLanguage");
            Refresh(mProfile?.Id);
         }
      }

      public UIProfile Profile
      {
         get
         {
            return mProfile;
         }
         set
         {
            if (value == null || value == mProfile)
            {
               return;
            }
            mProfile = value;
            RaisePropertyChanged("Profile");
            UpdateTranslationOptions();
         }
      }

      /// <summary>
      /// Lists the languages of the pairs and keeps the current source, target and profile where
      /// the pairs still offer them; otherwise the first source, a target paired with it, and the
      /// first profile of that pair are selected.
      /// </summary>
      public void TakeIntoAccount(IEnumerable<LanguagePairWithProfiles> languagePairs)
      {
         mLanguagePairs = languagePairs.ToArray();
         var selection = mTranslationOptions;

         Fill(SourceLanguages, mLanguagePairs.Select(p => p.Source));
         Fill(TargetLanguages, mLanguagePairs.Select(p => p.Target));

         mSourceLanguage = SourceLanguages.FirstOrDefault(l => l.Code == selection?.SourceLanguage)
                           ?? SourceLanguages.FirstOrDefault();
         mTargetLanguage = TargetLanguages.FirstOrDefault(l => l.Code == selection?.TargetLanguage)
                           ?? TargetLanguages.FirstOrDefault(l => GetPair(mSourceLanguage.Code, l.Code) != null);
         RaisePropertyChanged("SourceLanguage");
         RaisePropertyChanged("TargetLanguage");
         Refresh(selection?.ProfileId);
      }

      /// <summary>
      /// True when the pair from the selected target to the selected source exists.
      /// </summary>
      public bool CanExchangeLanguages()
      {
         return mSourceLanguage != null && mTargetLanguage != null &&
                GetPair(mTargetLanguage.Code, mSourceLanguage.Code) != null;
      }

      public void OnExchangeLanguages()
      {
         if (!CanExchangeLanguages())
         {
            return;
         }
         // The reverse pair exists, so each code is listed on the other side.
         var newSource = SourceLanguages.First(l => l.Code == mTargetLanguage.Code);
         mTargetLanguage = TargetLanguages.First(l => l.Code == mSourceLanguage.Code);
         mSourceLanguage = newSource;
         RaisePropertyChanged("SourceLanguage");
         RaisePropertyChanged("TargetLanguage");
         Refresh(mProfile?.Id);
      }

      /// <summary>
      /// Receives null when the copy did not come from a profile item; nothing is copied then.
      /// </summary>
      public void CopyProfileToClipboard(Profile profile)
      {
         if (!string.IsNullOrEmpty(profile?.Id))
         {
            Clipboard.SetText(profile.Id);
         }
      }

      private static void Fill(ObservableCollection<Language> languages, IEnumerable<string> codes)
      {
         languages.Clear();
         foreach (var code in codes.Distinct().OrderBy(APIServiceBase.GetLocalizedLanguageName))
         {
            languages.Add(new Language(code, APIServiceBase.GetLocalizedLanguageName(code)));
         }
      }

      private LanguagePairWithProfiles GetPair(string source, string target)
      {
         return mLanguagePairs.GetCompatiblePair(source, target);
      }

      /// <summary>
      /// Flags the languages against the selection, lists the profiles of the selected pair (two
      /// profiles of the same name are marked Duplicated, so their ids are shown) and selects the
      /// profile of the given id, or the first one.
      /// </summary>
      private void Refresh(string profileId)
      {
         foreach (var language in SourceLanguages)
         {
            language.CompatibleLanguage = GetPair(language.Code, mTargetLanguage?.Code) != null;
         }
         foreach (var language in TargetLanguages)
         {
            language.CompatibleLanguage = GetPair(mSourceLanguage?.Code, language.Code) != null;
         }

         Profiles.Clear();
         var pair = GetPair(mSourceLanguage?.Code, mTargetLanguage?.Code);
         if (pair?.Profiles != null)
         {
            foreach (var profile in pair.Profiles)
            {
               Profiles.Add(new UIProfile(profile));
            }
         }
         foreach (var profile in Profiles)
         {
            profile.Duplicated = Profiles.Count(p => p.Name == profile.Name) > 1;
         }

         mProfile = Profiles.FirstOrDefault(p => p.Id == profileId) ?? Profiles.FirstOrDefault();
         RaisePropertyChanged("Profile");
         UpdateTranslationOptions();
      }

      private void UpdateTranslationOptions()
      {
         mTranslationOptions = new TranslationOptions(mSourceLanguage?.Code, mTargetLanguage?.Code, mProfile?.Id);
         RaisePropertyChanged("TranslationOptions");
      }
   }
}
