/*
 * Runs the page's Loaded handler, which reads stored settings and applies them to every CPR panel.
 * It then joins the pub/sub channels, scans over BLE, requests permissions and tries to reconnect
 * to CPR devices seen before. Each device is tried first by its saved service UUID; those not
 * connected that way are looked up by name in a scan. Once that guarded block has finished or
 * failed, it updates the internet icon, switches to standby and sends a StandByMode command. The
 * command goes over BLE when connected and over the pub/sub channel when not. A second handler
 * asks for a group name on long press.
 */
using System.Diagnostics;
using Camera.MAUI;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Syncfusion.Maui.ListView;
using Debug = System.Diagnostics.Debug;

namespace TalmeRix;

 public partial class TalmeRixProPage : ContentPage
{
     /// <summary>
     /// The try block covers the steps up to the catch only. The connectivity icon, the standby
     /// switch and the StandByMode send after it run whether that block finished or threw part way.
     /// </summary>
     private async void ContentPage_Loaded(object? sender, EventArgs e)
     {
         // The busy indicator is hidden again on success, in the catch, and once more after the
         // catch, so it never stays visible once this handler passes the catch.
         busyindicator.IsVisible = true;
         try
         {
             ///초기 환경설정 정보를 업로드한다.
             var AXICPRDataItem = LocalStorageController.Instance.GetCommonDataItem();
             // Only the two exact CuratorMode strings set a checkbox. Any other value, or a value
             // that is not a string, leaves both checkboxes as they were.
             if (AXICPRDataItem.Properties.Get("CuratorMode") is string language)
                switch (language)
                {
                     case "PublicCurator":
                         aicprpublicmode.IsChecked = true;
                         break;
                     case "ProfessionalCurator":
                         aicprpromode.IsChecked = true;
                         break;
                }



             // A missing key keeps the current value. A present key is cast to string and parsed,
             // so a non-numeric string or a non-string value makes the parse throw and jumps to
             // the catch, which skips every connection step. Example: "5" gives 5, and an absent
             // key leaves the value unchanged.
             CurrentCPREnvData.CycleCount = AXICPRDataItem.Properties.Get("CycleCount") is not null ? int.Parse(AXICPRDataItem.Properties.Get("CycleCount") as string) : CurrentCPREnvData.CycleCount;
             CurrentCPREnvData.CCCount = AXICPRDataItem.Properties.Get("CCCount") is not null ? int.Parse(AXICPRDataItem.Properties.Get("CCCount") as string) : CurrentCPREnvData.CCCount;
             CurrentCPREnvData.ARCount = AXICPRDataItem.Properties.Get("ARCount") is not null ? int.Parse(AXICPRDataItem.Properties.Get("ARCount") as string) : CurrentCPREnvData.ARCount;
             CurrentCPREnvData.CCStandbyInterval = AXICPRDataItem.Properties.Get("CCStandbyInterval") is not null ? int.Parse(AXICPRDataItem.Properties.Get("CCStandbyInterval") as string) : CurrentCPREnvData.CCStandbyInterval;
             CurrentCPREnvData.EvalPracticeLevel = AXICPRDataItem.Properties.Get("EvalPracticeLevel") is not null ? int.Parse(AXICPRDataItem.Properties.Get("EvalPracticeLevel") as string) : CurrentCPREnvData.EvalPracticeLevel;
             // bool.Parse accepts "True" or "false" in any letter case. Any other text throws and
             // lands in the catch, the same as the numeric settings.
             CurrentCPREnvData.BLEModeEnable = AXICPRDataItem.Properties.Get("BLEModeEnable") is not null ? bool.Parse(AXICPRDataItem.Properties.Get("BLEModeEnable") as string) : CurrentCPREnvData.BLEModeEnable;
             // These two keys are assigned without a fallback, so a missing key sets the field to
             // null instead of keeping the earlier value.
             CurrentCPREnvData.CuratorGroupKey = AXICPRDataItem.Properties.Get("CuratorGroupKey") as string;
             CurrentCPREnvData.CuratorKey = AXICPRDataItem.Properties.Get("CuratorKey") as string;
             // Called only after every field above has been loaded from storage.
             CurrentCPREnvData.Update();
             ///이전에 접속한 curator 가 있다면 해당 Curator에 연결을 시도한다.
             foreach (var item in CPREvalltems)
             {
                 // Panels already in the list get the loaded limits here. Panels built later in
                 // this method get the same four values where they are created, so every panel
                 // uses one configuration.
                 item.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                 item.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                 item.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                 item.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
            }
           
            // Awaited before MicroCode is tested, so the test sees the state left after loading.
            await LoadContentAndConfig();
             // With an empty MicroCode, the curator lookup and the first pub/sub Connect are both
             // skipped.
             if (!string.IsNullOrEmpty(MicroCode))
             {
                 //현재 접속 마이크로서비스에 대한 최근 연결된 curator 정보를 서버로부터 얻어온다.
                 CurrentPELTAVIACuratorDataEntity = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(MicroCode);
                 VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.Connect(MicroCode);

             }
 
             // A second pub/sub channel, taken from the stored CuratorShareMicroCode, is joined
             // only when that value is not blank. Its value is also shown in editMessage.
             var curator_sharemicrocode = AXICPRDataItem.Properties.Get("CuratorShareMicroCode") as string;
             if (!string.IsNullOrWhiteSpace(curator_sharemicrocode))
             {
                     // The 500 ms pause puts space between this Connect and the MicroCode Connect
                     // above.
                     await Task.Delay(500);
                     VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.Connect(curator_sharemicrocode);
                     editMessage.Text = curator_sharemicrocode; 
             }


             // DiscoveryDisable stays true only while the ServiceBLEManager scan-and-connect runs.
             // If that call throws, the catch does not set the flag back to false.
             BluetoothDeviceServiceManager.Instance.DiscoveryDisable = true;
             await ServiceBLEManager.Instance.StartScanningAndConnect();
             BluetoothDeviceServiceManager.Instance.DiscoveryDisable = false;
             // Waits 2 s after the scan before reading stored devices and starting reconnection.
             await Task.Delay(2000);
             var storage = LocalStorageController.Instance.GetAXICPRDataItem();

             // Each child item of BluetoothDeviceList stands for one device connected before. As
             // read below, it holds LastConnectedDevice (parsed as a GUID),
             // LastConnectedDeviceName and LastConnectedDeviceAddress.
             var _deviceIdToConnect = storage.GetDataItemByName("BluetoothDeviceList");
             // On first run the entry is created empty and saved at once. The loops below then
             // find no items, and the permission and Bluetooth steps still run.
             if (_deviceIdToConnect == null)
             {
                 _deviceIdToConnect = new DataItem()
                 {
                     Name = "BluetoothDeviceList",
                     Guid = Guid.NewGuid().ToString().ToUpper(),
                     Properties = new Properties(),
                     Items = new List<DataItem>()
                 };
                 storage.Items.Add(_deviceIdToConnect);
                 LocalStorageController.Instance.SaveAXICPRDataItem();

             }

             // The four permission prompts run one after another, and each is awaited before the
             // next one is shown.
             var loc = await CheckAndRequestLocationPermission();
             var file = await CheckAndRequestStorageReadPermission();
             var storage1 = await CheckAndRequestStorageWritePermission();
             var storage3 = await CheckAndRequestMediaPermission();
             // All reconnection depends on this check. When it is false, only
             // RequestBluetoothAccess runs and no panels are built.
             if (await CheckBluetoothStatus() == true)
             {
                 // Both branches run the same reconnect sequence. The radio-off branch first turns
                 // Bluetooth on, waits 1 s and shows a toast. Its first loop also ends at an entry
                 // with no name (break), while the other branch skips such an entry (continue).
                 if (BluetoothDeviceServiceManager.Instance.IsOn() == false)
                 {
                     await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                     await Task.Delay(1000);
                     DravaRen.Helpers.SystemMessageHelper.ToastMessage($"CPR 장치에  연결을 시도합니다.");

                     var oldDeviceNames = new List<string>();
                     // Because the body ends in break, this loop builds at most one panel, from
                     // the first entry. Example: entries [A, B] give one panel for A. If A has no
                     // name, no panel is built at all.
                     foreach (var item in _deviceIdToConnect.Items)
                     {
                         var connecteddevice = item.Properties.Get("LastConnectedDevice") as string;
                         var connecteddevicename = item.Properties.Get("LastConnectedDeviceName") as string;
                         var connecteddeviceAddress = item.Properties.Get("LastConnectedDeviceAddress") as string;
                         if (string.IsNullOrEmpty(connecteddevicename)) break;
                         // This name can be added again below when its UUID connect fails.
                         // Example: A fails by UUID, so oldDeviceNames becomes [A, A].
                         oldDeviceNames.Add(connecteddevicename);
                         Guid guid = Guid.NewGuid();
                         string uniqueString = guid.ToString().ToUpper();
                         //try to make a last connected curator panel.
                         //마지막에 연결된 curator를 최상단에 보여준다.
                         var newitem = new CPREvalPanel()
                         {
                             ActiveDeviceUUID = connecteddevice,
                             Height = scrollView.Height,
                             Name = connecteddevicename,
                             Description = $"연결중...",
                             Icon = "internet_connection.png",
                             CPREvalPanelContent = new TalmeRix.AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView(),
                             Guid = uniqueString,
                             MDXItemCommand = MDXContentItemCommand,
                             CurrentCommandParamData = new CommandParamData() { Guid = uniqueString, CommandParam = "Select" },
                             CurrentCommandParamDataReconnect = new CommandParamData() { Guid = uniqueString, CommandParam = "Reconnect" },
                             CurrentCommandParamDataStartEval = new CommandParamData() { Guid = uniqueString, CommandParam = "StartEval" },
                             CurrentLongPressedCommandParamData = new CommandParamData() { Guid = uniqueString, CommandParam = "LongPressed" },
                             CurrentCommandParamDataViewCPRResult = new CommandParamData() { Guid = uniqueString, CommandParam = "ViewCPRResultPanel" }
                         };
                         // Subscribed before the panel is added to CPREvalltems, so the handler is
                         // in place once the panel is listed.
                         newitem.RealTimeDataEvent += Cprevalpanel_RealTimeDataEvent;
                         newitem.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                         newitem.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                         newitem.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                         newitem.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                         CPREvalltems.Add(newitem);

                         // A placeholder in the device list with no Device attached. It shows the
                         // "connecting" text and the no-connection icon.
                         var listedDevice = new BTDevice()
                         {
                             Device = null,
                             Name = connecteddevicename,
                             Description = $"연결중...",
                             Icon = "internet_connection_x.png",
                         };
                         BTDeviceltems.Add(listedDevice);
                         System.Diagnostics.Trace.WriteLine($"{connecteddeviceAddress} is added");
                         break;
                     }
                     List<BLEDeviceInfo> knowndevices = new List<BLEDeviceInfo>();
                     // Unlike the first loop, this pass visits every entry that has a name and
                     // tries each one by its stored UUID.
                     foreach (var item in _deviceIdToConnect.Items)
                     {
                         var connecteddevice = item.Properties.Get("LastConnectedDevice") as string;
                         var connecteddevicename = item.Properties.Get("LastConnectedDeviceName") as string;
                         if (string.IsNullOrEmpty(connecteddevicename)) continue;
                         var device = new BLEDeviceInfo();
                         device.ServiceUUID = connecteddevice;
                         device.DeviceName = connecteddevicename;
                         device.IsConByServiceUUID = false;
                         device.IsConByDeviceName = false;
                         knowndevices.Add(device);
                         System.Diagnostics.Trace.WriteLine($"{connecteddevicename}: {connecteddevice} is trying to connect");


                         // new Guid throws on a null or badly formatted stored value, which ends
                         // the whole try block. A non-null result marks the entry as connected by
                         // UUID.
                         var conremote = await BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(connecteddevice));
                         if (conremote != null) device.IsConByServiceUUID = true;
                     }

                     // Entries that failed by UUID fall back to the name scan below.
                     foreach (var item in knowndevices)
                     {
                         if (!item.IsConByServiceUUID) oldDeviceNames.Add(item.DeviceName);
                     }

                     // Example: entries A and B, where A connects by UUID and B does not.
                     // oldDeviceNames is [A, B], because A came from the first loop, so the scan
                     // still searches for A.
                     if (oldDeviceNames.Count > 0)
                     {
                         // The toast names only the first entry, even when several names are being
                         // looked for.
                         DravaRen.Helpers.SystemMessageHelper.ToastMessage($"CPR 장치{oldDeviceNames.FirstOrDefault()}에  연결을 시도합니다.");
                         // A null result means the scan returned nothing usable. It leads to the
                         // reconnect view instead of per-device connects.
                         var ret = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(oldDeviceNames);

                         if (ret != null)
                         {
                             foreach (var dev in ret)
                             {
                                 System.Diagnostics.Trace.WriteLine($"{dev.Name} is found");
                                 // Each device the scan found is connected on its own. A failure
                                 // shows a toast and the loop moves on to the next device.
                                 var isconnected = await BluetoothDeviceServiceManager.Instance.ConnectKnown(dev);
                                 if (isconnected == true) continue;
                                 DravaRen.Helpers.SystemMessageHelper.ToastMessage($"CPR 장치{dev.Name}에  연결할수 없습니다.");

                             }
                             // The reconnect view is hidden whenever the scan returned a result,
                             // even if some devices in it could not connect. OnPropertyChanged is
                             // raised by hand after the plain assignment.
                             HasReconnectView = false;
                             OnPropertyChanged("HasReconnectView");
                         }
                         else
                         {
                             HasReconnectView = true;
                             OnPropertyChanged("HasReconnectView");
                             DravaRen.Helpers.SystemMessageHelper.ToastMessage($"CPR 장치{oldDeviceNames.FirstOrDefault()}에  연결할수 없습니다.");
                         }
                     }

                     // The working lists are cleared once reconnection is done.
                     oldDeviceNames = null;
                     knowndevices = null;
                 }
                 else
                 {
                     // The radio is already on here, so there is no state change, no delay and no
                     // opening toast before the same steps.
                     var oldDeviceNames = new List<string>();
                     foreach (var item in _deviceIdToConnect.Items)
                     {
                         var connecteddevice = item.Properties.Get("LastConnectedDevice") as string;
                         var connecteddevicename = item.Properties.Get("LastConnectedDeviceName") as string;
                         var connecteddeviceAddress = item.Properties.Get("LastConnectedDeviceAddress") as string;
                         // Entries without a name are skipped, so the single panel built by this
                         // loop comes from the first entry that has a name. The break at the end
                         // of the body stops the loop there.
                         if (string.IsNullOrEmpty(connecteddevicename)) continue;
                         oldDeviceNames.Add(connecteddevicename);
                         Guid guid = Guid.NewGuid();
                         string uniqueString = guid.ToString().ToUpper();
                         //마지막에 연결된 curator를 최상단에 보여준다.
                         var newitem = new CPREvalPanel()
                         {
                             ActiveDeviceUUID = connecteddevice,
                             Height = scrollView.Height,
                             Name = connecteddevicename,
                             Description = $"연결중...",
                             Icon = "internet_connection.png",
                             CPREvalPanelContent = new TalmeRix.AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView(),
                             Guid = uniqueString,
                             MDXItemCommand = MDXContentItemCommand,
                             CurrentCommandParamData = new CommandParamData() { Guid = uniqueString, CommandParam = "Select" },
                             CurrentCommandParamDataReconnect = new CommandParamData() { Guid = uniqueString, CommandParam = "Reconnect" },
                             CurrentCommandParamDataStartEval = new CommandParamData() { Guid = uniqueString, CommandParam = "StartEval" },
                             CurrentLongPressedCommandParamData = new CommandParamData() { Guid = uniqueString, CommandParam = "LongPressed" },
                             CurrentCommandParamDataViewCPRResult = new CommandParamData() { Guid = uniqueString, CommandParam = "ViewCPRResultPanel" }
                         };
                         newitem.RealTimeDataEvent += Cprevalpanel_RealTimeDataEvent;
                         newitem.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                         newitem.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                         newitem.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                         newitem.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                         // The panel is set up the same way as in the radio-off branch, with the
                         // same limits and the same event handler.
                         CPREvalltems.Add(newitem);

                         var listedDevice = new BTDevice()
                         {
                             Device = null,
                             Name = connecteddevicename,
                             Description = $"연결중...",
                             Icon = "internet_connection_x.png",
                         };
                         BTDeviceltems.Add(listedDevice);
                         System.Diagnostics.Trace.WriteLine($"{connecteddeviceAddress} is added");
                         break;
                     }
                     List<BLEDeviceInfo> knowndevices = new List<BLEDeviceInfo>();
                     foreach (var item in _deviceIdToConnect.Items)
                     {
                         var connecteddevice = item.Properties.Get("LastConnectedDevice") as string;
                         var connecteddevicename = item.Properties.Get("LastConnectedDeviceName") as string;
                         if (string.IsNullOrEmpty(connecteddevicename)) continue;
                         var device = new BLEDeviceInfo();
                         device.ServiceUUID = connecteddevice;
                         device.DeviceName = connecteddevicename;
                         device.IsConByServiceUUID = false;
                         device.IsConByDeviceName = false;
                         knowndevices.Add(device);
                         System.Diagnostics.Trace.WriteLine($"{connecteddevicename}: {connecteddevice} is trying to connect");


                         // As in the branch above, every named entry is tried by UUID; there is no
                         // break after the attempt.
                         var conremote = await BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(connecteddevice));
                         if (conremote != null) device.IsConByServiceUUID = true;

                     }

                     foreach (var item in knowndevices)
                     {
                         if (!item.IsConByServiceUUID) oldDeviceNames.Add(item.DeviceName);
                     }

                     // The fallback is the same as above: names that failed by UUID, plus the name
                     // from the first loop, are looked for in one scan.
                     if (oldDeviceNames.Count > 0)
                     {
                         DravaRen.Helpers.SystemMessageHelper.ToastMessage($"CPR 장치{oldDeviceNames.FirstOrDefault()}에  연결을 시도합니다.");
                         var ret = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(oldDeviceNames);

                         if (ret != null)
                         {
                             foreach (var dev in ret)
                             {
                                 System.Diagnostics.Trace.WriteLine($"{dev.Name} is found");
                                 var isconnected = await BluetoothDeviceServiceManager.Instance.ConnectKnown(dev);
                                 if (isconnected == true) continue;
                                 DravaRen.Helpers.SystemMessageHelper.ToastMessage($"CPR 장치{dev.Name}에  연결할수 없습니다.");

                             }
                             HasReconnectView = false;
                             OnPropertyChanged("HasReconnectView");
                         }
                         else
                         {
                             // No scan result shows the reconnect view and a toast naming the
                             // first device.
                             HasReconnectView = true;
                             OnPropertyChanged("HasReconnectView");
                             DravaRen.Helpers.SystemMessageHelper.ToastMessage($"CPR 장치{oldDeviceNames.FirstOrDefault()}에  연결할수 없습니다.");
                         }
                     }

                     oldDeviceNames = null;
                     knowndevices = null;
                 }
             }
             else
             {
                 //블루투스 사용불가시... 앱 재시작 요청...
                 await RequestBluetoothAccess();
             }


