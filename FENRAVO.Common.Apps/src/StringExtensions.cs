/*
 * Converts strings to UTF-8 streams and makes names usable as file names. It also expands named
 * placeholders such as {Name:format} by turning them into positional string.Format items filled
 * from a lookup callback or a dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace FENRAVO.Common.Apps
{
    public static class StringExtensions
    {
        private const int DefaultBufferSize = 1024;

        /// <summary>
        /// Returns a rewound MemoryStream that the caller must dispose; leaveOpen keeps it usable
        /// after the writer is disposed. The bytes start with the UTF-8 byte-order mark that
        /// StreamWriter writes for Encoding.UTF8 at position zero.
        /// </summary>
        public static Stream ToStream(this string s)
        {
            var stream = new MemoryStream();
            using (var writer = new StreamWriter(stream, Encoding.UTF8, DefaultBufferSize, leaveOpen: true))
            {
                writer.Write(s);
                writer.Flush();
            }
            stream.Position = 0;
            return stream;
        }
        public static async Task<Stream> ToStreamAsync(this string s)
        {
            var stream = new MemoryStream();
            using (var writer = new StreamWriter(stream, Encoding.UTF8, DefaultBufferSize, leaveOpen: true))
            {
                await writer.WriteAsync(s);
                await writer.FlushAsync();
            }
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Replaces each invalid character one for one, so length is kept: "a/b" becomes "a_b". The
        /// invalid set comes from the running platform, so Windows also replaces characters such as
        /// ':'.
        /// </summary>
        public static string AsValidFilename(this string name, char replaceBy = '_')
        {
            var sb = new StringBuilder();
            IList<char> invalid = System.IO.Path.GetInvalidFileNameChars();

            foreach (var c in name)
            {
                sb.Append(invalid.Contains(c) ? replaceBy : c);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Each match becomes {index[:format]}, and its value is appended to values; string.Format
        /// then fills them in, so "{User.Name} on {When:d}" turns into "{0} on {1:d}". Doubled
        /// braces keep their count, so "{{Name}}" becomes "{{0}}", which string.Format prints as
        /// the literal text {0}.
        /// </summary>
        public static string FormatWith<T>(this string format, T source, Func<T, string, object> extractor, IFormatProvider provider, bool nullAsEmpty = false)
        {
            if (format == null)
                throw new ArgumentNullException(nameof(format));

            if (extractor == null)
                throw new ArgumentNullException(nameof(extractor));

            var getValues = new System.Text.RegularExpressions.Regex("(?<start>\\{)+(?<property>[\\w\\.\\[\\]]+)(?<format>:[^}]+)?(?<end>\\})+", System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

            List<object> values = new List<object>();
            string rewrittenFormat = getValues.Replace(format, m =>
            {
                var startGroup = m.Groups["start"];
                var propertyGroup = m.Groups["property"];
                var formatGroup = m.Groups["format"];
                var endGroup = m.Groups["end"];

                try
                {
                    var tmp = extractor(source, propertyGroup.Value);
                    // A null value becomes an empty string with nullAsEmpty and otherwise the
                    // original placeholder text, so "{Missing}" stays visible in the output. An
                    // extractor exception keeps the original text regardless of nullAsEmpty.
                    if (tmp == null)
                    {
                        if (nullAsEmpty)
                        {
                            values.Add(string.Empty);
                        }
                        else
                        {
                            values.Add(m.Value);
                        }
                    }
                    else
                    {
                        values.Add(tmp);
                    }
                }
                catch
                {
                    values.Add(m.Value);
                    // just swallow it, since the result is going to be the same
                }

                // return the fixed formatItem String... will look something like "{0}",
                // where the value is the index into our arguments array.
                return new string('{', startGroup.Captures.Count) + (values.Count - 1) + formatGroup.Value + new string('}', endGroup.Captures.Count);
            });

            // return the final processed String.Format
            return string.Format(provider, rewrittenFormat, values.ToArray());
        }

        public static string FormatWith(this string format, Dictionary<string, object> sources, IFormatProvider provider = null, bool nullAsEmpty = false)
        {
            // Keys are looked up as written, dots and brackets included, using the dictionary's
            // own comparer; absent keys count as null.
            return FormatWith(format, sources, (dictionary, key) =>
            {
                object ret = null;
                dictionary.TryGetValue(key, out ret);
                return ret;
            }, provider, nullAsEmpty);
        }
    }
}
