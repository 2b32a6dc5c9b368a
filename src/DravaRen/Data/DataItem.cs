using System;
using System.Collections.Generic;

namespace DravaRen.Data
{
    /// <summary>
    /// A named node of the app's local data: a property bag and child items, stored as JSON by
    /// DataController.
    /// </summary>
    [Serializable] public class DataItem
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public Properties Properties { get; set; } = new Properties();
        public List<DataItem> Items { get; set; } = new List<DataItem>();

        public DataItem GetDataItemByName(string name)
        {
            return DravaRen.Helpers.LocalStorageController.GetDataItemByName(this, name);
        }

        public object GetParameterValue(string name)
        {
            return Properties.Get(name);
        }
    }
}
