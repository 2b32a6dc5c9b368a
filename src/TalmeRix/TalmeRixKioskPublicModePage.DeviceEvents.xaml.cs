/*
 * Handles update, camera, popup and Bluetooth device events for the kiosk page, and runs the
 * reservation countdown. When a device connects, its name and Id are saved in local storage under
 * a "BluetoothDeviceList" item. A BTDevice entry and a CPREvalPanel are then created or refreshed,
 * matched by device name. Each panel's parser limits are copied from CurrentCPREnvData before the
 * panel starts. Disconnects mark the matching panel, found by device Id. A one-second dispatcher
 * timer counts the reservation down: below 300 seconds it forces evaluation or ends video
 * education, and at zero it sends the best score and returns to standby. Most handlers move their
 * UI work onto the main thread.
 */
using TalmeRix.Helpers;
using TalmeRix.Services;
using CommunityToolkit.Maui.Core;
using DeviceService;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using TalmeRix.AXIUI.AXIUIComponents;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using RGPopup.Maui.Events;
using RGPopup.Maui.Extensions;
using RGPopup.Maui.Pages;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using Syncfusion.Maui.ListView;
using System.Runtime.Intrinsics.Arm;
using Exception = System.Exception;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using Microsoft.Maui.Hosting;
using NavigationPage = Microsoft.Maui.Controls.NavigationPage;
using CommunityToolkit.Mvvm.ComponentModel;
using TalmeRix.AXIUI;
using Microsoft.Maui.ApplicationModel.Communication;
using CommunityToolkit.Maui.Views;
using System.Threading.Tasks;
using Microsoft.Maui.Dispatching;
using Syncfusion.Maui.Popup;
using Syncfusion.Maui.DataForm;
using System.Security.Cryptography;

namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage
{
    /// <summary>
    /// Reads the CanUpdate flag from the UpdateServiceManager singleton and copies it to this
    /// page's CanUpdate. A toast with the version string is shown only when an update is available.
    /// </summary>
    void Instance_CanUpdateArrived(object? sender, EventArgs e)
    {
        if (Services.UpdateServiceManager.Instance.CanUpdate)
        {
            CanUpdate = true;
            DravaRen.Helpers.SystemMessageHelper.ToastMessage($"새로운 업데이트 버전: {Services.UpdateServiceManager.Instance.VersionString}이 준비되었습니다. " +
                $"업데이트 버튼을 클릭하면 업데이트가 진행됩니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
        }
        else
        {
            CanUpdate = false;
        }
        // Raised once after either branch, so bindings re-read CanUpdate whether it became true or
        // false.
        OnPropertyChanged(nameof(CanUpdate));
    }
    public string CameraInfo { get; set; }
    public string CameraRecordInfo { get; set; }

    /// <summary>
    /// Only writes the number of detected cameras to the trace output.
    /// </summary>
    private async void CameraView_CamerasLoaded(object? sender, EventArgs e)
    {
        Trace.WriteLine($"camera {cameraView.NumCamerasDetected} is found");
    }
    private void TalmeRixProPage_Loaded(object? sender, EventArgs e)
    {
        Dispatcher.Dispatch(async () =>
        {
        });
    }
    /// <summary>
    /// Runs when a popup is removed from the popup stack. It waits 100 ms on the main thread, then
    /// reloads the page contents, so LoadContents starts only after the popup has gone.
    /// </summary>
    private void Instance_Popped(object? sender, PopupNavigationEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Task.Delay(100);
            await LoadContents();
        });
    }
    public int ElapsedTimeSecond { get; set; }
    public int ElapsedTimeMiliSecond { get; set; }
    public int ElapsedTimeMinute { get; set; }

    /// <summary>
    /// Holds the received CPR samples and is emptied by InitCPREval. It must already be assigned
    /// before that method runs.
    /// </summary>
    public ObservableCollection<CPRData> CPRDataList { get; set; }
    public bool HasCPRAttError { get; set; }
    public bool HasCPRIntervalError { get; set; }
    public List<Brush> CustomBrushes { get; set; }
    /// <summary>
    /// Reset together with PointerValue in InitCPREval, but only PointerValue raises a change
    /// notification there.
    /// </summary>
    public int PointerValueCoount { get; set; } = 0;
    public int PointerValue { get; set; }
    public int CPREvalCompletePointerValue { get; set; }
    public int CPRDeptLevel { get; set; }
    public int CPRDeptSucessCount { get; set; }
    public int CPRSpeedLevel { get; set; }
    public int CPRSpeedSucessCount { get; set; }
    public int CPRRelaxLevel { get; set; }
    public int CPRRelaSucessCount { get; set; }
    public int CPRPostureLevel { get; set; }
    public int CPRPostureSucessCount { get; set; }
    public bool IsEvalComplete { get; set; } = false;
    /// <summary>
    /// Resets the evaluation display to its starting look. The complete flag and pointer go back to
    /// zero, and all five error colours become white. Both status bars get height 100 and green,
    /// and both error flags are cleared. Each value change is then announced to bindings. After
    /// that, a blue brush is appended and the sample list is emptied.
    /// </summary>
    void InitCPREval()
    {
        IsEvalComplete = false;
        OnPropertyChanged(nameof(IsEvalComplete));
        PointerValue = PointerValueCoount = 0;
        OnPropertyChanged(nameof(PointerValue));
        // A chained assignment evaluates right to left, so all five colour properties end up
        // holding Colors.White.
        RelaxColor = DepthUnderflowColor = DepthOverflowColor = PostureErrorColor = IntervalErrorColor = Colors.White;
        OnPropertyChanged(nameof(RelaxColor));
        OnPropertyChanged(nameof(DepthUnderflowColor));
        OnPropertyChanged(nameof(DepthOverflowColor));
        OnPropertyChanged(nameof(PostureErrorColor));
        OnPropertyChanged(nameof(IntervalErrorColor));
        // Both status bar heights are set to the same value, 100, so the up and down bars start
        // level.
        CPRStatusUpHeight = CPRStatusDownHeight = 100;
        CPRStatusDownColor = CPRStatusUpColor = Colors.Green;
        HasCPRAttError = HasCPRIntervalError = false;
        OnPropertyChanged(nameof(CPRStatusUpHeight));
        OnPropertyChanged(nameof(CPRStatusDownHeight));
        OnPropertyChanged(nameof(CPRStatusDownColor));
        OnPropertyChanged(nameof(CPRStatusUpColor));
        OnPropertyChanged(nameof(HasCPRAttError));
        OnPropertyChanged(nameof(HasCPRIntervalError));
        // The brush list is created on first use. Later calls append to it without clearing, so
        // after three resets it holds three blue brushes.
        if (CustomBrushes == null)
        {
            CustomBrushes = new();
        }
        CustomBrushes.Add(new SolidColorBrush(Colors.Blue));
        OnPropertyChanged(nameof(CustomBrushes));
        // Throws NullReferenceException if CPRDataList has not been assigned before the first
        // reset.
        CPRDataList.Clear();
    }
    /// <summary>
    /// Reset to 1000 * 5 = 5000 by every device read in Instance_DeviceRead.
    /// </summary>
    int _notreceivedtimelimit;
    /// <summary>
    /// Posts to the main thread for every reading. Param is cast with 'as', so a payload that is
    /// not CPRData gives null instead of throwing.
    /// </summary>
    void Instance_DeviceRead(object? sender, DeviceEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                _notreceivedtimelimit = 1000 * 5;
                var data = e.Param as CPRData;
            }
            catch (Exception ex)
            {

                // Logs the page type name, the exception message, any inner message and the stack
                // trace in one line, and does not rethrow.
                Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        });
    }
    void Instance_DeviceScanTimeout(object? sender, DeviceEventArgs e)
    {
    }

    void Instance_DeviceConnectionLost(object? sender, DeviceEventArgs e)
    {
        var device = e.Param as IDevice;
        MainThread.BeginInvokeOnMainThread(() =>
        {
        });
    }
    /// <summary>
    /// Finds the panel whose device Id, compared as strings, equals the disconnected device's Id.
    /// Only the first match is told about the disconnect; the other panels and BTDeviceltems are
    /// left unchanged.
    /// </summary>
    void Instance_DeviceDisconnected(object? sender, DeviceEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            IDevice? device = e.Param as IDevice;
            Trace.WriteLine($"{device?.Name} is disconnected");
            var existevalpanel = CPREvalltems.Where(s => s.Device?.Id.ToString() == device?.Id.ToString());
            if (existevalpanel != null && existevalpanel.Count() > 0)
            {
                // The status text is passed exactly as written.
                existevalpanel.First().DisconnecStates("Disconnceted");
            }
        });
    }
    /// <summary>
    /// Matched by device Name in Instance_DeviceConnected, so two devices sharing a name share one
    /// entry.
    /// </summary>
    public ObservableCollection<BTDevice> BTDeviceltems { get; set; }
    /// <summary>
    /// Panels are looked up three ways: by device Name on connect, by device Id on disconnect, and
    /// by Guid in GetSelectedCPREvalPanel.
    /// </summary>
    public ObservableCollection<CPREvalPanel> CPREvalltems { get; set; }
    /// <summary>
    /// Scans the panels in order and returns the first whose Guid equals the given string, or null
    /// when none does. That Guid is the one stored in each panel's CommandParamData values, so a
    /// command parameter can be mapped back to its panel.
    /// </summary>
    private CPREvalPanel GetSelectedCPREvalPanel(string guid)
    {
        foreach (var panel in CPREvalltems)
        {
            if (panel.Guid == guid) return panel;
        }
        return null;
    }
    /// <summary>
    /// Runs on the application dispatcher. It skips the name "AXICPPR". Otherwise it records the
    /// device in local storage and announces the connection by speech. It then stops scanning and
    /// either adds a new BTDevice and panel or refreshes the existing ones. Last, it shows a toast
    /// and sets the Bluetooth icon. Any exception is logged and shown in an alert.
    /// </summary>
    void Instance_DeviceConnected(object? sender, DeviceEventArgs e)
    {
        Application.Current.Dispatcher.Dispatch(async () =>
        {
            try
            {
                // An event whose DeviceName is exactly "AXICPPR" returns before any storage,
                // speech or panel work.
                if (e.DeviceName == "AXICPPR") return;
                IDevice? device = e.Param as IDevice;
                Trace.WriteLine($"{device?.Name} 가 연결되었습니다. ");

                var lcdevicedatientity = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();
#pragma warning disable CS8602 // Null 가능 참조에 대한 역참조입니다.
                // Creates the "BluetoothDeviceList" container the first time, with an upper-case
                // GUID and empty properties and items, and saves it at once so it persists.
                var devicedata = lcdevicedatientity.GetDataItemByName("BluetoothDeviceList");
                if (devicedata == null)
                {
                    devicedata = new DataItem()
                    {
                        Name = "BluetoothDeviceList",
                        Guid = Guid.NewGuid().ToString().ToUpper(),
                        Properties = new DravaRen.Data.Properties(),
                        Items = new()
                    };
                    lcdevicedatientity.Items.Add(devicedata);
                    DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
                }
                // The stored entry is chosen by comparing LastConnectedDeviceName with the device
                // name alone. A device that returns with a new Id still reuses its old entry.
                var foundlcdevice = devicedata.Items.Find(s => { var id = s.Properties.Get("LastConnectedDevice"); var lcdevicename = s.Properties.Get("LastConnectedDeviceName") as string; return device?.Name == lcdevicename; });
                if (foundlcdevice != null)
                {
                    // Overwrites the saved Id, so storage always holds the Id seen most recently
                    // for that name.
                    foundlcdevice.Properties.Set("LastConnectedDevice", device?.Id.ToString());
                    foundlcdevice.Properties.Set("LastConnectedDeviceName", device?.Name);
                    Trace.WriteLine(JsonDataController.GetJSONStringFromData(devicedata));
                    // The known-device branch speaks through AXIAPIController, while the
                    // new-device branch below uses the platform TextToSpeech.
                    await AXIAPIController.SynthesisToSpeakerAsync("5B4A299B-F72C-46D6-8A44-E5352C0CB741", $"마네킹과 통신이 연결되었습니다. ");
                    DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
                }
                else
                {
                    var newdata = new DataItem() { Name = "BluetoothDevice", Guid = Guid.NewGuid().ToString().ToUpper(), Properties = new(), Items = new() };
                    newdata.Properties.Set("LastConnectedDevice", device?.Id.ToString());
                    newdata.Properties.Set("LastConnectedDeviceName", device?.Name);
                    // Speech is awaited before the entry is added, so the save happens only after
                    // the spoken message ends.
                    await TextToSpeech.Default.SpeakAsync($"마네킹과 통신이 연결되었습니다. ");
                    devicedata.Items.Add(newdata);
                    DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
                }

                // Where is deferred, so Any() and First() each scan BTDeviceltems again. Both
                // scans run before the list changes, so they find the same element.
                var foundbtdevice = BTDeviceltems.Where(s => { return s.Name == device.Name; });
                if (!foundbtdevice.Any())
                {
                    // Scanning is stopped in both branches once a device connects.
                    await BluetoothDeviceServiceManager.Instance.StopScanningForDevicesAsync();
                    var newbtdevice = new BTDevice() { Device = device, Name = device.Name, Description = $"{device?.State}", Icon = "internet_connection.png", Rssi = device.Rssi };
                    BTDeviceltems.Add(newbtdevice);
                    // One GUID is shared by the panel and its five command parameters (Select,
                    // Reconnect, StartEval, LongPressed, ViewCPRResultPanel). Whichever button
                    // raises MDXContentItemCommand therefore names this panel.
                    var currentcprevalpanelguid = Guid.NewGuid().ToString().ToUpper();
                    // The panel height is taken from the scroll view when the panel is created; it
                    // does not follow later size changes.
                    var cpreval = new CPREvalPanel
                    {
                        ActiveDeviceUUID = device.Id.ToString(),
                        Height = scrollView.Height,
                        Device = device,
                        Name = device.Name,
                        Description = $"{device.State}",
                        Icon = "internet_connection.png",
                        CPREvalPanelContent = new CPRTrainingPanelComponentView(device),
                        Guid = currentcprevalpanelguid,
                        MDXItemCommand = MDXContentItemCommand,
                        CurrentCommandParamData = new CommandParamData() { Guid = currentcprevalpanelguid, CommandParam = "Select" },
                        CurrentCommandParamDataReconnect = new CommandParamData() { Guid = currentcprevalpanelguid, CommandParam = "Reconnect" },
                        CurrentCommandParamDataStartEval = new CommandParamData() { Guid = currentcprevalpanelguid, CommandParam = "StartEval" },
                        CurrentLongPressedCommandParamData = new CommandParamData() { Guid = currentcprevalpanelguid, CommandParam = "LongPressed" },
                        CurrentCommandParamDataViewCPRResult = new CommandParamData() { Guid = currentcprevalpanelguid, CommandParam = "ViewCPRResultPanel" },
                    };

                    // The cycle, CC and AR limits and the CC standby interval are copied into the
                    // parser before the content starts, so a run uses the current environment
                    // settings.
                    cpreval.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                    cpreval.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                    cpreval.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                    cpreval.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                    cpreval.CurrentCPREnvData = CurrentCPREnvData;
                    // The panel is added to the collection before InitView, Update and Start.
                    // Those three run in that order, and Start is passed the connected device.
                    CPREvalltems.Add(cpreval);
                    cpreval.InitView();
                    cpreval.Update(device);
                    cpreval.CPREvalPanelContent.Start(device);
                    // Hides the reconnect view once a panel is live.
                    HasReconnectView = false;
                    OnPropertyChanged(nameof(HasReconnectView));

                }
                else
                {
                    await BluetoothDeviceServiceManager.Instance.StopScanningForDevicesAsync();
                    // Refreshes the existing entry in place with the new device object, its state
                    // text and RSSI, then calls Update so the entry can refresh itself.
                    var existing = foundbtdevice.First();
                    existing.Device = device;
                    existing.Description = $"{device?.State}";
                    existing.Icon = "internet_connection.png";
                    existing.Rssi = device.Rssi;
                    existing.Update();
                    // The panel is found by device name, the same key used for BTDeviceltems.
                    var foundvevalpanel = CPREvalltems.Where(s => s.Name == device?.Name);
                    if (foundvevalpanel.Count() > 0)
                    {
                        foundvevalpanel.First().Device = device;
                        foundvevalpanel.First().Description = $"{device.State}";
                        foundvevalpanel.First().Icon = "internet_connection.png";
                        foundvevalpanel.First().CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                        foundvevalpanel.First().CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                        foundvevalpanel.First().CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                        foundvevalpanel.First().CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                        foundvevalpanel.First().CurrentCPREnvData = CurrentCPREnvData;
                        foundvevalpanel.First().InitView();
                        foundvevalpanel.First().Update(device);
                        foundvevalpanel.First().CPREvalPanelContent.Start(device);
                        // Set on both reconnect paths but not when the BTDevice and panel are
                        // created for the first time.
                        _statuscommandrequest = true;
                        HasReconnectView = false;
                        OnPropertyChanged(nameof(HasReconnectView));
                    }
                    else
                    {
                        // A BTDevice exists but no panel with that name does, so a panel is built
                        // exactly as in the first-connection branch.
                        var currentcprevalpanelguid = Guid.NewGuid().ToString().ToUpper();
                        var cpreval = new CPREvalPanel
                        {
                            ActiveDeviceUUID = device.Id.ToString(),
                            Height = scrollView.Height,
                            Device = device,
                            Name = device.Name,
                            Description = $"{device.State}",
                            Icon = "internet_connection.png",
                            CPREvalPanelContent = new CPRTrainingPanelComponentView(device),
                            Guid = currentcprevalpanelguid,
                            MDXItemCommand = MDXContentItemCommand,
                            CurrentCommandParamData = new CommandParamData() { Guid = currentcprevalpanelguid, CommandParam = "Select" },
                            CurrentCommandParamDataReconnect = new CommandParamData() { Guid = currentcprevalpanelguid, CommandParam = "Reconnect" },
                            CurrentCommandParamDataStartEval = new CommandParamData() { Guid = currentcprevalpanelguid, CommandParam = "StartEval" },
                            CurrentLongPressedCommandParamData = new CommandParamData() { Guid = currentcprevalpanelguid, CommandParam = "LongPressed" },
                            CurrentCommandParamDataViewCPRResult = new CommandParamData() { Guid = currentcprevalpanelguid, CommandParam = "ViewCPRResultPanel" },
                        };
                        cpreval.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                        cpreval.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                        cpreval.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                        cpreval.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                        cpreval.CurrentCPREnvData = CurrentCPREnvData;
                        CPREvalltems.Add(cpreval);
                        cpreval.InitView();
                        cpreval.Update(device);
                        cpreval.CPREvalPanelContent.Start(device);
                        _statuscommandrequest = true;
                        HasReconnectView = false;
                        OnPropertyChanged(nameof(HasReconnectView));
                    }
                }
                // Shown after every branch that finishes without an exception.
                SystemMessageHelper.ToastMessage($"{device?.Name} 가 연결되었습니다.", ToastDuration.Long, 18);
                // The icon follows the manager's overall IsConnected flag, not the state of this
                // one device.
                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    BluetoothConnectionIocon = "bluetooth_96.png";
                }
                else
                {
                    BluetoothConnectionIocon = "disconnect_b_50.png";
                }
                OnPropertyChanged(nameof(BluetoothConnectionIocon));
            }
            catch (Exception ex)
            {

                Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                // Shows the user the same details that were logged.
                await DisplayAlert($"오류발생", $"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "확인");
            }
        });
    }
    /// <summary>
    /// Makes sure the "BluetoothDeviceList" container exists in local storage. The found device
    /// itself is not recorded here. The last save runs every time, so when the container is first
    /// created the item is saved twice.
    /// </summary>
    void Instance_DeviceFound(object? sender, DeviceEventArgs e)
    {
        Dispatcher.Dispatch(async () =>
        {
            var lcdevicedatientity = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();
            var devicedata = lcdevicedatientity.GetDataItemByName("BluetoothDeviceList");
            if (devicedata == null)
            {
                devicedata = new DataItem()
                {
                    Name = "BluetoothDeviceList",
                    Guid = Guid.NewGuid().ToString().ToUpper(),
                    Properties = new DravaRen.Data.Properties(),
#pragma warning disable CS8602 // Null 가능 참조에 대한 역참조입니다.
                    Items = new()
#pragma warning restore CS8602 // Null 가능 참조에 대한 역참조입니다.
                };
                lcdevicedatientity.Items.Add(devicedata);
                DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
            }
            DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
        });
    }
    /// <summary>
    /// Shows or hides the countdown; set true when the timer starts and false when a reservation
    /// ends.
    /// </summary>
    public bool HasReservationTimer { get; set; }
    /// <summary>
    /// Does nothing if the timer was never created.
    /// </summary>
    void StopReservationTimer()
    {
        _reservationTimer?.Stop();
    }


    /// <summary>
    /// Stores the reservation window and sets the countdown to the whole seconds left until the
    /// end. For example, 630.7 seconds left gives 630. If the end time has already passed, the
    /// count is zero or negative, so the first tick goes straight to the finish branch.
    /// </summary>
    void InitReservationTimer(DateTime startDate, DateTime endDate)
    {
        _startDate = startDate;
        _endDate = endDate;
        var now = DateTime.Now;
        _maxreservationtimercount = (int)(_endDate.Value - now).TotalSeconds;
        _reservationtimercount = _maxreservationtimercount;
        HasReservationTimer = true;
        OnPropertyChanged(nameof(HasReservationTimer));
        // The timer and its Tick handler are created only once. Later calls reuse them, reset the
        // counts and restart, so the handler is never attached twice.
        if (_reservationTimer == null)
        {
            _reservationTimer = Dispatcher.CreateTimer();
            _reservationTimer.Interval = TimeSpan.FromSeconds(1);
            _reservationTimer.IsRepeating = true;
            _reservationTimer.Tick += async (s, e) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Each tick first takes one off the count, then splits it into minutes and
                    // seconds without zero padding. For example, 125 becomes 124, shown as "2" and
                    // "4".
                    if (_reservationtimercount > 0)
                    {
                        _reservationtimercount--;
                        ReservationMininute = $"{(_reservationtimercount) / 60}";
                        ReservationSecond = $"{(_reservationtimercount) % 60}";
                        // Below 300 seconds this check runs on every tick. A state other than
                        // SelfTranining or VideoEducation changes nothing here.
                        if (_reservationtimercount < 300)
                        {
                            // Self-training switches to evaluation. A toast and spoken message
                            // announce it on the dispatcher, and then SetEvalMode is called.
                            if (CurrentCPROperationState == CPROperationState.SelfTranining)
                            {
                                await SetCheckCPROperationMode(CPROperationState.Evaulation, false);
                                Dispatcher.Dispatch(async () =>
                                {
                                    SystemMessageHelper.ToastMessage("평가시간이 5분정도 남아 있어  평가를 진행해야합니다. ", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                    await AXIAPIController.SynthesisToSpeakerFromCSAsync("평가시간이 5분정도 남아 있어  평가를 진행해야합니다. ");
                                    SetEvalMode();
                                });
                            }
                            else if (CurrentCPROperationState == CPROperationState.VideoEducation)
                            {
                                // Video education ends the reservation: it completes with true,
                                // hides the countdown and sends CancelReservation. Errors from
                                // sending are ignored, and the page then returns to standby.
                                await CompleteReservationEval(true);
                                HasReservationTimer = false;
                                OnPropertyChanged(nameof(HasReservationTimer));
                                try
                                {
                                    if (ServiceBLEManager.Instance.IsConnected)
                                    {
                                        // The command is wrapped in a ParserResult with Result
                                        // "CPRDeviceCommand" and serialized to JSON. It goes over
                                        // BLE when ServiceBLEManager is connected, and to
                                        // CurrentMicroCode through the pub/sub service in both
                                        // cases.
                                        CPRDeviceCommand cmd = new() { Command = "CancelReservation" };
                                        ParserResult rcdata = new() { Result = $"CPRDeviceCommand", Data = cmd };
                                        await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(rcdata));
                                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));
                                    }
                                    else
                                    {
                                        CPRDeviceCommand cmd = new() { Command = "CancelReservation" };
                                        ParserResult rcdata = new() { Result = $"CPRDeviceCommand", Data = cmd };
                                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    
                                }
                                await SetCheckCPROperationMode(CPROperationState.StandBy, false);
                            }

                        }
                    }
                    else
                    {
                        // The count reached zero, or started at or below zero. It is clamped to
                        // zero, the timer stops, and both reservation popups are closed.
                        _reservationtimercount = 0;
                        _reservationTimer.Stop();
                        cancelReservationpopup.IsOpen = false;
                        completeReservationpopup.IsOpen = false;
                        // When evaluation can be completed, the record with the highest
                        // TotalCPRLevel is reported and the score is rounded up, for example 87.2
                        // to 88. It is sent by email if the reservation has an ID, otherwise by
                        // SMS to the reservation number. The SMS includes a link built from that
                        // record's Data.Guid and Entity.RowKey. An empty record list makes maxcpr
                        // null, and the resulting exception is caught, so only the message is
                        // skipped.
                        if (CanCompleteEvalMode)
                        {

                            var maxcpr = _cprEvalRecordList.MaxBy(t => t.TotalCPRLevel);
                            try
                            {

                                // Uses a fixed participant label when the reservation has no name.
                                var ename = string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Name) ? "평가참여자" : CurrentPELTAVIACuratorReservationDataEntity?.Name;
                                var emailcontent = $"{ename}님은 {CurrentPELTAVIACuratorDataEntity.CuratorName}부스에서 {CurrentPELTAVIACuratorReservationDataEntity.ReservationStartDate.ToString()}에  심폐소생술훈련및 평가에 참여하여 최종 {Math.Ceiling(maxcpr.TotalCPRLevel)}점을 획득하였습니다.";
                                if (!string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.ID))
                                {
                                    await AXIAPIController.EmailToCPRUser("DoNotReply@cprshare.example", CurrentPELTAVIACuratorReservationDataEntity?.ID, $"심폐소생술(CPR)평가알림", emailcontent);
                                }
                                else
                                {
                                    await SMSToolKit.SendSMS("TX_1800", "심폐소생술(CPR)평가알림", emailcontent, CurrentPELTAVIACuratorReservationDataEntity?.Number, ename, $"https://www.cprshare.example/ishareadv?guid={maxcpr.Data.Guid}&rowkey={maxcpr.Entity.RowKey}");
                                }
                            }
                            catch (Exception)
                            {
                            }
                            // The completion flag and standby flag are passed the opposite way
                            // round from the branch below, where no score was reported.
                            await CompleteReservationEval(false);
                            await SetCheckCPROperationMode(CPROperationState.StandBy, true);
                        }
                        else
                        {
                            await CompleteReservationEval(true);
                            await SetCheckCPROperationMode(CPROperationState.StandBy, false);
                        }
                        HasReservationTimer = false;
                        OnPropertyChanged(nameof(HasReservationTimer));
                    }
                    // Both countdown values are announced on every tick, whichever branch ran.
                    OnPropertyChanged(nameof(ReservationMininute));
                    OnPropertyChanged(nameof(ReservationSecond));
                });
            };
        }
        // Called on every InitReservationTimer call, so the timer restarts after an earlier stop.
        _reservationTimer.Start();
    }
}