             // Reached only when every step above finished without throwing.
             busyindicator.IsVisible = false;

             // The local references are cleared before the try block ends.
             AXICPRDataItem = null;
             curator_sharemicrocode = null;
             _deviceIdToConnect = null;
         }
         catch (Exception ex)
         {
             // Logs the message, the inner message if any, and the stack trace. Execution then
             // carries on to the steps after the catch.
             System.Diagnostics.Trace.WriteLine($"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
             busyindicator.IsVisible = false;
         }

         // The icon is based only on whether internet access is reported now. OnPropertyChanged is
         // raised by hand because the field is set directly.
         if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
         {
             InternetConnectionIocon = "internet_connection.png";
         }
         else
         {
             InternetConnectionIocon = "internet_connection_x.png";
         }
         OnPropertyChanged("InternetConnectionIocon");

         busyindicator.IsVisible = false;
         // Standby is set after loading, whatever the outcome of the guarded block.
         await SetCheckCPROperationMode(CPROperationState.StandBy , true);

         // The same StandByMode payload, a ParserResult with Result "CPRDeviceCommand" and the
         // command as its Data, is sent either way. It goes over BLE when ServiceBLEManager
         // reports a connection and otherwise to the CurrentMicroCode pub/sub channel.
         if (ServiceBLEManager.Instance.IsConnected)
         {
             CPRDeviceCommand  end = new CPRDeviceCommand()
             {
                 Command = "StandByMode"
             };

             ParserResult parserResult = new ParserResult()
             {
                 Result = "CPRDeviceCommand",
                 Data = end
             };

             await ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(parserResult));
         }

         else
         {
             CPRDeviceCommand  end = new CPRDeviceCommand()
             {
                 Command = "StandByMode"
             };

             ParserResult parserResult = new ParserResult()
             {
                 Result = "CPRDeviceCommand",
                 Data = end
             };
             VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(parserResult));
         }
        }

        /// <summary>
        /// Opens the group name input page with two empty strings.
        /// </summary>
        private async void LongPressed_Tapped(object? sender, TappedEventArgs e)
        {
            var dt = await DravaRen.Helpers.AXIUIHelperUI.DisplayGroupNameInputPage2("", "");
            // A null result is treated as a cancelled input, and the user gets an alert.
            if (dt == null)
            {
                await DravaRen.Helpers.AXIUIHelperUI.DisplayAlertAsync("입력취소", $"입력이 취소 되었습니다.");
                return;
            }
        }
    }
