/*
 * Drives the kiosk page's CPR session controls: printing, switching connected manikins into
 * training or evaluation, reconnecting, opening video education, and scoring a finished
 * evaluation. The command handlers share one pattern. Each resets every CPREvalltems panel view
 * and sets the page's CPR operation mode. It then sends a dummy command, a mode command and a
 * status inquiry to whichever serial or Bluetooth manager reports a connection. Commands for the
 * main screen are wrapped as a CPRDeviceCommand inside a ParserResult and serialized to JSON. They
 * are sent over ServiceBLEManager when it is connected, otherwise through MicroPlatformPubSub to
 * the current micro code. Each CPREvalPanel owns a CPRDataParaser whose cycle and run limits
 * survive InitView, and CalacCPREvalResult reads its events to fill CycleResultList and write
 * overall levels back onto that parser.
 */
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.TableDataEntity.Specific;
using TalmeRix.Views;
using CommunityToolkit.Maui.Core;
using DeviceService;
using Microsoft.Maui.Controls;
using DravaRen.Data;
using DravaRen.Helpers;
using VelleRio.CloudService.Azure.CloudServices;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TalmeRix
{
    public partial class TalmeRixKioskPublicModePage : ContentPage
    {
        /// <summary>
        /// Lazily created shared page instance; the factory runs at most once, on first access to
        /// Value, under Lazy's default thread-safe mode.
        /// </summary>
        private static readonly Lazy<TalmeRixKioskPublicModePage> instanceHolder = new(() => new TalmeRixKioskPublicModePage());
        /// <summary>
        /// Paths under the per-user local application data folder; Path.Combine only builds the
        /// strings and creates no directory.
        /// </summary>
        private static string WorkSpace = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "contents");
        private static string WorkSpaceLC = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "listcontents");

        /// <summary>
        /// Hides the result view, shows a printing overlay with a countdown from 5, then prints. As
        /// async void, no caller awaits it, so the countdown and print finish after it returns and
        /// exceptions from Print reach no caller.
        /// </summary>
        private async void printcommand()
        {
            IsCPREvalResultShow = false;
            OnPropertyChanged("IsCPREvalResultShow");

            IsPrinting = true;
            OnPropertyChanged("IsPrinting");

            CaptureReadyTime = 5;
            OnPropertyChanged("CaptureReadyTime");

            // Short pause so the UI can apply the three property changes before the countdown
            // starts.
            await Task.Delay(100);

            // Countdown runs on a thread-pool task; each pass waits 1 s and decrements, so
            // starting at 5 it loops five times, takes about 5 s and ends at 0.
            await Task.Run(async () =>
            {
                while (CaptureReadyTime > 0)
                {
                    await Task.Delay(1000);
                    int lastvalue = CaptureReadyTime;
                    CaptureReadyTime = lastvalue - 1;
                    // Change notifications are marshalled to the UI dispatcher because this loop
                    // runs off the main thread.
                    Dispatcher.Dispatch(() =>
                    {
                        OnPropertyChanged("CaptureReadyTime");
                    });
                }
            });

            // The overlay is cleared and another 100 ms pause passes before Print runs.
            IsPrinting = false;
            OnPropertyChanged("IsPrinting");


            await Task.Delay(100);
            await Print();
        }


        /// <summary>
        /// Switches every panel and connected device into self-training. It stops the evaluation
        /// timer first, and if recording is active it stops the elapsed-time timer, marks playback
        /// as done and swaps the record icon to the stopped image.
        /// </summary>
        private async void traincommand()
        {
            busyindicator.IsVisible = true;
            StopEvalTimer();

            if (_isvideorecorderenable == true)
            {
                timerTimElpased.Stop();
                _isplayed = true;
                _isvideorecorderenable = false;

                recordStatus.Source = "stoprecord_64.png";
            }


            // InitView on each panel replaces its parser and clears its views, so earlier
            // evaluation data is dropped here.
            foreach (var item in CPREvalltems)
            {
                item.InitView();
            }

            // The page enters self-training mode before any device command is sent.
            await SetCheckCPROperationMode(CPROperationState.SelfTranining);
            if (MAUISerialServiceManager.Instance.IsConnected == true)
            {
                // A dummy command and a 500 ms wait come before the per-panel commands, the same
                // order used in evalcommand.
                await MAUISerialServiceManager.Instance.RequestCommand("SendDummy", null, null);

                await Task.Delay(500);

                foreach (var item in CPREvalltems)
                {
                    // Every branch sends the same Training command; only evalcommand sends
                    // different commands per version.
                    switch (item.Version)
                    {
                        case "P400":
                            await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Training", item.Name);
                            break;
                        case "L330":
                            await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Training", item.Name);
                            break;
                        default:
                            await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Training", item.Name);
                            break;
                    }
                    // Each panel gets a 100 ms gap before its status inquiry, addressed by
                    // item.Name on the serial link.
                    await Task.Delay(100);
                    await MAUISerialServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", item.Name);
                }
            }

            if (BluetoothDeviceServiceManager.Instance.IsConnected == true)
            {
                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);

                await Task.Delay(500);

                // The Bluetooth path sends one Training command with no target, unlike the
                // per-panel serial loop.
                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");

                await Task.Delay(500);

                // The flag is set just before the status inquiry, as in evalcommand.
                _statuscommandrequest = true;
                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
            }

            busyindicator.IsVisible = false;


            // The main screen is told about self-training only when IsReservationEvalMode and
            // CanEvalOrTraining are both true, and the page mode is set again after the send.
            if (IsReservationEvalMode == true && CanEvalOrTraining == true)
            {
                // ServiceBLEManager is used when connected; otherwise the same JSON goes through
                // pub/sub to BluetoothDeviceServiceManager's CurrentMicroCode.
                if (ServiceBLEManager.Instance.IsConnected)
                {
                    var command = new CPRDeviceCommand { Command = "CPRSelfTrainingMode" };

                    var res = new DeviceService.ParserResult()
                    {
                        Result = "CPRDeviceCommand",
                        Data = command
                    };
                    await ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(res));
                }
                else
                {
                    var command = new CPRDeviceCommand { Command = "CPRSelfTrainingMode" };

                    var res = new DeviceService.ParserResult()
                    {
                        Result = "CPRDeviceCommand",
                        Data = command
                    };

                    MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(res));
                }

                await SetCheckCPROperationMode(CPROperationState.SelfTranining);
            }

        }

        /// <summary>
        /// Switches every panel and connected device into evaluation. The busy indicator is shown
        /// at the start and hidden only after the last command plus a 1 s pause.
        /// </summary>
        private async void evalcommand()
        {
            busyindicator.IsVisible = true;
            foreach (var item in CPREvalltems)
            {
                item.InitView();
            }

            await SetCheckCPROperationMode(CPROperationState.Evaulation);

            if (MAUISerialServiceManager.Instance.IsConnected == true)
            {
                await MAUISerialServiceManager.Instance.RequestCommand("SendDummy", null, null);

                await Task.Delay(500);


                foreach (var item in CPREvalltems)
                {
                    // The serial command depends on item.Version: P400 gets Realtime, L330 gets
                    // Eval, and any other version gets Realtime.
                    switch (item.Version)
                    {
                        case "P400":
                            await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", item.Name);
                            break;
                        case "L330":
                            await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Eval", item.Name);
                            break;
                        default:
                            await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", item.Name);
                            break;
                    }
                    await Task.Delay(100);
                    await MAUISerialServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", item.Name);
                }
            }

            if (BluetoothDeviceServiceManager.Instance.IsConnected == true)
            {
                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);

                await Task.Delay(500);


                // Bluetooth targets each panel by its Device Id string and reads item.Device for
                // that. Versions other than P400 and L330 get no command here, while the status
                // inquiry below is sent once, untargeted.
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

            await Task.Delay(1000);


            busyindicator.IsVisible = false;

        }

        /// <summary>
        /// Resets every panel view and calls InitCPREval. It then sends ControlCommand with no
        /// arguments if Bluetooth is connected; the operation mode is left unchanged.
        /// </summary>
        private async void RestartConnect()
        {
            foreach (var item in CPREvalltems)
            {
                item.InitView();
            }

            InitCPREval();

            if (BluetoothDeviceServiceManager.Instance.IsConnected == true)
            {
                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand");
            }
        }

        /// <summary>
        /// Restarts video at index 0 and enters video education mode in both branches. The toast
        /// appears only when the command goes through pub/sub.
        /// </summary>
        private async void videoeducationcommand()
        {
            _videoplayIndex = 0;
            SetVideoIndex();

            if (ServiceBLEManager.Instance.IsConnected)
            {
                await SetCheckCPROperationMode(CPROperationState.VideoEducation);

                var command = new CPRDeviceCommand { Command = "OpenVideoEducation" };

                var res = new DeviceService.ParserResult()
                {
                    Result = "CPRDeviceCommand",
                    Data = command
                };
                await ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(res));
            }
            else
            {
                await SetCheckCPROperationMode(CPROperationState.VideoEducation);

                var command = new CPRDeviceCommand { Command = "OpenVideoEducation" };

                var res = new DeviceService.ParserResult()
                {
                    Result = "CPRDeviceCommand",
                    Data = command
                };

                MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(res));

                SystemMessageHelper.ToastMessage("메인화면에서 비디오가 플레이됩니다.", ToastDuration.Long, 18d);
            }
        }

        /// <summary>
        /// Plain pair of a name and a height value.
        /// </summary>
        public class CPRData
        {
            public string Name { get; set; }
            public double Height { get; set; }
        }
        /// <summary>
        /// Bindable wrapper around a BLE IDevice with display fields.
        /// </summary>
        public class BTDevice : INotifyPropertyChanged
        {
            public IDevice Device { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Icon { get; set; }
            public int Rssi { get; set; }
            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// Raises change events only for Name, Description and Icon; Rssi and Device changes
            /// are not announced.
            /// </summary>
            public void Update()
            {
                OnPropertyChanged("Name");
                OnPropertyChanged("Description");
                OnPropertyChanged("Icon");
            }
        }

        public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
        {

            /// <summary>
            /// Each CPREvalPanel holds one manikin's state: device link, user details, views and
            /// its own CPRDataParaser. This field backs CurrentCPREvalParamters, which stores any
            /// value, null included, without checks.
            /// </summary>
            CPREvalParamters _parameters = null;

            public CPREvalParamters CurrentCPREvalParamters { 
                get 
                {
                    return _parameters;
                }            
                set 
                {
                    _parameters = value;
                }
            }

            public bool IsSelfTrainingMode { get; set; } = false;

            public CPRCommKind CurrentCPRCommKind {get; set;}

            public CPREnvData CurrentCPREnvData { get; set; } = null;

            public double Height { get; set; } = -1;
            public string EvalUserName { get; set; } = "Public";

            public Microsoft.Maui.Graphics.Color SelectedColor { get; set; } = Colors.White;

            public bool IsEvalStata { get; set; } = true;

            public bool IsDeviceDisconnected { get; set; } = true;

            private const string axicprdatacontainer = "axicprdatacontainer";


            /// <summary>
            /// InitView replaces this parser rather than resetting it; outside code reads it
            /// through CurrentCPRDataParaser.
            /// </summary>
            CPRDataParaser _CPRDataParaser = new CPRDataParaser();


            public int CurrentCycle { get; set; } = 1;
            public int CurrentCurrentRunCount { get; set; } = 1;

            /// <summary>
            /// Public field stamped with the UTC time when the panel is created; neither InitView
            /// nor Start refreshes it.
            /// </summary>
            public DateTime _starttime = DateTime.UtcNow;

            /// <summary>
            /// Builds the chat and timeline chart views but not CPREvalPanelContent. That must be
            /// assigned before either device Update overload runs, because both dereference it
            /// without a null check.
            /// </summary>
            public CPREvalPanel()
            {
                ChatPELTAVIAViewPanelContent = new Views.ChatPELTAVIAViewPanel();
                CPREvalTimelineChartContent = new Views.CPREvalTimelineChartViewPanel();
                _CPRDataParaser = new CPRDataParaser();
            }


            /// <summary>
            /// Drops references to the chat view, training content and data entity, then forces a
            /// full collection; the parser and timeline chart stay referenced.
            /// </summary>
            public void Dispose()
            {
                ChatPELTAVIAViewPanelContent = null;
                CPREvalPanelContent = null;
                CurrentAICPRDataItemEntity = null;
                GC.Collect();
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// Marks the device disconnected and notifies bindings, whatever string is passed.
            /// </summary>
            public void DisconnecStates(string state)
            {
                IsDeviceDisconnected = true;
                OnPropertyChanged("IsDeviceDisconnected");
            }
            /// <summary>
            /// Refreshes bindings for the display properties without changing any state; unlike the
            /// device overloads it also raises CurrentCPREnvData.
            /// </summary>
            public void Update()
            {
                OnPropertyChanged("IsDeviceDisconnected");
                OnPropertyChanged("Name");
                OnPropertyChanged("Description");
                OnPropertyChanged("Icon");
                OnPropertyChanged("EvalUserName");
                OnPropertyChanged("EvalUserContact");
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("SelectedColor");
                OnPropertyChanged("CurrentCPREnvData");
            }

            /// <summary>
            /// A null device marks the panel disconnected, any other value connected; the device is
            /// also handed to the content view before the change events fire.
            /// </summary>
            public void Update(IDevice device)
            {
                Device = device;
                CPREvalPanelContent.Device = Device;
                if (Device != null)
                {
                    IsDeviceDisconnected = false;
                }
                else
                {
                    IsDeviceDisconnected = true;
                }
                OnPropertyChanged("IsDeviceDisconnected");
                OnPropertyChanged("Name");
                OnPropertyChanged("Description");
                OnPropertyChanged("Icon");
                OnPropertyChanged("EvalUserName");
                OnPropertyChanged("EvalUserContact");
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("SelectedColor");
            }

            /// <summary>
            /// Stores the serial device and takes the disconnected flag from it. The content view
            /// receives the current Device value, and CurrentCPREnvData is not raised.
            /// </summary>
            public void Update(MAUIBTSerialDevice device)
            {
                BTSDevice = device;
                CPREvalPanelContent.Device = Device;
                if (BTSDevice != null)
                {
                    IsDeviceDisconnected = false;
                }
                else
                {
                    IsDeviceDisconnected = true;
                }
                OnPropertyChanged("IsDeviceDisconnected");
                OnPropertyChanged("Name");
                OnPropertyChanged("Description");
                OnPropertyChanged("Icon");
                OnPropertyChanged("EvalUserName");
                OnPropertyChanged("EvalUserContact");
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("SelectedColor");

            }

            public string EvalUserContact { get; set; }
            public string EvalUserGuid { get; set; }
            public string EvalUserKey { get; set; }
            public string EvalUserID { get; set; }
            public string EvalUserAge { get; set; }
            public string EvalUserGender { get; set; }

            public bool IsEvalCompleted
            {
                get;
                set;
            }

            public bool IsSelected { get; set; }

            public string MicroCode { get; set; }

            public IDevice Device { get; set; }

            public MAUIBTSerialDevice BTSDevice { get; set; }

            public string BTSerialDeviceIndex { get; set; }

            public string ActiveDeviceUUID { get; set;  }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Icon { get; set; }
            public string Guid { get; set; }

            public System.Windows.Input.ICommand MDXItemCommand { get; set; }
            public CommandParamData CurrentCommandParamData { get; set; }
            public CommandParamData CurrentCommandParamDataViewCPRResult { get; set; }
            public CommandParamData CurrentCommandParamDataReconnect { get; set; }
            public CommandParamData CurrentCommandParamDataStartEval { get; set; }
            public CommandParamData CurrentLongPressedCommandParamData { get; set; }

            public CPRTrainingPanelComponentView CPREvalPanelContent { get; set; }
            public ChatPELTAVIAViewPanel ChatPELTAVIAViewPanelContent { get; set; }

            public CPREvalTimelineChartViewPanel CPREvalTimelineChartContent { get; set; }

            public DataItem Data { get; set; }
            public DataItem LastData { get; set; }
            

            public TableDataEntity.Specific.AICPRDataItemEntity CurrentAICPRDataItemEntity { get; set; }

            /// <summary>
            /// Read-only access to the parser; InitView swaps in a new instance, so a reference
            /// held from before then no longer sees new data.
            /// </summary>
            public CPRDataParaser CurrentCPRDataParaser
            {
                get
                {
                    return _CPRDataParaser;
                }
            }

            /// <summary>
            /// Rebuilds the parser while keeping its MaxCycleCount, MAXARRunCount and
            /// MAXCCRunCount. For example, limits of 3 cycles, 2 AR runs and 30 compressions carry
            /// over unchanged. With no parser, the defaults are 2 cycles, 30 compressions and 0 AR
            /// runs. Any exception is caught and dropped, and as async void, callers such as the
            /// command loops don't wait for the UI reset.
            /// </summary>
            public async void InitView()
            {
                try
                {
                    int lastCycle = 2;
                    int lastcount = 30;
                    int lastARCount = 0;
                    if (_CPRDataParaser != null)
                    {
                        lastARCount = _CPRDataParaser.MAXARRunCount;
                        lastcount = _CPRDataParaser.MAXCCRunCount;
                        lastCycle = _CPRDataParaser.MaxCycleCount;
                        // The old parser is disposed before its limits are lost with the
                        // reference.
                        _CPRDataParaser.Dispose();
                    }
                    _CPRDataParaser = null;
                    GC.Collect();
                    _CPRDataParaser = new CPRDataParaser();
                    _CPRDataParaser.MaxCycleCount = lastCycle;
                    _CPRDataParaser.MAXARRunCount = lastARCount;
                    _CPRDataParaser.MAXCCRunCount = lastcount;

                    // View resets and counter changes run on the main thread. The run count
                    // restarts at 0, although the property's initial value is 1.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        CPREvalPanelContent?.InitView();
                        CPREvalTimelineChartContent?.Init();
                        OnPropertyChanged("CurrentCPREnvData");
                        CurrentCurrentRunCount = 0;
                        CurrentCycle = 1;
                        OnPropertyChanged("CurrentCycle");
                        OnPropertyChanged("CurrentCurrentRunCount");
                    });
                }
                catch (Exception exp)
                { 
                
                }
            }
            /// <summary>
            /// Resets the views only; the parser and its collected data stay as they are.
            /// </summary>
            public void Start()
            {
                CPREvalPanelContent?.InitView();
                CPREvalTimelineChartContent?.Init();
            }

            /// <summary>
            /// Scores a finished evaluation from the parser's events. The first loop handles
            /// compressions per cycle and fills CycleResultList. The second loop adds respiration
            /// results to those same entries. The totals are then written back onto the parser.
            /// </summary>
            private void CalacCPREvalResult()
            {
                CycleResultList = new List<CycleResult>();
                double totalcompression = 0;

                double loc_rate = 0;
                double loc_time = 0;
                double loc_level = 0;

                double total_ccd_depth = 0;
                double total_ccd_rate_level = 0;
                double total_ccd_depth_level = 0;
                double total_ccd_location_level = 0;
                double total_ccd_relax_level = 0;

                // Cycles and runs are counted from 1, up to and including the parser's limits.
                for (int i = 1; i <= _CPRDataParaser.MaxCycleCount; i++)
                {
                    double loc_CountPerCycle = 0;
                    double loc_SPCycle = 0;
                    double loc_EPCycle = 0;


                    CycleResult cr;

                    for (int j = 1; j <= _CPRDataParaser.MAXCCRunCount; j++)
                    {
                        // A missing event for a cycle and run adds nothing to the sums but still
                        // counts in the divisors, which lowers the averages.
                        CRPEvalCCEventData entity = _CPRDataParaser.GetLastCCDataOnCycleAndRunCount(i, j);

                        if (entity != null)
                        {
                            loc_rate += CPRDataParaser.GetCompressionIntervalLevel(entity.CompressInterval / 100d);
                            loc_time += CPRDataParaser.GetCompressionDepthLevel(entity.CompressDept / 100d);
                            loc_level += CPRDataParaser.GetCompressionRelaxationLevel(entity.RelaxationHeight / 10d);

                            // The posture flag is mapped to 0 or 3 before the location level
                            // lookup.
                            total_ccd_location_level += CPRDataParaser.GetCompressionLocationLevel(entity.IsCompressPostureStatus == false ? 0 : 3);
                            total_ccd_rate_level += CPRDataParaser.GetCompressionIntervalLevel(entity.CompressInterval / 100d);
                            total_ccd_depth_level += CPRDataParaser.GetCompressionDepthLevel(entity.CompressDept / 100d);
                            total_ccd_relax_level += CPRDataParaser.GetCompressionRelaxationLevel(entity.RelaxationHeight / 10d);
                            // total_ccd_depth also sums the location level and is not reset per
                            // cycle, so it feeds only the overall TotalCCLevel.
                            total_ccd_depth += CPRDataParaser.GetCompressionLocationLevel(entity.IsCompressPostureStatus == false ? 0 : 3);


                            // The cycle span runs from the first run's timestamp to the last
                            // run's. If either event is missing, that side stays 0. For example,
                            // run 1 at 1000 and run 30 at 2800 give 1800.
                            if (j == 1)
                            {
                                loc_SPCycle = entity.EventTimestamp;
                            }
                            if (j == _CPRDataParaser.MAXCCRunCount)
                            {
                                loc_EPCycle = entity.EventTimestamp;
                            }
                        }
                    }

                    loc_CountPerCycle = loc_EPCycle - loc_SPCycle;
                    totalcompression += loc_CountPerCycle;


                    var cyclelevel = CPRDataParaser.GetTotalCompressionLevel((loc_CountPerCycle / 100));

                    cr = new CycleResult();
                    cr.Cycle = i;
                    // Per-cycle averages divide by MAXCCRunCount; depth levels summing 24 over 30
                    // runs give 0.8. Because this is double division, a limit of 0 yields NaN or
                    // infinity rather than an exception.
                    cr.LocationLevel = total_ccd_location_level / _CPRDataParaser.MAXCCRunCount;
                    cr.DepthLevel = total_ccd_depth_level / _CPRDataParaser.MAXCCRunCount;
                    cr.RelaxLevel = total_ccd_relax_level / _CPRDataParaser.MAXCCRunCount;
                    cr.IntervalLevel = total_ccd_rate_level / _CPRDataParaser.MAXCCRunCount;
                    CycleResultList.Add(cr);
                    // Only the per-cycle sums reset here; the loc_ sums keep running for the
                    // overall score.
                    total_ccd_rate_level = 0;
                    total_ccd_depth_level = 0;
                    total_ccd_relax_level = 0;
                    total_ccd_location_level = 0;

                }


                // Overall averages span every cycle and run slot: 2 cycles of 30 runs divide each
                // sum by 60. TotalCCLevel then averages the four results and multiplies by 100.
                loc_rate /= _CPRDataParaser.MAXCCRunCount * _CPRDataParaser.MaxCycleCount;
                loc_time /= _CPRDataParaser.MAXCCRunCount * _CPRDataParaser.MaxCycleCount;
                loc_level /= _CPRDataParaser.MAXCCRunCount * _CPRDataParaser.MaxCycleCount;
                total_ccd_depth /= _CPRDataParaser.MAXCCRunCount * _CPRDataParaser.MaxCycleCount;
                _CPRDataParaser.TotalCCLevel = (((loc_time) + (loc_level) + (loc_rate) + (total_ccd_depth)) / 4) * 100;


                 double totalBreathCapacityLevel = 0;
                 double totalrespirationtimelevel = 0;
                 double totalrespirationretimelevel = 0;

                 double totalps1timelevel = 0;
                 double totalps2timelevel = 0;

                 double totalrespirationLevel_1 = 0;
                 double totalrespirationLevel_2 = 0;
                 double totalrespirationLevel_3 = 0;

                 double totalBreathCapacityLevelCycle = 0;
                 double totalrespirationtimelevelCycle = 0;
                 double totalrespirationretimelevelCycle = 0;
                 double totalrespiratiohottimelevelCycle = 0;

                 double totalps1timevelCycle = 0;
                 double totalps2timevelCycle = 0;

                 double totalrespirationLevel_3Cycle = 0;


                for (int i = 1; i <= _CPRDataParaser.MaxCycleCount; i++)
                {
                    // At most one AR event record per cycle; a null record leaves that cycle's
                    // respiration sums at 0.
                    CRPEvalAREventData erdata = _CPRDataParaser.GetAREventDataOnCycle(i);

                    if (erdata != null)
                    {
                        // The raw HOT value is summed to give the total hands-off time used by
                        // TotalHOTTime and TotalCCFLevel.
                        totalrespirationLevel_1 += erdata.HOT;

                        // The interval runs from the first item's timestamp to the last; First and
                        // Last throw if erdata.List is empty.
                        totalrespirationLevel_2 += CPRDataParaser.GetRespirationIntervalTimeLevel((erdata.List.Last().EventTimestamp - erdata.List.First().EventTimestamp) / 100d);
                        totalrespirationLevel_3 += CPRDataParaser.GetRespirationHOTLevel((erdata.HOT / 100d));

                        totalps1timelevel += CPRDataParaser.GetRespirationPostureChangeTime1Level((erdata.PostureChangeTime1 / 100d));
                        totalps2timelevel += CPRDataParaser.GetRespirationPostureChangeTime2Level((erdata.PostureChangeTime2 / 100d));

                        totalrespiratiohottimelevelCycle+= CPRDataParaser.GetRespirationIntervalTimeLevel((erdata.List.Last().EventTimestamp - erdata.List.First().EventTimestamp) / 100d);
                        totalrespirationLevel_3Cycle += CPRDataParaser.GetRespirationHOTLevel((erdata.HOT / 100d));

                        totalps1timevelCycle += CPRDataParaser.GetRespirationPostureChangeTime1Level((erdata.PostureChangeTime1 / 100d));
                        totalps2timevelCycle += CPRDataParaser.GetRespirationPostureChangeTime2Level((erdata.PostureChangeTime2 / 100d));

                        foreach (CRPEvalARItemEventData data in erdata.List)
                        {
                            totalBreathCapacityLevel += CPRDataParaser.GetRespirationCapacityLevel(data.BreathingCapacity);
                            totalrespirationtimelevel += CPRDataParaser.GetRespirationInHTimeLevel(data.BreathingInHTime / 100d);
                            totalrespirationretimelevel += CPRDataParaser.GetRespirationExHTimeLevel(data.BreathingExHTime / 100d);

                            totalBreathCapacityLevelCycle += CPRDataParaser.GetRespirationCapacityLevel(data.BreathingCapacity);
                            totalrespirationtimelevelCycle += CPRDataParaser.GetRespirationInHTimeLevel(data.BreathingInHTime / 100d);
                            totalrespirationretimelevelCycle += CPRDataParaser.GetRespirationExHTimeLevel(data.BreathingExHTime / 100d);
                        }
                    }

                    // Index i - 1 matches the first loop, which added one entry per cycle in
                    // order, so MaxCycleCount must not change between the two loops.
                    var res = CycleResultList[i - 1];

                    // Capacity and inhale and exhale levels are averaged over MAXARRunCount. Time,
                    // HOT and posture levels are stored as that cycle's single value. HasAREval is
                    // set even when the record was null, with zeros.
                    res.BreatheCapacityLevel = totalBreathCapacityLevelCycle / _CPRDataParaser.MAXARRunCount;

                    res.RespirationTimeLevel = totalrespiratiohottimelevelCycle;
                    res.HOTLevel = totalrespirationLevel_3Cycle;
                    res.PS1Level = totalps1timevelCycle;
                    res.PS2Level = totalps2timevelCycle;

                    res.RespirationExHTimeLevel = totalrespirationretimelevelCycle / _CPRDataParaser.MAXARRunCount;
                    res.RespirationIhHTimeLevel = totalrespirationtimelevelCycle / _CPRDataParaser.MAXARRunCount;
                    res.HasAREval = true;
                    totalrespiratiohottimelevelCycle = 0;
                    totalrespirationtimelevelCycle = 0;
                    totalBreathCapacityLevelCycle = 0;
                    totalrespirationretimelevelCycle = 0;
                    totalrespirationLevel_3Cycle = 0;
                    totalps1timevelCycle = 0;
                    totalps2timevelCycle = 0;

                }

    
                // Overall breath levels divide by MAXARRunCount times MaxCycleCount; 2 runs over 2
                // cycles divide by 4.
                totalBreathCapacityLevel /= _CPRDataParaser.MAXARRunCount * _CPRDataParaser.MaxCycleCount;
                totalrespirationtimelevel /= _CPRDataParaser.MAXARRunCount * _CPRDataParaser.MaxCycleCount;
                totalrespirationretimelevel /= _CPRDataParaser.MAXARRunCount * _CPRDataParaser.MaxCycleCount;



                _CPRDataParaser.TotalARLevel = (((totalBreathCapacityLevel) + (totalrespirationretimelevel) + (totalrespirationtimelevel)) / 3) * 100;

                // Posture and HOT levels have one value per cycle, so they are divided by the
                // cycle count alone.
                totalps1timelevel /= _CPRDataParaser.MaxCycleCount;
                totalps2timelevel /= _CPRDataParaser.MaxCycleCount;
                totalrespirationLevel_3 /= _CPRDataParaser.MaxCycleCount;

                _CPRDataParaser.TotalHOTLevel = (((totalps1timelevel) + (totalps2timelevel) + (totalrespirationLevel_3)) / 3) * 100;

                // Compression share of compression plus hands-off time: 3600 compression and 400
                // HOT give 3600 / 4000 * 100 = 90. Both zero gives NaN.
                _CPRDataParaser.TotalCCFLevel = (totalcompression / (totalrespirationLevel_1 + totalcompression)) * 100;

                _CPRDataParaser.TotalHOTTime = totalrespirationLevel_1;
                _CPRDataParaser.TotalComressionTime = totalcompression;
                // Overall CPR level averages the compression, respiration and HOT levels;
                // TotalCCFLevel is not part of it.
                _CPRDataParaser.TotalCPRLevel = (_CPRDataParaser.TotalCCLevel + _CPRDataParaser.TotalARLevel + _CPRDataParaser.TotalHOTLevel) / 3;
            }

            /// <summary>
            /// Stays null until CalacCPREvalResult runs, and each call replaces it with a new list.
            /// </summary>
            public List<CycleResult> CycleResultList { get; set; } = null;

        }
     
    }
}
