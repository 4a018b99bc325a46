/*
 * Substring test with a case switch: it compares ordinally when matchCase is true and ordinally
 * ignoring case otherwise; an empty toFind always matches.
 */
using System;

namespace FENRAVO.WpfApp.Common
{
    public static class StringExtensions
    {
        public static bool Contains(this string pthis, string toFind, bool matchCase)
        {
            if (matchCase)
                return pthis.IndexOf(toFind, StringComparison.Ordinal) >= 0;

            return pthis.IndexOf(toFind, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
