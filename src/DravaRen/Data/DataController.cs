using System.IO;

namespace DravaRen.Data
{
    /// <summary>
    /// Saves and loads DataItems and other objects as JSON files.
    /// </summary>
    public class DataController
    {
        public static void SaveDataItem(string path, DataItem item)
        {
            SaveDataObject(path, item);
        }

        /// <summary>
        /// A missing file gives null.
        /// </summary>
        public static DataItem LoadDataItem(string path)
        {
            return LoadDataObject<DataItem>(path);
        }

        public static void SaveDataObject(string path, object data)
        {
            File.WriteAllText(path, JSONDataController.GetJSONStringFromData(data));
        }

        public static T LoadDataObject<T>(string path)
        {
            if (!File.Exists(path))
            {
                return default(T);
            }
            return JSONDataController.LoadDataFromJSON<T>(File.ReadAllText(path));
        }
    }
}
