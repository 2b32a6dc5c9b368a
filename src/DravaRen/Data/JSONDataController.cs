namespace DravaRen.Data
{
    /// <summary>
    /// The JSON helper under the name most callers use; the conversions live in
    /// DravaRen.Helpers.JsonDataController.
    /// </summary>
    public class JSONDataController : DravaRen.Helpers.JsonDataController
    {
        public static DataItem LoadDataFromJSON(string jsondata)
        {
            return LoadDataFromJSON<DataItem>(jsondata);
        }

        /// <summary>
        /// Text that is not a JSON object (a bare code, say) gives null.
        /// </summary>
        public static JSONData GetJSONDataFromString(string jsondata)
        {
            try
            {
                return new JSONData(Newtonsoft.Json.Linq.JObject.Parse(jsondata));
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }
    }
}
