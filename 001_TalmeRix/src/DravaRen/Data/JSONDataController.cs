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
    }
}
