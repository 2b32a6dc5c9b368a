/*
 * Handles the page's command buttons by switching on a string parameter. The cases cover drawer
 * and page navigation and Bluetooth device work, using the BluetoothDeviceServiceManager singleton
 * and the locally stored data item. Most Bluetooth cases first call CheckBluetoothStatus and fall
 * back to RequestBluetoothAccess. If the adapter is off, they request it on and wait one second
 * before scanning or connecting. Connect and disconnect cases show busyindicator around their
 * awaits and update BTDeviceltems and CPREvalltems. Disconnect cases also edit the stored
 * BluetoothDeviceList and save it, and every case that completes normally ends by tracing the
 * command name.
 */
using DeviceService;
using DravaRen.Data;
using Plugin.BLE.Abstractions.Contracts;

// OUT OF THE BUILD (TalmeRix.csproj): the first commit's OnCommandBtClicked of TestModeCuratorPage.CommandButtons.xaml.cs,
// kept unchanged. Its "DoEvalCPR" case opens a panel with `new CPREvalPanel(this)` and `AnimateToCenter()`,
// which exist nowhere (the page's CPREvalPanel is a model with no such constructor or method).
// TestModeCuratorPage.CommandButtons.xaml.cs builds the method without those lines.
namespace TalmeRix;

public partial class TestModeCuratorPage : ContentPage
{
    /// <summary>
    /// Declared async void, so the caller cannot await it and an exception thrown after an await is
    /// not returned to the caller; only the ScanRequest case wraps its work in try/catch.
    /// </summary>
    private async void OnCommandBtClicked(object sender, object parameter)
    {

        // The cast throws InvalidCastException for a non-string parameter. A null parameter gives
        // a null param, which matches no case and falls to default, so only the trace line runs,
        // printing "NavigateCommand = ".
        string param = (string)parameter;
        switch (param)
        {
            case "GoMenu":
                // Opens the drawer directly, while the cases below close it through
                // Dispatcher.Dispatch, which queues the change on the page's UI thread.
                navigationDrawer.IsOpen = true;
                break;
            case "GoSelfTrainingMode":
                // GoSelfTrainingMode, RestartCPREval and RealtimeCPREval all do the same thing
                // here: they only close the drawer.
                this.Dispatcher.Dispatch(() =>
                {
                    navigationDrawer.IsOpen = false;
                });
                break;
            case "RestartCPREval":
                this.Dispatcher.Dispatch(() =>
                {
                    navigationDrawer.IsOpen = false;
                });
                break;
            case "RealtimeCPREval":
                this.Dispatcher.Dispatch(() =>
                {
                    navigationDrawer.IsOpen = false;
                });
                break;
            case "CheckCPRDevice":
                // Nothing is sent unless the manager reports a connection, and no message is shown
                // in that case.
                if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected == true)
                {
                    // The order is a dummy command, a 500 ms pause, then the status inquiry;
                    // RealtimeMode uses the same sequence but asks for real-time CPR data instead.
                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                    await Task.Delay(500);
                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                }
                break;
            case "RealtimeMode":
                if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected == true)
                {
                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                    await Task.Delay(500);
                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "RealTimeCPRData");
                }
                break;
            case "ViewVideo":
                // Wraps the education page in a NavigationPage so the modal has its own navigation
                // stack, and pushes it without animation.
                await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                break;
            case "ViewCPRResultRecords":
                {
                    // Reuses the single shared result-board page, calling SetParam before each
                    // push so it is set up again every time it is shown.
                    var resultBoardPage = AXICPREvalResultBoardPage.Instance;
                    resultBoardPage.SetParam();
                    await Shell.Current.Navigation.PushModalAsync(resultBoardPage, false);
                }
                break;
            case "DoEvalCPR":

                // Stops both page timers before the evaluation panel is shown; ExitCPREval stops
                // the same two timers and does nothing else.
                this.timer.Stop();
                this.updatetimer.Stop();
                this.Dispatcher.Dispatch(() =>
                {
                    CPREvalPanel cPREvalPanel = new CPREvalPanel(this);
                    cPREvalPanel.AnimateToCenter();
                });

                break;
            case "ExitCPREval":

                this.timer.Stop();
                this.updatetimer.Stop();


                break;
            case "ConnectDeviceDirect":
                {
                    // The stored data item is read before the permission check; its
                    // LastConnectedDevice property decides between a direct connect and a scan.
                    var datatiem = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();

                    if (await CheckBluetoothStatus() == true)
                    {
                        // The as-cast yields null for a missing or non-string value, and both null
                        // and empty lead to StartScanningAndConnect.
                        var lastDevice = datatiem.Properties.Get("LastConnectedDevice") as string;

                        // When the adapter is off, it is switched on and given 1000 ms before
                        // connecting; otherwise the same connect-or-scan choice runs at once.
                        if (BluetoothDeviceServiceManager.Instance.IsOn() == false)
                        {
                            await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                            await Task.Delay(1000);

                            if (string.IsNullOrEmpty(lastDevice) == false)
                            {
                                // Guid.Parse throws FormatException if the stored text is not a
                                // GUID, and this case has no try/catch around it.
                                await BluetoothDeviceServiceManager.Instance.ConnectKnown(Guid.Parse(lastDevice));
                            }
                            else
                            {
                                await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                            }


                        }
                        else
                        {
                            if (string.IsNullOrEmpty(lastDevice) == false)
                            {
                                await BluetoothDeviceServiceManager.Instance.ConnectKnown(Guid.Parse(lastDevice));
                            }
                            else
                            {
                                await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }

                        }
                    }
                    else
                    {
                        // Without Bluetooth permission no connection is attempted; the user is
                        // only asked for access.
                        await RequestBluetoothAccess();
                    }
                }
                break;
            // This case and BTDeviceItemSelect are accepted but do nothing beyond the trace at the
            // end of the method.
            case "ReconnteBLuetoothDevice":
                break;
            case "ExitPage":

                // The cast to NavigableElement reaches the page's Navigation, which pops the modal
                // page currently on top.
                await ((NavigableElement)this).Navigation.PopModalAsync();
                break;
            case "ReconnectDevice":
                // The indicator is shown for the whole reconnect and hidden after it, but only
                // when no exception escapes the block.
                busyindicator.IsVisible = true;
                busyindicator.IsRunning = true;

                {

                    // Collects the non-empty LastConnectedDeviceName values from each entry of the
                    // stored BluetoothDeviceList.
                    DataItem bluetoothDeviceList = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");

                    List<string> deviceNames = new List<string>();

                    foreach (DataItem dataItem in bluetoothDeviceList.Items)
                    {
                        var deviceId = dataItem.Properties.Get("LastConnectedDevice") as Guid?;
                        var deviceName = dataItem.Properties.Get("LastConnectedDeviceName") as string;
                        if (deviceName != null && deviceName.Length > 0)
                        {
                            deviceNames.Add(deviceName);
                        }
                    }

                    // With no stored names, nothing is attempted. With names "A" and "B", the
                    // toast mentions only "A", but ConnectWithScan receives both.
                    if (deviceNames.Count > 0)
                    {
                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + deviceNames.FirstOrDefault() + "에  연결을 시도합니다.");

                        // A null result is treated as failure: the reconnect grid stays visible
                        // and a could-not-connect toast names the first stored device.
                        var knowndevices = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(deviceNames);
                        if (knowndevices != null)
                        {
                            foreach (var device in knowndevices)
                            {

                                // Each returned device is connected in turn; a failed connect only
                                // shows a toast and the loop continues with the next device.
                                bool result = await BluetoothDeviceServiceManager.Instance.ConnectKnown(device);
                                if (result == false)
                                {
                                    DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + device.Name + "에  연결할수 없습니다.");
                                }

                            }
                            // The grid is hidden once the loop finishes, even if some devices
                            // failed to connect.
                            this.reconnectDeviceGrid.IsVisible = false;
                        }
                        else
                        {
                            this.reconnectDeviceGrid.IsVisible = true;
                            { DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + deviceNames.FirstOrDefault() + "에  연결할수 없습니다."); }
                        }
                    }
                }
                busyindicator.IsVisible = false;
                busyindicator.IsRunning = false;
                break;
            case "BTDeviceItemSelect":
                break;
            case "ConnectSelected":

                // SelectedItem is cast with as, so no selection or a non-BTDevice item means
                // nothing happens.
                var selecteditem = this.btDeviceItemsListView.SelectedItem as BTDevice;
                if (selecteditem != null)
                {
                    busyindicator.IsVisible = true;
                    busyindicator.IsRunning = true;
                    {
                        if (selecteditem.Device != null)
                        {
                            // Branches on the device's current BLE state. Connected and Connecting
                            // only inform the user. Disconnected and Limited attempt ConnectKnown,
                            // and any other state does nothing.
                            switch (selecteditem.Device.State)
                            {
                                case Plugin.BLE.Abstractions.DeviceState.Connected:
                                    DravaRen.Helpers.SystemMessageHelper.ToastMessage(selecteditem.Name + "는 이미 연결되어있습니다.");
                                    break;
                                case Plugin.BLE.Abstractions.DeviceState.Connecting:
                                    DravaRen.Helpers.SystemMessageHelper.ToastMessage(selecteditem.Name + "는 이미 연결이 진행되고 있습니다.");
                                    break;
                                case Plugin.BLE.Abstractions.DeviceState.Disconnected:
                                case Plugin.BLE.Abstractions.DeviceState.Limited:
                                    {
                                        DravaRen.Helpers.SystemMessageHelper.ToastMessage(selecteditem.Name + "와 연결을 시도합니다.");

                                        // A false result shows a blocking alert that must be
                                        // dismissed; success shows a toast telling the user to
                                        // wait.
                                        if (await BluetoothDeviceServiceManager.Instance.ConnectKnown(selecteditem.Device) == false)
                                        {
                                            await DisplayAlert("블루트스 연결오류", selecteditem.Name + "을 연결할수 없습니다. 점시후 연결을 다시 시도하세요", "확인");
                                        }
                                        else
                                        {
                                            DravaRen.Helpers.SystemMessageHelper.ToastMessage(selecteditem.Name + "와 연결됩니다. 잠시 기다리세요");
                                        }
                                    }
                                    break;
                                default:

                                    break;

                            }
                        }
                        else
                        {
                            // Shows the same messages and makes the same ConnectKnown call as the
                            // Disconnected/Limited branch, passing selecteditem.Device as it is.
                            DravaRen.Helpers.SystemMessageHelper.ToastMessage(selecteditem.Name + "와 연결을 시도합니다.");
                            if (await BluetoothDeviceServiceManager.Instance.ConnectKnown(selecteditem.Device) == false)
                            {
                                await DisplayAlert("블루트스 연결오류", selecteditem.Name + "을 연결할수 없습니다. 점시후 연결을 다시 시도하세요", "확인");
                            }
                            else
                            {
                                DravaRen.Helpers.SystemMessageHelper.ToastMessage(selecteditem.Name + "와 연결됩니다. 잠시 기다리세요");

                            }
                        }


                    }
                    busyindicator.IsVisible = false;
                    busyindicator.IsRunning = false;
                }
                break;
            case "ScanRequest":
                var datatimem = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();
                try
                {
                    // The try covers the permission check and the whole scan. Any exception is
                    // shown as a toast and traced with its message, inner message and stack trace,
                    // and then access is requested again.
                    if (await CheckBluetoothStatus() == true)
                    {
                        // The list is cleared first so it shows only this scan's results.
                        this.BTDeviceltems.Clear();
                        if (BluetoothDeviceServiceManager.Instance.IsOn() == false)
                        {
                            await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                            await Task.Delay(1000);

                            // Auto-connect is turned off and FoundBTDevice is replaced with an
                            // empty list before scanning. After the awaited scan, auto-connect is
                            // set back to true, whatever it was before.
                            BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                            BluetoothDeviceServiceManager.Instance.FoundBTDevice = new System.Collections.Generic.List<IDevice>();

                            busyindicator.IsVisible = true;
                            busyindicator.IsRunning = true;


                            await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            foreach (var devie in DeviceService.BluetoothDeviceServiceManager.Instance.FoundBTDevice)
                            {
                                System.Diagnostics.Trace.WriteLine($"{devie.Name} = {devie.State}");

                                // Each found IDevice is wrapped in a BTDevice whose Description is
                                // the state's enum name, e.g. "Disconnected".
                                var btdevice = new BTDevice() { Device = devie, Name = devie.Name };
                                btdevice.Description = $"{devie.State}";
                                this.BTDeviceltems.Add(btdevice);
                            }

                            BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                            busyindicator.IsRunning = false;
                            busyindicator.IsVisible = false;
                        }
                        else
                        {
                            // Same sequence as the branch above, without switching the adapter on
                            // first.
                            BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                            BluetoothDeviceServiceManager.Instance.FoundBTDevice = new System.Collections.Generic.List<IDevice>();

                            busyindicator.IsVisible = true;
                            busyindicator.IsRunning = true;


                            await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            foreach (var devie in DeviceService.BluetoothDeviceServiceManager.Instance.FoundBTDevice)
                            {
                                System.Diagnostics.Trace.WriteLine($"{devie.Name} = {devie.State}");

                                var btdevice = new BTDevice() { Device = devie, Name = devie.Name };
                                btdevice.Description = $"{devie.State}";
                                this.BTDeviceltems.Add(btdevice);
                            }

                            BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                            busyindicator.IsRunning = false;
                            busyindicator.IsVisible = false;
                        }

                    }
                    else
                    {
                        await RequestBluetoothAccess();
                    }
                }
                catch (Exception ex)
                {
                    SystemMessageHelper.ToastMessage($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                    System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                    await RequestBluetoothAccess();
                }
                break;

            case "FindDevice":
                var datatimel = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();

                // Unlike the other cases, FindDevice still scans when the permission check fails,
                // running straight on after RequestBluetoothAccess returns.
                if (await CheckBluetoothStatus() == true)
                {
                    if (BluetoothDeviceServiceManager.Instance.IsOn() == false)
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
                    await RequestBluetoothAccess();

                    if (BluetoothDeviceServiceManager.Instance.IsOn() == false)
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
                break;

            case "DisconnectAll":
                // Cancelling the confirmation leaves everything unchanged.
                if (await DisplayAlert("장치 연결", $"모든 장치 연결을 해제합니다. 계속할까요?", "연결해제", "취소") == true)
                {
                    busyindicator.IsRunning = true;
                    busyindicator.IsVisible = true;
                    // Calls the manager's DisconnectAll, then clears the stored device list and
                    // saves it, then disconnects and disposes each evaluation item.
                    DeviceService.BluetoothDeviceServiceManager.Instance.DisconnectAll();
                    {
                        {
                            var itemCprdevice = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");
                            // If the stored BluetoothDeviceList is missing, nothing is saved, but
                            // the in-memory lists are still emptied.
                            if (itemCprdevice != null)
                            {
                                itemCprdevice.Items.Clear();

                                DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();

                            }

                        }

                        this.BTDeviceltems.Clear();
                        // Each item is disconnected and disposed inside the loop, and the
                        // collection is cleared only afterwards, so it is not modified while being
                        // enumerated.
                        foreach (var item in this.CPREvalltems)
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.Disconnect(item.Device);
                            item.Dispose();
                        }

                        this.CPREvalltems.Clear();

                    }
                    busyindicator.IsRunning = false;
                    busyindicator.IsVisible = false;
                    await DisplayAlert("장치 연결", $"모든 장치 연결을 해제했습니다.", "확인");
                }

                break;
            case "DisConnectSelected":

                // As in ConnectSelected, this proceeds only when a BTDevice is selected, and it
                // asks for confirmation before disconnecting.
                var selected = this.btDeviceItemsListView.SelectedItem as BTDevice;
                if (selected != null)
                {
                    string devicename = selected.Name;
                    if (await DisplayAlert("장치 연결", $"장치{devicename} 연결을 해제합니다. 계속할까요?", "연결해제", "취소") == true)
                    {
                        busyindicator.IsRunning = true;
                        busyindicator.IsVisible = true;
                        DeviceService.BluetoothDeviceServiceManager.Instance.DisconnectAll();
                        {
                            var itemCprdevice = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");
                            if (itemCprdevice != null)
                            {
                                // Removes every stored entry whose "Name" property equals the
                                // selected device's name, then saves the data item.
                                itemCprdevice.Items.RemoveAll(item => (string)item.Properties.Get("Name") == selected.Name);

                                DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
                            }

                            // Removes only this BTDevice object from the visible list.
                            this.BTDeviceltems.Remove(selected);

                            // Where is lazy, so ToList below takes a snapshot first; without it,
                            // removing from CPREvalltems inside the loop would change the sequence
                            // being enumerated.
                            var values = this.CPREvalltems.Where(item => (string)item.Device.Name == selected.Name);
                            if (values != null && values.Count() > 0)
                            {
                                foreach (var item in values.ToList())
                                {
                                    await DeviceService.BluetoothDeviceServiceManager.Instance.Disconnect(item.Device);

                                    // Each matching item is disposed only after its device is
                                    // disconnected, and is then removed from the collection.
                                    item.Dispose();

                                    this.CPREvalltems.Remove(item);
                                }


                            }

                        }
                        busyindicator.IsRunning = false;
                        busyindicator.IsVisible = false;
                        await DisplayAlert("장치 연결", $"장치{devicename} 연결을 해제했습니다.", "확인");
                    }
                }
                break;

            case "DisConnect":
                // Only a connected manager is told to disconnect. Removing LastConnectedDevice
                // makes the next ConnectDeviceDirect scan instead of connecting to a known device.
                if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected == true)
                {
                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("DisconnectDevice");

                    DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem().Properties.Remove("LastConnectedDevice");

                    DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
                }

                break;
            case "DeleteChatData":
                // Loads the data item and saves it back without changing it.
                DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();
                DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
                break;
            default:
                break;
        }
        // Runs after every case, including unknown commands, but is skipped when an exception
        // escapes a case.
        System.Diagnostics.Trace.WriteLine(string.Format("NavigateCommand = {0}", param));

    }
}
