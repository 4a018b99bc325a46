/*
 * Turns a compatibility flag into a caption for a language group. The Orientation property picks
 * the wording: Source gives source-language captions, and any other value gives target-language
 * ones.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FENRAVO.TranslationAPI.Controls
{
   public class LanguageCompatibilityConverter : IValueConverter
   {
      public LanguageOrientation Orientation { get; set; }
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // The value is parsed from its string form, so a bool true and the string "true" both
         // pick the compatible caption.
         if (bool.Parse(value.ToString()))
         {
            return  (Orientation == LanguageOrientation.Source) 
                     ? "Source languages compatible with the selected target" 
                     : "Target languages compatible with the selected source";
         }
         return (Orientation == LanguageOrientation.Source)
                  ? "Source languages incompatible with the selected target"
                  : "Target languages incompatible with the selected source";
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }
   }
}
