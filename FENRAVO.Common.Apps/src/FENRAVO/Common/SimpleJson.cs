using System.IO;
using Newtonsoft.Json;

namespace FENRAVO.Common
{
    /// <summary>
    /// Plain JSON with Json.NET's own defaults, whatever the process-wide default settings are.
    /// </summary>
    public static class SimpleJson
    {
        private static readonly JsonSerializer sSerializer = JsonSerializer.Create();

        public static string SerializeObject(object obj)
        {
            return JSON.Net.JSON.ToJSON(obj, false);
        }

        public static T DeserializeObject<T>(string json)
        {
            using (var reader = new StringReader(json))
            {
                return (T)sSerializer.Deserialize(reader, typeof(T));
            }
        }
    }
}
