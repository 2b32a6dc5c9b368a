/*
 * Keeps three app-wide DataItem roots in memory, each backed by its own JSON file under a
 * subfolder of the MAUI app data directory. The first read of Instance builds the file paths and
 * loads every root. A root whose file yields nothing is created empty and written at once. Callers
 * get the live roots, change them, and call the matching Save method to write them back;
 * GetDataItem and the static lookups find children of a root by name or Guid.
 */
using DravaRen.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace DravaRen.Helpers
{
    public class LocalStorageController
    {
        /// <summary>
        /// Lazy&lt;T&gt; defers the path setup and all three file loads until the first read of
        /// Instance, and runs them once even if several threads read it at the same time.
        /// </summary>
        private static readonly Lazy<LocalStorageController> instanceHolder = new Lazy<LocalStorageController>(() => { return new LocalStorageController(); });
        public static LocalStorageController Instance => instanceHolder.Value;


        private const string filecontainerdata = "filecontainer.json";
        private string filecontainerdatafn;
        private DravaRen.Data.DataItem _filecontainerdataitem;


        private const string commondata = "commondataitem.json";
        private string commondatafn;
        private DravaRen.Data.DataItem _commondataitem;


        private const string axicprdata = "axicprdataitem.json";
        private string axicprdatafn;
        private DravaRen.Data.DataItem _axicprdatafnatadataitem;

        /// <summary>
        /// Each path getter creates its folder if it is missing, so the folders exist before any
        /// load or save touches the files.
        /// </summary>
        private LocalStorageController()
        {
            axicprdatafn = Path.Combine(AXICPRDataPath, axicprdata);
            commondatafn = Path.Combine(CommonDataPath, commondata);
            filecontainerdatafn = Path.Combine(FileContainerDataPath, filecontainerdata);
            LoadAppLocalData();
        }
        public void Init()
        {

        }

        /// <summary>
        /// The folder check runs on every read, so the returned path names a folder that existed at
        /// the moment of the call.
        /// </summary>
        public string FileContainerDataPath
        {
            get
            {
                var fullPath = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
                if (Directory.Exists(Path.Combine(fullPath, "FileContainerData")) == false)
                {
                    Directory.CreateDirectory(Path.Combine(fullPath, "FileContainerData"));
                }
                return Path.Combine(fullPath, "FileContainerData");
            }
        }

        public string CommonDataPath
        {
            get
            {
                var fullPath = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
                if (Directory.Exists(Path.Combine(fullPath, "CommonData")) == false)
                {
                    Directory.CreateDirectory(Path.Combine(fullPath, "CommonData"));
                }
                return Path.Combine(fullPath, "CommonData");
            }
        }

        public string AXICPRDataPath
        {
            get
            {
                var fullPath = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
                if (Directory.Exists(Path.Combine(fullPath, "AXICPR")) == false)
                {
                    Directory.CreateDirectory(Path.Combine(fullPath, "AXICPR"));
                }
                return Path.Combine(fullPath, "AXICPR");
            }
        }


        /// <summary>
        /// The null checks make this a fill-in step. A root already in memory is kept, and a root
        /// loaded from disk is used. Only when loading yields null is a fresh root with a new
        /// upper-case Guid created and saved immediately, so its file exists from then on.
        /// </summary>
        private void LoadAppLocalData()
        {

            if (_filecontainerdataitem == null)
            {
                _filecontainerdataitem = DataController.LoadDataItem(filecontainerdatafn);
            }
            if (_filecontainerdataitem == null)
            {
                _filecontainerdataitem = new DravaRen.Data.DataItem()
                {
                    Guid = Guid.NewGuid().ToString().ToUpper(),
                    Name = "FileContainerDataMobileAppData",
                    Properties = new DravaRen.Data.Properties(),
                    Items = new List<DravaRen.Data.DataItem>(),
                };
                    
                DataController.SaveDataItem(filecontainerdatafn, _filecontainerdataitem);
            }

            if (_commondataitem == null)
            {
                _commondataitem = DataController.LoadDataItem(commondatafn);
            }
            if (_commondataitem == null)
            {
                _commondataitem = new DravaRen.Data.DataItem()
                {
                    Guid = Guid.NewGuid().ToString().ToUpper(),
                    Name = "CommonDataMobileAppData",
                    Properties = new DravaRen.Data.Properties(),
                    Items = new List<DravaRen.Data.DataItem>(),
                };

                DataController.SaveDataItem(commondatafn, _commondataitem);
            }

            if (_axicprdatafnatadataitem == null)
            {
                _axicprdatafnatadataitem = DataController.LoadDataItem(axicprdatafn);
            }
            if (_axicprdatafnatadataitem == null)
            {
                _axicprdatafnatadataitem = new DravaRen.Data.DataItem()
                {
                    Guid = Guid.NewGuid().ToString().ToUpper(),
                    Name = "AXICPRData",
                    Properties = new DravaRen.Data.Properties(),
                    Items = new List<DravaRen.Data.DataItem>(),
                };

                DataController.SaveDataItem(axicprdatafn, _axicprdatafnatadataitem);
            }

        }

        /// <summary>
        /// Each Save method writes the whole in-memory root, including every child changed through
        /// the Get methods.
        /// </summary>
        public void SaveFileContainerDataItem()
        {
            DataController.SaveDataItem(filecontainerdatafn, _filecontainerdataitem);
        }
        public void SaveCommonDataItem()
        {
            DataController.SaveDataItem(commondatafn, _commondataitem);
        }
        public void SaveAXICPRDataItem()
        {
            DataController.SaveDataItem(axicprdatafn, _axicprdatafnatadataitem);
        }

        /// <summary>
        /// Returns the live root, not a copy: changes are visible to all callers, and they reach
        /// disk only through the matching Save.
        /// </summary>
        public DravaRen.Data.DataItem GetFileContainerDataItem()
        {
            return _filecontainerdataitem;
        }

        public DravaRen.Data.DataItem GetCommonDataItem()
        {
            return _commondataitem;
        }

        public DravaRen.Data.DataItem GetAXICPRDataItem()
        {
            return _axicprdatafnatadataitem;
        }

        /// <summary>
        /// DORTALIO is the AXICPR root under another name (DORTALIOPersonalMainPage is a part of
        /// AXICPRPersonalMainPage): both names reach the same root and file.
        /// </summary>
        public DravaRen.Data.DataItem GetDORTALIODataItem()
        {
            return GetAXICPRDataItem();
        }

        public void SaveDORTALIODataItem()
        {
            SaveAXICPRDataItem();
        }

        /// <summary>
        /// The three roots as one store, under the name one page version uses.
        /// </summary>
        public LocalStorageController LocalStorageData => this;

        /// <summary>
        /// Removes the child items of every root in memory (their properties stay);
        /// SaveItemsAsync writes the roots to disk.
        /// </summary>
        public Task DeleteItemsAsync()
        {
            // All three roots are non-null here, because construction replaced any missing root
            // with a new one.
            foreach (var root in new[] { _filecontainerdataitem, _commondataitem, _axicprdatafnatadataitem })
            {
                root.Items.Clear();
            }
            // The work is synchronous; the completed task only lets callers await it.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the three files one after another, in the order the roots are declared.
        /// </summary>
        public Task SaveItemsAsync()
        {
            SaveFileContainerDataItem();
            SaveCommonDataItem();
            SaveAXICPRDataItem();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Get-or-create: returns the child of data with this name, or appends a new empty child
        /// with a fresh upper-case Guid. The new child exists in memory only until its root is
        /// saved.
        /// </summary>
        public DravaRen.Data.DataItem GetDataItem(DravaRen.Data.DataItem data, string name)
        {
            var item = data.GetDataItemByName(name);
            if (item == null)
            {
                item = new DravaRen.Data.DataItem()
                {
                    Guid = Guid.NewGuid().ToString().ToUpper(),
                    Name = name,
                    Properties = new DravaRen.Data.Properties(),
                    Items = new List<DravaRen.Data.DataItem>(),
                };

                data.Items.Add(item);
            }
            return item;
        }

        /// <summary>
        /// Compares names with case-sensitive ordinal equality and returns the first match in list
        /// order, so a later child with a duplicate name is never returned. Returns null when
        /// nothing matches.
        /// </summary>
        public static DravaRen.Data.DataItem GetDataItemByName(DravaRen.Data.DataItem data, string name)
        {
            foreach (var subitem in data.Items)
            {
                if (subitem.Name == name)
                {
                    return subitem;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same first-match rule, by Guid. Generated Guids are upper-case, so a lower-case
        /// query does not match them.
        /// </summary>
        public static DravaRen.Data.DataItem GetDataItemByGuid(DravaRen.Data.DataItem data, string guid)
        {
            foreach (var subitem in data.Items)
            {
                if (subitem.Guid == guid)
                {
                    return subitem;
                }
            }
            return null;
        }
    }
}
