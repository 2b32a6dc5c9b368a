/*
 * Handles Bluetooth connection events for this page, with each handler's work queued through the
 * page's Dispatcher so that the bound collections, the reconnect grid and the icon change on the
 * UI thread. On a connect, the device's id and name are written into the stored data tree under a
 * "BluetoothDeviceList" node, and then the device is added to or refreshed in BTDeviceltems and
 * CPREvalltems. Every connect also shows a toast and updates the connection icon. The found
 * handler only makes sure the list node exists and saves the tree.
 */
using CommunityToolkit.Maui.Core;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

namespace TalmeRix;

public partial class AXICPRPersonalMainPage : ContentPage
{
	public String MicroCodeLink { get; set; }




    public ICommand NavigateCommand { get; set; }


    /// <summary>
    /// Each new panel copies the value this property holds when the panel is created, so setting it
    /// later does not reach panels that already exist.
    /// </summary>
    public ICommand MDXContentItemCommand { get; set; }



    /// <summary>
    /// Both handlers read and change the same stored item from LocalStorageController.Instance,
    /// which is saved after each change.
    /// </summary>
    void Instance_DeviceConnected(object sender, DeviceEventArgs e)
    {
        Dispatcher.Dispatch(async () =>
        {
            IDevice device = e.Param as IDevice;
            System.Diagnostics.Trace.WriteLine(device?.Name + " 가 연결되었습니다. ");

            DataItem di = LocalStorageController.Instance.GetAXICPRDataItem();
            // The list node is created on first use with an upper-case Guid and saved right away,
            // so the lookups below always have a node to search.
            DataItem dd = di.GetDataItemByName("BluetoothDeviceList");
            if (dd == null)
            {
                dd = new DataItem()
                {
                    Name = "BluetoothDeviceList",
                    Guid = Guid.NewGuid().ToString().ToUpper(),
                    Properties = new Properties(),
                    Items = new List<DataItem>()
                };
                di.Items.Add(dd);
                LocalStorageController.Instance.SaveAXICPRDataItem();
            }

            // Matches a stored entry by comparing its "LastConnectedDevice" string with the device
            // id as text. When device is null, both sides can be null, so an entry with no id
            // would match.
            DataItem c_bdi = dd.Items.Find(s =>
            {
                String lc_bdi = s.Properties.Get("LastConnectedDevice") as String;

                return device?.Id.ToString() == lc_bdi;

            });
            // For a known id the name is written again, so a device that now reports a different
            // name updates its stored entry. The tree is saved afterwards.
            if (c_bdi != null)
            {

                c_bdi.Properties.Set<String>("LastConnectedDevice", device?.Id.ToString());
                c_bdi.Properties.Set<String>("LastConnectedDeviceName", device?.Name);
                LocalStorageController.Instance.SaveAXICPRDataItem();

            }
            else
            {
                // For an unknown id a new "BluetoothDevice" child is added, so the list holds one
                // entry for each distinct id seen.
                DataItem n_bdi = new()
                {
                    Name = "BluetoothDevice",
                    Guid = Guid.NewGuid().ToString().ToUpper(),
                    Properties = new Properties(),
                    Items = new List<DataItem>()
                };
                n_bdi.Properties.Set<String>("LastConnectedDevice", device?.Id.ToString());
                n_bdi.Properties.Set<String>("LastConnectedDeviceName", device?.Name);
                dd.Items.Add(n_bdi);
                LocalStorageController.Instance.SaveAXICPRDataItem();
            }


            // Both UI collections are matched by Device.Id. On the first connection of an id, the
            // page adds a list entry and also a panel showing the training view for that device.
            IEnumerable<BTDevice> de = BTDeviceltems.Where(s => s.Device.Id == device.Id);
            if (de.Count() == 0)
            {
                BTDevice btds = new BTDevice()
                {
                    Device = device,
                    Name = device.Name,
                    Description = $"{device.State}",
                    Icon = "internet_connection.png",
                };
                BTDeviceltems.Add(btds);

                // The panel and both of its command parameters share this Guid, so the command
                // handler can tell which panel raised the command and whether it was a "Select" or
                // a "LongPressed".
                String tGuid = Guid.NewGuid().ToString().ToUpper();

                CPREvalPanel cevp = new CPREvalPanel()
                {
                    Device = device,
                    Name = device.Name,
                    Description = $"{device.State}",
                    Icon = "internet_connection.png",
                    CPREvalPanelContent = new CPRTrainingPersonalPanelComponentView(device),
                    Guid = tGuid, //ItemGuid(데이터)
                    MDXItemCommand = MDXContentItemCommand, // 선택 커맨드 됬을 때
                    CurrentCommandParamData = new CommandParamData() //선택 커맨드 됬을 때 넘어오는 파람
                    {
                        Guid = tGuid,
                        CommandParam = "Select"
                    },
                    CurrentLongPressedCommandParamData = new CommandParamData()
                    {
                        Guid = tGuid,
                        CommandParam = "LongPressed"
                    }
                };
                CPREvalltems.Add(cevp);
                // Adding a panel hides the reconnect grid.
                reconnectDeviceGrid.IsVisible = false;
            }
            else
            {
                // For a device already listed, the stored IDevice is replaced with the one from
                // this event, and the state text and icon are refreshed; Update() then lets the
                // item refresh itself.
                BTDevice hot = de.First();
                hot.Device = device;
                hot.Description = $"{device.State}";
                hot.Icon = "internet_connection.png";
                hot.Update();

                // The panel collection is checked on its own, so a panel is created here when a
                // BTDevice entry exists but no panel for that id does.
                IEnumerable<CPREvalPanel> arg = CPREvalltems.Where(s => s.Device.Id == device.Id);
                if (arg.Count() > 0)
                {
                    arg.First().Device = device;
                    arg.First().Description = $"{device.State}";
                    arg.First().Icon = "internet_connection.png";
                    arg.First().Update();
                }
                else
                {
                    String tGuid = Guid.NewGuid().ToString().ToUpper();

                    CPREvalPanel cevp = new CPREvalPanel()
                    {
                        Device = device,
                        Name = device.Name,
                        Description = $"{device.State}",
                        Icon = "internet_connection.png",
                        CPREvalPanelContent = new CPRTrainingPersonalPanelComponentView(device),
                        Guid = tGuid, //ItemGuid(데이터)
                        MDXItemCommand = MDXContentItemCommand, // 선택 커맨드 됬을 때
                        CurrentCommandParamData = new CommandParamData() //선택 커맨드 됬을 때 넘어오는 파람
                        {
                            Guid = tGuid,
                            CommandParam = "Select"
                        },
                        CurrentLongPressedCommandParamData = new CommandParamData()
                        {
                            Guid = tGuid,
                            CommandParam = "LongPressed"
                        }
                    };
                    CPREvalltems.Add(cevp);
                    reconnectDeviceGrid.IsVisible = false;
                }


            }
            // 토스트 메세지 출력
            SystemMessageHelper.ToastMessage(device?.Name + " 가 연결되었습니다.", ToastDuration.Long, 18d);


            // The icon reflects the manager's overall IsConnected flag, not only this device, and
            // the change is announced explicitly so that bindings read it again.
            bool b1End = BluetoothDeviceServiceManager.Instance.IsConnected;

            if (b1End) BluetoothConnectionIocon = "bluetooth_96.png";
            else
            {
                BluetoothConnectionIocon = "disconnect_b_50.png";
            }

            OnPropertyChanged(nameof(BluetoothConnectionIocon));
        });
    }


    /// <summary>
    /// Does not record the found device itself. It only ensures the "BluetoothDeviceList" node
    /// exists and saves the stored item on every found event.
    /// </summary>
    void Instance_DeviceFound(object sender, DeviceEventArgs e)
    {
        Dispatcher.Dispatch(async () =>
        {
            DataItem di = LocalStorageController.Instance.GetAXICPRDataItem();
            DataItem dd = di.GetDataItemByName("BluetoothDeviceList");
            if (dd == null)
            {
                dd = new DataItem()
                {
                    Name = "BluetoothDeviceList",
                    Guid = Guid.NewGuid().ToString().ToUpper(),
                    Properties = new Properties(),
                    Items = new List<DataItem>()
                };
                di.Items.Add(dd);
                LocalStorageController.Instance.SaveAXICPRDataItem();
            }

            LocalStorageController.Instance.SaveAXICPRDataItem();
        });
    }

}
