/*
 * Wraps Json.NET to turn objects into JSON text and back. Null input gives null text, and null or
 * empty text gives the target type's default.
 */
using DravaRen.Data;
using Newtonsoft.Json;

namespace DravaRen.Helpers
{
    public class JsonDataController
    {
        public static string GetJSONStringFromData(object item)
        {
            if (item != null)
            {
                string objectstring = JsonConvert.SerializeObject(item, new JsonSerializerSettings() { DateParseHandling = DateParseHandling.None });
                return objectstring;
            }
            return null;
        }

        public static string GetJSONStringFromData<T>(T item)
        {
            // The cast to object is what selects the non-generic overload. Without it, overload
            // resolution picks this generic method again and it recurses forever.
            return GetJSONStringFromData((object)item);
        }

        public static T LoadDataFromJSON<T>(string jsondata)
        {
            if (!string.IsNullOrEmpty(jsondata) == true)
            {
                // DateParseHandling.None keeps date-like strings as strings when the target is a
                // loose type such as object or JToken. Malformed JSON throws from Json.NET rather
                // than returning the default.
                T obj = JsonConvert.DeserializeObject<T>(jsondata, new JsonSerializerSettings() { DateParseHandling = DateParseHandling.None });
                return obj;
            }
            return default(T);
        }
    }
}
