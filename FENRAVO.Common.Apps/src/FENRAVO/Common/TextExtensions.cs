namespace FENRAVO.Common
{
    public static class TextExtensions
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Keeps the first maxLength characters and appends suffix; a null or short enough string
        /// is returned as is.
        /// </summary>
        public static string Truncate(this string s, int maxLength, string suffix)
        {
            if (s == null || s.Length <= maxLength)
                return s;
            return s.Substring(0, maxLength) + suffix;
        }
    }
}
