/*
 * Runs a kiosk page's CPR modes: it switches between self-training and evaluation, reacts to
 * device and network events wired up in the constructor, and turns JSON commands from a separate
 * service BLE link into mode changes. A command's bytes go from ServiceBLEManager_DeviceRead to a
 * ParserResult and then to ProcessBLEService, which acts on the command name. Each mode switch
 * resets every panel in CPREvalltems and then sends the manikin link a fixed sequence: SendDummy,
 * then a ControlCommand, then a Status inquiry, with about 500 ms between steps. Serial Bluetooth
 * manikins are added to and removed from CPREvalltems by device name. Two dispatcher timers move
 * the page back to training or standby when it sits idle.
 */
using Camera.MAUI;

using CommunityToolkit.Maui.Core;

using DeviceService;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

using DravaRen.Data;
using DravaRen.Helpers;

using Newtonsoft.Json.Linq;

using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

using System.Diagnostics;
using System.Text;

namespace TalmeRix;
public partial class TalmeRixKioskPublicModePage : ContentPage
{
    #region Mode
    /// <summary>
    /// Both opacities start fully opaque, and nothing here changes them.
    /// </summary>
    public double SelfTrainingModeOpacity { get; set; } = 1;
    public double EvalModeOpacity { get; set; } = 1;
    #endregion

