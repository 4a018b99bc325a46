/*
 * Wraps a language code and an optional date as IFormattable values. A placeholder's format text
 * after the colon, as in FormatWith's "{Lang:code,upper}", then reaches ToString(format, provider)
 * and selects the rendering. Date text passes through AsValidFilename, so it fits inside file
 * names.
 */
using System;

namespace FENRAVO.Common.Apps
{
    namespace TokenExpansionHelpers
    {
        public class LanguageCodeFormattable : IFormattable
        {
            private enum LanguageTransform
            {
                None,
                LowerCase,
                UpperCase,
            }
            private enum LanguageFormat
            {
                Code,
                LocalizedPrettyName,
            }

            private readonly string mLanguageCode;

            public LanguageCodeFormattable(string langCode)
            {
                mLanguageCode = langCode;
            }

            public override string ToString()
            {
                return FENRAVO.Common.APIService.APIServiceBase.GetLocalizedLanguageName(mLanguageCode);
            }

            /// <summary>
            /// Format is a comma-separated, case-insensitive flag list: upper or lower sets the
            /// case, code or name picks the raw code or the localized name, and unknown flags are
            /// ignored. Later flags win within a group, so "upper,lower" gives lower case, and
            /// "code,upper" turns "en-us" into "EN-US". An empty format gives the localized name
            /// unchanged.
            /// </summary>
            public string ToString(string format, IFormatProvider formatProvider)
            {
                LanguageTransform transform = LanguageTransform.None;
                LanguageFormat langformat = LanguageFormat.LocalizedPrettyName;

                if (!string.IsNullOrEmpty(format))
                {
                    var flags = format.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var flag in flags)
                    {
                        switch (flag.ToLower().Trim())
                        {
                            case "upper":
                                transform = LanguageTransform.UpperCase;
                                break;
                            case "lower":
                                transform = LanguageTransform.LowerCase;
                                break;
                            case "code":
                                langformat = LanguageFormat.Code;
                                break;
                            case "name":
                                langformat = LanguageFormat.LocalizedPrettyName;
                                break;
                            default:
                                break;
                        }
                    }
                }

                string ret;
                if (langformat == LanguageFormat.Code)
                {
                    ret = mLanguageCode;
                }
                else
                {
                    ret = FENRAVO.Common.APIService.APIServiceBase.GetLocalizedLanguageName(mLanguageCode);
                }

                switch (transform)
                {
                    case LanguageTransform.LowerCase:
                        // Case changes follow the current culture.
                        ret = ret.ToLower();
                        break;
                    case LanguageTransform.UpperCase:
                        ret = ret.ToUpper();
                        break;
                    default:
                        break;
                }
                return ret;
            }

        }

        public class DateTimeFormattable : IFormattable
        {
            private readonly DateTime? mDate;

            public DateTimeFormattable(DateTime? date)
            {
                mDate = date;
            }

            /// <summary>
            /// A null date gives an empty string. Otherwise the current culture's default date text
            /// is used, with invalid file-name characters, such as slashes, replaced by '_'.
            /// </summary>
            public override string ToString()
            {
                return mDate.ToString().AsValidFilename('_');
            }

            /// <summary>
            /// A format string that DateTime rejects is ignored, and the default rendering from
            /// ToString() is used instead. Applying AsValidFilename again there changes nothing,
            /// because that text has no invalid characters left.
            /// </summary>
            public string ToString(string format, IFormatProvider formatProvider)
            {
                if (!mDate.HasValue)
                    return string.Empty;

                if (!string.IsNullOrEmpty(format))
                {
                    try
                    {
                        return mDate.Value.ToString(format, formatProvider).AsValidFilename('_');
                    }
                    catch (System.Exception)
                    {
                    }
                }

                return ToString().AsValidFilename('_');
            }
        }
    }
}
