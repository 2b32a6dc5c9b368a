/*
 * Drives a CPR training and evaluation page that talks to manikins and a control unit, records
 * video of the trainee, and switches between standby, self-training and evaluation states. The
 * constructor subscribes to two Bluetooth managers, the update service, the popup navigator and
 * connectivity changes, then builds the dispatcher timers that handle idle evaluations and the
 * five-minute standby sweep. Commands travel as JSON envelopes whose "Result" field names the
 * payload type. They go over the direct BLE link when one is connected and otherwise through the
 * pub/sub channel to the current micro code. Messages that come back are parsed in
 * ServiceBLEManager_DeviceRead and acted on in ProcessBLEService. Manikin data packets go to
 * per-device CPREvalPanel items held in CPREvalltems.
 */
using TalmeRix.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using TalmeRix;
using System.Diagnostics.Tracing;
using System.Runtime.InteropServices;
using SkiaSharp;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Graphics;
using VelleRio.CloudService.Azure;
using DeviceService;
using Camera.MAUI;
using DravaRen.Helpers;
using DravaRen.Data;
using Azure.Core;
using Newtonsoft.Json.Linq;
using System.Text.Json.Serialization;
using VelleRio.CloudService.Azure.TableDataEntity;
using VelleRio.CloudService.Azure.CloudServices;
using Syncfusion.Maui.Popup;
using CommunityToolkit.Maui.Core;
using TalmeRix.Helpers;
using Microsoft.Maui.Devices;
using System.Text.Json;

namespace TalmeRix
{
    public partial class TalmeRixProPage : ContentPage
    {
        #region Properties
        public bool IsEnableMainView { get; set; } = true;
        public CPREnvData CurrentCPREnvData { get; set; } = new CPREnvData();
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
        /// Reservation countdown parts kept as two-digit strings for binding, both starting at
        /// "00".
        /// </summary>
        public string ReservationMininute { get; set; } = "00";
        public string ReservationSecond { get; set; } = "00";

        public string AddUSerUrl { get; set; } = "http://www.cprlink.example/iam?microcode=10001000";
        public string WebAppLinkUrl { get; set; } = "http://www.cprlink.example/iam?microcode=10001000";

        public string ShareUrl { get; set; } = "http://www.cprlink.example";

        /// <summary>
        /// Raised to true just before each "InqueryControlCommand"/"Status" request below, so it is
        /// already set by the time a status reply can be handled.
        /// </summary>
        private bool _statuscommandrequest = true;

        public List<CPREvalRecord> _cprEvalRecordList = new List<CPREvalRecord>();

        /// <summary>
        /// 장치에 부여된1pesid 코드에 대한 QRCODE
        /// </summary>
        public string MicroQRCode { get; set; } = "https://www.qrhost.example/default";

        /// <summary>
        /// 인터넷 연결 유무에 따른 표시 이미지
        /// </summary>        
        public string InternetConnectionIocon { get; set; } = "internet_connection.png";
        public string BluetoothConnectionIocon { get; set; } = "disconnect_b_50.png";
        private bool _hasAck = true;


        #region Camera implemented

        /// <summary>
        /// File names of the three instructional clips, in play order.
        /// </summary>
        List<string> _videolist = new List<string> { "cprcontents_ar.mp4", "cprcontents_cc.mp4" , "cprcontents_aed.mp4" };
        /// <summary>
        /// Starts true and is set to false whenever a recording is stopped here, so the
        /// GoSelfTrainingMode command only stops a recording once.
        /// </summary>
        bool _isvideorecorderenable = true;

        /// <summary>
        /// Taken in UTC when the page is constructed.
        /// </summary>
        DateTime _currentEvalVideoRecordDate = DateTime.UtcNow;


        #endregion

        #region EvalData
        /// <summary>
        /// CC Only Mode between AR , CC Eval. 
        /// </summary>
        public bool IsCCOnlyMode { get; set; } = true;
        #endregion

        #endregion

        #region DFF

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
        #region CTORandEvt

