/*
 * Runs the commands that a multi-user CPR evaluation page sends by string name. Each case shows or
 * hides overlay views, writes settings into the shared Properties of LocalStorageController's
 * common or AXICPR data items, or uses BluetoothDeviceServiceManager to scan for, connect and
 * disconnect CPR devices. A settings case persists its edits only through the matching Save call
 * that follows the Properties change. Bluetooth cases show busyindicator while they await the
 * manager and hide it when they finish. After the switch, the command name is written to the
 * trace.
 */
using CommunityToolkit.Maui.Core;
using DeviceService;
using Microsoft.Maui.Networking;
using DravaRen.Helpers;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using DravaRen.Data;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Contracts;
using Microsoft.Maui.Storage;
using TalmeRix.Helpers;
using TalmeRix.CloudServices;

using System.ComponentModel;
using System.Net.WebSockets;
using static System.Runtime.InteropServices.JavaScript.JSType;
using System.Security.Policy;
using Microsoft.Maui.Storage;


namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{
    /// <summary>
    /// Chooses its action by exact, case-sensitive match on param, and any unmatched name falls to
    /// default and does nothing. Because the method is async void, callers get no task to await.
    /// Only ScanRequest wraps its work in try/catch.
    /// </summary>
    private async void ExecuteNavigateCommand(string param)
    {
        switch (param)
        {
            case "EvalCPR":
                break;
            case "ExitPopupMode":
                    // Hides all four overlays, including detailEvalViewGrid. ExitAddUserMode and
                    // ExitLinkTOSNSMode hide only the first three.
                    addUserControlView.IsVisible = false;
                    startEvalMessage.IsVisible = false;
                    linkTOSNSControlView.IsVisible = false;
                    detailEvalViewGrid.IsVisible = false;
                    break;
            case "PlayAndStop":
                break;
            case "ExitPELTAVIABook":
                this.IsEnablePELTAVIABook = false;
                // Bindings see the new value only when OnPropertyChanged is raised, and the name
                // string must match the property exactly.
                OnPropertyChanged("IsEnablePELTAVIABook");
                break;
            case "SaveCPREnvData":
                {
                    // Gets the common data item once; the four Set calls below write into it and
                    // SaveCommonDataItem persists them together.
                    DataItem dataItem = LocalStorageController.Instance.GetCommonDataItem();
                    // Copies the new limits into the parser of every evaluation already in
                    // CPREvalltems, so running evaluations use them at once without being rebuilt.
                    foreach (var eval in CPREvalltems)
                    {
                        eval.CurrentCPRDataParaser.MaxCycleCount = this.CurrentCPREnvData.CycleCount;
                        eval.CurrentCPRDataParaser.MAXCCRunCount= this.CurrentCPREnvData.CCCount;
                        eval.CurrentCPRDataParaser.MAXARRunCount = this.CurrentCPREnvData.ARCount;
                        eval.CurrentCPRDataParaser.CCEventInterval = this.CurrentCPREnvData.CCStandbyInterval;
                    }
                    // Values are stored as strings, so whatever reads them back has to parse them
                    // into numbers.
                    dataItem.Properties.Set("CycleCount", this.CurrentCPREnvData.CycleCount.ToString());
                    dataItem.Properties.Set("CCCount", this.CurrentCPREnvData.CCCount.ToString());
                    dataItem.Properties.Set("ARCount", this.CurrentCPREnvData.ARCount.ToString());
                    dataItem.Properties.Set("CCStandbyInterval", this.CurrentCPREnvData.CCStandbyInterval.ToString());
                    Trace.WriteLine($"CycleCount = {this.CurrentCPREnvData.CycleCount}, CCCount = {this.CurrentCPREnvData.CCCount} ARCount = {this.CurrentCPREnvData.ARCount} ");
                    // The status line summarises the cycle, compression and breath counts;
                    // CCStandbyInterval is saved but not shown here.
                    this.envStatusText.Text = $"훈련반복횟수: {this.CurrentCPREnvData.CycleCount}회, 흉뷰압박횟수: {this.CurrentCPREnvData.CCCount}회, 인공호흡횟수: {this.CurrentCPREnvData.ARCount}회";
                    // Saving happens after all four Set calls, so one write persists the whole
                    // group of settings.
                    LocalStorageController.Instance.SaveCommonDataItem();
                    await this.DisplayAlert("확인", $"설정값을 저장했습니다.", "확인");
                }
                break;
            case "SaveToDisk":
                {
                    // Stores the current editMessage text under CuratorShareMicroCode exactly as
                    // typed, including an empty string.
                    LocalStorageController.Instance.GetCommonDataItem().Properties.Set("CuratorShareMicroCode", this.editMessage.Text);
                    LocalStorageController.Instance.SaveCommonDataItem();
                    await this.DisplayAlert("확인", $"큐레이터 [{this.editMessage.Text}]를 공유합니다.", "확인");
                }
                break;
            case "RemoveFromDisk":
                {
                    // Deletes the key, then saves, so the removal also reaches storage.
                    LocalStorageController.Instance.GetCommonDataItem().Properties.Remove("CuratorShareMicroCode");
                    LocalStorageController.Instance.SaveCommonDataItem();
                    await this.DisplayAlert("확인", $"큐레이터 [{this.editMessage.Text}]를 공유합니다.", "확인");
                }
                break;
            case "ReconnectDevice":
                {
                    this.busyindicator.IsVisible = true;
                    this.busyindicator.IsRunning = true;
                    // Reads the BluetoothDeviceList section; each of its items holds the name of a
                    // device that was connected earlier.
                    var bluetoothDatSection  = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");
                    List<string> knownDevices = new List<string>();
                    // When the section is missing, knownDevices stays empty, nothing is attempted
                    // and only the busy indicator is toggled.
                    if (bluetoothDatSection != null)
                    foreach (var item in bluetoothDatSection.Items)
                    {
                        var lastconnected = item.Properties.Get("LastConnectedDevice");


                        var name = item.Properties.Get("LastConnectedDeviceName") as string;
                        // Null or empty names are skipped, and the same name can be added more
                        // than once.
                        if (!string.IsNullOrEmpty(name))  knownDevices.Add(name);
                        
                    }
                    if (knownDevices.Count > 0)
                    {
                        // The toast names only the first known device, even when the scan looks
                        // for several.
                        SystemMessageHelper.ToastMessage($"CPR 장치{knownDevices.FirstOrDefault()}에  연결을 시도합니다.", ToastDuration.Long);
                        // ConnectWithScan takes the list of names and returns the devices it
                        // found, or null; each returned device is then connected in turn.
                        var device = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectWithScan(knownDevices);
                        if (device != null)
                        {
                            foreach (var d in device)
                            {
                                // A failed connection only raises a toast; the loop goes on to the
                                // next device.
                                if (await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(d) == false)
                                {
                                    SystemMessageHelper.ToastMessage($"CPR 장치{d.Name}에  연결할수 없습니다.", ToastDuration.Long);
                                }
                                continue;

                            }
                            // The reconnect grid is hidden whenever the scan returns a non-null
                            // result, even if it is empty or every ConnectKnown failed.
                            this.reconnectDeviceGrid.IsVisible = false;
                        }
                        else
                        {
                            // A null result keeps the reconnect grid on screen so the user can try
                            // again.
                            this.reconnectDeviceGrid.IsVisible = true;
                            SystemMessageHelper.ToastMessage($"CPR 장치{knownDevices.FirstOrDefault()}에  연결할수 없습니다.", ToastDuration.Long);
                        }
                    }

                    this.busyindicator.IsVisible = false;
                    this.busyindicator.IsRunning = false;
                   
                   
                }
                break;
            case "ExitPage":
                await Navigation.PopModalAsync();
                break;
            case "ViewCPRResultRecords":
                {
                    // Reuses the single result page instance; SetParam runs before every push to
                    // prepare it again.
                    var resultView = AXICPREvalResultBoardPage.Instance;
                    resultView.SetParam();
                    await Shell.Current.Navigation.PushModalAsync(resultView,false);
                }
                break;
            case "AddEvalUser":
                {
                    // Builds the join link from MicroCode. The notification below lets the bound
                    // view in addUserControlView pick it up before the overlay is shown.
                    this.AddUSerUrl = $"http://www.cpr-share.example/iam?microcode={this.MicroCode}";
                    Trace.WriteLine($"AddUSerUrl = {this.AddUSerUrl}");
                   
                    this.OnPropertyChanged("AddUSerUrl");
                    this.addUserControlView.IsVisible = true;
                }
                break;
            case "ExitAddUserMode":
                this.addUserControlView.IsVisible = false;
                startEvalMessage.IsVisible = false;
                linkTOSNSControlView.IsVisible = false;
                break;
            case "LinkToSNS":
                {
                    // Only NetworkAccess.Internet counts as online; any other state, such as
                    // constrained or local-only access, shows the alert at the else branch.
                    if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                    {

                        // Only the first evaluation with IsEvalCompleted is handled, because the
                        // break at the end of that block leaves the loop; later completed
                        // evaluations need another command.
                        foreach (var eval in CPREvalltems)
                        {
                            if (eval.IsEvalCompleted)
                            {
                                this.uploadprogGrid.IsVisible = true;
                                // EvalVideoFile holds a file name relative to the app cache
                                // directory, not a full path.
                                var evalclip = eval.Data.Properties.Get("EvalVideoFile") as string;
                            

                                // If the name is empty or the file is missing, nothing is uploaded
                                // and no alert appears; the progress grid is hidden again and the
                                // loop still ends.
                                if (!string.IsNullOrEmpty(evalclip) && File.Exists(System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, evalclip)))
                                {
                                    var fullpath = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, evalclip);
                                    var info = new FileInfo(fullpath);
                                    // The file length is read before the upload and is the
                                    // denominator for the progress percentage.
                                    var length = info.Length;
                                    // The upload returns true or false, and its Progress reports
                                    // bytes sent. Progress<T> captures the synchronization context
                                    // when it is created, so on the UI thread the callback can
                                    // update uploadDesc directly.
                                    if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(fullpath, evalclip, axicprdatacontainer,
                                        new Progress<Int64>((cur) =>
                                        {
                                                // The percentage is cur divided by length times 100,
                                                // formatted without rounding. For example, 256 bytes
                                                // sent of 1024 gives 25%.
                                                var progress = $" 평가영상분석결과를 전송중입니다 ....  {(((double)(cur) / (double)length) * 100.0) }%완료";
                                                this.uploadDesc.Text = progress;
                                                Trace.WriteLine($"length ={length}");
                                        }))) 
                                    {
                                            Trace.WriteLine($"length ={length}");
                                            // The share link is built from the evaluation data's
                                            // Guid and the RowKey of its cloud entity, so both
                                            // must be set by the time the upload succeeds.
                                            this.WebAppLinkUrl = $"http://www.cpr-share.example/ishare?guid={eval.Data.Guid}&rowkey={eval.CurrentAICPRDataItemEntity.RowKey}";
                                            // A null MicroCodeLink becomes an empty string so that
                                            // bindings never receive null.
                                            this.MicroCodeLink = eval.CurrentAICPRDataItemEntity.MicroCodeLink ?? "";
                                        
                                            linkTOSNSControlView.IsVisible = true;
                                            
                                            
                                            // Properties are raised after the overlay is made
                                            // visible; the bound views then refresh with the new
                                            // links.
                                            this.OnPropertyChanged("WebAppLinkUrl");
                                            this.OnPropertyChanged("MicroCodeLink");
                                            AudioHelper.Instance.PlayAudio("snsqrlink.mp3");
                                    }
                                    else
                                    {
                                        // A false result from the upload is the only failure
                                        // reported here; the share overlay stays hidden.
                                        await this.DisplayAlert("전송오류", "영상전송중 오류가 발생했습니다. 인터넷 연결을 확인하세요", "확인");
                                    }
                                }
                                // Runs after success, failure and a missing file alike, so the
                                // progress grid never stays visible after this block.
                                this.uploadprogGrid.IsVisible = false;
                                // This break leaves the foreach, not the switch.
                                break;
                            }
                        }
                    }
                    else
                    {
                        await this.DisplayAlert("인터넷 연결확인", "이 기능은 인터넷이 연결된 상태에서 가능합니다. 인터넷연결을 확인하세요", "확인");
                    }

                }
                break;
            case "ExitLinkTOSNSMode":
                {
                    this.addUserControlView.IsVisible = false;
                    this.startEvalMessage.IsVisible = false;
                    this.linkTOSNSControlView.IsVisible = false;
                }
                break;
            case "DisconnectAll":
                {
                    this.busyindicator.IsRunning = true;
                    this.busyindicator.IsVisible = true;
                    // DisconnectAll is called first; each evaluation's own device is then also
                    // disconnected one by one below.
                    BluetoothDeviceServiceManager.Instance.DisconnectAll();
                    var bluetoothDatSection = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");
                    if (bluetoothDatSection != null)
                    {
                        // Clears the stored device list and saves it, so a later ReconnectDevice
                        // finds no known devices and tries nothing.
                        bluetoothDatSection.Items.Clear();
                        LocalStorageController.Instance.SaveAXICPRDataItem();
                    }
                    BTDeviceltems.Clear();
                   
                    {
                        foreach (var item in CPREvalltems)
                        {
                            // Each evaluation is disconnected and disposed inside the loop, and
                            // the collection is cleared only afterwards, because changing it
                            // during the foreach would throw.
                            await BluetoothDeviceServiceManager.Instance.Disconnect(item.Device);
                            item.Dispose();
                        }
                        CPREvalltems.Clear();
                    }
                    this.busyindicator.IsRunning = false;
                    this.busyindicator.IsVisible = false;
                    await this.DisplayAlert("장치 연결", "모든 장치 연결을 해제했습니다.", "확인");

                }
                break;
            case "BTDeviceItemSelect":
                if (this.btDeviceItemsListView.SelectedItem is BTDevice)
                {
                    
                }
                break;
            case "ConnectSelected":
                {
                    // SelectedItem is null, or not a BTDevice, when nothing suitable is selected;
                    // in that case the command does nothing.
                    var btDevice = this.btDeviceItemsListView.SelectedItem as BTDevice;

                    if (btDevice != null)
                    {
                        this.busyindicator.IsVisible = true;
                        this.busyindicator.IsRunning = true;
                        SystemMessageHelper.ToastMessage($"{ btDevice.Name}와 연결을 시도합니다.", ToastDuration.Long);
                        // The result of ConnectKnown only selects the message; the busy indicator
                        // is hidden in both cases.
                        if (await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(btDevice.Device) == false)
                        {
                            await this.DisplayAlert("블루트스 연결오류", $"{btDevice.Name}을 연결할수 없습니다. 점시후 연결을 다시 시도하세요", "확인");

                        }
                        else
                        {
                            SystemMessageHelper.ToastMessage($"{btDevice.Name}와 연결됩니다. 잠시 기다리세요", ToastDuration.Long);
                        }
                        this.busyindicator.IsVisible = false;
                        this.busyindicator.IsRunning = false;
                    }
                }
                break;
            case "ScanRequest":
                try
                {
                    var bluetoothDatSection = LocalStorageController.Instance.GetAXICPRDataItem();
                  

                    // When CheckBluetoothStatus does not return true, the scan is skipped and
                    // RequestBluetoothAccess is called instead.
                    if (await CheckBluetoothStatus() == true)
                    {
                        {
                            // The visible list is cleared before the scan, so it shows only the
                            // devices from this scan.
                            BTDeviceltems.Clear();

                            // If the adapter is off, it is switched on and given 1000 ms before
                            // scanning. Otherwise the same scan sequence runs without the delay.
                            if (!BluetoothDeviceServiceManager.Instance.IsOn())
                            {
                                await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                                await Task.Delay(1000);
                                // Auto-connect is turned off for the scan, and FoundBTDevice is
                                // replaced with a new list. The loop below reads that list after
                                // the awaited scan, so devices from earlier scans are kept out.
                                BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                                BluetoothDeviceServiceManager.Instance.FoundBTDevice = new List<IDevice>();
                                this.busyindicator.IsVisible = true;
                                this.busyindicator.IsRunning = true;
                                await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                                foreach (var device in BluetoothDeviceServiceManager.Instance.FoundBTDevice)
                                {
                                    Trace.WriteLine($"{device.Name} = {device.State}");
                                    var belt = new BTDevice()
                                    {
                                        Device = device,
                                        Name = device.Name
                                    };
                                    // The description shows the device's connection state as it
                                    // was when the scan finished.
                                    belt.Description = $"{device.State}";
                                    this.BTDeviceltems.Add(belt);
                                }
                                // Auto-connect is turned back on once the found devices have been
                                // copied into BTDeviceltems.
                                BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                                this.busyindicator.IsRunning = false;
                                this.busyindicator.IsVisible = false;
                            }
                            else
                            {
                                // Same sequence as the branch above, for an adapter that is
                                // already on.
                                BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                                BluetoothDeviceServiceManager.Instance.FoundBTDevice = new List<IDevice>();
                                this.busyindicator.IsVisible = true;
                                this.busyindicator.IsRunning = true;
                                await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                foreach (var device in BluetoothDeviceServiceManager.Instance.FoundBTDevice)
                                {
                                    Trace.WriteLine($"{device.Name} = {device.State}");

                                    var belt = new BTDevice()
                                    {
                                        Device = device,
                                        Name = device.Name
                                    };
                                    belt.Description = $"{device.State}";
                                    this.BTDeviceltems.Add(belt);
                                }
                                BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                                this.busyindicator.IsRunning = false;
                                this.busyindicator.IsVisible = false;


                            }
                        }

                    }
                    else
                    {
                        await this.RequestBluetoothAccess();
                    }
                }
                catch (Exception ex)
                {
                    // On any exception, auto-connect and the busy indicator are restored first, so
                    // a failed scan does not leave them in the scanning state.
                    BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                    this.busyindicator.IsRunning = false;
                    this.busyindicator.IsVisible = false;
                    {
                        // Shows the exception message, any inner message and the stack trace in a
                        // toast and in the trace, then asks for Bluetooth access again.
                        SystemMessageHelper.ToastMessage($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", ToastDuration.Long);
                        Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                        await this.RequestBluetoothAccess();
                    }

                }

                break;
            case "GoMenu":
            {
                // Opens the navigation drawer; nothing closes it here.
                this.navigationDrawer.IsOpen = true;   
            }
            break;
            case "GoSelfTrainingMode":
                {
                    Dispatcher.Dispatch(() =>
                    {
                    });
                }
                break;
            case "GoWebPage":
                {

                  


                }
                break;
            case "RestartCPREval":
                {
                    Dispatcher.Dispatch(() => {
                    });
                }
                break;
            case "CheckCPRDevice":
                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    // Only runs while a device is connected. A dummy command goes out first, then
                    // after 500 ms the status inquiry is sent.
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                    await Task.Delay(500);

                    await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                }
            break;
            case "RealtimeMode":
                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                    await Task.Delay(500);

                    // Same dummy-then-wait sequence as CheckCPRDevice, but this one asks the
                    // device for real-time CPR data.
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "RealTimeCPRData");
                }
            break;
            case "ViewVideo":
                // Wraps the page in a NavigationPage so it gets its own navigation stack inside
                // the modal.
                await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                break;
            case "DoEvalCPR":
                {
                    // Enables evaluation mode and stops both timers before anything else runs.
                    this.IsEnableCPREval = true;
                    this.OnPropertyChanged("IsEnableCPREval");
                    this.timer.Stop();
                    this.updatetimer.Stop();
                    Dispatcher.Dispatch(() =>
                    {
                    });
                }
                break;
            case "ExitCPREval":
                {
                    // Leaving evaluation mode also stops both timers; neither exit case restarts
                    // them.
                    this.IsEnableCPREval = false;
                    this.OnPropertyChanged("IsEnableCPREval");
                    this.timer.Stop();
                    this.updatetimer.Stop();
                }
                break;
            case "ConnectDeviceDirect":
                {
                    var bluetoothDatSection = LocalStorageController.Instance.GetAXICPRDataItem();
                    if (await CheckBluetoothStatus() == true)
                    {
                        // LastConnectedDevice is read as a string and turned into a Guid below;
                        // new Guid throws FormatException for text that is not in a Guid format.
                        var lastDevice = bluetoothDatSection.Properties.Get("LastConnectedDevice") as string;

                        if (!BluetoothDeviceServiceManager.Instance.IsOn())
                        {
                            await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                            await Task.Delay(1000);
                        }
                        // With no stored device, this falls back to a scan that connects to what
                        // it finds.
                        if (!string.IsNullOrEmpty(lastDevice))
                        {
                            await BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(lastDevice));
                        }
                        else
                        {
                            await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                        }
                    }
                    else
                    {
                        await this.RequestBluetoothAccess();
                    }
                }
                break;
            case "DisConnect":
                {
                    if (BluetoothDeviceServiceManager.Instance.IsConnected)
                    {
                        // After the disconnect command, the stored LastConnectedDevice is removed
                        // and saved, so a later ConnectDeviceDirect scans instead of reconnecting
                        // to a known device.
                        await BluetoothDeviceServiceManager.Instance.RequestCommand("DisconnectDevice");

                        LocalStorageController.Instance.GetAXICPRDataItem().Properties.Remove("LastConnectedDevice");
                        LocalStorageController.Instance.SaveAXICPRDataItem();

                    }
                  
                }
                break;

            case "FindDevice":
                {
                    var bluetoothDatSection = LocalStorageController.Instance.GetAXICPRDataItem();
                    // A scan runs in both branches; when the status check fails, access is
                    // requested first and the scan is still attempted afterwards.
                    if (await CheckBluetoothStatus() == true)
                    {
                        var currentDevice = bluetoothDatSection.Properties.Get("LastConnectedDevice");
                       
                        if (!BluetoothDeviceServiceManager.Instance.IsOn())
                        {
                            await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                            await Task.Delay(1000);
                            await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                        }
                        else
                        {
                            await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            
                        }
                    }
                    else
                    {
                        await this.RequestBluetoothAccess();

                        var currentDevice = bluetoothDatSection.Properties.Get("LastConnectedDevice");

                        // Uses the same switch-on-then-wait-1000-ms sequence as the branch above.
                        if (!BluetoothDeviceServiceManager.Instance.IsOn())
                        {
                            await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                            await Task.Delay(1000);
                            await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                        }
                        else
                        {
                            await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                        }
                    }
                    // This break sits inside the block and ends the case.
                    break;
                }
            case "DeleteChatData":
                LocalStorageController.Instance.GetAXICPRDataItem();
                LocalStorageController.Instance.SaveAXICPRDataItem();
                break;
            default:
                break;

        }
        // Runs after every case that completes without an exception, handled or not, so the trace
        // also records unknown command names.
        Trace.WriteLine($"NavigateCommand = {param}");
    }
}
