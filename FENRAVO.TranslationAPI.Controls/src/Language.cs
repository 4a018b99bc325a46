/*
 * Models a language by its code and display name, with a CompatibleLanguage flag that raises a
 * change notification only when it actually changes. Equality and the hash code depend only on
 * Code. Two instances with the same code but different pretty names are therefore equal and land
 * in the same dictionary or set slot.
 */
using FENRAVO.Common;
using System.Diagnostics;

namespace FENRAVO.TranslationAPI.Controls
{
   [DebuggerDisplay("{Code} {CompatibleLanguage}")]
   public class Language : NotifyPropertyChangedBase
   {
      private bool mCompatibleLanguage;
      public bool CompatibleLanguage
      {
         get
         {
            return mCompatibleLanguage;
         }
         set
         {
            if (mCompatibleLanguage == value)
            {
               return;
            }
            mCompatibleLanguage = value;
            RaisePropertyChanged("CompatibleLanguage");
         }
      }

      /// <summary>
      /// Uses ordinal string equality, so two null codes count as equal.
      /// </summary>
      protected bool Equals(Language other)
      {
         return string.Equals(Code, other.Code);
      }

      public override int GetHashCode()
      {
         return (Code != null ? Code.GetHashCode() : 0);
      }

      public string Code { get; }
      public string PrettyName { get; }

      public string PrettyNameDebug
      {
         get
         {
            return $"{PrettyName} ({CompatibleLanguage})";
         }
      }

      public Language(string code, string prettyName)
      {
         Code = code;
         PrettyName = prettyName;
      }

      public override bool Equals(object obj)
      {
         if (ReferenceEquals(null, obj)) return false;
         if (ReferenceEquals(this, obj)) return true;
         if (obj.GetType() != GetType()) return false;
         return Equals((Language)obj);
      }
   }
}
