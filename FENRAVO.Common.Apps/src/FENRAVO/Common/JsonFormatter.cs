using System.IO;
using Newtonsoft.Json;

namespace FENRAVO.Common
{
    public static class JsonFormatter
    {
        /// <summary>
        /// Indents the JSON text; values are copied token by token, dates and numbers unchanged.
        /// </summary>
        public static string BasicFormat(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
            {
                return JSON.Net.JSON.Serialize(writer => writer.WriteToken(reader));
            }
        }
    }
}
