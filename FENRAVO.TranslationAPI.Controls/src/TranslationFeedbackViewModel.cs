/*
 * Wraps a TranslationFeedback model for the feedback form. Source and target texts are read-only;
 * rating, severity, suggested translation and comment write straight into the model. Assigning
 * Model also builds a TranslationOptionsViewModel from the feedback's options, describing the
 * language pair and profile of the translation being rated.
 */
using FENRAVO.Common;
using FENRAVO.WpfApp.Common;


namespace FENRAVO.TranslationAPI.Controls
{
   public class TranslationFeedbackViewModel : ViewModelBase
   {
      private TranslationOptionsViewModel mTranslationOptionsVievModel;
      private TranslationOptions mTranslationOptions;
      public TranslationFeedback mModel;
      public TranslationOptionsViewModel TranslationOptionsVievModel
      {
         get
         {
            return mTranslationOptionsVievModel;
         }
         set
         {
            mTranslationOptionsVievModel = value;
            RaisePropertyChanged("TranslationOptionsVievModel");
         }
      }

      public string SourceText
      {
         get
         {
            return mModel?.SourceText;
         }
      }

      public string TargetText
      {
         get
         {
            return mModel?.TargetText;
         }
      }

      public TranslationRating TranslationRating
      {
         get
         {
            // With no model, reads fall back to null texts, an Acceptable rating and no severity,
            // so bindings show defaults before Model is assigned.
            return mModel?.TranslationRating ?? TranslationRating.Acceptable;
         }
         set
         {
            mModel.TranslationRating = value;
            RaisePropertyChanged("TranslationRating");
         }
      }

      public ProblemSeverity ProblemSeverity
      {
         get
         {
            return mModel?.ProblemSeverity ?? ProblemSeverity.None;
         }
         set
         {
            mModel.ProblemSeverity = value;
            RaisePropertyChanged("ProblemSeverity");
         }
      }

      public string SuggestedTranslation
      {
         get
         {
            return mModel?.SuggestedTranslation;
         }
         set
         {
            mModel.SuggestedTranslation = value;
            RaisePropertyChanged("SuggestedTranslation");
         }
      }

      public string Comment
      {
         get
         {
            return mModel?.Comment;
         }
         set
         {
            mModel.Comment = value;
            RaisePropertyChanged("Comment");
         }
      }

      public TranslationFeedback Model
      {
         get
         {
            return mModel;
         }
         set
         {
            if (value == mModel)
            {
               return;
            }
            if (value != null)
            {
               mTranslationOptions = value.TranslationOptions;
               TranslationOptionsVievModel = new TranslationOptionsViewModel(mTranslationOptions);
               // TakeIntoAccount receives a single language pair built from the feedback's source
               // and target languages. Its one profile carries only the profile id.
               TranslationOptionsVievModel.TakeIntoAccount(new[]{
                     new Data.LanguagePairWithProfiles()
                     {
                        Source = mTranslationOptions.SourceLanguage,
                        Target = mTranslationOptions.TargetLanguage,
                        Profiles = new []
                        {
                           new Data.Profile()
                           {
                              Id = this.mTranslationOptions.ProfileId
                           }
                        }

                     }
                  }
               );

               // The model is stored after the options view model is built. Each model-backed
               // property is then announced so bindings re-read it from the new model.
               mModel = value;
               RaisePropertyChanged("SourceText");
               RaisePropertyChanged("TargetText");
               RaisePropertyChanged("TranslationRating");
               RaisePropertyChanged("ProblemSeverity");
               RaisePropertyChanged("SuggestedTranslation");
               RaisePropertyChanged("Comment");
            }
            RaisePropertyChanged("Model");
         }
      }
   }
}
