/*
 * Holds what the file translation notification displays: application, languages, profile, file
 * names, status text, percent progress and elapsed time. StartTranslation begins the clock and a
 * one-second timer that re-announces TranslationDuration so the shown time ticks. EndTranslation
 * stops that timer and freezes the duration. As an IProgress receiver, it turns each progression
 * report into Status and ProgressionInPercent updates. Every setter raises its change only when
 * the value differs.
 */
using FENRAVO.TranslationAPI.Multipart;
using FENRAVO.WpfApp.Common;
using System;
using System.Windows.Threading;

namespace FENRAVO.TranslationAPI.Controls
{
   public class TranslateFileNotificationViewModel : ViewModelBase, IProgress<AsyncFileTranslationProgression>
   {
      #region Translation Timer

      private DateTime? mStartTime;
      private DateTime? mEndTranslationTime;
      private DispatcherTimer mTranslationDurationRefreshTimer;
      /// <summary>
      /// Returns null before the first StartTranslation. While running it is now minus the start;
      /// after EndTranslation it is fixed at end minus start, so an end 150 seconds after the start
      /// gives 00:02:30.
      /// </summary>
      public TimeSpan? TranslationDuration
      {
         get
         {
            if (mStartTime.HasValue)
               return mEndTranslationTime.HasValue
                  ? (mEndTranslationTime - mStartTime)
                  : (DateTime.Now - mStartTime);
            return null;
         }
      }

      public void RaiseTranslationDurationChanged()
      {
         RaisePropertyChanged("TranslationDuration");
      }

      public void StartTranslation()
      {
         // Clearing the end time makes a restart count from the new start instead of showing the
         // previous run's frozen duration.
         mStartTime = DateTime.Now;
         mEndTranslationTime = null;
         // A timer left by an earlier start is stopped before it is replaced.
         mTranslationDurationRefreshTimer?.Stop();
         mTranslationDurationRefreshTimer = WPFTimer.DoEach(TimeSpan.FromSeconds(1), RaiseTranslationDurationChanged);
      }

      public void EndTranslation()
      {
         // The timer is stopped and the end recorded before one last change is raised, so the view
         // shows the final total.
         mTranslationDurationRefreshTimer?.Stop();
         mEndTranslationTime = DateTime.Now;
         RaiseTranslationDurationChanged();
      }

      #endregion


      private string mApplicationName;
      public string ApplicationName
      {
         get
         {
            return mApplicationName;
         }
         set
         {
            if (mApplicationName == value)
            {
               return;
            }
            else
            {
               mApplicationName = value;
               RaisePropertyChanged("ApplicationName");
            }
         }
      }

      private string mSourceLanguage;
      public string SourceLanguage
      {
         get
         {
            return mSourceLanguage;
         }
         set
         {
            if (mSourceLanguage == value)
            {
               return;
            }
            else
            {
               mSourceLanguage = value;
               RaisePropertyChanged("SourceLanguage");
            }
         }
      }

      private string mTargetLanguage;
      public string TargetLanguage
      {
         get
         {
            return mTargetLanguage;
         }
         set
         {
            if (mTargetLanguage == value)
            {
               return;
            }
            else
            {
               mTargetLanguage = value;
               RaisePropertyChanged("TargetLanguage");
            }
         }
      }

      private string mProfileId;
      public string ProfileId
      {
         get
         {
            return mProfileId;
         }
         set
         {
            if (mProfileId == value)
            {
               return;
            }
            else
            {
               mProfileId = value;
               RaisePropertyChanged("ProfileId");
            }
         }
      }

      private string mSourceFileName;
      public string SourceFileName
      {
         get
         {
            return mSourceFileName;
         }
         set
         {
            if (mSourceFileName == value)
            {
               return;
            }
            else
            {
               mSourceFileName = value;
               RaisePropertyChanged("SourceFileName");
            }
         }
      }

      private string mTargetFileName;
      public string TargetFileName
      {
         get
         {
            return mTargetFileName;
         }
         set
         {
            if (mTargetFileName == value)
            {
               return;
            }
            else
            {
               mTargetFileName = value;
               RaisePropertyChanged("TargetFileName");
            }
         }
      }

      private int? mProgressionInPercent;
      public int? ProgressionInPercent
      {
         get
         {
            return mProgressionInPercent;
         }
         set
         {
            if (mProgressionInPercent == value)
            {
               return;
            }

            if (mProgressionInPercent != null && value != null && mProgressionInPercent.Value == value.Value)
            {
               return;
            }

            mProgressionInPercent = value;
            RaisePropertyChanged("ProgressionInPercent");
         }
      }

      private string mStatus;
      public string Status
      {
         get
         {
            return mStatus;
         }

         set
         {
            if (mStatus == value)
            {
               return;
            }
            else
            {
               mStatus = value;
               RaisePropertyChanged("Status");
            }
         }

      }

      /// <summary>
      /// A null value leaves the mode unknown, which IsIndeterminate treats the same as false.
      /// </summary>
      private bool? mTranslateFileIsAsync;
      public bool? TranslateFileIsAsync
      {
         get
         {
            return mTranslateFileIsAsync;
         }

         set
         {
            if (mTranslateFileIsAsync == value)
            {
               return;
            }
            else
            {
               mTranslateFileIsAsync = value;

               // IsIndeterminate is derived from this property, so its change is raised as well.
               RaisePropertyChanged("TranslateFileIsAsync");
               RaisePropertyChanged("IsIndeterminate");
            }
         }
      }

      public bool IsIndeterminate
      {
         get
         {
            // Progress is indeterminate when the mode is null or false, and determinate only when
            // it is true.
            return TranslateFileIsAsync != null ? !TranslateFileIsAsync.Value : true;
         }
      }

      /// <summary>
      /// Implemented explicitly, so Report is reachable only through an
      /// IProgress&lt;AsyncFileTranslationProgression&gt; reference. The message is set before the
      /// percent.
      /// </summary>
      void IProgress<AsyncFileTranslationProgression>.Report(AsyncFileTranslationProgression value)
      {
         Status = value.ProgressionMessage;
         ProgressionInPercent = value.ProgressionInPercent;
      }
   }
}