    /// <summary>
    /// Work runs on the dispatcher, so callers return at once. The order of steps depends on the
    /// mode. In reservation mode the call stops with a toast if CanEvalOrTraining is false, and
    /// otherwise the operation state is set only at the end, after the remote controller has been
    /// told. Outside reservation mode the state is set first and no remote message is sent.
    /// </summary>
    private void SetSeflTrainingMode()
    {
        Dispatcher.Dispatch(async () =>
        {

            if (IsReservationEvalMode)
            {
                if (!CanEvalOrTraining)
                {
                    SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", ToastDuration.Long);
                    return;
                }
            }
            else
            {
                await SetCheckCPROperationMode(CPROperationState.SelfTranining);

            }

            // The busy indicator stays up across all the awaited device commands below and is
            // hidden only after the Status inquiry has gone out.
            busyindicator.IsVisible = true;

            StopEvalTimer();

            // _isvideorecorderenable starts true, so the first switch to training always runs this
            // block. It stops the one-shot idle timer and stops the recording only when a camera
            // is actually present. It then clears the flag, so later switches skip this block.
            if (_isvideorecorderenable)
            {
                timerTimElpased.Stop();
                if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
                {
                    CameraResult status = await cameraView.StopRecordingAsync();
                    Trace.WriteLine("StopRecordingAsync =" + status.ToString() + "......");
                }
                _isplayed = true;
                _isvideorecorderenable = false;
                recordStatus.Source = "stoprecord_64.png";
            }

            // InitView resets each panel's display before the manikin is put back into training.
            foreach (var item in CPREvalltems)
            {
                item.InitView();
            }
            // The same three-step sequence is used by the idle timer and by GoSelfTrainingMode.
            // _statuscommandrequest is raised just before the Status inquiry is sent.
            if (BluetoothDeviceServiceManager.Instance.IsConnected)
            {
                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                await Task.Delay(500);

                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");
                await Task.Delay(500);
                _statuscommandrequest = true;
                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");

            }

            busyindicator.IsVisible = false;

            // Only in reservation mode is the remote controller told about the switch to
            // self-training.
            if (IsReservationEvalMode && CanEvalOrTraining)
            {
                if (ServiceBLEManager.Instance.IsConnected)
                {
                    CPRDeviceCommand command = new CPRDeviceCommand()
                    {
                        Command = "CPRSelfTrainingMode"
                    };
                    ParserResult result = new ParserResult()
                    {
                        Result = "CPRDeviceCommand",
                        Data = command
                    };
                    // The command goes out as JSON in a ParserResult wrapper, with Result
                    // "CPRDeviceCommand" and the command object as Data.
                    await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));
                }
                else
                {
                    CPRDeviceCommand command = new CPRDeviceCommand()
                    {
                        Command = "CPRSelfTrainingMode"
                    };
                    ParserResult result = new ParserResult()
                    {
                        Result = "CPRDeviceCommand",
                        Data = command
                    };

                    // With no service BLE link, the same JSON is published through
                    // MicroPlatformPubSub, addressed by the Bluetooth manager's CurrentMicroCode.
                    VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result));

                }
                // In reservation mode the state changes only after the message is sent. So if the
                // gate at the top failed, the state never changes.
                await SetCheckCPROperationMode(CPROperationState.SelfTranining);
            }
        });
    }
    /// <summary>
    /// Mirrors SetSeflTrainingMode with the gate made explicit. In reservation mode the remote
    /// controller is told first and the state is set afterward. Outside reservation mode only the
    /// state is set. Unlike the training switch, this method does not stop the eval timer or the
    /// video recording.
    /// </summary>
    private void SetEvalMode()
    {
        Dispatcher.Dispatch(async () =>
        {
            if (IsReservationEvalMode)
            {
                if (CanEvalOrTraining)
                {
                    if (ServiceBLEManager.Instance.IsConnected)
                    {
                        CPRDeviceCommand command = new CPRDeviceCommand()
                        {
                            Command = "EvaulationMode"
                        };
                        ParserResult result = new ParserResult()
                        {
                            Result = "CPRDeviceCommand",
                            Data = command
                        };
                        await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));
                    }
                    else
                    {
                        CPRDeviceCommand command = new CPRDeviceCommand()
                        {
                            Command = "EvaulationMode"
                        };
                        ParserResult result = new ParserResult()
                        {
                            Result = "CPRDeviceCommand",
                            Data = command
                        };

                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result));

                    }
                    await SetCheckCPROperationMode(CPROperationState.Evaulation);
                }
                else
                {
                    SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", ToastDuration.Long);
                    return;
                }
            }
            else
            {
                await SetCheckCPROperationMode(CPROperationState.Evaulation);

            }

            // From here on, the indicator is shown whichever mode the page was in.
            busyindicator.IsVisible = true;

            foreach (var item in CPREvalltems)
            {
                item.InitView();
            }
            if (BluetoothDeviceServiceManager.Instance.IsConnected)
            {
                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                await Task.Delay(500);
                foreach (var item in CPREvalltems)
                {
                    // Each panel gets a command addressed to its own device Id. For example, a
                    // "P400" panel gets "Realtime" and an "L330" panel gets "Eval". A panel with
                    // any other Version string gets no control command but still takes part in the
                    // shared Status inquiry.
                    switch (item.Version)
                    {
                        case "P400":
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", item.Device.Id.ToString());
                            break;
                        case "L330":
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", item.Device.Id.ToString());
                            break;
                    }
                }
                // The 500 ms pause comes after the last per-panel command, so the Status inquiry
                // follows the full batch and not each device.
                await Task.Delay(500);
                _statuscommandrequest = true;
                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
            }

            // The extra second keeps the indicator visible after the inquiry. It is also the only
            // delay when no manikin link is connected.
            await Task.Delay(1000);

            busyindicator.IsVisible = false;
        });
    }



    #region SysProperties

    /// <summary>
    /// The constructor replaces this default. Its values are copied into each serial panel's parser
    /// when that panel connects, and they are sent whole to the service BLE peer when it connects.
    /// </summary>
    public CPREnvData CurrentCPREnvData { get; set; } = new CPREnvData();
    /// <summary>
    /// Starts true and is set true again before every Status inquiry in this code.
    /// </summary>
    private bool _statuscommandrequest = true;
    #region BioData
    /// <summary>
    /// Bound display values for the compression indicator: both bars start at 100 and green, and
    /// the error and relax lamps start white.
    /// </summary>
    public int CPRStatusUpHeight { get; set; } = 100;
    public int CPRStatusDownHeight { get; set; } = 100;

    public Color CPRStatusUpColor { get; set; } = Colors.Green;
    public Color CPRStatusDownColor { get; set; } = Colors.Green;
    public Color RelaxColor { get; set; } = Colors.White;
    public Color DepthUnderflowColor { get; set; } = Colors.White;
    public Color DepthOverflowColor { get; set; } = Colors.White;
    public Color PostureErrorColor { get; set; } = Colors.White;
    public Color IntervalErrorColor { get; set; } = Colors.White;

    /// <summary>
    /// Reservation time shown as two-digit text, starting at "00" minutes and "00" seconds.
    /// </summary>
    public string ReservationMininute { get; set; } = "00";
    public string ReservationSecond { get; set; } = "00";
    #endregion
    /// <summary>
    /// Fixed address strings bound by the page. Both user-facing links carry a microcode query
    /// value, and nothing here rewrites them.
    /// </summary>
    public string AddUSerUrl { get; set; } = "http://www.cpr-kiosk.example/iam?microcode=10001000";
    public string WebAppLinkUrl { get; set; } = "http://www.cpr-kiosk.example/iam?microcode=10001000";
    public string ShareUrl { get; set; } = "http://www.cpr-kiosk.example";

    #endregion

    #region Resource
    /// <summary>
    /// A public field, not a property, so changes to it raise no binding notifications.
    /// </summary>
    public List<CPREvalRecord> _cprEvalRecordList = new List<CPREvalRecord>();
    #endregion
    public bool IsEnableMainView { get; set; } = true;

    /// <summary>
    /// True means a recording may be in progress. The self-training switches clear it after
    /// stopping the camera.
    /// </summary>
    private bool _isvideorecorderenable = true;
    /// <summary>
    /// Set once, when the page is constructed.
    /// </summary>
    private DateTime _currentEvalVideoRecordDate = DateTime.UtcNow;
    // OpenAEDVideo, OpenCCVideo and OpenARVideo play entries 0, 1 and 2.
    private List<string> _videolist = new List<string>() {
        "cprcontents_aed.mp4",
        "cprcontents_cc.mp4",
        "cprcontents_ar.mp4",
    };
    #region SencData
    /// <summary>
    /// QR target shown on the page; nothing here changes it from this default.
    /// </summary>
    public string MicroQRCode { get; set; } = $"https://www.qr-portal.example/default";
    /// <summary>
    /// Image file names are bound directly. The connectivity handler in the constructor swaps the
    /// internet icon, and the Bluetooth icon starts as "disconnected".
    /// </summary>
    public string InternetConnectionIocon { get; set; } = "internet_connection.png";
    public string BluetoothConnectionIocon { get; set; } = "disconnect_b_50.png";

    private bool _hasAck = true;

    /// <summary>
    /// Starts true, so the page begins in compression-only mode unless something else changes it.
    /// </summary>
    public bool IsCCOnlyMode { get; set; } = true;

    /// <summary>
    /// Each total-score colour starts green.
    /// </summary>
    public Color TotalCPRLevelColor { get; set; } = Colors.Green;
    public Color TotalCCLevelColor { get; set; } = Colors.Green;
    public Color TotalCCCLevelColor { get; set; } = Colors.Green;
    public Color TotalCCRLevelColor { get; set; } = Colors.Green;
    public Color TotalCCILevelColor { get; set; } = Colors.Green;
    public Color TotalCCPLevelColor { get; set; } = Colors.Green;
    public Color TotalARLevelColor { get; set; } = Colors.Green;
    public Color TotalHOTLevelColor { get; set; } = Colors.Green;
    public Color TotalCCFLevelColor { get; set; } = Colors.Green;

    #endregion

    /// <summary>
    /// Setup order matters. InitializeComponent must run first so the named elements exist, and
    /// InitPage runs only after every event source is hooked. A failure inside the try is traced,
    /// toasted and shown in an alert, but construction goes on. The timers below sit outside the
    /// try, so they are created even after such a failure.
    /// </summary>
    public TalmeRixKioskPublicModePage()
    {
        try
        {
            InitializeComponent();
            DeviceDisplay.KeepScreenOn = true;

            // Each hardware path (the main Bluetooth manager, the service BLE link and the serial
            // manager) has its own handlers, so the page reacts to whichever link a device uses.
            BluetoothDeviceServiceManager.Instance.DeviceFound += Instance_DeviceFound;
            BluetoothDeviceServiceManager.Instance.DeviceConnected += Instance_DeviceConnected;
            // DeviceRead is subscribed twice, so every read reaches both Instance_DeviceRead and
            // OnDevice_RawDataParser.
            BluetoothDeviceServiceManager.Instance.DeviceRead += Instance_DeviceRead;
            BluetoothDeviceServiceManager.Instance.DeviceDisconnected += Instance_DeviceDisconnected;
            BluetoothDeviceServiceManager.Instance.DeviceConnectionLost += Instance_DeviceConnectionLost;
            BluetoothDeviceServiceManager.Instance.DeviceScanTimeout += Instance_DeviceScanTimeout;
            // Parsed manikin readings go to the panels; the main-screen link, the update check and
            // popup closes are joined as TalmeRixProPage joins them.
            BluetoothDeviceServiceManager.Instance.DeviceRead += OnDevice_RawDataParser;
            ServiceBLEManager.Instance.DeviceRead += ServiceBLEManager_DeviceRead;
            ServiceBLEManager.Instance.DeviceConnected += ServiceBLEManager_DeviceConnected;
            Services.UpdateServiceManager.Instance.CanUpdateArrived += Instance_CanUpdateArrived;
            // The update check is started without awaiting it. Construction continues while it
            // runs, and its result arrives later through CanUpdateArrived.
            _ = Services.UpdateServiceManager.Instance.ExecuteAsync();
            RGPopup.Maui.Services.PopupNavigation.Instance.Popped += Instance_Popped;

            MAUISerialServiceManager.Instance.DeviceRead += Instance_SerialDeviceRead;
            MAUISerialServiceManager.Instance.DeviceConnected += Instance_SerialDeviceConnected;
            MAUISerialServiceManager.Instance.DeviceDisconnected += Instance_SerialDeviceDisconnected;


            // Default session: 2 cycles of 30 compressions, no rescue breaths, and a standby
            // interval of 5.
            CurrentCPREnvData = new CPREnvData()
            {
                CycleCount = 2,
                CCCount = 30,
                ARCount = 0,
                CCStandbyInterval = 5,
                BLEModeEnable = false,
            };

            // The handler is an anonymous delegate, so it cannot be unsubscribed later. Only
            // NetworkAccess.Internet shows the connected icon. Every other level, such as
            // ConstrainedInternet or Local, shows the crossed-out icon.
            Connectivity.ConnectivityChanged += delegate (Object sender, ConnectivityChangedEventArgs e)
            {
                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    InternetConnectionIocon = "internet_connection.png";
                    // The property has a plain setter, so the binding is notified by name.
                    OnPropertyChanged("InternetConnectionIocon");

                }
                else
                {
                    InternetConnectionIocon = "internet_connection_x.png";
                    OnPropertyChanged("InternetConnectionIocon");
                }
            };
            // InitPage runs last, after all subscriptions and the session defaults are in place.
            InitPage();
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            Dispatcher.Dispatch(async () =>
            {
                SystemMessageHelper.ToastMessage(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace, ToastDuration.Long);
                await DisplayAlert("", ex.Message + ex.InnerException?.Message + " " + ex.StackTrace, "OK");

            });
        }
        // A one-shot 60-second idle timer. It is not started here. When it fires, it stops itself
        // and resets its interval. The first panel not in the evaluation state triggers a spoken
        // notice, a panel reset, a switch to self-training and the training command sequence.
        timerTimElpased = base.Dispatcher.CreateTimer();
        timerTimElpased.Interval = System.TimeSpan.FromSeconds(60);
        timerTimElpased.IsRepeating = false;
        timerTimElpased.Tick += async (s, e) =>
        {
            timerTimElpased.Stop();
            timerTimElpased.Interval = System.TimeSpan.FromSeconds(60);
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                foreach (var item in CPREvalltems)
                {
                    // The loop breaks after the first idle panel. So however many panels are idle,
                    // one tick gives one announcement and one switch.
                    if (!item.IsEvalStata)
                    {
                        await AXIAPIController.SynthesisToSpeakerAsync("YOUR_SPEECH_SUBSCRIPTION_KEY", "일분 동안 평가가 진행되지 않아 교육모드로 전환합니다.");
                        item.InitView();
                        await SetCheckCPROperationMode(CPROperationState.SelfTranining);
                        if (BluetoothDeviceServiceManager.Instance.IsConnected)
                        {
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                            await Task.Delay(500);

                            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");
                            // This wait is 600 ms, where the other training sequences wait 500 ms
                            // before the Status inquiry.
                            await Task.Delay(600);
                            _statuscommandrequest = true;
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                        }
                        break;
                    }
                }
            });
        };

        // Repeats every 3 minutes. Outside standby it puts the page back into standby, and it
        // forces a garbage collection on every tick. A WakeUp command stops and restarts it, so
        // the 3-minute count starts again from that moment.
        sysTimerElpased = base.Dispatcher.CreateTimer();
        sysTimerElpased.Interval = TimeSpan.FromMinutes(3);
        sysTimerElpased.IsRepeating = true;
        sysTimerElpased.Tick += async (s, e) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (!IsStandByMode)
                {
                    await SetCheckCPROperationMode(CPROperationState.StandBy);
                }
                GC.Collect();
            });
        };
        sysTimerElpased.Start();
        // Starting an evaluation stops these two; they exist so that it can.
        timer = base.Dispatcher.CreateTimer();
        updatetimer = base.Dispatcher.CreateTimer();
        // Loaded and CamerasLoaded are hooked last, after all the timers exist.
        Loaded += TalmeRixProPage_Loaded;
        cameraView.CamerasLoaded += CameraView_CamerasLoaded;
    }

    #region QR
    #endregion
    #region SerialBluetooth
    /// <summary>
    /// Finds the panel by serial device name, disposes it and removes it from CPREvalltems. Only
    /// the first match is removed. If Param is not a MAUIBTSerialDevice, the name lookup throws,
    /// and the catch shows an alert.
    /// </summary>
    private void Instance_SerialDeviceDisconnected(object sender, DeviceEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                var device = e.Param as MAUIBTSerialDevice;

                // Where is deferred, so each First() below runs the search again. All three run
                // before Remove, so they return the same panel.
                var items = CPREvalltems.Where(s => device.DeviceName == s.Name);
                if (items.Any())
                {
                    Trace.WriteLine("Instance_SerialDeviceDisconnected = " + items.First().Name);
                    items.First().Dispose();
                    CPREvalltems.Remove(items.First());
                }
                GC.Collect();
            }
            catch (Exception ex)
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");

            }
        });
    }

    /// <summary>
    /// Adds one panel per serial device name. A second connect event for a name that is already
    /// listed is ignored. One GUID ties together the panel, its ActiveDeviceUUID and its five
    /// command payloads. This lets MDXContentItemCommand tell which panel sent which action:
    /// Select, Reconnect, StartEval, LongPressed or ViewCPRResultPanel.
    /// </summary>
    private void Instance_SerialDeviceConnected(object sender, DeviceEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var device = e.Param as MAUIBTSerialDevice;
            try
            {
                // The GUID is created before the duplicate check and is simply dropped when the
                // check returns.
                string guid = Guid.NewGuid().ToString().ToUpper();
                if (CPREvalltems.Where(s => s.Name == device.DeviceName).Any())
                    return;
                Trace.WriteLine("Instance_SerialDeviceConnected = " + device.DeviceName);
                var item = new CPREvalPanel()
                {
                    CurrentCPRCommKind = CPRCommKind.BluetoothSerial,
                    IsDeviceDisconnected = false,
                    ActiveDeviceUUID = guid,
                    BTSDevice = device,
                    Name = device.DeviceName,
                    Description = "연결됨",
                    Icon = "internet_connection.png",
                    CPREvalPanelContent = new AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView(device) { },
                    Guid = guid,
                    MDXItemCommand = MDXContentItemCommand,
                    CurrentCommandParamData = new CommandParamData()
                    {
                        Guid = guid,
                        CommandParam = "Select"
                    },
                    CurrentCommandParamDataReconnect = new CommandParamData()
                    {
                        Guid = guid,
                        CommandParam = "Reconnect"
                    },
                    CurrentCommandParamDataStartEval = new CommandParamData()
                    {
                        Guid = guid,
                        CommandParam = "StartEval"
                    },
                    CurrentLongPressedCommandParamData = new CommandParamData()
                    {
                        Guid = guid,
                        CommandParam = "LongPressed"
                    },
                    CurrentCommandParamDataViewCPRResult = new CommandParamData()
                    {
                        Guid = guid,
                        CommandParam = "ViewCPRResultPanel"
                    },


                };
                // The parser limits are read from CurrentCPREnvData at connect time, so with the
                // defaults the panel counts 2 cycles of 30 compressions.
                item.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                item.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                item.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                item.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;

                // The panel is added before InitView and Update, so it is already listed when the
                // first reading is applied.
                CPREvalltems.Add(item);
                item.InitView();
                item.Update(device);
                // Scheduled separately, so the connect handler returns before the commands go out.
                // After a 1 s settle, the training sequence goes through the serial manager to
                // this device name only. This path does not touch _statuscommandrequest.
                this.Dispatcher.Dispatch(async () =>
                {

                    await Task.Delay(1000);
                    await MAUISerialServiceManager.Instance.RequestCommand("SendDummy");
                    await Task.Delay(500);

                    await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Training", device.DeviceName);
                    await Task.Delay(500);
                    await MAUISerialServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", device.DeviceName);
                });
            }
            catch (Exception ex)
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");

            }
        });
    }

    /// <summary>
    /// Device names starting with "A" carry manikin readings for a listed panel. First() throws
    /// when no panel has that name, and the catch turns that into an alert. Reads from any other
    /// device act as a video-education trigger.
    /// </summary>
    private void Instance_SerialDeviceRead(object sender, DeviceEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {


                var device = e.Param as MAUIBTSerialDevice;
                if (e.DeviceName.StartsWith("A"))
                {
                    var item = CPREvalltems.Where(s => s.Name == device.DeviceName).First();
                    item.Update(device);
                }
                else
                {
                    // The trigger is ignored once video education has completed or when there is
                    // no reservation entity.
                    if (_videoEducationModeComplete ||
                        CurrentPELTAVIACuratorReservationDataEntity == null)
                        return;

                    IsVideoEducationMode = true;
                    SetVideoIndex();

                }
            }
            catch (Exception ex)
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");

            }
        });
    }
    #endregion
    #region MircoServiceBLe
    /// <summary>
    /// Reacts only to the "AXICPPR" peer. It sends StandByMode and then, 200 ms later, the current
    /// session settings. It then stops the Bluetooth scan, whether or not the send branch ran. Any
    /// exception here is caught and dropped without a trace.
    /// </summary>
    private void ServiceBLEManager_DeviceConnected(object sender, DeviceEventArgs e)
    {
        Dispatcher.Dispatch(async () =>
        {
            if (e.DeviceName == "AXICPPR")
            {
                try
                {
                    if (ServiceBLEManager.Instance.IsConnected)
                    {
                        await Task.Delay(100);
                        CPRDeviceCommand command = new CPRDeviceCommand()
                        {
                            Command = "StandByMode"
                        };
                        ParserResult result = new ParserResult()
                        {
                            Result = "CPRDeviceCommand",
                            Data = command
                        };
                        await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));
                        await Task.Delay(200);
                        result = new ParserResult()
                        {
                            Result = "CurrentCPREnvData",
                            Data = CurrentCPREnvData
                        };
                        await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));
                    }
                    await BluetoothDeviceServiceManager.Instance.StopScaningAsync();

                }
                catch (Exception ex)
                {
                }
            }
        });
    }
    /// <summary>
    /// Runs on the main thread and handles only results named "CPRDeviceCommand". Any other result
    /// is traced and dropped. The command name picks the action, and names not listed fall through
    /// without effect.
    /// </summary>
    private void ProcessBLEService(ParserResult restult)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {

            Trace.WriteLine(restult.Result ?? "");
            if (restult.Result == "CPRDeviceCommand")
            {
                var data = restult.Data as CPRDeviceCommand;
                Dispatcher.Dispatch(async () =>
                {
                    switch (data.Command)
                    {
                        case "WakeUp":
                            // Stop followed by Start restarts the 3-minute standby countdown from
                            // now.
                            sysTimerElpased.Stop();
                            sysTimerElpased.Start();
                            await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration);
                            break;
                        case "GoSelfTrainingMode":
                            // Local copy of the self-training switch. Unlike SetSeflTrainingMode,
                            // it never sends CPRSelfTrainingMode back to the remote controller,
                            // and in reservation mode it never changes the operation state.
                            Dispatcher.Dispatch(async () =>
                            {
                                if (IsReservationEvalMode)
                                {
                                    if (!CanEvalOrTraining)
                                    {
                                        SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", ToastDuration.Long);
                                        return;
                                    }
                                }
                                else
                                {
                                    await SetCheckCPROperationMode(CPROperationState.SelfTranining);
                                }

                                busyindicator.IsVisible = true;

                                StopEvalTimer();

                                if (_isvideorecorderenable)
                                {
                                    timerTimElpased.Stop();
                                    if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
                                    {
                                        CameraResult status = await cameraView.StopRecordingAsync();
                                        Trace.WriteLine("StopRecordingAsync =" + status.ToString() + "......");
                                    }
                                    _isplayed = true;
                                    _isvideorecorderenable = false;
                                    recordStatus.Source = "stoprecord_64.png";
                                }

                                foreach (var item in CPREvalltems)
                                {
                                    item.InitView();
                                }
                                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                                {
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                                    await Task.Delay(500);
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");
                                    await Task.Delay(500);
                                    _statuscommandrequest = true;
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                                }

                                busyindicator.IsVisible = false;
                            });
                            break;
                        case "RestartCPREval":
                            // Re-sends the evaluation command sequence without changing the
                            // operation state and without the final 1 s delay that SetEvalMode
                            // has.
                            Dispatcher.Dispatch(async () =>
                            {
                                busyindicator.IsVisible = true;

                                foreach (var item in CPREvalltems)
                                {
                                    item.InitView();
                                }
                                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                                {
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                                    await Task.Delay(500);
                                    foreach (var item in CPREvalltems)
                                    {
                                        switch (item.Version)
                                        {
                                            case "P400":
                                                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", item.Device.Id.ToString());
                                                break;
                                            case "L330":
                                                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", item.Device.Id.ToString());
                                                break;
                                        }
                                    }
                                    await Task.Delay(500);
                                    _statuscommandrequest = true;
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                                }

                                busyindicator.IsVisible = false;
                            });
                            break;
                        case "VideoEducationComplete":
                            // Acts once per reservation. The completion flag blocks repeats and
                            // also makes later non-"A" serial reads ignored.
                            if (CurrentPELTAVIACuratorReservationDataEntity == null
                                || _videoEducationModeComplete)
                                return;
                            _videoEducationModeComplete = true;
                            IsVideoEducationMode = false;
                            OnPropertyChanged("IsVideoEducationMode");
                            // The state is set here with the extra true argument.
                            // SetSeflTrainingMode then runs its own gate, and in reservation mode
                            // it notifies the remote controller and sets the state again.
                            await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);
                            SetSeflTrainingMode();
                            break;
                        case "SetVideoEducationIndex":
                            if (CurrentPELTAVIACuratorReservationDataEntity == null
                                || string.IsNullOrEmpty(data.CommandParam))
                                return;
                            try
                            {
                                // For example, a CommandParam of "1" sets the index to 1 before
                                // SetVideoIndex runs. Text that is not a number throws a
                                // FormatException, which is swallowed.
                                var index = int.Parse(data.CommandParam);
                                _videoplayIndex = index;
                                SetVideoIndex();

                            }
                            catch (Exception ex)
                            {

                            }
                            break;
                    }
                });
            }
        });
    }
    #endregion
}
public partial class TalmeRixKioskPublicModePage
{
    /// <summary>
    /// Decodes the payload with Encoding.Default, which is UTF-8 on .NET Core and later, and parses
    /// it as a JSON object. Data is deserialized only when Result is "CPRDeviceCommand". For
    /// example, {"Result":"CPRDeviceCommand","Data":{"Command":"WakeUp"}} reaches the WakeUp case.
    /// Invalid JSON, or a missing Result key that leaves value null, throws, and the catch only
    /// traces it.
    /// </summary>
    private void ServiceBLEManager_DeviceRead(object sender, ServiceBLEEventArgs e)
    {
        try
        {
            Trace.WriteLine(Encoding.Default.GetString(e.Data) ?? "");
            var ac = JObject.Parse(Encoding.Default.GetString(e.Data));

            var result = new ParserResult();
            JToken value;
            value = ac["Result"];
            result.Result = value.ToObject<String>();





            if (value.ToObject<String>() == "CPRDeviceCommand")
            {
                value = ac["Data"];
                result.Data = value.ToObject<CPRDeviceCommand>();
            }
            // Other Result values still reach ProcessBLEService, with Data left null, and are only
            // traced there.
            ProcessBLEService(result);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{ex.Message} - {ex.InnerException?.Message} {ex.StackTrace?.ToString()}");
        }
    }

    /// <summary>
    /// A plain auto-property with no change notification.
    /// </summary>
    public bool CanUpdate { get; set; }
}
