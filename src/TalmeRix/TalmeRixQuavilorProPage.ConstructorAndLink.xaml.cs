/*
 * Runs a CPR training and evaluation page that talks to two kinds of Bluetooth peers. The first is
 * a set of evaluation devices, each shown as a CPREvalPanel in CPREvalltems and driven through
 * BluetoothDeviceServiceManager. The second is a controlling peer reached through
 * ServiceBLEManager when connected, or otherwise through MicroPlatformPubSub addressed by
 * CurrentMicroCode. Commands arriving from the controlling peer are read in
 * ServiceBLEManager_DeviceRead, wrapped in a ParserResult and routed by ProcessBLEService, which
 * switches the page between wake-up, self-training, evaluation restart and video-education steps.
 * Evaluation devices are started with a fixed sequence: SendDummy, a 500 ms pause, one mode
 * command per panel chosen by its Version, another pause, then a Status inquiry. A one-shot
 * 60-second timer restarts an evaluation that got no input, and a repeating 5-minute timer returns
 * the page to standby whenever no reservation is active.
 */
using DeviceService;
using DeviceService.Models;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using DravaRen.Data;
using DravaRen.Helpers;
using DravaRen.Messaging;
using TalmeRix.Helpers;
using System.Diagnostics;
using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using Microsoft.Maui.Media;
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Maui.Views;
using Azure.Core;
using Plugin.BLE.Abstractions.Contracts;
using CommunityToolkit.Maui.Extensions;
using PELTAVIA.ClassLibrary.DataService;
using PELTAVIA;
using Sensing.PPR.Models;
using TalmeRix.Services;
using Camera.MAUI;
using System.ComponentModel;
using Azure;
using System.Net.Http.Json;

namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage,INotifyPropertyChanged
{
    /// <summary>
    /// Set to true immediately before every "InqueryControlCommand"/"Status" request in this file,
    /// so it marks that a status reply has just been asked for.
    /// </summary>
    bool _statuscommandrequest = true;

    /// <summary>
    /// Replaced in the constructor with the starting cycle settings, and sent whole as the
    /// "CurrentCPREnvData" payload by ServiceBLEManager_DeviceConnected and SendCurrentCPRData.
    /// </summary>
    public CPREnvData CurrentCPREnvData { get; set; } = new CPREnvData() ;

    /// <summary>
    /// The up and down status bar heights and colors are reset to 100 and green by InitCPREval at
    /// the start of each evaluation.
    /// </summary>
    public int CPRStatusUpHeight { get; set; } = 100;

    public int CPRStatusDownHeight { get; set; } = 100;

    public Color CPRStatusUpColor { get; set; } = Colors.Green;

    public Color CPRStatusDownColor { get; set; } = Colors.Green;

    /// <summary>
    /// The relax, depth, posture and interval indicator colors all start white and are set back to
    /// white by InitCPREval.
    /// </summary>
    public Color RelaxColor { get; set; } = Colors.White;
    public Color DepthUnderflowColor { get; set; } = Colors.White;

    public Color DepthOverflowColor { get; set; } = Colors.White;

    public Color PostureErrorColor { get; set; } = Colors.White;

    public Color IntervalErrorColor { get; set; } = Colors.White;


    /// <summary>
    /// The reservation minute and second are kept as two-digit display strings rather than numbers.
    /// </summary>
    public string ReservationMininute { get; set; } = "00";

    public string ReservationSecond { get; set; } = "00";
    /// <summary>
    /// These link properties are plain auto-properties, so a new value reaches bound views only if
    /// OnPropertyChanged is raised for it.
    /// </summary>
    public string AddUSerUrl { get; set; } = "http://www.cpr-portal.example/iam?microcode=10001000";

    public string WebAppLinkUrl { get; set; } = "http://www.cpr-portal.example/iam?microcode=10001000";

    public string ShareUrl { get; set; } = "http://www.cpr-portal.example";

    public List<CPREvalRecord> _cprEvalRecordList = new List<CPREvalRecord>();

    public bool IsEnableMainView { get; set; } = true;

    /// <summary>
    /// Cleared by the GoSelfTrainingMode command, which also stops the idle timer, sets _isplayed
    /// and switches the record icon to its stopped image.
    /// </summary>
    bool _isvideorecorderenable = true;
    DateTime _currentEvalVideoRecordDate = DateTime.UtcNow;


    /// <summary>
    /// Three video file names kept in a fixed order.
    /// </summary>
    List<string> _videolist = new List<string>
    {
        "cprcontents_ar.mp4",
        "cprcontents_cc.mp4",
        "cprcontents_aed.mp4",
    };

    public string MicroQRCode { get; set; } = "https://www.qr-link.example/default";

    /// <summary>
    /// Switched by the ConnectivityChanged handler between the connected image and the crossed-out
    /// image.
    /// </summary>
    public string InternetConnectionIocon { get; set; } = "internet_connection.png";

    /// <summary>
    /// Starts with the disconnected image until a connection updates it.
    /// </summary>
    public string BluetoothConnectionIocon { get; set; } = "disconnect_b_50.png";

    bool _hasAck = true;

    public bool IsCCOnlyMode { get; set; } = true;

    /// <summary>
    /// All the total level colors start green.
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

    /// <summary>
    /// Setup runs inside a try so that a failure there is logged and shown as a toast instead of
    /// stopping construction. The two timers and the Loaded and camera handlers are wired after the
    /// catch, so they exist even when the earlier setup throws.
    /// </summary>
    public TalmeRixQuavilorProPage()
	{
        try
        {
            this.InitializeComponent();
            // Keeps the display awake while this page exists, because an evaluation can run for
            // minutes with no touch input.
            DeviceDisplay.KeepScreenOn = true;

            // These handlers on the shared BluetoothDeviceServiceManager singleton cover
            // discovery, connection, incoming data, disconnect, lost connection and scan timeout
            // of the evaluation devices.
            BluetoothDeviceServiceManager.Instance.DeviceFound += Instance_DeviceFound;
            BluetoothDeviceServiceManager.Instance.DeviceConnected += Instance_DeviceConnected;
            BluetoothDeviceServiceManager.Instance.DeviceRead += Instance_DeviceRead;
            BluetoothDeviceServiceManager.Instance.DeviceDisconnected += Instance_DeviceDisconnected;
            BluetoothDeviceServiceManager.Instance.DeviceConnectionLost += Instance_DeviceConnectionLost;
            BluetoothDeviceServiceManager.Instance.DeviceScanTimeout += Instance_DeviceScanTimeout;

            // The update check is started without awaiting so construction continues; its outcome
            // arrives later through the CanUpdateArrived event.
            _ = UpdateServiceManager.Instance.ExecuteAsync();

            UpdateServiceManager.Instance.CanUpdateArrived += Instance_CanUpdateArrived;

            // Starting settings: 2 cycles of 30 compressions each, 0 AR, a standby interval of 5,
            // and BLE mode off.
            CurrentCPREnvData = new CPREnvData()
            {
                CycleCount = 2,
                CCCount = 30,
                ARCount = 0,
                CCStandbyInterval = 5,
                BLEModeEnable = false,
            };
            // Subscribing to popup closing has its own empty catch, so a failure here does not
            // skip the connectivity hook or InitPage.
            try
            {

                RGPopup.Maui.Services.PopupNavigation.Instance.Popped += Instance_Popped;

            }
            catch 
            {
              
            }
            Connectivity.ConnectivityChanged += (_, e) =>
            {
                // State is one of the following values:
                // *   None    - No connectivity
                // *   Unknown - Connection status is unknown/indeterminable
                // *   Local   - Local network access only
                // *   Internet - Internet access

                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    // Only full internet access shows the connected icon; None, Unknown and Local
                    // all show the crossed-out one.
                    InternetConnectionIocon = "internet_connection.png";
                    this.OnPropertyChanged(nameof(InternetConnectionIocon));
                }
                else
                {
                    InternetConnectionIocon = "internet_connection_x.png";
                    this.OnPropertyChanged(nameof(InternetConnectionIocon));
                }
            };
            // Runs last in the try, after every event handler is attached.
            InitPage();
        }
        catch (Exception ex)
        {

            // Message, inner message and stack trace are joined into a single line for the trace
            // log.
            Trace.WriteLine($"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            // The toast and the remote log are dispatched to the UI thread; the remote log is
            // keyed by MicroCode and this page's full type name.
            this.Dispatcher.Dispatch(async () =>
            {
                SystemMessageHelper.ToastMessage($"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                LogServiceHelper.Instance.Log(MicroCode, "Error",this.GetType().FullName,$"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}" );
            });
        }

        // Idle timer for evaluations. It is one-shot, so each tick resets the interval but leaves
        // the timer stopped; it runs again only when something else calls Start.
        timerTimElpased = this.Dispatcher.CreateTimer();
        timerTimElpased.Interval = TimeSpan.FromSeconds(60);//1분까지 경과하면 평가 다시 시작한다.
        timerTimElpased.IsRepeating = false;
        timerTimElpased.Tick += async (s, e) =>
        {
            timerTimElpased.Stop();
            timerTimElpased.Interval = TimeSpan.FromSeconds(60);
            // Counts how many times a full minute passed without input.
            _elapsedtimecount++;
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Only the evaluation state is restarted; in any other state the timer is just
                // stopped.
                if (CurrentCPROperationState == CPROperationState.Evaulation)
                {
                    // The spoken Korean message says the user has not taken part in the evaluation
                    // for one minute and that the evaluation will restart.
                    await TextToSpeech.Default.SpeakAsync("1분 동안 평가에 참여하지 않았습니다. 평가를 다시 시작합니다.", null, default);
                    if (BluetoothDeviceServiceManager.Instance.IsConnected)
                    {
                        // The dummy request and the 500 ms pause come before any mode command, the
                        // same order used by RestartCPREval.
                        await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                        await Task.Delay(500);
                        // Each panel's view is reset, then its device gets a mode command by
                        // Version: "P400" gets "Realtime" and "L330" gets "Eval". A panel with any
                        // other Version gets no command.
                        foreach (var panel in CPREvalltems)
                        {
                            panel.InitView();
                            switch (panel.Version)
                            {
                                case "P400":
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", panel.Device.Id.ToString());
                                    break;
                                case "L330":
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", panel.Device.Id.ToString());
                                    break;
                            }
                        }
                        // A further 500 ms pause lets the mode commands settle before the Status
                        // inquiry is sent.
                        await Task.Delay(500);
                        _statuscommandrequest = true;
                        await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand","Status");
                    }
                }
                else
                {
                    timerTimElpased.Stop();
                }
            });
        };

        // Every 5 minutes, unless a reservation evaluation is active, the page is put back into
        // standby and the controlling peer is told to enter standby mode.
        sysTimerElpased = this.Dispatcher.CreateTimer();
        sysTimerElpased.Interval = TimeSpan.FromMinutes(5);
        sysTimerElpased.IsRepeating = true;
        sysTimerElpased.Tick += async (s, e) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (IsReservationEvalMode==false)
                {
                    await SetCheckCPROperationMode(CPROperationState.StandBy, false);
                    // The same StandByMode command is sent directly over ServiceBLEManager when it
                    // is connected, or otherwise published to CurrentMicroCode through
                    // MicroPlatformPubSub.
                    if (ServiceBLEManager.Instance.IsConnected)
                    {
                        CPRDeviceCommand reqdata = new CPRDeviceCommand()
                        {
                            Command = "StandByMode"
                        };
                        ParserResult res = new ParserResult()
                        {
                            Result = "CPRDeviceCommand",
                            Data = reqdata
                        };
                        await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(res));

                    }
                    else
                    {
                        CPRDeviceCommand reqdata = new CPRDeviceCommand()
                        {
                            Command = "StandByMode"
                        };
                        ParserResult res = new ParserResult()
                        {
                            Result = "CPRDeviceCommand",
                            Data = reqdata
                        };
                        MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(res));
                    }
                    // Standby also clears HasWSLink and notifies the view.
                    HasWSLink = false;
                    this.OnPropertyChanged(nameof(HasWSLink));
                    


                    // Closing the wait popup is guarded because the popup's state may not allow
                    // it; any exception is ignored.
                    try
                    {
                        if (sfWaitPopup.IsOpen)
                        {
                            sfWaitPopup.IsOpen = false;
                        }
                    }
                    catch
                    {

                    }
                    // A full garbage collection is forced at each idle standby, at most once every
                    // 5 minutes.
                    System.GC.Collect();

                }

            });

        };
        // The standby timer starts at construction and repeats; the WakeUp command restarts it to
        // give a new full 5 minutes.
        sysTimerElpased.Start();

        this.Loaded += TalmeRixProPage_Loaded;
        cameraView.CamerasLoaded += CameraView_CamerasLoaded;
    }

    /// <summary>
    /// Lost connection to the controlling peer triggers no action on this page.
    /// </summary>
    private void ServiceBLEManager_DeviceConnectionLost(object sender, DeviceService.DeviceEventArgs e)
    {
   
    }

    private void ServiceBLEManager_DeviceDisconnected(object sender, DeviceService.DeviceEventArgs e)
    {
    }

    /// <summary>
    /// When the controlling peer named "AXICPPR" connects, it gets StandByMode after 100 ms and the
    /// current environment settings 200 ms after that, and then scanning stops. Scanning stops on
    /// any "AXICPPR" connection, even when IsConnected is false. All errors are swallowed.
    /// </summary>
    private void ServiceBLEManager_DeviceConnected(object sender, DeviceService.DeviceEventArgs e)
    {
        this.Dispatcher.Dispatch(async () =>
        {
            if (e.DeviceName=="AXICPPR")
            {
                try
                {
                    if (ServiceBLEManager.Instance.IsConnected)
                    {

                        await Task.Delay(100);

                        CPRDeviceCommand reqdata = new CPRDeviceCommand()
                        {
                            Command = "StandByMode"
                        };
                        ParserResult res = new ParserResult()
                        {
                            Result = "CPRDeviceCommand",
                            Data = reqdata
                        };
                        await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(res));
                        await Task.Delay(200);
                        res = new ParserResult()
                        {
                            Result = "CurrentCPREnvData",
                            Data = CurrentCPREnvData
                        };
                        await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(res));
                    }
                    await BluetoothDeviceServiceManager.Instance.StopScaningAsync();
                }
                catch (Exception)
                {

                }

            }
        });
    }

    /// <summary>
    /// Sends the current environment settings by the same route choice as the standby command:
    /// direct BLE when connected, or the pub/sub channel otherwise. Because it is async void, the
    /// caller cannot await it, and exceptions are swallowed here.
    /// </summary>
    private async void SendCurrentCPRData()
    {
        try
        {
            if (ServiceBLEManager.Instance.IsConnected)
            {
                ParserResult res = new ParserResult()
                {
                    Result = "CurrentCPREnvData",
                    Data = CurrentCPREnvData
                };
                await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(res));
            }
            else
            {
                ParserResult res = new ParserResult()
                {
                    Result = "CurrentCPREnvData",
                    Data = CurrentCPREnvData
                };
                MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(res));
            }
        }
        catch (Exception)
        {

        }
        
    }

    /// <summary>
    /// Acts only on results whose Result is "CPRDeviceCommand"; every other result is traced and
    /// then ignored. The command switch runs in a second dispatch inside the main-thread call.
    /// </summary>
    private void ProcessBLEService(ParserResult restult)
    {
        MainThread.BeginInvokeOnMainThread(async() =>
        {
            Trace.WriteLine($"{restult.Result}");
            switch (restult.Result)
            {
                case "CPRDeviceCommand":
                    {
                        // Data is cast with as, which relies on ServiceBLEManager_DeviceRead
                        // having filled it as a CPRDeviceCommand for this result type.
                        var data = restult.Data as CPRDeviceCommand;

                        this.Dispatcher.Dispatch(async () =>
                        {
                            switch (data.Command)
                            {
                                // Stop followed by Start restarts the 5-minute standby countdown
                                // from now. The page then moves to reservation registration and
                                // reconnects BLE.
                                case "WakeUp":
                                    {
                                        sysTimerElpased.Stop();
                                        sysTimerElpased.Start();

                                        await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration, false);
                                        await ReconnectBLE();
                                        break;

                                    }
                                // Self-training is refused, with a toast, unless a reservation
                                // evaluation is active and CanEvalOrTraining is true. Only after
                                // that check does the page change its mode.
                                case "GoSelfTrainingMode":
                                    {
                                        this.Dispatcher.Dispatch(async () =>
                                        {

                                            if (IsReservationEvalMode == true)
                                            {
                                                if (CanEvalOrTraining == true)
                                                {
                                                    await SetCheckCPROperationMode(CPROperationState.SelfTranining, false);

                                                }
                                                else
                                                {
                                                    SystemMessageHelper.ToastMessage($"훈련이나 평가가 가능하지 않습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                SystemMessageHelper.ToastMessage($"예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                                return;
                                            }

                                            // The busy indicator stays up across the device
                                            // command sequence and is hidden at the end of the
                                            // dispatched block.
                                            busyindicator.IsVisible = true;

                                            // The evaluation timer and the idle timer are both
                                            // stopped so an evaluation restart cannot fire during
                                            // training.
                                            StopEvalTimer();
                                            if (_isvideorecorderenable == true)
                                            {
                                                timerTimElpased.Stop();

                                                _isplayed = true;

                                                _isvideorecorderenable = false;
                                                recordStatus.Source = "stoprecord_64.png";
                                            }


                                            foreach (var evalPanel in CPREvalltems)
                                            {
                                                evalPanel.InitView();
                                            }

                                            // Training uses one "ControlCommand"/"Training"
                                            // request with no device id, unlike evaluation, which
                                            // sends a command to each panel's device.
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
                                    }
                                // Uses the same guards as self-training, then resets every panel
                                // and restarts each device in its Version-specific evaluation
                                // mode.
                                case "RestartCPREval":
                                    {
                                        this.Dispatcher.Dispatch(async () =>
                                        {

                                            if (IsReservationEvalMode == true)
                                            {
                                                if (CanEvalOrTraining == true)
                                                {
                                                    await SetCheckCPROperationMode(CPROperationState.Evaulation, false);
                                                }
                                                else
                                                {
                                                    SystemMessageHelper.ToastMessage($"훈련이나 평가가 가능하지 않습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                SystemMessageHelper.ToastMessage($"예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                                return;
                                            }

                                            busyindicator.IsVisible = true;
                                            foreach (var evalPanel in CPREvalltems)
                                            {
                                                evalPanel.InitView();
                                            }

                                            if (BluetoothDeviceServiceManager.Instance.IsConnected)
                                            {
                                                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                                                await Task.Delay(500);
                                                foreach (var panel in CPREvalltems)
                                                {
                                                    switch (panel.Version)
                                                    {
                                                        case "P400":
                                                            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", panel.Device.Id.ToString());
                                                            break;
                                                        case "L330":
                                                            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", panel.Device.Id.ToString());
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
                                    }
                                // Ignored when no reservation is loaded. Otherwise it ends video
                                // education, enters self-training with the flag set to true, and
                                // then applies the self-training layout.
                                case "VideoEducationComplete":
                                    {
                                        if (CurrentPELTAVIACuratorReservationDataEntity == null)
                                        {
                                            break;
                                        }
                                        this._videoEducationModeComplete = true;
                                        this.IsVideoEducationMode = false;
                                        this.OnPropertyChanged(nameof(this.IsVideoEducationMode));
                                        await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);
                                        this.SetSeflTrainingMode();
                                        break;
                                    }
                                // Sets the video position from the command parameter. For example,
                                // "2" gives index 2, while "abc" makes int.Parse throw before the
                                // assignment, so the index is left unchanged and the error is
                                // swallowed.
                                case "SetVideoEducationIndex":
                                    {
                                        if (CurrentPELTAVIACuratorReservationDataEntity == null || string.IsNullOrEmpty(data.CommandParam))
                                        {
                                            break;
                                        }

                                        try
                                        {
                                            int videoIndex = int.Parse(data.CommandParam);
                                            _videoplayIndex = videoIndex;
                                            this.SetVideoIndex();
                                        }
                                        catch(Exception)
                                        {

                                        }
                                        break;
                                    }

                            }
                        });

                        break;
                    }
            }
        }); 
    }

    /// <summary>
    /// Decodes the bytes with the platform default encoding and parses them as JSON, then copies
    /// the "Result" string. Data is deserialized only for "CPRDeviceCommand"; other results go on
    /// with null Data. A payload without "Result" throws inside the try and is only traced.
    /// </summary>
    private void ServiceBLEManager_DeviceRead(object sender, ServiceBLEEventArgs e)
    {
        try
        {
            Trace.WriteLine($"{System.Text.Encoding.Default.GetString(e.Data)}");
            JObject jObject = JObject.Parse(System.Text.Encoding.Default.GetString(e.Data));
            ParserResult parserdata = new ParserResult();
            JToken jToken_Result = jObject["Result"];
            parserdata.Result = jToken_Result.ToObject<string>();

            if (jToken_Result.ToObject<string>() == "CPRDeviceCommand")
            {
                JToken jToken_Data = jObject["Data"];
                parserdata.Data = jToken_Data.ToObject<CPRDeviceCommand>();
            }

            ProcessBLEService(parserdata);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{ex.Message} - {ex.InnerException?.Message} {ex.StackTrace?.ToString()}");
        }
    }

    public bool CanUpdate { get; set; } = false;
    /// <summary>
    /// Mirrors the update manager's CanUpdate flag, shows the new version in a toast when an update
    /// is ready, and raises change notification either way.
    /// </summary>
    private void Instance_CanUpdateArrived(object sender, EventArgs e)
    {
        if (UpdateServiceManager.Instance.CanUpdate)
        {
            CanUpdate = true;
            SystemMessageHelper.ToastMessage($"새로운 업데이트 버전: {UpdateServiceManager.Instance.VersionString}이 준비되었습니다. 업데이트 버튼을 클릭하면 업데이트가 진행됩니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
        }
        else
        {
            CanUpdate = false;
        }

        this.OnPropertyChanged(nameof(CanUpdate));
    }

    public string CameraInfo { get; set; }
    public string CameraRecordInfo { get; set; }

    /// <summary>
    /// Runs once the camera list is known, and only when at least one camera exists. A camera is
    /// chosen only if a microphone was also detected, after a one-second delay.
    /// </summary>
    private async void CameraView_CamerasLoaded(object sender, EventArgs e)
    {

        Trace.WriteLine($"camera {cameraView.NumCamerasDetected} is found");
        if (cameraView.NumCamerasDetected > 0)
        {
            await Task.Delay(1000);
            if (cameraView.NumMicrophonesDetected > 0)
            {
                // With exactly one camera, that camera is used and its resolutions are traced.
                if (cameraView.NumCamerasDetected == 1)
                {
                    cameraView.Camera = cameraView.Cameras.First();
                    CameraInfo = cameraView.Camera.Name;
                    foreach(var resolution in cameraView.Camera.AvailableResolutions)
                    {
                        Trace.WriteLine($"x={resolution.Width}, y ={resolution.Height}");
                    }
              
                }
                else
                {
                    // With several cameras, each name is shown in a toast and the switch picks the
                    // one named "Front Camera" or one other specific model. The break only leaves
                    // the switch, so the last matching camera in the list wins.
                    foreach (var camera in cameraView.Cameras)
                    {
                        
                        Trace.WriteLine("cameraView = " + camera);
                        SystemMessageHelper.ToastMessage("cameraView = " + camera.Name, CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                        switch (camera.Name)
                        {

                            case "Front Camera":
                                cameraView.Camera = camera;
                                CameraInfo = camera.Name;
                                foreach (var resolution in camera.AvailableResolutions)
                                {
                                    Trace.WriteLine($"x={resolution.Width}, y ={resolution.Height}");
                                }

                                break;
                            case "Intel(R) RealSense(TM) Camera SR300 RGB":
                                cameraView.Camera = camera;
                                CameraInfo = camera.Name;
                                foreach (var resolution in camera.AvailableResolutions)
                                {
                                    Trace.WriteLine($"x={resolution.Width}, y ={resolution.Height}");
                                }

                                break;
                        }


          
                    }

                }
            }

            // The first detected microphone is attached for recording.
            if (cameraView.NumMicrophonesDetected > 0)
            {
                cameraView.Microphone = cameraView.Microphones.First();
            }
            // The camera is started on the main thread. On success the record info reads
            // "Preview"; on failure CameraInfo is set to a Korean message saying the camera
            // function cannot be used.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (await cameraView.StartCameraAsync() == CameraResult.Success)
                {
                    CameraRecordInfo = "Preview";
                }
                else
                {
                    CameraInfo = "카메라 기능을 사용할수 없습니다.";
                }
                this.OnPropertyChanged(nameof(CameraInfo));
                this.OnPropertyChanged(nameof(CameraRecordInfo));
            });

        }
    }
    /// <summary>
    /// The Loaded handler dispatches an empty action and changes nothing.
    /// </summary>
    private void TalmeRixProPage_Loaded(object sender, EventArgs e)
    {
        this.Dispatcher.Dispatch(() =>
        {
        });
    }
    /// <summary>
    /// After any popup closes, waits 100 ms and then reloads the page contents on the main thread.
    /// </summary>
    private void Instance_Popped(object sender, RGPopup.Maui.Events.PopupNavigationEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Task.Delay(100);
            await LoadContents();
        });
    }

    #region CPR Eval Status Elements

    public int ElapsedTimeSecond { get; set; } = 0;

    public int ElapsedTimeMiliSecond { get; set; } = 0;
    public int ElapsedTimeMinute { get; set; } = 0;
    public ObservableCollection<CPRData> CPRDataList { get; set; }

    public bool HasCPRAttError { get; set; } = false;

    public bool HasCPRIntervalError { get; set; } = false;

    /// <summary>
    /// Null until the first InitCPREval call creates the list.
    /// </summary>
    public List<Brush> CustomBrushes { get; set; } = null;
    public int PointerValueCoount { get; set; } = 0;
    public int PointerValue { get; set; } = 0;

    public int CPREvalCompletePointerValue { get; set; } = 0;

    public int CPRDeptLevel { get; set; } = 0;
    public int CPRDeptSucessCount { get; set; } = 0;

    public int CPRSpeedLevel { get; set; } = 0;
    public int CPRSpeedSucessCount { get; set; } = 0;

    public int CPRRelaxLevel { get; set; } = 0;
    public int CPRRelaSucessCount { get; set; } = 0;

    public int CPRPostureLevel { get; set; } = 0;
    public int CPRPostureSucessCount { get; set; } = 0;

    public bool IsEvalComplete { get; set; } = false;

    /// <summary>
    /// Resets the live evaluation display. Each call appends one more blue brush to CustomBrushes
    /// instead of replacing the list, so after three calls it holds three blue brushes.
    /// </summary>
    void InitCPREval()
    {
        IsEvalComplete = false;
        this.OnPropertyChanged(nameof(this.IsEvalComplete));
        // PointerValueCoount is zeroed together with PointerValue, but only PointerValue raises a
        // change notification.
        PointerValue = PointerValueCoount = 0;
        this.OnPropertyChanged(nameof(this.PointerValue));
        RelaxColor = Colors.White;
        DepthUnderflowColor = Colors.White;
        DepthOverflowColor = Colors.White;
        PostureErrorColor = Colors.White;
        IntervalErrorColor = Colors.White;

        this.OnPropertyChanged(nameof(this.RelaxColor));
        this.OnPropertyChanged(nameof(this.DepthUnderflowColor));
        this.OnPropertyChanged(nameof(this.DepthOverflowColor));
        this.OnPropertyChanged(nameof(this.PostureErrorColor));
        this.OnPropertyChanged(nameof(this.IntervalErrorColor));
        CPRStatusUpHeight = CPRStatusDownHeight = 100;
        CPRStatusDownColor = CPRStatusUpColor = Microsoft.Maui.Graphics.Colors.Green;
        HasCPRAttError = false;
        HasCPRIntervalError = false;
        this.OnPropertyChanged(nameof(this.CPRStatusUpHeight));
        this.OnPropertyChanged(nameof(this.CPRStatusDownHeight));
        this.OnPropertyChanged(nameof(this.CPRStatusDownColor));
        this.OnPropertyChanged(nameof(this.CPRStatusUpColor));
        this.OnPropertyChanged(nameof(this.HasCPRAttError));
        this.OnPropertyChanged(nameof(this.HasCPRIntervalError));

        if (CustomBrushes == null)
        {
            CustomBrushes = new List<Brush>();
        }
        CustomBrushes.Add(new SolidColorBrush(Microsoft.Maui.Graphics.Colors.Blue));
        this.OnPropertyChanged(nameof(this.CustomBrushes));

        // The data list is cleared in place, so views bound to it keep the same collection
        // instance.
        CPRDataList.Clear();
    }
    #endregion

    /// <summary>
    /// Holds one panel per connected evaluation device. Panels are matched by Guid for incoming
    /// data and by Device.Id when a connection is lost.
    /// </summary>
    public ObservableCollection<CPREvalPanel> CPREvalltems { get; set; }


    /// <summary>
    /// Linear search that returns the first panel whose Guid equals the given id, or null if none
    /// matches.
    /// </summary>
    CPREvalPanel GetSelectedCPREvalPanel(string guid)
    {
        foreach(var panel in CPREvalltems)
        {
            if (panel.Guid == guid)
            {
                return panel;
            }
        }

        return null;
    }

    /// <summary>
    /// Handles data from evaluation devices named "AXICPPR" on the main thread. While a panel needs
    /// a temperature reading, the payload is treated as raw temperature data; otherwise it is
    /// parsed as JSON. All errors, including JSON parse failures, are swallowed.
    /// </summary>
    private async void Instance_DeviceRead(object sender, DeviceEventArgs e)
    {
        try
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (e.DeviceName == "AXICPPR")
                    {
                        var evalPanel = GetSelectedCPREvalPanel(e.DeviceUniqueID);
                        if (evalPanel != null)
                        {
                            if (evalPanel.IsNeedTempMeasure)
                            {
                                // The converted temperature is shown in short text form.
                                evalPanel.Temperature = evalPanel.TempConvert(e.Data);
                                buildTempShortText.Text = $"{evalPanel.TempDataStr}";
                                this.OnPropertyChanged("Temperature");
                                Trace.WriteLine($"{evalPanel.Device.Name} 온도는  {evalPanel.Temperature} {evalPanel.TempDataStr}");

                                // The stored result log is keyed by the current reservation's Id
                                // and the device id. When no log exists for that pair, the
                                // temperature is shown but not saved.
                                var fileLog = EvalResultFileLog.Instance.GetEvalResultFileLog(CurrentPELTAVIACuratorReservationDataEntity.Id, evalPanel.Device.Id.ToString());
                                if(fileLog!=null)
                                {
                                    fileLog.Temperature = evalPanel.Temperature.ToString();
                                    EvalResultFileLog.Instance.AddOrUpdateEvalResultFileLog(fileLog);
                                }

                                // Clears the panel's IsDataPacket flag, then returns so the same
                                // bytes are never also parsed as JSON.
                                evalPanel.IsDataPacket = false;
                                return;
                            }
                            else
                            {
                                JObject jObject = JObject.Parse(System.Text.Encoding.Default.GetString(e.Data));
                                ParserResult parserdata = new ParserResult();
                                JToken jToken_Result = jObject["Result"];
                                parserdata.Result = jToken_Result.ToObject<string>();

                                // Only the "BLEAttSecretModeToken" result is deserialized and
                                // passed to ProcessBLEService; any other JSON result from an
                                // evaluation device is dropped.
                                if (jToken_Result.ToObject<string>() == "BLEAttSecretModeToken")
                                {
                                    JToken jToken_Data1 = jObject["Data"];

                                    parserdata.Data = jToken_Data1.ToObject<BLEAttSecretModeToken>();

                                    int _secertModeToken = (parserdata.Data as BLEAttSecretModeToken).SecetMode;

                                    ProcessBLEService(parserdata);
                                }
                            }
                        }
                        else
                        {
                            // The Korean trace text reports that the peripheral GUID asking for a
                            // calibration value could not be found.
                            Trace.WriteLine("보정값 요청 PeripheralGUID 확인되지 않습니다.");
                        }
                    }
                }
                catch (Exception)
                {

                }
            });

        }
        catch (Exception)
        {

        }
    }

    private void Instance_DeviceScanTimeout(object sender, DeviceEventArgs e)
    {

    }

    /// <summary>
    /// Removes the panel whose device matches the lost device. Remove on a null lookup result
    /// simply returns false, leaving the collection unchanged.
    /// </summary>
    private void Instance_DeviceConnectionLost(object sender, DeviceEventArgs e)
    {
        var device = e.Param as IDevice;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var poberemoveitem = CPREvalltems.FirstOrDefault(x => x.Device.Id == device.Id);

            this.CPREvalltems.Remove(poberemoveitem);

            // Only when the last panel is gone does the page mark Bluetooth as disconnected, swap
            // the connected and disconnected views, refresh device info and clear Version.
            if (CPREvalltems.Count == 0)
            {
                BluetoothDeviceServiceManager.Instance.IsConnected = false;
                IsDisConnectedView.IsVisible = false;
                IsConnectedView.IsVisible = true;
                connectedtablayout.IsVisible = true;

                SetCPREvelDeviceInfo();

                Version = string.Empty;
            }

            // A reconnect of all evaluation panels is started with the lost device's id, whether
            // or not other panels remain.
            ConnectAllEvalPanel(device.Id.ToString());
        });
    }
}
