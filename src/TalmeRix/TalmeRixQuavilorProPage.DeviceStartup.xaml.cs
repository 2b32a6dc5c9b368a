/*
 * Runs the page's start-up sequence. It restores curator mode and CPR limits from local storage,
 * joins cloud pub/sub channels, makes sure a stored Bluetooth device list exists and requests
 * permissions. It then reconnects each remembered device: first by its stored UUID, then by name
 * through a scan. Every named entry gets a CPREvalPanel and a BTDevice row before any connection
 * is tried. After the try/catch, whatever its outcome, it sets the internet icon, enters standby
 * and sends a StandByMode command over BLE or, failing that, over the cloud channel.
 */
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using CommunityToolkit.Maui.Core;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Plugin.BLE.Abstractions.Contracts;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage
{
    /// <summary>
    /// Row for the device list bound to BTDeviceltems; at start-up it carries only a name, status
    /// text and icon.
    /// </summary>
    public class BTDevice
    {
        /// <summary>
        /// Left null for rows created during start-up, since those rows are added before any
        /// connection exists.
        /// </summary>
        public IDevice? Device { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }

        public string? Icon { get; set; }

    }
    /// <summary>
    /// Being async void, callers cannot await it. The try/catch covers only setup and reconnection,
    /// so the network icon, standby mode and StandByMode command below run after either outcome and
    /// have no catch of their own.
    /// </summary>
    async void DeviceInitialize()
    {
        try
        {
            this.busyindicator.IsVisible = true;
            DataItem dataitem = LocalStorageController.Instance.GetCommonDataItem();
            
            // Any value other than the two handled cases, including a missing one, leaves both
            // mode checkboxes as they were.
            var curatormode = dataitem.Properties.Get("CuratorMode") as string;
            switch (curatormode)
            {
                case "PublicCurator":
                    this.aicprpublicmode.IsChecked = true;

                    break;
                case "ProfessionalCurator":
                    this.aicprpromode.IsChecked = true;
                    break;

            }
            // Each setting keeps its current value when the key is absent. Otherwise it is parsed
            // with Int32.Parse, which throws on non-numeric text and jumps to the catch, skipping
            // the rest of start-up. For example, a stored "5" gives CycleCount 5.
            CurrentCPREnvData.CycleCount = dataitem.Properties.Get("CycleCount")!=null? Int32.Parse(dataitem.Properties.Get("CycleCount") as string): CurrentCPREnvData.CycleCount;
            CurrentCPREnvData.CCCount = dataitem.Properties.Get("CCCount") != null ? Int32.Parse(dataitem.Properties.Get("CCCount") as string) : CurrentCPREnvData.CCCount;
            CurrentCPREnvData.ARCount = dataitem.Properties.Get("ARCount") != null ? Int32.Parse(dataitem.Properties.Get("ARCount") as string) : CurrentCPREnvData.ARCount;
            CurrentCPREnvData.CCStandbyInterval = dataitem.Properties.Get("CCStandbyInterval") != null ? Int32.Parse(dataitem.Properties.Get("CCStandbyInterval") as string) : CurrentCPREnvData.CCStandbyInterval;
            CurrentCPREnvData.EvalPracticeLevel = dataitem.Properties.Get("EvalPracticeLevel") != null ? Int32.Parse(dataitem.Properties.Get("EvalPracticeLevel") as string) : CurrentCPREnvData.EvalPracticeLevel;
            // bool.Parse accepts only "True" or "False" in any case; other text throws into the
            // catch.
            CurrentCPREnvData.BLEModeEnable = dataitem.Properties.Get("BLEModeEnable") != null ? bool.Parse(dataitem.Properties.Get("BLEModeEnable") as string) : CurrentCPREnvData.BLEModeEnable;
            // Unlike the numeric settings, both keys are reset to null when absent rather than
            // keeping an earlier value.
            CurrentCPREnvData.CuratorGroupKey= dataitem.Properties.Get("CuratorGroupKey")!=null? dataitem.Properties.Get("CuratorGroupKey") as string: null;
            CurrentCPREnvData.CuratorKey = dataitem.Properties.Get("CuratorKey") != null ? dataitem.Properties.Get("CuratorKey") as string : null;
            // Runs once, after every field above has been assigned.
            CurrentCPREnvData.Update();
            // Panels that already exist get the new limits here; panels created further down
            // receive the same four values when they are built.
            foreach (CPREvalPanel item in this.CPREvalltems)
            {
                item.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                item.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                item.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                item.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
            }

            await this.LoadContentAndConfig();
            // MicroCode is checked only after LoadContentAndConfig has finished.
            if (string.IsNullOrEmpty(this.MicroCode) == false)
            {
                this.CurrentPELTAVIACuratorDataEntity = await CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(this.MicroCode);
                CloudServices.MicroPlatformPubSub.Instance.Connect(this.MicroCode);

            }
            // Read from the same common data item as the settings; when present it is also copied
            // into the message editor.
            string? sharecode = dataitem.Properties.Get("CuratorShareMicroCode") as string;
            if (string.IsNullOrWhiteSpace(sharecode) == false)
            {
                await Task.Delay(500);
                CloudServices.MicroPlatformPubSub.Instance.Connect(sharecode);
                this.editMessage.Text = sharecode;

            }
            await Task.Delay(2000);
            DataItem axicpritem = LocalStorageController.Instance.GetAXICPRDataItem();
            var bluetoothDeviceList = axicpritem.GetDataItemByName("BluetoothDeviceList");
            // On first run the list is created with an upper-case GUID and saved at once, so the
            // loops below see an empty Items list instead of null.
            if (bluetoothDeviceList == null)
            {
                bluetoothDeviceList = new DataItem() { Name = "BluetoothDeviceList" , Guid=Guid.NewGuid().ToString().ToUpper(), Properties=new Properties(),  Items = new List<DataItem>() };
                axicpritem.Items.Add(bluetoothDeviceList);
                LocalStorageController.Instance.SaveAXICPRDataItem();
            }
            // Each permission request is awaited in turn before Bluetooth state is checked.
            await CheckAndRequestLocationPermission();
            await CheckAndRequestStorageReadPermission();

            await CheckAndRequestStorageWritePermission();
            await CheckAndRequestMediaPermission();

            if (await CheckBluetoothStatus())
            {

                // If the adapter is off, it is switched on, followed by a one-second wait and a
                // toast.
                if (BluetoothDeviceServiceManager.Instance.IsOn() == false)
                {
                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true); 
                    await Task.Delay(1000);
                    SystemMessageHelper.ToastMessage("CPR 장치에  연결을 시도합니다.", ToastDuration.Long, 18);
                }
                
                // Despite its name, this list holds device names, and ConnectWithScan receives
                // those names.
                List<string> deviceuuidList = new List<string>();

                foreach (DataItem dataItem in bluetoothDeviceList.Items)
                {
                    var deviceUUID = dataItem.Properties.Get("LastConnectedDevice") as string;
                    var deviceName = dataItem.Properties.Get("LastConnectedDeviceName") as string;
                    var deviceAddress = dataItem.Properties.Get("LastConnectedDeviceAddress") as string;
                    
                    // The break makes this loop run at most once, so it acts as an if: entries
                    // without a stored name get no panel.
                    while (string.IsNullOrEmpty(deviceName) == false)
                    {

                        deviceuuidList.Add(deviceName);
                        String guid = Guid.NewGuid().ToString().ToUpper();
                        // One Guid is shared by the panel and all five command parameters, so
                        // MDXContentItemCommand can tell which panel a command came from.
                        CPREvalPanel cPREvalPanel = new CPREvalPanel()
                        {
                            ActiveDeviceUUID = deviceUUID,
                            Height = this.scrollView.Height,
                            Name = deviceName,
                            Description = "연결중...",
                            Icon = "internet_connection.png",
                            CPREvalPanelContent = new CPRTrainingPanelComponentView(),
                            Guid= guid,
                            MDXItemCommand = MDXContentItemCommand,
                            CurrentCommandParamData = new CommandParamData() { Guid=guid, CommandParam = "Select" },
                            CurrentCommandParamDataReconnect = new CommandParamData() { Guid=guid, CommandParam = "Reconnect" },
                            CurrentCommandParamDataStartEval = new CommandParamData() { Guid=guid, CommandParam = "StartEval" },
                            CurrentLongPressedCommandParamData = new CommandParamData() { Guid=guid, CommandParam = "LongPressed" },
                            CurrentCommandParamDataViewCPRResult = new CommandParamData() { Guid = guid, CommandParam = "ViewCPRResultPanel" },
                        };
                        cPREvalPanel.RealTimeDataEvent += Cprevalpanel_RealTimeDataEvent;
                        cPREvalPanel.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                        cPREvalPanel.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                        cPREvalPanel.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                        cPREvalPanel.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                        this.CPREvalltems.Add(cPREvalPanel);
                        BTDevice btDevice = new BTDevice() { Device = null, Name = deviceName, Description = "연결중...", Icon = "internet_connection_x.png" };
                        this.BTDeviceltems.Add(btDevice);
                        System.Diagnostics.Trace.WriteLine(deviceAddress + " is added");
                        break;
                        
                    }
                }
                // Second pass over the same entries: it tries each named device directly by its
                // stored UUID and records whether that worked.
                List<BLEDeviceInfo> bledeviceInfoList = new List<BLEDeviceInfo>();
                foreach (DataItem dataItem in bluetoothDeviceList.Items)
                {
                    var deviceUUID = dataItem.Properties.Get("LastConnectedDevice") as string;
                    var deviceName = dataItem.Properties.Get("LastConnectedDeviceName") as string;
                    if(string.IsNullOrEmpty(deviceName))continue;
                    BLEDeviceInfo info = new BLEDeviceInfo();
                    info.ServiceUUID = deviceUUID;
                    info.DeviceName=deviceName;
                    info.IsConByServiceUUID= false;
                    info.IsConByDeviceName= false;
                    bledeviceInfoList.Add(info);
                    System.Diagnostics.Trace.WriteLine(deviceName + ": " + deviceUUID + " is trying to connect" );
                    // new Guid throws when the stored UUID is null or not in GUID form. Control
                    // then skips the rest of the try block and goes to the catch.
                    var listDevice = await BluetoothDeviceServiceManager.Instance.ConnectKnown(new System.Guid(deviceUUID));
                    if(listDevice!=null)
                    {
                        info.IsConByServiceUUID = true;
                    }
                }
         
                // Names of devices that did not connect by UUID are appended to the names already
                // added in the first pass.
                foreach (var device in bledeviceInfoList)
                {
                    if(device.IsConByServiceUUID==false)
                    {
                        deviceuuidList.Add(device.DeviceName);
                    }
                }
                // The first pass already added every named entry, so this holds whenever any
                // stored entry has a name. For example, with stored devices A and B, where only A
                // connects by UUID, the list is [A, B, B].
                if (deviceuuidList.Count > 0)
                {
                    SystemMessageHelper.ToastMessage("CPR 장치" + deviceuuidList.FirstOrDefault() + "에  연결을 시도합니다.", ToastDuration.Long, 18);

                    // A null result is the only case that shows the reconnect view; an empty list
                    // still takes the success branch.
                    List<IDevice> devices = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(deviceuuidList);
                    if (devices != null)
                    {
                        foreach (var device in devices)
                        {
                            System.Diagnostics.Trace.WriteLine(device.Name + " is found");
                            // Uses the overload that takes the scanned IDevice and returns a bool;
                            // a false result only shows a toast and the loop goes on.
                            if (await BluetoothDeviceServiceManager.Instance.ConnectKnown(device) == false)
                            {
                                SystemMessageHelper.ToastMessage("CPR 장치" + device.Name + "에  연결할수 없습니다.", ToastDuration.Long, 18);

                            }
                        }
                        // The first entry is a device name, so the stored UUID of the device with
                        // that name is used here.
                        var firstDeviceUUID = bledeviceInfoList.FirstOrDefault(i => i.DeviceName == deviceuuidList.FirstOrDefault())?.ServiceUUID;
                        // If no stored entry matches the first name, firstDeviceUUID is null. new
                        // Guid(null) then throws ArgumentNullException into the catch.
                        var finddevice = await BluetoothDeviceServiceManager.Instance.ConnectKnown(new System.Guid(firstDeviceUUID));
                        if (finddevice == null)
                        {
                            SystemMessageHelper.ToastMessage("CPR 장치" + deviceuuidList.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                        }
                        this.HasReconnectView = false;
                        // The property name is passed as a literal, so it must match the bound
                        // property exactly.
                        OnPropertyChanged("HasReconnectView");
                    }
                    else
                    {
                        this.HasReconnectView = true;
                        OnPropertyChanged("HasReconnectView");
                        SystemMessageHelper.ToastMessage("CPR 장치" + deviceuuidList.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                    }


                }
                deviceuuidList = null;
                bledeviceInfoList = null;
            }
            else
            {
                // In this path the adapter is not switched on and no stored device is reconnected
                // during this call.
                var result = await RequestBluetoothAccess();
            }
            this.busyindicator.IsVisible = false;

        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            // Execution continues past the catch, so the standby steps below still run after a
            // failure.
            this.busyindicator.IsVisible = false;
        }
        // The icon reflects connectivity at this moment only; nothing here updates it later.
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            this.InternetConnectionIocon = "internet_connection.png";
        }
        else
        {
            this.InternetConnectionIocon = "internet_connection_x.png";
        }
        OnPropertyChanged("InternetConnectionIocon");
        this.busyindicator.IsVisible = false;
        // Standby mode is set on the page before the matching command goes to the device.
        await SetCheckCPROperationMode(CPROperationState.StandBy, true);
        // The same JSON-wrapped StandByMode command goes over the BLE link when it is connected.
        // Otherwise it is published to the cloud channel instead.
        if (ServiceBLEManager.Instance.IsConnected)
        {
            CPRDeviceCommand standbycommand = new CPRDeviceCommand() { Command = "StandByMode" };
            ParserResult standbyResult = new ParserResult() { Result = "CPRDeviceCommand", Data = standbycommand };
         
                     
            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(standbyResult));
        }
        else
        {
            CPRDeviceCommand standbycommand = new CPRDeviceCommand() { Command = "StandByMode" };
            ParserResult standbyResult = new ParserResult() { Result = "CPRDeviceCommand", Data = standbycommand };

            // Sent to BluetoothDeviceServiceManager's CurrentMicroCode, not to this page's
            // MicroCode or the share code.
            CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(standbyResult));

        }
             
    }
}
