/*
 * Restores the kiosk's saved CPR settings and reconnects to previously used Bluetooth CPR devices
 * when the page finishes loading. The handler reads curator mode and numeric limits from the
 * common local data item, pushes the limits into every evaluation panel's parser, and joins the
 * curator and share pub/sub channels. It then makes sure a "BluetoothDeviceList" node exists,
 * requests permissions, and, if Bluetooth is usable, builds a panel for a saved device and tries
 * to connect first by service UUID and then by a name scan. After the try block it sets the
 * internet icon and puts the page into StandBy mode, whether or not loading failed.
 */
using CommunityToolkit.Maui.Core;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.Controls.Shapes;
using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
namespace TalmeRix
{
	public partial class TalmeRixKioskPublicModePage : ContentPage
	{
        /// <summary>
        /// Runs as an async void event handler, so the work in the try block is guarded by the
        /// catch; the busy indicator is shown first and hidden on every path through the try and
        /// catch.
        /// </summary>
        private async void ContentPage_Loaded(object sender, EventArgs e)
        {
            busyindicator.IsVisible = true;

            try
            {
                // Settings are stored as strings in a property bag, so each numeric or boolean
                // value below is parsed from text.
                DataItem CommonDataItem = LocalStorageController.Instance.GetCommonDataItem();
                var CuratorMode = CommonDataItem.Properties.Get("CuratorMode") as string;
                // Any value other than the two known modes, including null, leaves both mode
                // checkboxes as they were.
                switch (CuratorMode)
                {
                    case "PublicCurator":
                        aicprpublicmode.IsChecked = true;
                        break;
                    case "ProfessionalCurator":
                        aicprpromode.IsChecked = true;
                        break;
                }


                // A key that is present must hold parseable text: stored "5" gives CycleCount 5, a
                // missing key keeps the current value, and a non-numeric value throws, which jumps
                // to the catch and skips every later step up to the connectivity check.
                CurrentCPREnvData.CycleCount = CommonDataItem.Properties.Get("CycleCount") != null ? int.Parse(CommonDataItem.Properties.Get("CycleCount") as string) : CurrentCPREnvData.CycleCount;
                CurrentCPREnvData.CCCount = CommonDataItem.Properties.Get("CCCount") != null ? int.Parse(CommonDataItem.Properties.Get("CCCount") as string) : CurrentCPREnvData.CCCount;
                CurrentCPREnvData.ARCount = CommonDataItem.Properties.Get("ARCount") != null ? int.Parse(CommonDataItem.Properties.Get("ARCount") as string) : CurrentCPREnvData.ARCount;
                CurrentCPREnvData.CCStandbyInterval = CommonDataItem.Properties.Get("CCStandbyInterval") != null ? int.Parse(CommonDataItem.Properties.Get("CCStandbyInterval") as string) : CurrentCPREnvData.CCStandbyInterval;
                CurrentCPREnvData.EvalPracticeLevel = CommonDataItem.Properties.Get("EvalPracticeLevel") != null ? int.Parse(CommonDataItem.Properties.Get("EvalPracticeLevel") as string) : CurrentCPREnvData.EvalPracticeLevel;
                // bool.Parse accepts "True" or "false" in any letter case; any other text throws
                // into the catch like the integer fields.
                CurrentCPREnvData.BLEModeEnable = CommonDataItem.Properties.Get("BLEModeEnable") != null ? bool.Parse(CommonDataItem.Properties.Get("BLEModeEnable") as string) : CurrentCPREnvData.BLEModeEnable;
                // Unlike the numeric fields, the two curator keys have no fallback and become null
                // when the stored key is absent.
                CurrentCPREnvData.CuratorGroupKey = CommonDataItem.Properties.Get("CuratorGroupKey") as string;
                CurrentCPREnvData.CuratorKey = CommonDataItem.Properties.Get("CuratorKey") as string;
                // Called only after every field is assigned, so it sees the complete restored set.
                CurrentCPREnvData.Update();

                // Copies the restored limits into panels already in the collection; panels created
                // further down receive the same four values when they are built, so every panel
                // shares one set of limits.
                foreach (var item in CPREvalltems)
                {
                    item.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                    item.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                    item.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;

                    item.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;

                }

                await LoadContentAndConfig();

                //리더코드
                if (!string.IsNullOrEmpty(MicroCode))
                {
                    // The same MicroCode looks up the curator entity, opens the pub/sub channel
                    // and forms the add-user address, and the PropertyChanged call refreshes
                    // whatever is bound to AddUSerUrl.
                    CurrentPELTAVIACuratorDataEntity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(MicroCode);
                    MicroPlatformPubSub.Instance.Connect(MicroCode);
                    AddUSerUrl = string.Concat("http://www.curatorlink.example/iam?microcode=", MicroCode);
                    Trace.WriteLine(String.Concat("AddUSerUrl = ", AddUSerUrl));
                    OnPropertyChanged("AddUSerUrl");
                }

                //공유코드
                string CuratorShareMicroCode = CommonDataItem.Properties.Get("CuratorShareMicroCode") as string;
                // Uses IsNullOrWhiteSpace, so a share code made only of spaces is ignored and no
                // second channel is opened.
                if (!string.IsNullOrWhiteSpace(CuratorShareMicroCode))
                {
                    // Half a second passes between the curator-code connection and the share-code
                    // connection.
                    await Task.Delay(500);
                    MicroPlatformPubSub.Instance.Connect(CuratorShareMicroCode);
                    // Shows the restored share code in the message editor.
                    editMessage.Text = CuratorShareMicroCode;
                }

                await Task.Delay(2000);

                DataItem AXICPRDataItem = LocalStorageController.Instance.GetAXICPRDataItem();

                #region Bluetooth Device List
                var deviceitems = AXICPRDataItem.GetDataItemByName("BluetoothDeviceList");
                // On a first run there is no device list yet, so an empty node is created and
                // saved; its empty Items list lets the loops below run with nothing to do, leaving
                // ConnectItemNames empty so no scan starts.
                if (deviceitems == null)
                {                  
                    deviceitems = new DataItem() { Name = "BluetoothDeviceList", Guid = Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };
                    AXICPRDataItem.Items.Add(deviceitems);
                    LocalStorageController.Instance.SaveAXICPRDataItem();
                }
                #endregion


                #region  App Permission Check

                // The four permission requests are awaited one after another before Bluetooth is
                // checked; their results are not used here.
                await CheckAndRequestLocationPermission();
                await CheckAndRequestStorageReadPermission();
                await CheckAndRequestStorageWritePermission();
                await CheckAndRequestMediaPermission();
                #endregion

           
                // When this returns false, no device work is done and access is requested instead.
                bool IsBluetoothEnabled = await CheckBluetoothStatus();
                if (IsBluetoothEnabled)
                {

                    // This branch runs when the adapter is off: it switches the adapter on, waits
                    // a second, and then tries only the first stored entry.
                    if (!BluetoothDeviceServiceManager.Instance.IsOn())
                    {
                        await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                        await Task.Delay(1000);
                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치에  연결을 시도합니다.", ToastDuration.Long, 18);

                        List<string> ConnectItemNames = new List<string>();
                        // Builds at most one panel: the loop ends after the first entry, and an
                        // entry with an empty name also ends it, so a list whose first entry has
                        // no name creates no panel.
                        foreach (var item in deviceitems.Items)
                        {
                            var ActiveDeviceUUID = item.Properties.Get("LastConnectedDevice") as string;
                            var ActiveDeviceName = item.Properties.Get("LastConnectedDeviceName") as string;
                            var ActiveDeviceAddress = item.Properties.Get("LastConnectedDeviceAddress") as string;
                            if (string.IsNullOrEmpty(ActiveDeviceName))
                                break;

                            // This name is added here and can be added again below if the UUID
                            // connection fails, so it may appear twice in the scan list.
                            ConnectItemNames.Add(ActiveDeviceName);

                            // One GUID is shared by the panel and all five of its command
                            // parameter objects, so MDXContentItemCommand can map any of those
                            // commands back to this panel.
                            string NewGuid = Guid.NewGuid().ToString().ToUpper();
                            CPREvalPanel NewCPREvalItem = new CPREvalPanel()
                            {
                                ActiveDeviceUUID = ActiveDeviceUUID,
                                Height = scrollView.Height,
                                Name = ActiveDeviceName,
                                Description = "연결중...",
                                Icon = "internet_connection.png",
                                CPREvalPanelContent = new TalmeRix.AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView(),
                                Guid = NewGuid,
                                MDXItemCommand = MDXContentItemCommand,
                                CurrentCommandParamData = new CommandParamData() { Guid = NewGuid, CommandParam = "Select" },
                                CurrentCommandParamDataReconnect = new CommandParamData() { Guid = NewGuid, CommandParam = "Reconnect" },
                                CurrentCommandParamDataStartEval = new CommandParamData() { Guid = NewGuid, CommandParam = "StartEval" },
                                CurrentLongPressedCommandParamData = new CommandParamData() { Guid = NewGuid, CommandParam = "LongPressed" },
                                CurrentCommandParamDataViewCPRResult = new CommandParamData() { Guid = NewGuid, CommandParam = "ViewCPRResultPanel" },
                            };
                            // Gives the new panel the same limits set on the existing panels
                            // above.
                            NewCPREvalItem.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                            NewCPREvalItem.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                            NewCPREvalItem.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;

                            NewCPREvalItem.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;

                            CPREvalltems.Add(NewCPREvalItem);

                            // Adds a matching device-list row that has a name but no device
                            // object.
                            BTDevice NewBTDeviceItem = new BTDevice() { Device = null, Name = ActiveDeviceName, Description = "연결중...", Icon = "internet_connection_x.png" };
                            BTDeviceltems.Add(NewBTDeviceItem);


                            Trace.WriteLine(string.Concat(ActiveDeviceAddress, " is added"));
                            break;
                        }




                        //connect to known devices
                        var Remainitems = new List<BLEDeviceInfo>();
                        // Tries a direct UUID connection for the first named entry only, because
                        // of the break at the end of the loop body.
                        foreach (var item in deviceitems.Items)
                        {
                            var ActiveDeviceUUID = item.Properties.Get("LastConnectedDevice") as string;
                            var ActiveDeviceName = item.Properties.Get("LastConnectedDeviceName") as string;


                            if (string.IsNullOrEmpty(ActiveDeviceName))
                                continue;

                            BLEDeviceInfo NewBLEDeviceInfo = new BLEDeviceInfo() { ServiceUUID = ActiveDeviceUUID , DeviceName = ActiveDeviceName, IsConByServiceUUID = false, IsConByDeviceName = false };

                            Remainitems.Add(NewBLEDeviceInfo);

                            Trace.WriteLine(ActiveDeviceName + ": " + ActiveDeviceUUID + " is trying to connect");
                            // Guid.Parse throws on a null or malformed stored UUID, which sends
                            // the whole handler to the catch; a non-null result marks the entry as
                            // connected so it is not queued for the name scan.
                            if ((await BluetoothDeviceServiceManager.Instance.ConnectKnown(Guid.Parse(ActiveDeviceUUID))) != null)
                            {
                                NewBLEDeviceInfo.IsConByServiceUUID = true;
                            }
                            break;
                        }

                        // Every entry whose UUID connection failed is queued for a scan by its
                        // name.
                        foreach (var item in Remainitems)
                        {
                            if (!item.IsConByServiceUUID)
                                ConnectItemNames.Add(item.DeviceName);
                        }

                        // The scan runs only when at least one name is queued; otherwise the
                        // reconnect view is left unchanged.
                        if (ConnectItemNames.Count > 0)
                        {
                            DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + ConnectItemNames.FirstOrDefault() + "에  연결을 시도합니다.", ToastDuration.Long, 18);

                            //connect to known device by name
                            var ConnectedDevices = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(ConnectItemNames);

                            // A null scan result means nothing was found, which shows the
                            // reconnect view; a non-null result, even one where later connections
                            // fail, hides it.
                            if (ConnectedDevices != null)
                            {
                                foreach (var CurrentDevice in ConnectedDevices)
                                {
                                    Trace.WriteLine(CurrentDevice.Name + " is found");

                                    // This overload takes the found device object and returns a
                                    // boolean, so each failure raises a toast with that device's
                                    // name and the loop moves on to the next device.
                                    if (!await BluetoothDeviceServiceManager.Instance.ConnectKnown(CurrentDevice))
                                    {
                                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + CurrentDevice.Name + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                                        continue;
                                    }
                                }

                                // After the scanned devices are handled, the first queued entry is
                                // retried by its service UUID, and a null result raises a failure
                                // toast naming the first queued device.
                                if (await BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(Remainitems.FirstOrDefault().ServiceUUID)) == null)
                                {
                                    DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + ConnectItemNames.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                                }

                                HasReconnectView = false;
                                OnPropertyChanged("HasReconnectView");
                            }
                            else
                            {
                                HasReconnectView = true;
                                OnPropertyChanged("HasReconnectView");

                                DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + ConnectItemNames.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                            }
                        }

                        ConnectItemNames = null;
                        Remainitems = null;
                    }
                    else
                    {
                        // This branch runs when the adapter is already on; it builds one panel in
                        // the same way but tries a UUID connection for every named entry.
                        List<string> ConnectItemNames = new List<string>();
                        foreach (var item in deviceitems.Items)
                        {
                       
                            var ActiveDeviceUUID = item.Properties.Get("LastConnectedDevice") as string;
                            var ActiveDeviceName = item.Properties.Get("LastConnectedDeviceName") as string;
                            var ActiveDeviceAddress = item.Properties.Get("LastConnectedDeviceAddress") as string;

                            // Here an entry with an empty name is skipped instead of ending the
                            // loop, so the first named entry gets the panel even if earlier
                            // entries have no name.
                            if (string.IsNullOrEmpty(ActiveDeviceName))
                                continue;

                            ConnectItemNames.Add(ActiveDeviceName);

                            string NewGuid = Guid.NewGuid().ToString().ToUpper();
                            // Same panel setup as the other branch, with one GUID shared by the
                            // panel and all its command parameters.
                            CPREvalPanel NewCPREvalItem = new CPREvalPanel()
                            {
                                ActiveDeviceUUID = ActiveDeviceUUID,
                                Height = scrollView.Height,
                                Name = ActiveDeviceName,
                                Description = "연결중...",
                                Icon = "internet_connection.png",
                                CPREvalPanelContent = new TalmeRix.AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView(),
                                Guid = NewGuid,
                                MDXItemCommand = MDXContentItemCommand,
                                CurrentCommandParamData = new CommandParamData() { Guid = NewGuid, CommandParam = "Select" },
                                CurrentCommandParamDataReconnect = new CommandParamData() { Guid = NewGuid, CommandParam = "Reconnect" },
                                CurrentCommandParamDataStartEval = new CommandParamData() { Guid = NewGuid, CommandParam = "StartEval" },
                                CurrentLongPressedCommandParamData = new CommandParamData() { Guid = NewGuid, CommandParam = "LongPressed" },
                                CurrentCommandParamDataViewCPRResult = new CommandParamData() { Guid = NewGuid, CommandParam = "ViewCPRResultPanel" },
                            };
                            NewCPREvalItem.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                            NewCPREvalItem.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                            NewCPREvalItem.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;

                            NewCPREvalItem.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;

                            CPREvalltems.Add(NewCPREvalItem);

                            BTDevice NewBTDeviceItem = new BTDevice() { Device = null, Name = ActiveDeviceName, Description = "연결중...", Icon = "internet_connection_x.png" };
                            BTDeviceltems.Add(NewBTDeviceItem);


                            Trace.WriteLine(string.Concat(ActiveDeviceAddress, " is added"));
                            // Ends the loop after one panel, so later stored devices get no panel
                            // or device row here.
                            break;
                        }




                        //connect to known devices
                        var Remainitems = new List<BLEDeviceInfo>();
                        // No break in this loop, so a direct connection is tried for every entry
                        // that has a name.
                        foreach (var item in deviceitems.Items)
                        {
                            var ActiveDeviceUUID = item.Properties.Get("LastConnectedDevice") as string;
                            var ActiveDeviceName = item.Properties.Get("LastConnectedDeviceName") as string;


                            if (string.IsNullOrEmpty(ActiveDeviceName))
                                continue;

                            BLEDeviceInfo NewBLEDeviceInfo = new BLEDeviceInfo() { ServiceUUID = ActiveDeviceUUID, DeviceName = ActiveDeviceName, IsConByServiceUUID = false, IsConByDeviceName = false };

                            Remainitems.Add(NewBLEDeviceInfo);

                            Trace.WriteLine(ActiveDeviceName + ": " + ActiveDeviceUUID + " is trying to connect");
                            // Guid.Parse throws on an invalid stored UUID and sends the handler to
                            // the catch; success removes that entry from the name scan.
                            if ((await BluetoothDeviceServiceManager.Instance.ConnectKnown(Guid.Parse(ActiveDeviceUUID))) != null)
                            {
                                NewBLEDeviceInfo.IsConByServiceUUID = true;
                            }
                        }

                        // Names that failed their UUID connection are added after the panel's
                        // name, so the first name can appear twice.
                        foreach (var item in Remainitems)
                        {
                            if (!item.IsConByServiceUUID)
                                ConnectItemNames.Add(item.DeviceName);
                        }

                        // Skips the scan when every entry connected by UUID and no panel name was
                        // queued.
                        if (ConnectItemNames.Count > 0)
                        {
                            DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + ConnectItemNames.FirstOrDefault() + "에  연결을 시도합니다.", ToastDuration.Long, 18);

                            //connect to known device by name
                            var ConnectedDevices = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(ConnectItemNames);

                            // A null result shows the reconnect view and a failure toast;
                            // otherwise each found device is connected and the reconnect view is
                            // hidden.
                            if (ConnectedDevices != null)
                            {
                                foreach (var CurrentDevice in ConnectedDevices)
                                {
                                    Trace.WriteLine(CurrentDevice.Name + " is found");

                                    if (!await BluetoothDeviceServiceManager.Instance.ConnectKnown(CurrentDevice))
                                    {
                                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + CurrentDevice.Name + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                                        continue;
                                    }
                                }

                                // Retries the first queued entry by service UUID and raises a
                                // failure toast when that returns null.
                                if (await BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(Remainitems.FirstOrDefault().ServiceUUID)) == null)
                                {
                                    DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + ConnectItemNames.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                                }

                                HasReconnectView = false;
                                OnPropertyChanged("HasReconnectView");
                            }
                            else
                            {
                                HasReconnectView = true;
                                OnPropertyChanged("HasReconnectView");

                                DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + ConnectItemNames.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                            }
                        }

                        ConnectItemNames = null;
                        Remainitems = null;
                    }
                }
                else
                {
                    // Reached when the Bluetooth status check fails; no panels are built and no
                    // connection is tried.
                    await RequestBluetoothAccess();
                }

                busyindicator.IsVisible = false;
            }
            catch (Exception ex)
            {
                // Logs the message, any inner message and the stack trace; loading stops at the
                // failing step, but the steps after the catch still run.
                System.Diagnostics.Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                busyindicator.IsVisible = false;
            }

            // The connectivity check runs after the try/catch, so the internet icon is set even
            // when loading failed.
            if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                InternetConnectionIocon = "internet_connection.png";
            }
            else
            {
                InternetConnectionIocon = "internet_connection_x.png";
            }
            // Raises the change by name because the icon property is assigned directly here.
            OnPropertyChanged("InternetConnectionIocon");

            busyindicator.IsVisible = false;

            // Puts the page into StandBy as its last step, after any successful or failed load.
            await SetCheckCPROperationMode(CPROperationState.StandBy, true);

        }


    }
}