        public TalmeRixProPage()
        {

            try
            {
                InitializeComponent();

                // Keeps the display awake while the page is used, so a long session does not dim
                // or lock the screen.
                Microsoft.Maui.Devices.DeviceDisplay.KeepScreenOn = true;

                BluetoothDeviceServiceManager.Instance.DeviceFound += Instance_DeviceFound; ;
                BluetoothDeviceServiceManager.Instance.DeviceConnected += Instance_DeviceConnected; ;
                BluetoothDeviceServiceManager.Instance.DeviceRead += Instance_DeviceRead;
                BluetoothDeviceServiceManager.Instance.DeviceDisconnected += Instance_DeviceDisconnected; ;
                BluetoothDeviceServiceManager.Instance.DeviceConnectionLost += Instance_DeviceConnectionLost; ;
                BluetoothDeviceServiceManager.Instance.DeviceScanTimeout += Instance_DeviceScanTimeout; ;

                // This second manager carries JSON command envelopes rather than manikin data; its
                // read handler parses them and passes them to ProcessBLEService.
                ServiceBLEManager.Instance.DeviceRead += ServiceBLEManager_DeviceRead; ;
                ServiceBLEManager.Instance.DeviceConnected += ServiceBLEManager_DeviceConnected;
                ServiceBLEManager.Instance.DeviceDisconnected += ServiceBLEManager_DeviceDisconnected;
                ServiceBLEManager.Instance.DeviceConnectionLost += ServiceBLEManager_DeviceConnectionLost;

                // Started without awaiting, so the constructor goes on while the update check
                // runs; its result comes back through CanUpdateArrived.
                UpdateServiceManager.Instance.ExecuteAsync();
                UpdateServiceManager.Instance.CanUpdateArrived += Instance_CanUpdateArrived; ;

                // Replaces the field initializer's empty settings with the defaults sent to the
                // control unit: 2 cycles of 30 compressions, no rescue breaths, a 5 standby
                // interval and BLE mode off.
                CurrentCPREnvData = new CPREnvData
                {
                    CycleCount = 2,
                    CCCount = 30,
                    ARCount = 0,
                    CCStandbyInterval = 5,
                    BLEModeEnable = false
                };

                // A failure to subscribe to popup closing is swallowed, so the page still builds,
                // but then closing a popup no longer reloads the contents.
                try
                {
                    RGPopup.Maui.Services.PopupNavigation.Instance.Popped += Instance_Popped; ;
                }
                catch
                {

                }
                // Swaps the status icon between the connected and the crossed-out image and
                // notifies the binding; any access level other than full internet, including
                // constrained access, shows the crossed-out icon.
                Connectivity.ConnectivityChanged += (sender, e) =>
                {

                    if (e.NetworkAccess == NetworkAccess.Internet)
                    {
                        InternetConnectionIocon = "internet_connection.png";
                        this.OnPropertyChanged(nameof(InternetConnectionIocon));
                    }
                    else
                    {
                        InternetConnectionIocon = "internet_connection_x.png";
                        this.OnPropertyChanged(nameof(InternetConnectionIocon));
                    }

                }; ;

                // Runs last, after every handler is attached, so events raised during page setup
                // already have a subscriber.
                InitPage();
            }
            catch (Exception ex)
            {
                // A constructor failure is traced, shown as a long toast and logged as an error
                // under this type's full name; the dispatch defers the toast and log until the UI
                // can show them.
                Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                this.Dispatcher.Dispatch(async () =>
                {
                    SystemMessageHelper.ToastMessage(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace, ToastDuration.Long);
                    LogServiceHelper.Instance.Log(MicroCode, DravaRen.Common.PELTAVIAMessageType.Error.ToString(), this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);

                });
            }

            // The timers are created outside the try block, so they exist even if page
            // initialisation threw.
            // The evaluation commands stop these two as well; nothing here starts them.
            timer = this.Dispatcher.CreateTimer();
            updatetimer = this.Dispatcher.CreateTimer();
            // One-shot idle watchdog: when it fires it drops an idle evaluation back to training
            // mode.
            timerTimElpased = this.Dispatcher.CreateTimer();
            timerTimElpased.Interval = TimeSpan.FromSeconds(30);
            timerTimElpased.IsRepeating = false;
            // The tick posts its work to the main thread because it touches the camera view, the
            // record icon and the panels.
            timerTimElpased.Tick += async (s, e) =>
            {
                timerTimElpased.Stop();
                // The first run waits 30 seconds; after firing once the interval becomes 60
                // seconds, so every later Start waits a full minute.
                timerTimElpased.Interval = TimeSpan.FromSeconds(60);
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Only the first panel whose IsEvalStata is false is handled, because of the
                    // break below; the other panels keep their state.
                    foreach (CPREvalPanel item in CPREvalltems)
                    {
                        if (!item.IsEvalStata)
                        {

                            // Recording is stopped only when a camera was found and selected, but
                            // the record flag and icon are reset only inside this branch.
                            if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
                            {
                                var result = await cameraView.StopRecordingAsync();
                                _isvideorecorderenable = false;
                                recordStatus.Source = "stoprecord_64.png";
                                Trace.WriteLine("StopRecordingAsync =" + result.ToString() + "......");
                            }

                            await TextToSpeech.Default.SpeakAsync("일분 동안 평가가 진행되지 않아 교육모드로 전환합니다.");
                            item.InitView();

                            // The operation state is moved to self-training only during a
                            // reservation; otherwise only the panel view is reset.
                            if (IsReservationEvalMode)
                            {
                                await SetCheckCPROperationMode(CPROperationState.SelfTranining);
                            }
                            // Command sequence to the manikin: a dummy packet, 500 ms, the
                            // Training control command, 600 ms, then a status inquiry; the pauses
                            // give the device time between writes.
                            if (BluetoothDeviceServiceManager.Instance.IsConnected)
                            {
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                                await Task.Delay(500);
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");
                                await Task.Delay(600);
                                _statuscommandrequest = true;
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                            }
                            // Stops after handling one idle panel.
                            break;
                        }
                    }
                });


            };

