using Newtonsoft.Json.Linq;

namespace DravaRen.Data
{
    /// <summary>
    /// A parsed JSON object, read by property name.
    /// </summary>
    public class JSONData
    {
        private readonly JObject data;

        public JSONData(JObject data)
        {
            this.data = data;
        }

        /// <summary>
        /// The property's value as text; a missing property gives null.
        /// </summary>
        public string GetValue(string name)
        {
            return (string)data[name];
        }
    }
}
