/*
 * Adapts a profile for display. It copies Id, Private and Name from a data profile and adds a
 * Duplicated flag that decides whether the Id is shown.
 */
using FENRAVO.Common;
using System.Windows;

namespace FENRAVO.TranslationAPI.Controls
{
   public class UIProfile : FENRAVO.TranslationAPI.Data.Profile
   {
      private bool mDuplicated;

      public UIProfile()
      {
         Id = null;
         Name = "";
      }
      public UIProfile(FENRAVO.TranslationAPI.Data.Profile profile)
      {
         Id = profile.Id;
         Private = profile.Private;
         Name = profile.Name;

      }

      public Visibility IdVisibility
      {
         get
         {
            if (Duplicated)
               return Visibility.Visible;
            return Visibility.Collapsed;
         }
      }

      public bool Duplicated
      {
         get
         {
            return mDuplicated;
         }
         set
         {
            if (mDuplicated == value)
            {
               return;
            }

            mDuplicated = value;
            RaisePropertyChanged("Duplicated");
            // IdVisibility depends on Duplicated, so both changes are raised.
            RaisePropertyChanged("IdVisibility");
         }
      }

      /// <summary>
      /// Passes the id to Truncate with a limit of 8 and the marker "..." to get a short display
      /// form.
      /// </summary>
      public string ShortenId => Id.Truncate(8, "...");
   }
}
