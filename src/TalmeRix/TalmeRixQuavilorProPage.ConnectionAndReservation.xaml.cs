/*
 * Handles Bluetooth device events for the CPR training page and runs the reservation countdown.
 * When a device connects, its name and Id are saved in a device history under local storage. The
 * page then either builds a new evaluation panel for the device or refreshes and restarts the
 * panel it already has, using the current environment settings. A disconnect marks the matching
 * panel, and panels pass their real-time events to OnCommand on the main thread.
 * InitReservationTimer drives a one-second dispatcher timer that counts down at most thirty
 * minutes, forces mode changes near the end, finishes or cancels the evaluation on expiry, and
 * sends a CancelReservation command.
 */
using DeviceService;
using DravaRen.Helpers;
using Plugin.BLE.Abstractions.Contracts;
using Syncfusion.Maui.Popup;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;

namespace TalmeRix;
public partial class TalmeRixProPage : ContentPage
{
    /// <summary>
    /// Disconnect handler. The work is posted to the main thread because CPREvalltems backs the UI.
    /// </summary>
    private void Instance_DeviceDisconnected(object? sender, DeviceEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Panels are matched by the string form of the device Id, so a panel is found even
            // when it holds a different IDevice instance for the same physical device.
            var devoc = e.Param as IDevice;
         
            System.Diagnostics.Trace.WriteLine(devoc?.Name + " is disconnected");

            var data = CPREvalltems.Where(s => s.Device?.Id.ToString() == devoc?.Id.ToString());

            // Only the first matching panel is marked as disconnected. If no panel holds this
            // device, nothing happens.
            if (data != null && data.Count() > 0)
            {
                data.First().DisconnecStates("Disconnceted");
            }
        });
    }

    /// <summary>
    /// Devices shown in the page's device list. Instance_DeviceConnected looks entries up by Name,
    /// so two devices with the same name share one entry.
    /// </summary>
    public ObservableCollection<BTDevice> BTDeviceltems { get; set; } =
        new ObservableCollection<BTDevice>();

    /// <summary>
    /// Connect handler, dispatched to the UI thread. Every step inside runs under one try, so any
    /// failure is logged and also shown in an alert.
    /// </summary>
    private void Instance_DeviceConnected(object? sender, DeviceEventArgs e)
    {
        Application.Current.Dispatcher.Dispatch(async () =>
        {
            try
            {


                // Connection events whose DeviceName is "AXICPPR" are ignored completely: no
                // history update, no panel, no toast and no icon change.
                if (e.DeviceName == "AXICPPR") { 

                return;
                }


             

              var device = e.Param as IDevice;

                Trace.WriteLine(device?.Name + " 가 연결되었습니다. ");
               
                // Loads the root data item from local storage. The device history is kept in a
                // child item named "BluetoothDeviceList".
                var data = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();


                var lastconnected = data.GetDataItemByName("BluetoothDeviceList");
                // On first use the history container is created, attached to the root and saved at
                // once, so it exists even if a later step throws.
                if (lastconnected == null) {
                    lastconnected = new DravaRen.Data.DataItem
                    {
                        Name = "BluetoothDeviceList",
                        Guid = Guid.NewGuid().ToString().ToUpper(),
                        Properties = new DravaRen.Data.Properties(),
                        Items = new(),
                    };
                    data.Items.Add(lastconnected);

                    DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();

                }
            
                // Finds a history entry whose stored LastConnectedDeviceName equals this device's
                // name. The name is the key, so a device that comes back with a new Id reuses its
                // old entry.
                var of = lastconnected.Items.Find(s => {

                    var test = s.Properties.Get("LastConnectedDevice");
                    
                    var foundname = s.Properties.Get("LastConnectedDeviceName") as string;

                    return device?.Name == foundname;
                });

                // Known name: the stored Id and name are overwritten, the whole list is logged as
                // JSON, the connection is announced by speech, and storage is saved.
                if (of != null)
                {
                    of.Properties.Set<string>("LastConnectedDevice", device?.Id.ToString());
                    of.Properties.Set<string>("LastConnectedDeviceName", device?.Name);


                    Trace.WriteLine($"{DravaRen.Helpers.JsonDataController.GetJSONStringFromData(lastconnected)}");

                    await TextToSpeech.Default.SpeakAsync("마네킹과 통신이 연결되었습니다. ");

                    LocalStorageController.Instance.SaveAXICPRDataItem();

                }
                else
                {


                    // New name: a child entry named "BluetoothDevice" is built with the Id and
                    // name. It is added to the history after the spoken announcement, then storage
                    // is saved.
                    var newdata = new DravaRen.Data.DataItem
                    {
                        Name = "BluetoothDevice",
                        Guid = Guid.NewGuid().ToString().ToUpper(),
                        Properties = new DravaRen.Data.Properties(),
                        Items = new(),
                    };

                    newdata.Properties.Set<string>("LastConnectedDevice", device?.Id.ToString());
                    newdata.Properties.Set<string>("LastConnectedDeviceName", device?.Name);

                        await TextToSpeech.Default.SpeakAsync("마네킹과 통신이 연결되었습니다. ");

                        lastconnected.Items.Add(newdata);
                    LocalStorageController.Instance.SaveAXICPRDataItem();

                }


                // Second stage: updates the on-screen device list and the evaluation panels, again
                // matched by device name. Both branches stop BLE scanning before changing the UI.
                var foundbtdevice = BTDeviceltems.Where(s => s.Name == device.Name);
                if (!foundbtdevice.Any())
                {

                    await BluetoothDeviceServiceManager.Instance.StopScanningForDevicesAsync();

                    // The new list entry shows the device's State as its description, along with
                    // its RSSI.
                    var devicedata = new BTDevice()
                    {
                        Device = device,
                        Name = device.Name,
                        Description = $"{device?.State}",
                        Icon = "internet_connection.png",
                        Rssi = device.Rssi,
                    };
                    BTDeviceltems.Add(devicedata);

                    // One guid is shared by the panel and all five of its CommandParamData
                    // objects. A command raised from the panel therefore carries this guid plus an
                    // action name such as "Select" or "StartEval" into MDXContentItemCommand.
                    var guid = Guid.NewGuid().ToString().ToUpper();


                    // The panel takes the scroll view's current height, and its content view is
                    // built around the same device.
                    var morningcalepanel = new CPREvalPanel
                    {
                        ActiveDeviceUUID = device.Id.ToString(),
                        Height = scrollView.Height,
                        Device = device,

                        Name = device.Name,
                        Description = $"{device.State}",

                        Icon = "internet_connection.png",

                        CPREvalPanelContent = new AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView(device),

                        Guid = guid,
                        MDXItemCommand = MDXContentItemCommand,
                        CurrentCommandParamData = new CommandParamData
                        {
                            Guid = guid,
                            CommandParam = "Select"
                        },
                        CurrentCommandParamDataReconnect = new CommandParamData
                        {
                            Guid = guid,
                            CommandParam = "Reconnect"
                        },

                        CurrentCommandParamDataStartEval = new CommandParamData
                        {
                            Guid = guid,
                            CommandParam = "StartEval"
                        },
                        CurrentLongPressedCommandParamData = new CommandParamData
                        {
                            Guid = guid,
                            CommandParam = "LongPressed"
                        },
                        CurrentCommandParamDataViewCPRResult = new CommandParamData
                        {
                            Guid = guid,
                            CommandParam = "ViewCPRResultPanel"
                        },


                    };
                    // The real-time handler is attached before the panel starts. The four parser
                    // limits (cycle count, CC count, AR count and CC standby interval) are copied
                    // from CurrentCPREnvData.
                    morningcalepanel.RealTimeDataEvent += Cprevalpanel_RealTimeDataEvent;
                    morningcalepanel.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                    morningcalepanel.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                    morningcalepanel.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                    morningcalepanel.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;

                    morningcalepanel.CurrentCPREnvData = CurrentCPREnvData;

                    // The panel is added to the bound collection first. Then InitView,
                    // Update(device) and the content's Start(device) run in that order.
                    CPREvalltems.Add(morningcalepanel);

                    morningcalepanel.InitView();
                    morningcalepanel.Update(device);
                    morningcalepanel.CPREvalPanelContent.Start(device);

                    // HasReconnectView is a plain property, so its change is raised by hand.
                    HasReconnectView = false;
                    this.OnPropertyChanged("HasReconnectView");

                }
                else
                {

                    // Device already listed: the entry gets the new IDevice instance, state and
                    // RSSI, then its Update is called.
                    await BluetoothDeviceServiceManager.Instance.StopScanningForDevicesAsync();

                    var found = foundbtdevice.First();
                    found.Device = device;
                    found.Description = $"{device?.State}";
                    found.Icon = "internet_connection.png";
                    found.Rssi = device.Rssi;

                    found.Update();


                    // An existing panel is refreshed with the current environment settings and
                    // restarted, so settings changed while the device was away take effect on
                    // reconnect. RealTimeDataEvent is not subscribed again here; the subscription
                    // made when the panel was created stays in place.
                    var foundcpreval = CPREvalltems.Where(s => s.Name == device?.Name);
                    if (foundcpreval.Count() > 0)
                    {
                        foundcpreval.First().Device = device;

                        foundcpreval.First().Description = $"{device.State}";
                        foundcpreval.First().Icon = "internet_connection.png";


                        foundcpreval.First().CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                        foundcpreval.First().CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                        foundcpreval.First().CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                        foundcpreval.First().CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;


                        foundcpreval.First().CurrentCPREnvData = CurrentCPREnvData;

                        foundcpreval.First().InitView();
                        foundcpreval.First().Update(device);
                        foundcpreval.First().CPREvalPanelContent.Start(device);

                        // _statuscommandrequest is set in this branch and the one below, but not
                        // when the BTDevice entry itself is new.
                        this._statuscommandrequest = true;

                        HasReconnectView = false;
                        this.OnPropertyChanged("HasReconnectView");
                    }
                    else
                    {
                        // The device is listed but has no panel: a panel is built and started
                        // exactly as in the new-device branch.
                        var guid = Guid.NewGuid().ToString().ToUpper();


                        var morningcalepanel = new CPREvalPanel
                        {
                            ActiveDeviceUUID = device.Id.ToString(),
                            Height = scrollView.Height,
                            Device = device,

                            Name = device.Name,
                            Description = $"{device.State}",

                            Icon = "internet_connection.png",

                            CPREvalPanelContent = new AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView(device),

                            Guid = guid,
                            MDXItemCommand = MDXContentItemCommand,
                            CurrentCommandParamData = new CommandParamData
                            {
                                Guid = guid,
                                CommandParam = "Select"
                            },
                            CurrentCommandParamDataReconnect = new CommandParamData
                            {
                                Guid = guid,
                                CommandParam = "Reconnect"
                            },

                            CurrentCommandParamDataStartEval = new CommandParamData
                            {
                                Guid = guid,
                                CommandParam = "StartEval"
                            },
                            CurrentLongPressedCommandParamData = new CommandParamData
                            {
                                Guid = guid,
                                CommandParam = "LongPressed"
                            },
                            CurrentCommandParamDataViewCPRResult = new CommandParamData
                            {
                                Guid = guid,
                                CommandParam = "ViewCPRResultPanel"
                            },
                           

                        };
                        morningcalepanel.RealTimeDataEvent += Cprevalpanel_RealTimeDataEvent;
                        morningcalepanel.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                        morningcalepanel.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                        morningcalepanel.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                        morningcalepanel.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                 
                        morningcalepanel.CurrentCPREnvData = CurrentCPREnvData;

                        CPREvalltems.Add(morningcalepanel);

                        morningcalepanel.InitView();
                        morningcalepanel.Update(device);
                        morningcalepanel.CPREvalPanelContent.Start(device);
                        this._statuscommandrequest = true;

                        HasReconnectView = false;
                        this.OnPropertyChanged("HasReconnectView");
                    }


                }


                
                // Every connection path that gets this far shows the same long toast.
                DravaRen.Helpers.SystemMessageHelper.ToastMessage(device?.Name + " 가 연결되었습니다.",CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

                // The header icon follows the manager's overall IsConnected flag, not just the
                // device in this event.
                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    BluetoothConnectionIocon = "bluetooth_96.png";
                }
                else
                {
                    BluetoothConnectionIocon = "disconnect_b_50.png";
                }
                this.OnPropertyChanged("BluetoothConnectionIocon");
            }
            catch (Exception ex)
            {
                // The same text, with type name, messages, inner message and stack trace, is
                // written to the trace and shown in the alert.
                Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");

                await this.DisplayAlert("오류발생", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "확인");

            }
        });





    }

    /// <summary>
    /// Relays a panel's real-time command data to OnCommand, posting it to the main thread so
    /// OnCommand always runs there.
    /// </summary>
    private void Cprevalpanel_RealTimeDataEvent(object? sender, CommandParamData e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            OnCommand(e);
        });
    }

    /// <summary>
    /// On device discovery, only makes sure the history container exists and saves storage. The
    /// found device itself is not read.
    /// </summary>
    private void Instance_DeviceFound(object? sender, DeviceEventArgs e)
    {

        this.Dispatcher.Dispatch(async () => {

            var data = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();


            var lastconnected = data.GetDataItemByName("BluetoothDeviceList");
            if (lastconnected == null)
            {
                lastconnected = new DravaRen.Data.DataItem
                {
                    Name = "BluetoothDeviceList",
                    Guid = Guid.NewGuid().ToString().ToUpper(),
                    Properties = new DravaRen.Data.Properties(),
                    Items = new(),
                };
                data.Items.Add(lastconnected);

                DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();

            }

            DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem(); ;
        });
    }

    /// <summary>
    /// True from InitReservationTimer until the countdown ends or is cut short in video education.
    /// The change is raised by hand.
    /// </summary>
    public bool HasReservationTimer { get; set; }
    /// <summary>
    /// Stops the timer without resetting the count or clearing HasReservationTimer. It does nothing
    /// if no timer has been created yet.
    /// </summary>
    void StopReservationTimer() {
        _reservationTimer?.Stop();

    }

    /// <summary>
    /// Starts or restarts the reservation countdown. startDate and endDate are stored, but only
    /// endDate sets the length.
    /// </summary>
    void InitReservationTimer(DateTime startDate, DateTime endDate)
    {

        this._startDate = startDate;
        this._endDate = endDate;


        var now = DateTime.Now;

        // Whole seconds from now until the end, truncated. The value is negative if the end has
        // already passed. Example: an end 45 minutes away gives 2700.
        _maxreservationtimercount = (int)(this._endDate.Value - now).TotalSeconds;

        // Capped at 1800 seconds (30 minutes). For example, 2700 becomes 1800 and 600 stays 600. A
        // value of zero or less sends the first tick straight to the expiry branch.
        _reservationtimercount = _maxreservationtimercount > 30*60 ? 30*60 : _maxreservationtimercount;
       

        this.HasReservationTimer = true;
        this.OnPropertyChanged("HasReservationTimer");

        

        // The timer is created once and reused, and its Tick handler is attached only then.
        // Repeated calls do not stack handlers; they just reset the count and call Start.
        if (this._reservationTimer == null)
        {

            this._reservationTimer = this.Dispatcher.CreateTimer();
            this._reservationTimer.Interval = TimeSpan.FromSeconds(1);
            this._reservationTimer.IsRepeating = true;
            this._reservationTimer.Tick += async (s, e) =>
            {

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Each tick counts down one second and splits the rest into unpadded
                        // minute and second strings. For example, 125 becomes "2" and "5".
                        if (_reservationtimercount > 0)
                        {

                            this._reservationtimercount--;

                            this.ReservationMininute = $"{this._reservationtimercount / 60}";
                            this.ReservationSecond = $"{this._reservationtimercount % 60}";
                   
                            // Under 300 seconds left, which is checked on every tick. In
                            // self-training the page is forced into evaluation mode and the user
                            // is told to finish the evaluation.
                            if (_reservationtimercount < 300)
                            {

                                if (this.CurrentCPROperationState == CPROperationState.SelfTranining)
                                {

                                    await this.SetCheckCPROperationMode(CPROperationState.Evaulation, false);
                                    this.Dispatcher.Dispatch(async () => {
                                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("평가시간이 5분정도 남아 있어  평가를 진행해야합니다. ", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                        await TextToSpeech.Default.SpeakAsync("평가시간이 5분정도 남아 있어  평가를 진행해야합니다. ");
                                        SetEvalMode();
                                    });



                                }
                                else if (this.CurrentCPROperationState == CPROperationState.VideoEducation)
                                {
                                    // In video education the time is considered too short. The
                                    // timer stops, the reservation is completed with true (the
                                    // argument used on cancelling paths), and a CancelReservation
                                    // command is sent.
                                    _reservationTimer.Stop();
                                    
                                    await this.CompleteReservationEval(true);
                                    this.HasReservationTimer = false;
                                    this.OnPropertyChanged("HasReservationTimer");

                      

                                    try
                                    {


                                        // With BLE connected, the command goes both over BLE and
                                        // through pub-sub to CurrentMicroCode; otherwise it goes
                                        // through pub-sub only. Send failures are swallowed, so
                                        // the announcement and the switch to StandBy still happen.
                                        if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                                        {
                                            CPRDeviceCommand cPRDeviceCommand = new CPRDeviceCommand
                                            {
                                                Command = "CancelReservation",
                                            };

                                            ParserResult pParserResult = new ParserResult
                                            {

                                                Result = "CPRDeviceCommand",
                                                Data = cPRDeviceCommand,


                                            };

                                            await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(pParserResult));

                                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(pParserResult));
                                        }
                                        else
                                        {
                                            CPRDeviceCommand cPRDeviceCommand = new CPRDeviceCommand
                                            {
                                                Command = "CancelReservation",
                                            };

                                            ParserResult pParserResult = new ParserResult
                                            {

                                                Result = "CPRDeviceCommand",
                                                Data = cPRDeviceCommand,


                                            };                        
                                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(pParserResult));
                                        }


                                    }
                                    catch (Exception)
                                    {


                                    }
                                    DravaRen.Helpers.SystemMessageHelper.ToastMessage("비디오 시청이 시간이 부족하여  평가를 더이상 진행할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                    await TextToSpeech.Default.SpeakAsync("비디오 시청이 시간이 부족하여  평가를 더이상 진행할수 없습니다. 다시 평가를 예약해 주세요");
                                    await this.SetCheckCPROperationMode(CPROperationState.StandBy, false);


                                }
                            }

                        }
                        else
                        {
                            // Countdown exhausted: the count is clamped to 0, the timer stops and
                            // both reservation popups close before the outcome is settled.
                            _reservationtimercount = 0;

                            _reservationTimer.Stop();
                            cancelReservationpopup.IsOpen = false;
                            completeReservationpopup.IsOpen = false;



                            // With CanCompleteEvalMode true, the record with the highest
                            // TotalCPRLevel is taken as the result. Its score is rounded up for
                            // the message, for example 87.2 becomes 88.
                            if (CanCompleteEvalMode==true)
                            {

                                var max = _cprEvalRecordList.MaxBy(t => t.TotalCPRLevel);



                                //예약자에게 알람 보내기

                                try
                                {

                                    // A generic participant label replaces an empty reservation
                                    // name.
                                    var username = string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Name) ? "평가참여자" : CurrentPELTAVIACuratorReservationDataEntity?.Name;
                               
                                    var message = $"{username}님은 {CurrentPELTAVIACuratorDataEntity.CuratorName}부스에서 {CurrentPELTAVIACuratorReservationDataEntity.ReservationStartDate.ToString()}에  심폐소생술훈련및 평가에 참여하여 최종 {Math.Ceiling(max.TotalCPRLevel)}점을 획득하였습니다.";

                                    // With a reservation ID, the result is emailed to that ID.
                                    // Otherwise it is sent by SMS to the reservation Number, with
                                    // a link built from the best record's Data.Guid and
                                    // Entity.RowKey. Notification failures are swallowed so the
                                    // evaluation still completes.
                                    if (!string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.ID))
                                    {
                                        await DravaRen.Helpers.AXIAPIController.EmailToCPRUser("DoNotReply@cprbooth.example", CurrentPELTAVIACuratorReservationDataEntity?.ID, "심폐소생술(CPR)평가알림", message);
                                    }
                                    else
                                    {
                                        var link = "https://www.cprbooth.example/ishareadv?guid=" + max.Data.Guid + "&rowkey=" + max.Entity.RowKey;


                                        await DravaRen.Helpers.SMSToolKit.SendSMS("TX_1800", "심폐소생술(CPR)평가알림", message, CurrentPELTAVIACuratorReservationDataEntity?.Number, username, link);
                                    }



                                }
                                catch (Exception ex)
                                {

                                }


                                // Success path: the reservation is completed with false and the
                                // mode goes to StandBy with true. The no-evaluation path below
                                // uses the opposite pair.
                                await this.CompleteReservationEval(false);
                                DravaRen.Helpers.SystemMessageHelper.ToastMessage("평가 시간이 완료되어 최종 평가점수를 기록하고 평가를 종료합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                await TextToSpeech.Default.SpeakAsync("평가 시간이 완료되어 최종 평가점수를 기록하고 평가를 종료합니다.");
                                await this.SetCheckCPROperationMode(CPROperationState.StandBy, true);

                            }
                            else {

                                await this.CompleteReservationEval(true);
                                DravaRen.Helpers.SystemMessageHelper.ToastMessage("평가 시간이 완료되었으나, 평가가 진행되지 않아서 평가를 취소합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                await TextToSpeech.Default.SpeakAsync("평가 시간이 완료되었으나, 평가가 진행되지 않아서 평가를 취소합니다.");
                                await this.SetCheckCPROperationMode(CPROperationState.StandBy, false);



                            }

                            // Cleared on both outcomes so the countdown display hides.
                            this.HasReservationTimer = false;
                            this.OnPropertyChanged("HasReservationTimer");


                            // Sends the same CancelReservation command as the video-education path
                            // after either outcome, over BLE and pub-sub or pub-sub alone. Errors
                            // are swallowed.
                            try
                            {


                                if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                                {
                                    CPRDeviceCommand cPRDeviceCommand = new CPRDeviceCommand
                                    {
                                        Command = "CancelReservation",
                                    };

                                    ParserResult pParserResult = new ParserResult
                                    {

                                        Result = "CPRDeviceCommand",
                                        Data = cPRDeviceCommand,


                                    };

                                    await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(pParserResult));

                                    VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(pParserResult));
                                }
                                else
                                {
                                    CPRDeviceCommand cPRDeviceCommand = new CPRDeviceCommand
                                    {
                                        Command = "CancelReservation",
                                    };

                                    ParserResult pParserResult = new ParserResult
                                    {

                                        Result = "CPRDeviceCommand",
                                        Data = cPRDeviceCommand,


                                    };

                                    VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(pParserResult));
                                }


                            }
                            catch (Exception ex)
                            {


                            }

                        }

                        // The minute and second properties are raised on every tick, including the
                        // final one.
                        this.OnPropertyChanged("ReservationMininute");
                        this.OnPropertyChanged("ReservationSecond");





                    }
                    catch (Exception ex)
                    {
                    }
                });




            };

        }

        // Starts the timer on every call, whether it was just created or is being reused.
        this._reservationTimer.Start();
    }

  
    public string MicroCodeLink { get; set; }
    public string EvalCompleteMsg { get; set; }
    public string CompleteIcon { get; set; }
    public ICommand CancelPopupAcceptCommand { get; set; }
    public ICommand CompletePopupAcceptCommand { get; set; }
    public ICommand RestartEvalPopupAcceptCommand { get; set; }

    public ICommand NavigateCommand { get; set; }
    /// <summary>
    /// Copied into each panel when the panel is created, so it must be set before devices connect;
    /// assigning it later does not reach existing panels.
    /// </summary>
    public ICommand MDXContentItemCommand { get; set; }
    /// <summary>
    /// Its CuratorName is used in the result message sent when an evaluation completes.
    /// </summary>
    public VelleRio.CloudService.Azure.TableDataEntity.PELTAVIACuratorDataEntity CurrentPELTAVIACuratorDataEntity { get; set; }
}
