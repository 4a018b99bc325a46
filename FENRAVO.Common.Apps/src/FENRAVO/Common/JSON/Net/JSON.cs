/*
 * Serialize runs a caller's write callback on a JsonTextWriter over a StringWriter and returns the
 * collected text. ToJSON passes in a freshly created serializer.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace FENRAVO.Common.JSON.Net
{
    /// <summary>
    /// Json.NET text output with Json.NET's own defaults, whatever the process-wide default
    /// settings are.
    /// </summary>
    public static class JSON
    {
        public static string ToJSON(object obj, bool indented)
        {
            return Serialize(writer => JsonSerializer.Create().Serialize(writer, obj),
                indented ? Formatting.Indented : Formatting.None);
        }

        public static string Serialize(Action<JsonWriter> write, Formatting formatting = Formatting.Indented)
        {
            using (var stringWriter = new StringWriter())
            {
                // The writer is disposed before ToString so that everything it buffered has been
                // written out; the StringWriter's text can still be read after that.
                using (var writer = new JsonTextWriter(stringWriter) { Formatting = formatting })
                {
                    write(writer);
                }
                return stringWriter.ToString();
            }
        }
    }
}
