/*
 * Checks that settings and DataItem trees survive a save and a load. A setting saved through the
 * singleton is read back by a second LocalStorageController made through its non-public
 * constructor. A hand-built tree goes through DataController and is compared by its JSON. A
 * missing file loads as null.
 */
using DravaRen.Data;
using DravaRen.Helpers;
using TalmeRix.Headless;

namespace TalmeRix.Tests;

// J10 Local settings and files: LocalStorageController keeps its DataItem roots as JSON files under the
// app-data folder through DataController and JSONDataController.
public class DataTests
{
    [Fact]
    public void J10_Setting_IsReadBackAfterAFreshLoad()
    {
        HeadlessHost.Start();
        // A random value, so a MachineID saved by an earlier run cannot make the test pass.
        string machineId = Guid.NewGuid().ToString();
        LocalStorageController.Instance.GetCommonDataItem().Properties.Set("MachineID", machineId);
        LocalStorageController.Instance.SaveCommonDataItem();

        // A second controller loads its roots from disk, as the next start of the app does.
        var fresh = (LocalStorageController)Activator.CreateInstance(typeof(LocalStorageController), nonPublic: true);

        Assert.StartsWith(FileSystem.AppDataDirectory, fresh.CommonDataPath);
        Assert.Equal(machineId, fresh.GetCommonDataItem().Properties.Get("MachineID"));
    }

    [Fact]
    public void J10_DataItemTree_IsLoadedBackEqual()
    {
        // A three-level tree, root then list then device, with one property on the middle item.
        var root = new DataItem { Guid = "R", Name = "AXICPRData" };
        var list = new DataItem { Guid = "L", Name = "BluetoothDeviceList" };
        list.Items.Add(new DataItem { Guid = "D", Name = "EvvaZo-01" });
        list.Properties.Set("LastConnectedDeviceName", "EvvaZo-01");
        root.Items.Add(list);
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        DataController.SaveDataItem(path, root);
        DataItem loaded = DataController.LoadDataItem(path);

        // Comparing the serialized JSON of both trees checks every guid, name, property and child
        // at once.
        Assert.Equal(JSONDataController.GetJSONStringFromData(root), JSONDataController.GetJSONStringFromData(loaded));
        Assert.Equal("EvvaZo-01", loaded.GetDataItemByName("BluetoothDeviceList").Properties.Get("LastConnectedDeviceName"));
        // The saved file is plain JSON: parsing its text directly reaches the grandchild "D" at
        // Items[0].Items[0].
        Assert.Equal("D", JSONDataController.LoadDataFromJSON(File.ReadAllText(path)).Items[0].Items[0].Guid);
        File.Delete(path);
    }

    [Fact]
    public void J10_MissingFile_GivesNull()
    {
        // A path that does not exist gives null, not an exception.
        Assert.Null(DataController.LoadDataItem(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json")));
    }
}
