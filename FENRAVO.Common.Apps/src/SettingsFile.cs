/*
 * Loads JSON settings files into Newtonsoft JObjects, combines and subtracts them, and writes
 * settings objects or JObjects back to disk. Reads return null instead of throwing when the file
 * is missing, unreadable or not a JSON object. Saves log failures rather than rethrowing, so
 * callers learn of errors only through the log or a null. Merge works on deep copies, while
 * Substract and RemoveNull edit the JObject passed in. The static constructor changes process-wide
 * JSON defaults as a side effect of first use.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FENRAVO.Common.JSON.Net;
using FENRAVO.SerilogAbstraction;
using System;
using System.Text;
using System.Threading.Tasks;

namespace FENRAVO.Common.Apps
{
    public static class SettingsFile<TSettings>
        where TSettings : class, new()
    {
        /// <summary>
        /// Runs before the first use of each closed SettingsFile&lt;T&gt; type and replaces the
        /// process-wide JsonConvert.DefaultSettings. Later JsonConvert calls anywhere that pass no
        /// settings then skip nulls and default values and write indented JSON.
        /// </summary>
        static SettingsFile()
        {
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                Formatting = Newtonsoft.Json.Formatting.Indented,
            };
        }
        /// <summary>
        /// Returns null for a blank name, a missing file, or text that fails to read or parse.
        /// JObject.Parse also rejects a root that is not an object, so a file holding [1,2] yields
        /// null too. Failures are logged, never thrown.
        /// </summary>
        public static JObject ReadJObject(string settingsFileName)
        {
            JObject ret = null;
            if (!string.IsNullOrWhiteSpace(settingsFileName) && File.Exists(settingsFileName))
            {
                try
                {
                    ret = JObject.Parse(File.ReadAllText(settingsFileName));
                }
                catch (IOException ioEx)
                {
                    // This branch covers, for example, a file locked by another process or removed
                    // after the File.Exists check.
                    Logger.Error(ioEx, "IOException loading settings file ({SettingsFileName})", settingsFileName);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Exception loading settings file ({SettingsFileName})", settingsFileName);
                }
            }
            else
            {
                Logger.Information("Settings file does not exist ({SettingsFileName})", settingsFileName);
            }
            return ret;
        }

        /// <summary>
        /// Keeps the same null-on-failure contract as ReadJObject while reading the text
        /// asynchronously; the reader is disposed even when parsing throws.
        /// </summary>
        public static async Task<JObject> ReadJObjectAsync(string settingsFileName)
        {
            JObject ret = null;
            if (!string.IsNullOrWhiteSpace(settingsFileName) && File.Exists(settingsFileName))
            {
                try
                {
                    using (var reader = File.OpenText(settingsFileName))
                    {
                        var fileText = await reader.ReadToEndAsync();
                        ret = JObject.Parse(fileText);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Exception loading settings file ({SettingsFileName})", settingsFileName);
                }
            }
            else
            {
                Logger.Information("Settings file does not exist ({SettingsFileName})", settingsFileName);
            }
            return ret;
        }


        /// <summary>
        /// Neither input is changed: the result is a deep copy, or null if both are null. jObject2
        /// wins under Newtonsoft's default merge settings, which concatenate arrays and keep an
        /// existing value when the incoming one is null: {a:1,b:[1]} merged with {a:null,b:[2]}
        /// gives {a:1,b:[1,2]}.
        /// </summary>
        public static JObject Merge(JObject jObject1, JObject jObject2)
        {
            JObject ret;
            if ((jObject1 != null) && (jObject2 != null))
            {
                ret = jObject1.DeepClone() as JObject;
                ret?.Merge(jObject2);
            }
            else if (jObject1 != null)
            {
                ret = jObject1.DeepClone() as JObject;
            }
            else if (jObject2 != null)
            {
                ret = jObject2.DeepClone() as JObject;
            }
            else
            {
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Writes UTF-8 with a byte-order mark, replacing any existing file. Any failure, such as a
        /// missing folder, is logged as a warning and swallowed, so the caller cannot tell whether
        /// the file was written.
        /// </summary>
        public static void Save(string settingsFileName, TSettings settingsToSave)
        {
            try
            {
                var contents = FENRAVO.Common.JSON.Net.JSON.ToJSON(settingsToSave, false);
                File.WriteAllText(settingsFileName, contents, Encoding.UTF8);
            }
            catch (Exception exception)
            {
                Logger.Warning(exception, "SettingsFile.Save on fileName:{settingsFileName}", settingsFileName);
            }
        }

        /// <summary>
        /// Writes through JSON.Serialize, using File.WriteAllText's default UTF-8 without a
        /// byte-order mark. Failures are logged as errors and swallowed.
        /// </summary>
        public static void Save(string settingsFileName, JObject settingsJObject)
        {
            try
            {
                string fileContents = FENRAVO.Common.JSON.Net.JSON.Serialize(writer => settingsJObject.WriteTo(writer));
                File.WriteAllText(settingsFileName, fileContents);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception saving settings file {SettingsFileName}", settingsFileName);
            }
        }



        /// <summary>
        /// Compares tokens of equal type by value for scalars and by compact JSON text for objects
        /// and arrays; for any other type, including two nulls, Equals returns false.
        /// </summary>
        private class SimpleJTokenEqualityComparer : IEqualityComparer<JToken>
        {
            public static readonly SimpleJTokenEqualityComparer Instance = new SimpleJTokenEqualityComparer();
            public bool Equals(JToken x, JToken y)
            {
                if (x.Type == y.Type)
                {
                    switch (x.Type)
                    {
                        case JTokenType.Comment:
                        case JTokenType.Property:
                        case JTokenType.Constructor:
                            break;

                        case JTokenType.Object:
                            return Equals(x as JObject, y as JObject);
                        case JTokenType.Array:
                            return Equals(x as JArray, y as JArray);

                        case JTokenType.String:
                            return x.ToObject<string>() == y.ToObject<string>();
                        case JTokenType.Boolean:
                            return x.ToObject<bool>() == y.ToObject<bool>();
                        case JTokenType.Integer:
                            return x.ToObject<long>() == y.ToObject<long>();
                        case JTokenType.Float:
                            return x.ToObject<double>() == y.ToObject<double>();
                        case JTokenType.TimeSpan:
                            return x.ToObject<TimeSpan>() == y.ToObject<TimeSpan>();
                    }
                }
                return false;
            }

            private static bool Equals(JArray x, JArray y)
            {
                return x.ToString(Newtonsoft.Json.Formatting.None) == y.ToString(Newtonsoft.Json.Formatting.None);
            }

            private static bool Equals(JObject x, JObject y)
            {
                return x.ToString(Newtonsoft.Json.Formatting.None) == y.ToString(Newtonsoft.Json.Formatting.None);
            }

            public int GetHashCode(JToken obj)
            {
                if (obj == null)
                    return 0;
                else
                    return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Removes every element of thisArray whose compact JSON text matches any element of
        /// toRemove, duplicates included: [1,2,2,3] minus [2] leaves [1,3]. Because matching is by
        /// text, objects with the same members in another order do not match. The ToList snapshot
        /// lets elements be removed inside the loop.
        /// </summary>
        private static void Substract(JArray thisArray, JArray toRemove)
        {
            foreach (var thisToken in thisArray.ToList())
            {
                foreach (var toRemoveToken in toRemove)
                {
                    if (thisToken.ToString(Newtonsoft.Json.Formatting.None) == toRemoveToken.ToString(Newtonsoft.Json.Formatting.None))
                    {
                        thisArray.Remove(thisToken);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes from thisObj each property that is deeply equal to its same-named counterpart in
        /// toRemove. Nested objects and arrays of matching type are processed recursively, and any
        /// left empty are dropped. Example: {a:1,b:{c:1,d:2},e:[1,2],f:3} minus
        /// {a:1,b:{c:1},e:[1],f:4} leaves {b:{d:2},e:[2],f:3}. toRemove is not changed.
        /// </summary>
        public static void Substract(JObject thisObj, JObject toRemove)
        {
            foreach (var thisProperty in thisObj.Properties().ToList())
            {
                if(thisProperty.Value != null)
                {
                    var propertyToRemove = toRemove.Property(thisProperty.Name);
                    // A missing counterpart gives a null type, which never equals the non-null
                    // type on the left, so the property is kept.
                    if (thisProperty.Value.Type == propertyToRemove?.Value?.Type)
                    {
                        if (JToken.DeepEquals(thisProperty.Value, propertyToRemove.Value))
                        {
                            thisObj.Remove(thisProperty.Name);
                        }
                        else
                        {
                            switch (thisProperty.Value.Type)
                            {
                                case JTokenType.Object:
                                    var thisObject = thisProperty.Value as JObject;
                                    Substract(thisObject, propertyToRemove.Value as JObject);
                                    if (thisObject != null && !thisObject.Properties().Any())
                                    {
                                        thisObj.Remove(thisProperty.Name);
                                    }
                                    break;
                                case JTokenType.Array:
                                    var thisArray = thisProperty.Value as JArray;
                                    Substract(thisArray, propertyToRemove.Value as JArray);
                                    if (thisArray != null && thisArray.Count == 0)
                                    {
                                        thisObj.Remove(thisProperty.Name);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes properties holding JSON null, recursing into nested objects but not into arrays;
        /// objects emptied this way stay. Example: {a:null,b:{c:null},e:[null]} becomes
        /// {b:{},e:[null]}.
        /// </summary>
        public static void RemoveNull(JObject thisObj)
        {
            foreach (var thisProperty in thisObj.Properties().ToList())
            {
                if (thisProperty.Value == null || (thisProperty.Value != null && thisProperty.Value.Type == JTokenType.Null))
                {
                    thisObj.Remove(thisProperty.Name);
                }
                else
                {
                    switch (thisProperty.Value.Type)
                    {
                        case JTokenType.Object:
                            RemoveNull(thisProperty.Value as JObject);
                            break;
                        case JTokenType.Array:
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