            // Repeating five-minute standby sweep, started at the end of the constructor; the
            // WakeUp command restarts it so the countdown begins again.
            sysTimerElpased = this.Dispatcher.CreateTimer();
            sysTimerElpased.Interval = TimeSpan.FromMinutes(5);
            sysTimerElpased.IsRepeating = true;
            sysTimerElpased.Tick += async (s, e) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The sweep does nothing while a reservation evaluation is active, so a
                    // running session is never forced into standby.
                    if (!IsReservationEvalMode)
                    {
                        await SetCheckCPROperationMode(CPROperationState.StandBy);
                        // The same StandByMode envelope goes over the direct BLE link when it is
                        // connected and otherwise through pub/sub to the current micro code.
                        if (ServiceBLEManager.Instance.IsConnected)
                        {
                            var cmd = new CPRDeviceCommand()
                            {
                                Command = "StandByMode"
                            };
                            var parseResult = new ParserResult()
                            {
                                Result = "CPRDeviceCommand",
                                Data = cmd
                            };
                            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(parseResult));
                        }
                        else
                        {
                            var cmd = new CPRDeviceCommand()
                            {
                                Command = "StandByMode"
                            };
                            var parseResult = new ParserResult()
                            {
                                Result = "CPRDeviceCommand",
                                Data = cmd
                            };

                            MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parseResult));
                        }

                        // The link flag is cleared and notified after each standby sweep.
                        HasWSLink = false;
                        this.OnPropertyChanged(nameof(HasWSLink));

                        // The wait popup is closed if it is open; any failure doing so is ignored
                        // so the sweep still reaches the collection call.
                        try {
                            if (sfWaitPopup.IsOpen)
                                sfWaitPopup.IsOpen = false;
                            }
                            catch { }
                        
                        // Requests a full garbage collection after each standby sweep.
                        GC.Collect();
                    }
                });
            };
            sysTimerElpased.Start();
            this.Loaded += TalmeRixProPage_Loaded;


            cameraView.CamerasLoaded += CameraView_CamerasLoaded;


        }

        private void ServiceBLEManager_DeviceConnectionLost(object sender, DeviceEventArgs e)
        {

        }

        private void ServiceBLEManager_DeviceDisconnected(object sender, DeviceEventArgs e)
        {

        }

        /// <summary>
        /// Acts only for the device named "AXICPPR"; connections from any other name are ignored.
        /// </summary>
        private void ServiceBLEManager_DeviceConnected(object sender, DeviceEventArgs e)
        {

            this.Dispatcher.Dispatch(async () =>
            {

                if (e.DeviceName == "AXICPPR")

                {
                    try
                    {
                        if (ServiceBLEManager.Instance.IsConnected)
                        {
                            // After a 100 ms pause, StandByMode is sent first and then, 200 ms
                            // later, the current settings, so the unit is idle before it receives
                            // the new configuration.
                            await Task.Delay(100);
                            var cmd = new CPRDeviceCommand()
                            {
                                Command = "StandByMode"
                            };
                            var parseResult = new ParserResult()
                            {
                                Result = "CPRDeviceCommand",
                                Data = cmd
                            };
                            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(parseResult));
                            await Task.Delay(200);
                            parseResult = new ParserResult()
                            {

                                Result = "CurrentCPREnvData",
                                Data = CurrentCPREnvData
                            };
                            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(parseResult));
                        }


                        // Scanning on the manikin manager stops for the named device even when the
                        // direct link reports not connected; all errors in this sequence are
                        // swallowed.
                        await BluetoothDeviceServiceManager.Instance.StopScaningAsync();

                    }
                    catch (Exception)
                    {

                    }
                }

            });

        }

        /// <summary>
        /// Pushes CurrentCPREnvData to the control unit, routed like the standby command: the
        /// direct link when connected, else pub/sub to CurrentMicroCode. Being async void, failures
        /// are swallowed in the catch and never reach the caller.
        /// </summary>
        private async void SendCurrentCPRData()
        {
            try
            {
                if (ServiceBLEManager.Instance.IsConnected)
                {
                    var parseResult = new ParserResult()
                    {
                        Result = "CurrentCPREnvData",
                        Data = CurrentCPREnvData
                    };
                    await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(parseResult));
                }
                else
                {
                    var parseResult = new ParserResult()
                    {
                        Result = "CurrentCPREnvData",
                        Data = CurrentCPREnvData
                    };

                    MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parseResult));
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Dispatches a parsed envelope on the main thread; only "CPRDeviceCommand" envelopes are
        /// acted on, and every other Result is just traced.
        /// </summary>
        private void ProcessBLEService(ParserResult restult)
        {

            MainThread.BeginInvokeOnMainThread(async () =>
            {

                Trace.WriteLine(restult.Result ?? "");

                if (restult.Result == "CPRDeviceCommand")
                {
                    var data = restult.Data as CPRDeviceCommand;
                    // Each command is queued again on the page dispatcher, so handlers run after
                    // the current main-thread work, not inline with the read event.
                    this.Dispatcher.Dispatch(async () =>
                    {
                        switch (data.Command)
                        {

                            // WakeUp resets the five-minute standby countdown by stopping and
                            // starting the timer, switches to reservation registration and then
                            // reconnects BLE, in that order.
                            case "WakeUp":
                                sysTimerElpased.Stop();
                                sysTimerElpased.Start();
                                await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration);
                                await ReconnectBLE();
                                break;
                            // Self-training needs both an active reservation and
                            // CanEvalOrTraining; either missing shows a toast and returns before
                            // any state changes.
                            case "GoSelfTrainingMode":
                                this.Dispatcher.Dispatch(async () =>
                                {
                                    if (IsReservationEvalMode)
                                    {
                                        if (CanEvalOrTraining)
                                        {
                                            await SetCheckCPROperationMode(CPROperationState.SelfTranining);
                                        }
                                        else
                                        {
                                            SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.");
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.");
                                        return;
                                    }
                                    // The busy indicator covers the whole switch and is hidden
                                    // only after the device commands finish.
                                    busyindicator.IsVisible = true;
                                    StopEvalTimer();
                                    // If a recording is live, the idle watchdog is stopped first
                                    // so it cannot also try to stop the recording, then the
                                    // recording is stopped and the record flags and icon are
                                    // reset.
                                    if (_isvideorecorderenable)
                                    {

                                        timerTimElpased.Stop();
                                        if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
                                        {
                                            var result = await cameraView.StopRecordingAsync();
                                            Trace.WriteLine("StopRecordingAsync =" + result.ToString() + "......");

                                        }
                                        _isplayed = true;
                                        _isvideorecorderenable = false;
                                        recordStatus.Source = "stoprecord_64.png";
                                    }

                                    // Every panel is reset here, unlike the idle watchdog which
                                    // resets only one.
                                    foreach (CPREvalPanel item in CPREvalltems)
                                    {
                                        item.InitView();
                                    }

                                    // Same dummy, Training, status sequence as the idle watchdog,
                                    // but with a 500 ms second pause.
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
                            // Restarting an evaluation has the same reservation and permission
                            // checks as self-training, then resets all panels before commanding
                            // the manikins.
                            case "RestartCPREval":
                                this.Dispatcher.Dispatch(async () =>
                                {
                                    if (IsReservationEvalMode)
                                    {
                                        if (CanEvalOrTraining)
                                        {
                                            await SetCheckCPROperationMode(CPROperationState.Evaulation);
                                        }
                                        else
                                        {
                                            SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.");
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.");
                                        return;
                                    }
                                    busyindicator.IsVisible = true;
                                    foreach (CPREvalPanel item in CPREvalltems)
                                    {
                                        item.InitView();
                                    }


                                    if (BluetoothDeviceServiceManager.Instance.IsConnected)
                                    {
                                        await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                                        await Task.Delay(500);
                                        foreach (CPREvalPanel item in CPREvalltems)
                                        {
                                            // The mode command depends on the manikin model:
                                            // "P400" gets "Realtime", "L330" gets "Eval",
                                            // addressed by device id; any other version gets no
                                            // mode command but still receives the status inquiry.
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

                            // Ignored when no reservation entity is loaded; otherwise the video
                            // stage is marked done, video mode is left and notified, and the page
                            // enters self-training.
                            case "VideoEducationComplete":
                                if (CurrentPELTAVIACuratorReservationDataEntity == null)
                                {
                                    return;
                                }
                                _videoEducationModeComplete = true;
                                IsVideoEducationMode = false;
                                this.OnPropertyChanged(nameof(IsVideoEducationMode));
                                // The extra true argument is passed only on this path out of video
                                // education.
                                await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);
                                SetSeflTrainingMode();

                                break;

                            // Ignored when no reservation is loaded or the parameter is empty.
                            case "SetVideoEducationIndex":

                                if (CurrentPELTAVIACuratorReservationDataEntity == null || string.IsNullOrEmpty(data.CommandParam))
                                {
                                    return;
                                }
                                try
                                {
                                    // A parameter of "2" sets the play index to 2 before
                                    // SetVideoIndex runs; a non-numeric value throws, is
                                    // swallowed, and leaves the index unchanged.
                                    int index = int.Parse(data.CommandParam);
                                    _videoplayIndex = index;
                                    SetVideoIndex();
                                }
                                catch (Exception)
                                {

                                }
                                break;

                            default:
                                break;
                        }
                    });
                }
            });



        }
        /// <summary>
        /// Decodes an incoming BLE packet as text with the platform default encoding and parses it
        /// as a JSON envelope.
        /// </summary>
        private void ServiceBLEManager_DeviceRead(object sender, ServiceBLEEventArgs e)
        {
            try
            {
                Trace.WriteLine(Encoding.Default.GetString(e.Data) ?? "");
                var parseResult = JObject.Parse(Encoding.Default.GetString(e.Data));
                var result = new ParserResult();
                var rest = parseResult["Result"];
                // A packet without a "Result" key makes this line throw; the catch below traces it
                // and the packet is dropped.
                result.Result = parseResult["Result"].ToObject<string>();
                // Only command envelopes get a typed Data object; for every other Result, Data
                // stays null and ProcessBLEService ignores it.
                if (rest.ToObject<string>() == "CPRDeviceCommand") {
                    var datast = parseResult["Data"];
                    result.Data = datast.ToObject<CPRDeviceCommand>();          
                }
                ProcessBLEService(result);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{ex.Message} - {ex.InnerException?.Message} {ex.StackTrace?.ToString()}");

            }

        }

        public bool CanUpdate { get; set; }
        /// <summary>
        /// Mirrors the update service's CanUpdate flag and announces the new version string in a
        /// toast only when an update is available; the property is notified either way.
        /// </summary>
        private void Instance_CanUpdateArrived(object sender, EventArgs e)
        {
            if (UpdateServiceManager.Instance.CanUpdate)
            {
                this.CanUpdate = true;
                SystemMessageHelper.ToastMessage("새로운 업데이트 버전: " + UpdateServiceManager.Instance.VersionString + "이 준비되었습니다. 업데이트 버튼을 클릭하면 업데이트가 진행됩니다.");
            }
            else
            {
                this.CanUpdate = false;
            }
            this.OnPropertyChanged(nameof(CanUpdate));
        }

        public string CameraInfo { get; set; }
        public string CameraRecordInfo { get; set; }
        /// <summary>
        /// Picks a camera and microphone once the camera view has enumerated devices, then starts
        /// the preview; nothing happens when no camera is found.
        /// </summary>
        private async void CameraView_CamerasLoaded(object? sender, EventArgs e)
        {
            Trace.WriteLine($"camera {cameraView.NumCamerasDetected} is found");
            if (cameraView.NumCamerasDetected > 0)
            {
                // Waits one second after the load event before choosing devices.
                await Task.Delay(1000);

                // A camera is chosen only when at least one microphone exists, so with no
                // microphone the camera is left unassigned here.
                if (cameraView.NumMicrophonesDetected > 0)
                {
                    // With exactly one camera it is used whatever its name.
                    if (cameraView.NumCamerasDetected == 1)
                    {
                        cameraView.Camera = cameraView.Cameras.First();
                        CameraInfo = cameraView.Camera.Name;
                        foreach (var item in cameraView.Camera.AvailableResolutions)
                        {
                            Trace.WriteLine($"x={item.Width}, y ={item.Height}");
                        }
                    }
                    else
                    {
                        // With several cameras, each name is shown in a toast and only the two
                        // listed names are accepted; if both are present, the later one in the
                        // list wins.
                        foreach (var camera in cameraView.Cameras)
                        {
                            Trace.WriteLine("cameraView = " + camera.ToString());
                            SystemMessageHelper.ToastMessage("cameraView = " + camera.Name.ToString());
                            switch (camera.Name)
                            {
                                case "Front Camera":
                                    cameraView.Camera = camera;
                                    CameraInfo = camera.Name;
                                    foreach (var item in camera.AvailableResolutions)
                                    {
                                        Trace.WriteLine($"x={item.Width}, y ={item.Height}");
                                    }
                                    break;
                                case "Intel(R) RealSense(TM) Camera SR300 RGB":
                                    cameraView.Camera = camera;
                                    CameraInfo = camera.Name;
                                    foreach (var item in camera.AvailableResolutions)
                                    {
                                        Trace.WriteLine($"x={item.Width}, y ={item.Height}");
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                if (cameraView.NumMicrophonesDetected > 0)
                {
                    cameraView.Microphone = cameraView.Microphones.First();
                }



                // The preview is started on the main thread; success sets the record info to
                // "Preview", failure replaces the camera info with a "camera unavailable" message,
                // and both properties are notified.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var result = await cameraView.StartCameraAsync();
                    if (result == CameraResult.Success)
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

        private void TalmeRixProPage_Loaded(object? sender, EventArgs e)
        {

            this.Dispatcher.Dispatch(() =>
            {

            });

        }

        /// <summary>
        /// After any popup closes, the page waits 100 ms and then reloads its contents.
        /// </summary>
        private void Instance_Popped(object? sender, RGPopup.Maui.Events.PopupNavigationEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(100);
                await LoadContents();
            });
        }

        #endregion

        #region cpr_eval

        #region GUI

        public int ElapsedTimeSecond { get; set; }
        public int ElapsedTimeMiliSecond { get; set; }
        public int ElapsedTimeMinute { get; set; }

        public ObservableCollection<CPRData> CPRDataList { get; set; }
        public bool HasCPRAttError { get; set; }
        public bool HasCPRIntervalError { get; set; }

        public List<Brush> CustomBrushes { get; set; }

        public int PointerValueCoount { get; set; }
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

        public bool IsEvalComplete { get; set; }
        /// <summary>
        /// Resets the live CPR gauges for a new evaluation: indicator colors to white, the up and
        /// down bars to height 100 in green, error flags off, the pointer to 0, and the data list
        /// cleared.
        /// </summary>
        private void InitCPREval()
        {
            IsEvalComplete = false;
            OnPropertyChanged(nameof(IsEvalComplete));

            PointerValue = PointerValueCoount = 0;
            OnPropertyChanged(nameof(PointerValue));

            RelaxColor = Colors.White;
            DepthUnderflowColor = Colors.White;
            DepthOverflowColor = Colors.White;
            PostureErrorColor = Colors.White;
            IntervalErrorColor = Colors.White;

            OnPropertyChanged(nameof(RelaxColor));
            OnPropertyChanged(nameof(DepthUnderflowColor));
            OnPropertyChanged(nameof(DepthOverflowColor));
            OnPropertyChanged(nameof(PostureErrorColor));
            OnPropertyChanged(nameof(IntervalErrorColor));

            CPRStatusUpHeight = CPRStatusDownHeight = 100;

            CPRStatusDownColor = CPRStatusUpColor = Colors.Green;
            HasCPRAttError = false;
            HasCPRIntervalError = false;

            OnPropertyChanged(nameof(CPRStatusUpHeight));
            OnPropertyChanged(nameof(CPRStatusDownHeight));
            OnPropertyChanged(nameof(CPRStatusDownColor));
            OnPropertyChanged(nameof(CPRStatusUpColor));
            OnPropertyChanged(nameof(HasCPRAttError));
            OnPropertyChanged(nameof(HasCPRIntervalError));

            // The brush list is created on first use; each call then appends a blue brush to it.
            if (CustomBrushes == null)
            {
                CustomBrushes = new List<Brush>();
            }
            CustomBrushes.Add(new SolidColorBrush(Colors.Blue));
            OnPropertyChanged(nameof(CustomBrushes));

            // CPRDataList must already be assigned before this runs, or Clear throws.
            CPRDataList.Clear();
        }

        public ObservableCollection<CPREvalPanel> CPREvalltems { get; set; }



        #endregion

        /// <summary>
        /// Linear search of the panels by Guid; returns the first match, or null when none matches.
        /// </summary>
        private CPREvalPanel GetSelectedCPREvalPanel(string guid)
        {
            foreach (CPREvalPanel item in CPREvalltems)
            {
                if (item.Guid == guid)
                {
                    return item;
                }

            }
            return null;
        }

        /// <summary>
        /// Handlers raised by the Bluetooth manager can arrive off the UI thread, so the packet is
        /// marshalled to the main thread before panels are touched.
        /// </summary>
        private async void Instance_DeviceRead(object? sender, DeviceEventArgs e)
        {
            try
            {

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Manikin packets go to the panel router.
                    devicePage_OnReceivedCPREvalData(e);
                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The panel of the lost device is removed (as the Quavilor page does).
        /// </summary>
        private void Instance_DeviceConnectionLost(object? sender, DeviceEventArgs e)
        {
            // The event parameter is expected to be the plugin's device object; its Id is matched
            // against each panel's device.
            var device = e.Param as Plugin.BLE.Abstractions.Contracts.IDevice;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var poberemoveitem = CPREvalltems.FirstOrDefault(x => x.Device.Id == device.Id);
                // When no panel matches, FirstOrDefault yields null and Remove returns false
                // without changing the collection.
                this.CPREvalltems.Remove(poberemoveitem);
            });
        }
        #endregion

        private void Instance_DeviceScanTimeout(object? sender, DeviceEventArgs e)
        {

        }

    }
}
