/*
 * Connects CPR training devices to a kiosk page over Bluetooth LE and Bluetooth serial, shows one
 * panel per device in CPREvalltems, and switches the page and devices between self-training,
 * evaluation and standby. Device events from the manager singletons are moved onto the UI thread,
 * where they add, remove or update panels. When a serial device reports an ended evaluation, a
 * record is built for each panel, saved, and announced through cloud messages and queue entries. A
 * second BLE link carries JSON commands that wake, switch or restart the kiosk. Two dispatcher
 * timers, the mode switches and the read handlers share _isvideorecorderenable,
 * _statuscommandrequest and CurrentCPREnvData.
 */
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents.BasicComponents;
using TalmeRix.AXIUI.PELTAVIAPopups;
using Camera.MAUI;
using CommunityToolkit.Maui.Core;
using DeviceService;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using DravaRen.Data;
using DravaRen.Helpers;
using Newtonsoft.Json.Linq;
using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.CloudServices.Blobs;
using VelleRio.CloudService.Azure.CloudServices.QueueStorage;
using VelleRio.CloudService.Azure.TableDataEntity;
using VelleRio.CloudService.Azure.TableDataEntity.Helpers;
using VelleRio.CloudService.Azure.TableDataEntity.Models;
using RGPopup.Maui.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace TalmeRix
{
    public partial class TalmeRixKioskModePage : ContentPage
    {
        /// <summary>
        /// These opacities start at 1, which is fully opaque. Their setters raise no change
        /// notification, so a bound view keeps the value it first read unless OnPropertyChanged is
        /// raised for the name.
        /// </summary>
        public double SelfTrainingModeOpacity { get; set; } = 1;
        public double EvalModeOpacity { get; set; } = 1;
        /// <summary>
        /// In reservation mode the local mode switch happens only at the end, after the command is
        /// sent remotely. Otherwise it happens first. When CanEvalOrTraining is false, the method
        /// returns before the busy indicator is shown.
        /// </summary>
        private void SetSeflTrainingMode()
        {
            // Dispatch queues the work on the UI thread and returns at once. Callers cannot await
            // the mode change, and every step below runs after the caller has already returned.
            this.Dispatcher.Dispatch(async () =>
           {
               if (this.IsReservationEvalMode)
               {
                   if (CanEvalOrTraining == false)
                   {
                       SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long);
                       return;
                   }
               }
               else
               {
                   // Outside reservation mode the local operation mode is switched before any
                   // panel is reset or any device command is sent.
                   await this.SetCheckCPROperationMode(CPROperationState.SelfTranining);
               }
             
               busyindicator.IsVisible = true;
               // StopEvalTimer runs on every switch to self-training, whether or not a recording
               // is active.
               StopEvalTimer();

               // This runs only once: the flag is cleared below, so later calls skip the recording
               // stop. Stopping timerTimElpased also prevents the one-minute fallback from firing.
               if (_isvideorecorderenable)
               {
                   // Stopping the one-shot idle timer here means its tick cannot later announce
                   // the switch and reset a panel a second time.
                   timerTimElpased.Stop();
               
                   // The stop is attempted only when a camera is detected and selected. The
                   // playback and icon state still change without one.
                   if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
                   {
                       // The result of StopRecordingAsync is only written to the trace. A failed
                       // stop still clears the recorder flag and swaps the icon below.
                       CameraResult r = await cameraView.StopRecordingAsync();
                       Trace.WriteLine("StopRecordingAsync =" + r.ToString() + "......");
                   }
                   // These three updates run even when no camera was found. After this block the
                   // page treats the recording as finished either way, and the flag keeps the
                   // block from running again.
                   _isplayed = true;
                   _isvideorecorderenable = false;
                   recordStatus.Source = "stoprecord_64.png";
               }

               // Every panel is reset through InitView, serial panels included, although the
               // commands below go only through the BLE manager.
               foreach (var item in this.CPREvalltems)
               {
                   item.InitView();
               }

               // When the BLE manager is not connected, no device command is sent. Only the panel
               // views and the local mode change.
               if (BluetoothDeviceServiceManager.Instance.IsConnected)
               {
                   // The 500 ms gaps space the dummy, training and status commands apart.
                   await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                   await Task.Delay(500);
                   // A null target is passed for both the training command and the status inquiry.
                   // SetEvalMode instead names each device by id for its control command.
                   await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training", null);
                   await Task.Delay(500);
                   // The flag is set before the inquiry is sent, so it is already true when a
                   // reply arrives.
                   _statuscommandrequest = true;
                   await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
               }
               // The indicator is hidden after the status inquiry has been sent, not after any
               // reply arrives.
               busyindicator.IsVisible = false;

               // CanEvalOrTraining is read again at this point, after the awaits above. If it
               // changed in the meantime, the remote notice and the final mode change are skipped.
               if (this.IsReservationEvalMode && CanEvalOrTraining)
               {

                   // The same JSON goes over BLE when the service device is connected. Otherwise
                   // it goes through Web PubSub to the current micro code.
                   if (ServiceBLEManager.Instance.IsConnected)
                   {
                       // The command name is wrapped in a ParserResult whose Result is
                       // "CPRDeviceCommand". ServiceBLEManager_DeviceRead looks for that same tag
                       // when JSON comes back in.
                       var chcmd = new CPRDeviceCommand() { Command = "CPRSelfTrainingMode" };
                       var presult = new ParserResult() { Result = "CPRDeviceCommand", Data = chcmd, };
                       await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(presult));
                   }
                   else
                   {
                       var chcmd = new CPRDeviceCommand() { Command = "CPRSelfTrainingMode" };
                       var presult = new ParserResult() { Result = "CPRDeviceCommand", Data = chcmd, };
                       // SendTo is called without await. The mode change below goes ahead without
                       // waiting for delivery to the micro code group.
                       CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(presult));
                   }
                   // In reservation mode this is the only place the local mode becomes
                   // self-training, and it runs after the remote side has been told.
                   await this.SetCheckCPROperationMode(CPROperationState.SelfTranining);
               }

               return;
           });
        }
        /// <summary>
        /// Switches the kiosk and its BLE devices to evaluation. In reservation mode the remote
        /// side is told first and the local mode is set after it. Unlike SetSeflTrainingMode, it
        /// neither stops the eval timer nor touches the video recording. It also sends a control
        /// command to each device, chosen by the panel's version, instead of one untargeted
        /// training command.
        /// </summary>
        private void SetEvalMode()
        {
            this.Dispatcher.Dispatch(async () =>
            {
                // When CanEvalOrTraining is false, this returns before the busy indicator is
                // shown, so no indicator is left visible.
                if (this.IsReservationEvalMode)
                {
                    if (CanEvalOrTraining)
                    {
                        if (ServiceBLEManager.Instance.IsConnected)
                        {
                            // The command text "EvaulationMode" is sent exactly as written, so the
                            // receiving side has to match this spelling.
                            var chcmd = new CPRDeviceCommand() { Command = "EvaulationMode" };
                            var presult = new ParserResult() { Result = "CPRDeviceCommand", Data = chcmd, };
                            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(presult));

                        }
                        else
                        {
                            var chcmd = new CPRDeviceCommand() { Command = "EvaulationMode" };
                            var presult = new ParserResult() { Result = "CPRDeviceCommand", Data = chcmd, };
                            CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(presult));
                        }
                        // The local operation mode changes only after the command has been handed
                        // to the BLE link or to Web PubSub.
                        await this.SetCheckCPROperationMode(CPROperationState.Evaulation);
                    }
                    else
                    {
                        SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long);
                        return;
                    }
                }
                else
                {
                    // Outside reservation mode the mode changes at once, with no remote notice.
                    await this.SetCheckCPROperationMode(CPROperationState.Evaulation);
                }
                // The indicator goes up only after the mode change, so a slow mode change shows no
                // indicator.
                busyindicator.IsVisible = true;
                foreach (var item in this.CPREvalltems)
                {
                    item.InitView();
                }

                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    // The dummy command goes first and the pause follows it, matching the order
                    // used in every other command sequence here.
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                    await Task.Delay(500);

                    foreach (var item in this.CPREvalltems)
                    {
                        // Only P400 (Realtime) and L330 (Eval) get a control command. Other
                        // versions still receive the status inquiry.
                        switch (item.Version)
                        {
                            case "P400":
                                {
                                    // Each control command names the panel's BLE device id, so in
                                    // a mixed set every device gets the mode for its own version.
                                    // For example, a P400 panel and an L330 panel receive Realtime
                                    // and Eval respectively.
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", item.Device.Id.ToString());
                                }
                                break;
                            case "L330":
                                {
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", item.Device.Id.ToString());
                                }
                                break;
                        }

                    }
                    // A final pause separates the last control command from the status inquiry.
                    await Task.Delay(500);
                    // The flag is set before the inquiry goes out, as in the self-training
                    // sequence.
                    _statuscommandrequest = true;
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
                }


                // The extra second keeps the busy indicator up after the last command.
                await Task.Delay(1000);
                // The indicator is hidden on every path that gets this far, whether or not the BLE
                // manager was connected.
                busyindicator.IsVisible = false;
                return;
            });
        }
    
        /// <summary>
        /// Starts true and is set to true again before each status inquiry sent through the BLE
        /// manager. The serial startup inquiry does not touch it.
        /// </summary>
        private bool _statuscommandrequest = true;
        /// <summary>
        /// This instance is replaced in the constructor with the page defaults. Its limits are
        /// copied into new serial panels, the whole object is sent to the service device, and its
        /// CycleCount is rewritten when an evaluation ends.
        /// </summary>
        public CPREnvData CurrentCPREnvData { get; set; } = new CPREnvData();

        /// <summary>
        /// Heights and colours for the up and down status bars start at 100 and green. Nothing here
        /// raises change notifications for them.
        /// </summary>
        public int CPRStatusUpHeight { get; set; } = 100;
        public int CPRStatusDownHeight { get; set; } = 100;
        public Color CPRStatusUpColor { get; set; } = Colors.Green;
        public Color CPRStatusDownColor { get; set; } = Colors.Green;

        /// <summary>
        /// Every error indicator colour starts white.
        /// </summary>
        public Color RelaxColor { get; set; } = Colors.White;
        public Color DepthUnderflowColor { get; set; } = Colors.White;
        public Color DepthOverflowColor { get; set; } = Colors.White;
        public Color PostureErrorColor { get; set; } = Colors.White;
        public Color IntervalErrorColor { get; set; } = Colors.White;

      
        /// <summary>
        /// The reservation countdown is held as two two-digit strings, each starting at "00".
        /// </summary>
        public string ReservationMininute { get; set; } = "00";
        public string ReservationSecond { get; set; } = "00";
        /// <summary>
        /// Both links start with the same value, which carries the micro code as a query parameter.
        /// </summary>
        public string AddUSerUrl { get; set; } = "http://www.cpr-kiosk.example/iam?microcode=10001000";
        public string WebAppLinkUrl { get; set; } = "http://www.cpr-kiosk.example/iam?microcode=10001000";

        public string ShareUrl { get; set; } = "http://www.cpr-kiosk.example";
      
        /// <summary>
        /// A public field rather than a property, so bindings cannot observe it and callers can
        /// replace the list directly.
        /// </summary>
        public List<CPREvalRecord> _cprEvalRecordList = new List<CPREvalRecord>();

        public bool IsEnableMainView { get; set; } = true;

        /// <summary>
        /// This starts true, so the first switch to self-training stops the recording.
        /// </summary>
        private bool _isvideorecorderenable = true;
        /// <summary>
        /// Taken in UTC when the page instance is created.
        /// </summary>
        private DateTime _currentEvalVideoRecordDate = DateTime.UtcNow;

        /// <summary>
        /// The video list starts with a single file name.
        /// </summary>
        private List<string> _videolist = new List<string>()
        {
             "cprcontents_cc.mp4"
        };

        /// <summary>
        /// The connectivity handler in the constructor swaps the internet icon file name. The
        /// Bluetooth icon starts with the disconnected image.
        /// </summary>
        public string MicroQRCode { get; set; } = "https://www.qr-portal.example/default";
        public string InternetConnectionIocon { get; set; } = "internet_connection.png";
        public string BluetoothConnectionIocon { get; set; } = "disconnect_b_50.png";

        private bool _hasAck = true;
        /// <summary>
        /// Starts true, so the page begins in the chest-compression-only setting named by the
        /// property.
        /// </summary>
        public bool IsCCOnlyMode { get; set; } = true;
        /// <summary>
        /// Every total level colour starts green.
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
        /// Subscribes to the BLE and serial manager singletons, sets the environment defaults, runs
        /// InitPage, and builds the two timers. The managers are singletons, so these handlers hang
        /// on shared state. The Loaded and CamerasLoaded handlers are attached after the timers.
        /// </summary>
        public TalmeRixKioskModePage()
        {
            // A failure inside this try skips the setup steps that follow it. The timers and the
            // Loaded handler below sit after the catch, so they are still created.
            try
            {
                this.InitializeComponent();
                // The display is kept awake, which suits a kiosk that waits for users without
                // input.
                DeviceDisplay.KeepScreenOn = true;
                

                // BLE events cover discovery, connect, data read, disconnect, lost connection and
                // scan timeout.
                BluetoothDeviceServiceManager.Instance.DeviceFound += Instance_DeviceFound;
                BluetoothDeviceServiceManager.Instance.DeviceConnected += Instance_DeviceConnected;
                BluetoothDeviceServiceManager.Instance.DeviceRead += Instance_DeviceRead;
                BluetoothDeviceServiceManager.Instance.DeviceDisconnected += Instance_DeviceDisconnected;
                BluetoothDeviceServiceManager.Instance.DeviceConnectionLost += Instance_DeviceConnectionLost;
                BluetoothDeviceServiceManager.Instance.DeviceScanTimeout += Instance_DeviceScanTimeout;
                // The serial manager reports reads, connects and disconnects only. There is no
                // scan or lost-connection event for it here.
                MAUISerialServiceManager.Instance.DeviceRead += Instance_SerialDeviceRead;
                MAUISerialServiceManager.Instance.DeviceConnected += Instance_SerialDeviceConnected;
                MAUISerialServiceManager.Instance.DeviceDisconnected += Instance_SerialDeviceDisconnected;

                // These defaults apply until something replaces CurrentCPREnvData. New serial
                // panels copy them when they connect.
                this.CurrentCPREnvData = new CPREnvData() { CycleCount = 2, CCCount = 30, ARCount = 0, CCStandbyInterval = 5,BLEModeEnable= false }; // default Value
                // The handler is a lambda, so it cannot be detached with -=. OnPropertyChanged is
                // raised by hand because the icon property has no notifying setter.
                Connectivity.ConnectivityChanged += (sender, e) =>
                {
                    // Only full Internet access counts as connected. Every other access level
                    // shows the disconnected icon.
                    if (e.NetworkAccess == NetworkAccess.Internet)
                    {
                        this.InternetConnectionIocon = "internet_connection.png";
                        OnPropertyChanged(nameof(this.InternetConnectionIocon));
                    }
                    else
                    {
                        this.InternetConnectionIocon = "internet_connection_x.png";
                        OnPropertyChanged(nameof(this.InternetConnectionIocon));
                    }
                };
                // InitPage runs after the handlers and the defaults are in place, so anything it
                // triggers already sees the env defaults.
                this.InitPage();
                
            }
            catch (Exception e)
            {
                // The same message text goes to the trace, a toast and an alert. The alert is
                // dispatched because DisplayAlert is awaited, and a constructor cannot await.
                Trace.WriteLine(e.Message + e.InnerException?.Message + " " + e.StackTrace);
                this.Dispatcher.Dispatch(async () =>
                {
                    SystemMessageHelper.ToastMessage(e.Message + e.InnerException?.Message + " " + e.StackTrace, CommunityToolkit.Maui.Core.ToastDuration.Long);
                    await DisplayAlert("", e.Message + e.InnerException?.Message + " " + e.StackTrace, "OK");
                });
            }

            // Self Training ELAPSED time 1minut
            this.timerTimElpased = this.Dispatcher.CreateTimer();
            // This is a one-shot timer. Tick stops it and restores the 60 s interval so it can be
            // restarted.
            this.timerTimElpased.Interval = TimeSpan.FromSeconds(60);
            this.timerTimElpased.IsRepeating = false;
            // The tick stops the timer first, so an overlapping start cannot make it fire again
            // while this work is queued.
            this.timerTimElpased.Tick += async (s, e) =>
            {
                this.timerTimElpased.Stop();
                this.timerTimElpased.Interval = TimeSpan.FromSeconds(60);
                // The work is queued again on the main thread, so the tick handler returns before
                // the announcement starts.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The loop breaks after the first panel not in evaluation state, so the
                    // announcement and mode switch happen at most once per tick.
                    foreach (var item in CPREvalltems)
                    {
                        if (!item.IsEvalStata)
                        {
                            await AXIAPIController.SynthesisToSpeakerAsync("00000000-0000-0000-0000-000000000000", "일분 동안 평가가 진행되지 않아 교육모드로 전환합니다.");
                            // Only the panel found here is reset, while the mode-switch methods
                            // reset every panel.
                            item.InitView();
                            // This path sets self-training with no reservation check and sends
                            // nothing to the remote side.
                            await this.SetCheckCPROperationMode(CPROperationState.SelfTranining);
                        
                            if (BluetoothDeviceServiceManager.Instance.IsConnected)
                            {
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                                await Task.Delay(500);
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training", null);
                                // This second gap is 600 ms, where the other training sequences
                                // use 500 ms.
                                await Task.Delay(600);
                                _statuscommandrequest = true;
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
                            }
                            break;
                        }
                    }
                });
                
            };
            // The standby timer is created here and started at the end of the constructor. The
            // idle timer is not started here.
            this.sysTimerElpased = this.Dispatcher.CreateTimer();
            // This repeats every 3 minutes and forces standby unless already in it. WakeUp
            // restarts the timer so the full 3 minutes count again.
            this.sysTimerElpased.Interval = TimeSpan.FromMinutes(3);
            this.sysTimerElpased.IsRepeating = true;
            this.sysTimerElpased.Tick += async (s, e) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // When the page is already in standby, the tick only runs the collection
                    // below.
                    if (IsStandByMode==false)
                    { 
                        await SetCheckCPROperationMode(CPROperationState.StandBy);
                       
                    }
                    // A full garbage collection runs on every three-minute tick, whatever the
                    // mode.
                    GC.Collect();
                });

            };
            this.sysTimerElpased.Start();
            // Camera setup waits for CamerasLoaded rather than running here, because no camera
            // list exists yet at construction.
            this.Loaded += TalmeRixProPage_Loaded;
            this.cameraView.CamerasLoaded += CameraView_CamerasLoaded;
        }
        /// <summary>
        /// Removes the panel of a disconnected serial device on the main thread. If Param is not a
        /// MAUIBTSerialDevice, device is null and the name lookup throws inside Any. The catch then
        /// shows the exception in an alert.
        /// </summary>
        private void Instance_SerialDeviceDisconnected(object sender, DeviceService.DeviceEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var device = e.Param as MAUIBTSerialDevice;
                    // Panels are matched by name. Only the first match is disposed and then
                    // removed, in that order.
                    var connectedperipheralList = CPREvalltems.Where(s => device.DeviceName == s.Name);
                    // Where is lazy, so the filter runs again for Any and for each call to First.
                    if (connectedperipheralList.Any())
                    {
                        Trace.WriteLine("Instance_SerialDeviceDisconnected = " + connectedperipheralList.First().Name);
                        connectedperipheralList.First().Dispose();
                        CPREvalltems.Remove(connectedperipheralList.First());
                    }
                    // A full collection runs after every disconnect, even when no panel matched.
                    GC.Collect();

                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
                }
            });
        }
        /// <summary>
        /// Creates a panel for a newly connected serial device, fills it with the current env
        /// limits, and then sends the startup commands. The cast sits outside the try, but a null
        /// device only throws when the name lookup runs inside it.
        /// </summary>
        private void Instance_SerialDeviceConnected(object sender, DeviceService.DeviceEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var device = e.Param as MAUIBTSerialDevice;
                try
                {
                    // One upper-case GUID ties the panel to every command parameter below, so a
                    // command can be routed back to this panel.
                    var guid = Guid.NewGuid().ToString().ToUpper();
                    // Panels are matched by device name. A reconnect of a known name adds no
                    // second panel and sends no startup commands.
                    if (CPREvalltems.Where(s => s.Name == device.DeviceName).Any())
                    {
                        return;
                    }

                    Trace.WriteLine("Instance_SerialDeviceConnected = " + device.DeviceName);
                    
                    // The panel's name is the device name, which is also the key that the connect
                    // and disconnect handlers match on.
                    var item = new CPREvalPanel()
                    {
                        CurrentCPRCommKind = CPRCommKind.BluetoothSerial,
                        IsDeviceDisconnected = false,
                        ActiveDeviceUUID = guid,
                        BTSDevice = device,
                        Name = device.DeviceName,
                        Description = "연결됨",
                        Icon = "internet_connection.png",
                        CPREvalPanelContent = new CPRTrainingPanelComponentView(device),
                        Guid = guid,
                        MDXItemCommand = this.MDXContentItemCommand,
                        CurrentCommandParamData = new CommandParamData() { Guid = guid, CommandParam = "Select" },
                        CurrentCommandParamDataReconnect = new CommandParamData() { Guid = guid, CommandParam = "Reconnect" },
                        CurrentCommandParamDataStartEval = new CommandParamData() { Guid = guid, CommandParam = "StartEval" },
                        CurrentLongPressedCommandParamData = new CommandParamData() { Guid = guid, CommandParam = "LongPressed" },
                        CurrentCommandParamDataViewCPRResult = new CommandParamData() { Guid = guid, CommandParam = "ViewCPRResultPanel" },
                    };
                    // Limits are copied once, at connect time. Later changes to CurrentCPREnvData
                    // do not reach panels that already exist.
                    item.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                    item.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                    item.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                    item.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;

                    // The panel is added before InitView and Update, so the device data is applied
                    // to a freshly reset view that is already in the collection.
                    CPREvalltems.Add(item);
                    item.InitView();
                    item.Update(device);

                    // Queued as a separate job so this handler finishes first. The 1 s delay lets
                    // the panel be shown before the commands go out by device name.
                    this.Dispatcher.Dispatch(async () =>
                    {
                        await Task.Delay(1000);
                        // The dummy command carries no target name, while the training command and
                        // the status inquiry name this device.
                        await MAUISerialServiceManager.Instance.RequestCommand("SendDummy", null, null);
                        await Task.Delay(500);
                        await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Training", device.DeviceName);
                        await Task.Delay(500);
                        await MAUISerialServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", device.DeviceName);
                      
                    });
                }
                catch (Exception ex)
                {
                    // The alert goes through Application.Current.MainPage, not this page.
                    await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
                }
            });
        }
        /// <summary>
        /// Handles bytes from a serial device. They are first decoded as text and parsed as a CPR
        /// message. If that yields nothing, they are fed one by one into a binary packet parser.
        /// Status results set the panel's sub-status, CPR data updates its live readings, and an
        /// ended evaluation saves records and uploads them.
        /// </summary>
        private void Instance_SerialDeviceRead(object sender, DeviceService.DeviceEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var device = e.Param as MAUIBTSerialDevice;
                    // Encoding.Default is UTF-8 on .NET 8. If this text parse returns null, the
                    // bytes are parsed below as binary packets.
                    var parsedeventdata = SerialCPRData.ParseSerialCPRData(Encoding.Default.GetString(device.recieveDatameassge));
                    // This may be null, and every use below checks for that.
                    var item = CPREvalltems.Where((s) => s.ActiveDeviceUUID == device.DeviceUUID).FirstOrDefault();
                    if (parsedeventdata != null)
                    {
                        if (parsedeventdata.DataType == DataTypes.StatusResult)
                        {
                            // Precedence: neck loosing, then underflow, then overflow, then
                            // posture. Only the first true flag is shown, and an empty string
                            // means no error.
                            if (item != null)
                                item.SubStatus = parsedeventdata.Neckloosing ? "이완이상" : parsedeventdata.DepthUnderflow ? "미압박" : parsedeventdata.DepthOverflow ? "과압박" : parsedeventdata.PostureError ? "자세이상" : "";
                        }
                        else if (parsedeventdata.DataType == DataTypes.Result)
                        {
                            // Only evaluation results are handled here. Results in any other mode
                            // go to the else branch, which only looks at training evaluation
                            // results.
                            if (parsedeventdata.CurrentTrainingMode == TrainingMode.Eval)
                            {
                                if (parsedeventdata.CPREvalDataKind == CPREvalDataKind.ENDCPR)
                                {
                                    // Worked example: with the default CycleCount of 2, the first
                                    // ENDCPR gives count 0 and sets CycleCount to 3, so every
                                    // later ENDCPR gives count 1. The new CycleCount also changes
                                    // the env data sent to the service device and copied into
                                    // serial panels that connect later.
                                    var count = this.CurrentCPREnvData.CycleCount - 2;
                                    this.CurrentCPREnvData.CycleCount = 3;

                                    // ToList takes a snapshot, so changes to the panel collection
                                    // do not disturb this loop.
                                    foreach (var citem in this.CPREvalltems.ToList())
                                    {
                                        // A panel is recorded only while its maximum is at least
                                        // its current cycle count. For example, a maximum of 2
                                        // with a count of 3 skips that panel.
                                        if (citem.MaxRecordCycleCount >= citem.RecordCycleCount)
                                        {
                                            // The record's time text uses DateTime.Now, which is
                                            // local time. IntervalError adds the panel's stored
                                            // and newest over-2-second counts, and
                                            // StandardCompliance works out to count for these
                                            // values: a count of 1 gives 1/100*100 = 1.
                                            CPREvalRecord toSave = new CPREvalRecord()
                                            {
                                                ApplicationType = "AXICPRPro-Eval",
                                                VersionInfo = citem.Version,
                                                DeviceBattery = citem.DateTimeDescriptionDeviceBattery,
                                                Description = $"일~{citem.RecordCycleCount}CycleDone:{DateTime.Now}",
                                                DateTimeDescription = $"일~{citem.RecordCycleCount}Cycle:{DateTime.Now}",
                                                CycleCount = citem.RecordCycleCount,
                                                CCCount = count,
                                                ARCount = parsedeventdata.ArRunCount,
                                                IntervalError = citem.RecordOverInterval2sCount + citem.RecordOverInterval2sCountNew,
                                                StandardCompliance = (int)((double)count / 100 * 100),
                                                EvalMode = 1,
                                                FileVersion = "1.1"
                                            };

                                            // One dispatched job is queued per panel. Each shows
                                            // its own popups, and their awaits interleave on the
                                            // UI thread.
                                            this.Dispatch(async () =>
                                            {
                                                // The busy indicator is shared, so the first job to
                                                // finish hides it while later panel jobs may still
                                                // be uploading.
                                                this.viewbusyindicator.IsVisible = true;
                                                PopupResultSendMessage result = new PopupResultSendMessage("AIC평가 웹서버로 전송중입니다...");
                                                // The popup is not awaited, so the upload runs while
                                                // it is shown. It is closed after the 1.5 s delay
                                                // below.
                                                _ = this.ShowPopupAsync(result);

                                                // The airportal branch sends a completion message,
                                                // saves, waits, queries and queues. The other branch
                                                // saves and queues using toSave directly.
                                                if (CurrentCPREnvData.AXIICAirportalFunctionEnable == true)
                                                {
                                                    // The has-ack message goes out only while
                                                    // _evalcomplete_hasackcount is 0. Both branches then
                                                    // set it to the panel count. Each dispatched job
                                                    // sets it before its first await, so with two panels
                                                    // the first takes this branch and the second takes
                                                    // the no-ack branch.
                                                    if (device.HasHasAck == true && this._evalcomplete_hasackcount == 0)
                                                    {
                                                        // The message is built with the current panel count
                                                        // and the curator condition, so it reflects how many
                                                        // panels exist when this job runs, not when the loop
                                                        // ran.
                                                        var hackCommand = CPREvalRecord.GetEvalCompletionMessageWithHasAck(citem, this.CPREvalltems.Count, this.PELTAVIACuratorCondition, toSave, count, this.CurrentPELTAVIACuratorReservationDataEntity);
                                                        _evalcomplete_hasackcount = this.CPREvalltems.Count;
                                                        // Each job connects Web PubSub with the app package
                                                        // id, passing the message, and then joins the group
                                                        // for the current micro code.
                                                        await CloudServices.MicroPlatformPubSub.Instance.ConnectWebPubSub(this.CurrentAppPackagePackage.AXICPUUID, hackCommand);
                                                        await CloudServices.MicroPlatformPubSub.Instance.SubscribeToGroupAsync(BluetoothDeviceServiceManager.Instance.CurrentMicroCode);

                                                    }
                                                    else
                                                    {
                                                        var hackCommand = CPREvalRecord.GetEvalCompletionMessageWithNoHasAck(citem, this.CPREvalltems.Count, this.PELTAVIACuratorCondition, toSave, count, this.CurrentPELTAVIACuratorReservationDataEntity);
                                                        _evalcomplete_hasackcount = this.CPREvalltems.Count;
                                                        await CloudServices.MicroPlatformPubSub.Instance.ConnectWebPubSub(this.CurrentAppPackagePackage.AXICPUUID, hackCommand);
                                                        await CloudServices.MicroPlatformPubSub.Instance.SubscribeToGroupAsync(BluetoothDeviceServiceManager.Instance.CurrentMicroCode);
                                                    }


                                                    await AsyncDBHelper.Instance.SaveCPREvalRecord(toSave);

                                                    await Task.Delay(1000);

                                                    // The "%" is a prefix wildcard on the device name.
                                                    // The first row returned supplies the RowKey that is
                                                    // queued, not necessarily toSave itself. The 1 s
                                                    // wait above comes before this query.
                                                    var pfielist = await AsyncDBHelper.Instance.QueryCPREvalRecord(device.DeviceName + "%");
                                                    // When the query returns no rows, nothing is queued
                                                    // and no reservation count changes, but the popups
                                                    // still run.
                                                    if (pfielist.Any())
                                                    {
                                                        var newone = pfielist.First();
                                                        if (this.CurrentPELTAVIACuratorReservationDataEntity != null)
                                                        {
                                                            // The count rises once per panel job, so two panels
                                                            // finishing together add two to TrainingCount.
                                                            this.CurrentPELTAVIACuratorReservationDataEntity.TrainingCount++;
                                                            await AzureTableStorageHelper.Instance.UpdateReservationTableData(this.CurrentPELTAVIACuratorReservationDataEntity.PartitionKey, this.CurrentPELTAVIACuratorReservationDataEntity.RowKey, this.CurrentPELTAVIACuratorReservationDataEntity);
                                                            // The target group name joins the department code
                                                            // and the user id. For example, department "D1" and
                                                            // user "u" give "D1-CPRITService_u".
                                                            await CloudServices.MicroPlatformPubSub.Instance.SendMessageToMicroPlatform(
                                                                    CurrentPELTAVIACuratorReservationDataEntity.AXICPUUID,
                                                                    CurrentPELTAVIACuratorReservationDataEntity.DepartmentCode + "-" + "CPRITService_" + AsyncDBHelper.Instance.DravaRenBizUserInfo.UserID,
                                                                        new CPRDeviceCommand() { Command = "RefreshReservation" }
                                                                    );
                                                            var queuedataentity = new ReservationTrainingQueueMessage()
                                                            {
                                                                PartitionKey = CurrentPELTAVIACuratorReservationDataEntity.PartitionKey,
                                                                RowKey = CurrentPELTAVIACuratorReservationDataEntity.RowKey,
                                                                RowKeyCPREvalRecord = newone.RowKey,
                                                            };
                                                            // The queue entry links the reservation row to the
                                                            // row key of the record returned by the query.
                                                            await AzureQueueServices.AddMessageToQueue(QueueName.reservationtrainingqueue, JSONDataController.GetJSONStringFromData(queuedataentity));
                                                        }
                                                        else
                                                        {
                                                            // Only this branch queues a record without a
                                                            // reservation. The non-airportal branch below queues
                                                            // nothing when there is no reservation.
                                                            await AzureQueueServices.AddMessageToQueue(QueueName.newcprrecordscallqueue, JSONDataController.GetJSONStringFromData(newone));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Here the record is saved without the wait and the
                                                    // query, and its own RowKey goes into the queue
                                                    // entry.
                                                    await AsyncDBHelper.Instance.SaveCPREvalRecord(toSave);
                                                    if (this.CurrentPELTAVIACuratorReservationDataEntity != null)
                                                    {
                                                        this.CurrentPELTAVIACuratorReservationDataEntity.TrainingCount++;
                                                        await AzureTableStorageHelper.Instance.UpdateReservationTableData(this.CurrentPELTAVIACuratorReservationDataEntity.PartitionKey, this.CurrentPELTAVIACuratorReservationDataEntity.RowKey, this.CurrentPELTAVIACuratorReservationDataEntity);

                                                        await CloudServices.MicroPlatformPubSub.Instance.SendMessageToMicroPlatform(
                                                                CurrentPELTAVIACuratorReservationDataEntity.AXICPUUID,
                                                                CurrentPELTAVIACuratorReservationDataEntity.DepartmentCode + "-" + "CPRITService_" + AsyncDBHelper.Instance.DravaRenBizUserInfo.UserID,
                                                                new CPRDeviceCommand() { Command = "RefreshReservation" }
                                                                );
                                                        var queuedataentity = new ReservationTrainingQueueMessage()
                                                        {
                                                            PartitionKey = CurrentPELTAVIACuratorReservationDataEntity.PartitionKey,
                                                            RowKey = CurrentPELTAVIACuratorReservationDataEntity.RowKey,
                                                            RowKeyCPREvalRecord = toSave.RowKey
                                                        };
                                                        await AzureQueueServices.AddMessageToQueue(QueueName.reservationtrainingqueue, JSONDataController.GetJSONStringFromData(queuedataentity));
                                                    }

                                                }
                                                // The second popup opens on top of the first, and
                                                // both stay up for the 1.5 s delay.
                                                PopupResultSendMessage result1 = new PopupResultSendMessage("평가 종료후 업로드했습니다.");
                                                _ = this.ShowPopupAsync(result1);
                                                await Task.Delay(1500);
                                                this.viewbusyindicator.IsVisible = false;
                                                // The closes are not awaited, so the job ends while
                                                // the popups are still closing.
                                                _ = this.ClosePopupAsync(result);
                                                _ = this.ClosePopupAsync(result1);
                                            });
                                        }
                                    }
                                    // Outside reservation mode, an ended evaluation switches the
                                    // kiosk back to self-training. In reservation mode it stays
                                    // put until a remote command arrives.
                                    if (this.IsReservationEvalMode == false)
                                    {
                                        this.SetSeflTrainingMode();
                                    }
                                }
                            }
                            else
                            {
                                // In training mode only a training evaluation result triggers
                                // anything. Other training data is ignored in this branch.
                                if (parsedeventdata.DataTypeTrainingData == DataTypeTrainingData.TrainingEvalResult)
                                {
                                    this.Dispatch(() =>
                                    {
                                        if (device.HasHasAck == true)
                                        {
                                            // The control message asks for self-training and goes
                                            // to the ack code held by the device that sent this
                                            // data.
                                            CPROperationControlMessageCommand controlMessage = new CPROperationControlMessageCommand() { CPROperationState = CPROperationState.SelfTranining };

                                            foreach (var deviceitem in CPREvalltems)
                                            {
                                                if (deviceitem.IsEvalStata == true)
                                                {

                                                    // This send is not awaited, and it is addressed by
                                                    // the upper-cased BLE device id of the panel.
                                                    CloudServices.MicroPlatformPubSub.Instance.SendAckMessageToMicroPlatform(
                                                        device.HasHasAckCode,
                                                        deviceitem.Device.Id.ToString().ToUpper(),
                                                        new CPRDeviceCommand() { Command = "CPROperationControlMessageCommand", Data = controlMessage });
                                                }
                                                // The break ends the loop after the first panel, so
                                                // only the first panel in the list is checked for
                                                // evaluation state.
                                                break;
                                            }
                                        }
                                    });
                                } 
                            }
                        }
                        else if (parsedeventdata.DataType == DataTypes.CPRData)
                        {
                            if (item != null)
                            {
                                item.CurrentCPRComfirmEvalData = parsedeventdata.CurrentCPRComfirmEvalData;
                                item.RecordOverInterval2sCountNew = parsedeventdata.IntervalOver2sCount;
                                item.OnPropertyChanged(nameof(item.IntervalOver2sCount));
                            }
                            // The same CPR data is also copied to the first serial panel whose
                            // device UUID matches the sender's.
                            item = CPREvalltems.Where((s) => s.BTSDevice != null && s.BTSDevice.DeviceUUID == device.DeviceUUID).FirstOrDefault();
                            if (item != null)
                            {
                                item.CurrentCPRComfirmEvalData = parsedeventdata.CurrentCPRComfirmEvalData;
                                item.RecordOverInterval2sCountNew = parsedeventdata.IntervalOver2sCount;
                                item.OnPropertyChanged(nameof(item.IntervalOver2sCount));
                            }

                        }
                    }
                    else
                    {
                        // Both buffers are local to this event. Bytes left after the last
                        // recognised packet are not carried over to the next read.
                        DelegateCommData delegateCommData = new DelegateCommData();
                        StringBuilder sb = new StringBuilder();
                        foreach (byte c in device.recieveDatameassge)
                        {
                            delegateCommData.Add(c);
                            // The hex text logs the packet as two upper-case digits per byte. For
                            // example, byte 10 becomes "0A".
                            sb.Append(c.ToString("X2"));
                            // The buffer is re-parsed after every byte, so a packet is recognised
                            // on the byte that completes it.
                            var hexparsedeventdata = delegateCommData.ParsePacket(delegateCommData.Buffer);
                            if (hexparsedeventdata.DataType != DataTypes.None)
                            {
                                // Packets with an error are still logged and recorded below, but
                                // they do not update the panel.
                                if (hexparsedeventdata.Error == Errors.OK)
                                {
                                 
                                    if (item != null)
                                    { 
                                        switch (hexparsedeventdata.DataType)
                                        {
                                            case DataTypes.StatusResult:
                                                {
                                                    item.SubStatus = hexparsedeventdata.Neckloosing ? "이완이상" : hexparsedeventdata.DepthUnderflow ? "미압박" : hexparsedeventdata.DepthOverflow ? "과압박" : hexparsedeventdata.PostureError ? "자세이상" : "";
                                                }
                                                break;
                                            case DataTypes.CPRData:
                                                {
                                                    if (hexparsedeventdata.CurrentCPRComfirmEvalData != null)
                                                    {
                                                        item.CurrentCPRComfirmEvalData = hexparsedeventdata.CurrentCPRComfirmEvalData;
                                                        item.RecordOverInterval2sCountNew = hexparsedeventdata.IntervalOver2sCount;
                                                        item.OnPropertyChanged(nameof(item.IntervalOver2sCount));
                                                    }
                                                }
                                                break;
                                            default:

                                                break;
                                        }
                                    }
                                }
                                // The error and data type are logged as the numeric error code
                                // followed by the type name.
                                Trace.WriteLine(((int)hexparsedeventdata.Error).ToString() + hexparsedeventdata.DataType.ToString());
                                // Every recognised packet is recorded, including those with an
                                // error, using the hex text gathered since the last reset.
                                EvalEntryReceiveData.Instance.AddRecieveData(sb.ToString(), (int)hexparsedeventdata.Error, (int)hexparsedeventdata.DataType);
                                // Both buffers are reset once a packet is recognised, so the next
                                // packet starts from empty.
                                delegateCommData.Clear();
                                sb = new StringBuilder();
                            }

                            // This check runs once per byte. While an L330 reports IsWorkng, both
                            // buffers are emptied after each byte and parsing starts over from the
                            // next byte.
                            switch (item?.BTSDevice?.Version)
                            {
                                case "L330":
                                    {
                                        if (item != null)
                                        {
                                            if (item.BTSDevice.IsWorkng == true)
                                            {
                                                // Only a change notification is raised for the
                                                // battery text. Its value comes from the panel
                                                // itself.
                                                item.OnPropertyChanged(nameof(item.DateTimeDescriptionDeviceBattery));
                                                sb.Clear();
                                                delegateCommData.Clear();
                                            }
                                        }
                                    }
                                    break;
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Exceptions here are only traced, so a bad packet shows nothing to the user.
                    Trace.WriteLine($"{ex.Message} - {ex.InnerException?.Message} {ex.StackTrace?.ToString()}");
                }
            });
        }
        /// <summary>
        /// Reacts to a connection on the service BLE link, on the UI thread through Dispatch. Only
        /// the device named in the check gets the startup messages.
        /// </summary>
        private void ServiceBLEManager_DeviceConnected(object sender, DeviceService.DeviceEventArgs e)
        {
            this.Dispatcher.Dispatch(async () =>
            {
                // Only the device named "AXICPPR" gets standby and env data. Scanning stops
                // whether or not the send succeeded, and exceptions here are dropped.
                if (e.DeviceName == "AXICPPR")
                {
                    try
                    {
                        if (ServiceBLEManager.Instance.IsConnected)
                        {
                            // Standby is sent first, then the env data, with 100 ms and 200 ms
                            // gaps.
                            await Task.Delay(100);
                            var chcmd = new CPRDeviceCommand() { Command = "StandByMode" };
                            var presult = new ParserResult() { Result = "CPRDeviceCommand", Data = chcmd, };
                            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(presult));

                            await Task.Delay(200);
                            // The whole CurrentCPREnvData object is sent, so a CycleCount already
                            // rewritten by an ended evaluation goes out as it now stands.
                            presult = new ParserResult() { Result = "CurrentCPREnvData", Data = CurrentCPREnvData, };
                            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(presult));
                        }
                        // Scanning is stopped on the device manager, not on the service link that
                        // just connected.
                        await BluetoothDeviceServiceManager.Instance.StopScaningAsync();
                    }
                    catch(Exception ex)
                    {

                    }
                }
                return;
            });

        }
        /// <summary>
        /// Routes a parsed service-link message to its handler. The work passes through
        /// BeginInvokeOnMainThread and then Dispatcher.Dispatch, so each command runs in a later
        /// UI-thread pass than the read. Results other than device commands are only traced, and
        /// unknown command names fall through the switch and do nothing.
        /// </summary>
        private void ProcessBLEService(ParserResult restult)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                Trace.WriteLine(restult.Result ?? "");

                if (restult.Result == "CPRDeviceCommand")
                {

                    // Data is only a CPRDeviceCommand when Result is "CPRDeviceCommand", which
                    // this branch checks first.
                    var data = restult.Data as CPRDeviceCommand;
                    this.Dispatcher.Dispatch(async () =>
                    {
                        switch (data.Command)
                        {
                            case "WakeUp":
                                // Stop then Start restarts the standby countdown from zero.
                                sysTimerElpased.Stop();
                                sysTimerElpased.Start();
                                // WakeUp puts the kiosk into reservation registration mode after
                                // restarting the standby countdown.
                                await this.SetCheckCPROperationMode(CPROperationState.ReservationRegisteration);
                                break;
                            case "GoSelfTrainingMode":
                                // This mirrors the first part of SetSeflTrainingMode but does not
                                // forward the mode to the remote side, so keep the two in step.
                                this.Dispatcher.Dispatch(async () =>
                                {
                                    if (this.IsReservationEvalMode)
                                    {
                                        if (CanEvalOrTraining == false)
                                        {
                                            SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        await this.SetCheckCPROperationMode(CPROperationState.SelfTranining);
                                    }
                                    busyindicator.IsVisible = true;
                                    StopEvalTimer();

                                    if (_isvideorecorderenable)
                                    {
                                        timerTimElpased.Stop();
                                       
                                        if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
                                        {
                                            CameraResult r = await cameraView.StopRecordingAsync();
                                            Trace.WriteLine("StopRecordingAsync =" + r.ToString() + "......");
                                        }
                                        _isplayed = true;
                                        _isvideorecorderenable = false;
                                        recordStatus.Source = "stoprecord_64.png";
                                    }

                                    foreach (var item in this.CPREvalltems)
                                    {
                                        item.InitView();
                                    }

                                    if (BluetoothDeviceServiceManager.Instance.IsConnected)
                                    {
                                        await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                                        await Task.Delay(500);
                                        await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training", null);
                                        await Task.Delay(500);
                                        _statuscommandrequest = true;
                                        await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
                                    }
                                    busyindicator.IsVisible = false;
                                    return;
                                });
                               
                                break;
                            case "RestartCPREval":
                                // Same device sequence as SetEvalMode, without changing the
                                // operation mode or the remote side.
                                this.Dispatcher.Dispatch(async () =>
                                {
                                    busyindicator.IsVisible = true;
                                    foreach (var item in this.CPREvalltems)
                                    {
                                        item.InitView();
                                    }

                                    if (BluetoothDeviceServiceManager.Instance.IsConnected)
                                    {
                                        await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                                        await Task.Delay(500);

                                        foreach (var item in this.CPREvalltems)
                                        {
                                            switch (item.Version)
                                            {
                                                case "P400":
                                                    {
                                                        await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", item.Device.Id.ToString());
                                                    }
                                                    break;
                                                case "L330":
                                                    {
                                                        await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", item.Device.Id.ToString());
                                                    }
                                                    break;
                                            }

                                        }
                                        await Task.Delay(500);
                                        _statuscommandrequest = true;
                                        await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
                                    }
                                    busyindicator.IsVisible = false;
                                    return;
                                });
                                break;
                            // A reservation must be loaded, or the command is ignored.
                            case "VideoEducationComplete":
                                if (CurrentPELTAVIACuratorReservationDataEntity != null)
                                {
                                    // The flag makes this run once, and only while a reservation
                                    // is loaded.
                                    if (this._videoEducationModeComplete == false)
                                    {
                                        this._videoEducationModeComplete = true;
                                        this.IsVideoEducationMode = false;
                                        OnPropertyChanged(nameof(this.IsVideoEducationMode));
                                        // The mode is set here with a second argument of true.
                                        // SetSeflTrainingMode then runs its own sequence, which
                                        // outside reservation mode sets self-training a second
                                        // time.
                                        await this.SetCheckCPROperationMode(CPROperationState.SelfTranining,true);
                                        this.SetSeflTrainingMode();
                                    }
                                }
                                break;
                            case "SetVideoEducationIndex":
                                if (CurrentPELTAVIACuratorReservationDataEntity != null)
                                {
                                    if (string.IsNullOrEmpty(data.CommandParam) == false)
                                    {
                                        try
                                        {
                                            // A non-numeric parameter throws here and is dropped
                                            // by the empty catch. No range check is done before
                                            // SetVideoIndex.
                                            var index = int.Parse(data.CommandParam);
                                            // SetVideoIndex takes no argument, so the index
                                            // reaches it through _videoplayIndex, which has to be
                                            // set first.
                                            this._videoplayIndex = index;
                                            this.SetVideoIndex();
                                        }
                                        catch(Exception ex)
                                        {

                                        }
                                    }
                                }
                                break;
                        }
                    }); 
                }
            });
        }
        /// <summary>
        /// Decodes a service-link packet as text and parses it as JSON with Newtonsoft. The
        /// "Result" string and, for device commands, the "Data" object go into a ParserResult. Text
        /// that is not valid JSON throws and is only traced. The handler runs on the thread that
        /// raised the event, and ProcessBLEService moves the work onto the UI thread.
        /// </summary>
        private void ServiceBLEManager_DeviceRead(object sender, ServiceBLEEventArgs e)
        {
            try
            {
                Trace.WriteLine(Encoding.Default.GetString(e.Data) ?? "");
                var a = JObject.Parse(Encoding.Default.GetString(e.Data));
                ParserResult parserResult = new ParserResult();

                // The JSON must have a "Result" key. Without one, result is null and the exception
                // is only logged.
                var result = a["Result"];
                parserResult.Result = result.ToObject<string>();
                // Data is read only for device commands, so other results reach ProcessBLEService
                // with null Data.
                if (result.ToObject<string>() == "CPRDeviceCommand")
                {
                    var data = a["Data"];
                    // Data is converted straight to CPRDeviceCommand, so its JSON fields have to
                    // match that type's property names.
                    parserResult.Data = data.ToObject<CPRDeviceCommand>();
                }
                this.ProcessBLEService(parserResult);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{ex.Message} - {ex.InnerException?.Message} {ex.StackTrace?.ToString()}");
            }
        }
        /// <summary>
        /// Starts false, and its setter raises no change notification.
        /// </summary>
        public bool CanUpdate { get; set; } = false;
    }
}
