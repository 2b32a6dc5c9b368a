/*
 * Code-behind for the CPR training page: it takes JSON messages from a BLE server link, turns each
 * into a ParserResult with typed Data, and handles it on the UI thread to switch the training mode
 * and tab or to reset the evaluation display. Bleserverservice_Received parses the bytes,
 * ProcessBLEService acts on the message and then passes it on to
 * _Instance_CRPDataIncomingMessageProtocal. Dispatcher timers drive the rest: every two minutes,
 * during complex practice for a reserved trainee, a popup offers to move on to evaluation and
 * sends a restart command over BLE or pub/sub; every ten minutes the items and status icons are
 * refreshed. The handlers share state through _isServiceBLEConnected, _isEvalStarted, _popup and
 * kindMethodTab. Most bound values are plain auto-properties, so each change is announced with
 * OnPropertyChanged and the property's name.
 */
using Azure.Data.Tables;
using Azure.Messaging.WebPubSub;
using Azure.Messaging.WebPubSub.Clients;
using Camera.MAUI;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using DeviceService;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;
using DravaRen.Data;
using DravaRen.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.TableDataEntity;
using RGPopup.Maui.Services;
using SkiaSharp;
using Syncfusion.Maui.NavigationDrawer;
using Syncfusion.Maui.Core;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using System.Runtime.ConstrainedExecution;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Syncfusion.Maui.TabView;
using System.Net;
using Syncfusion.Maui.Buttons;
using TalmeRix.Helpers;
using TalmeRix.Services;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using Newtonsoft.Json;
using System;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Core;
using Syncfusion.Maui.TabView;
using DravaRen.Helpers;
using VelleRio.CloudService.Azure.TableDataEntity;
using TalmeRix.Services;
namespace TalmeRix;
public partial class TalmeRixMainPage : ContentPage
{
    /// <summary>
    /// Heights and colors of the up and down compression status bars; InitCPREval sets them back to
    /// 100 and green at the start of each evaluation.
    /// </summary>
    public int CPRStatusUpHeight { get; set; } = 100;
    public int CPRStatusDownHeight { get; set; } = 100;
    public Color CPRStatusUpColor { get; set; } = Colors.Green;
    public Color CPRStatusDownColor { get; set; } = Colors.Green;
    /// <summary>
    /// Feedback colors for relaxation, depth, posture and interval errors; white is the idle state
    /// that InitCPREval restores.
    /// </summary>
    public Color RelaxColor { get; set; } = Colors.White;
    public Color DepthUnderflowColor { get; set; } = Colors.White;
    public Color DepthOverflowColor { get; set; } = Colors.White;
    public Color PostureErrorColor { get; set; } = Colors.White;
    public Color IntervalErrorColor { get; set; } = Colors.White;

    public bool IsCCOnlyMode { get; set; } = true;

    public Color TotalCPRLevelColor { get; set; } = Colors.Green;
    public Color TotalCCLevelColor { get; set; } = Colors.Green;
    public Color TotalCCCLevelColor { get; set; } = Colors.Green;
    public Color TotalCCRLevelColor { get; set; } = Colors.Green;
    public Color TotalCCILevelColor { get; set; } = Colors.Green;
    public Color TotalCCPLevelColor { get; set; } = Colors.Green;
    public Color TotalARLevelColor { get; set; } = Colors.Green;
    public Color TotalHOTLevelColor { get; set; } = Colors.Green;
    public Color TotalCCFLevelColor { get; set; } = Colors.Green;



	public string AddUSerUrl { get; set; } =  "http://www.cprtraining.example/iam?microcode=10001000";
    public string WebAppLinkUrl { get; set; } = "http://www.cprtraining.example/iam?microcode=10001000";

    /// <summary>
    /// Replaced as a whole by ProcessBLEService when a CurrentCPREnvData message arrives; the 'as'
    /// cast there makes it null if Data holds another type.
    /// </summary>
    public CPREnvData CurrentCPREnvData { get; set; } = new CPREnvData();

    public bool IsEnableMainView { get; set; } = true;
    public string ReservationMininute { get; set; } = "00";
    public string ReservationSecond { get; set; } = "00";
    public string MicroQRCode { get; set; } = "https://www.portal.example/default";

    /// <summary>
    /// File names of three training videos.
    /// </summary>
    List<string> _videolist = new List<string>
    {
        "cprcontents_ar.mp4",
        "cprcontents_cc.mp4",
        "cprcontents_aed.mp4"
    };

    public TalmeRixMainPage()
    {
        try
        {
        
            // InitializeComponent must run first, so that named elements such as kindMethodTab and
            // navigationDrawer exist before any handler or timer touches them.
            InitializeComponent();
            
            DeviceDisplay.KeepScreenOn = true;

            // The volume service may be absent, and the null check skips the volume step when it
            // is.
            var _Vservice = DependencyService.Get<IVolumeService>();
            if (_Vservice != null)
            {
                _Vservice.SetVolume(1);
            }
            // Unlike the volume service, this one is used without a null check, so a missing
            // service throws here and lands in the outer catch, and none of the later setup runs.
            var bleserverservice = DependencyService.Get<IBLEServerService>();
            bleserverservice.Received += Bleserverservice_Received;
            bleserverservice.DisConnected += Bleserverservice_DisConnected;
            bleserverservice.Connected += Bleserverservice_Connected;
            // Start is called only after the three handlers are attached, so the first connection
            // or message already finds them.
            bleserverservice.Start();

            BluetoothDeviceServiceManager.Instance.DeviceFound += Instance_DeviceFound;
            BluetoothDeviceServiceManager.Instance.DeviceConnected += Instance_DeviceConnected;
            BluetoothDeviceServiceManager.Instance.DeviceRead += Instance_DeviceRead;

            // This subscription has its own try, so a failure here does not abort the rest of the
            // constructor.
            try
            {
                PopupNavigation.Instance.Popped += Instance_Popped;
            }
            catch { }


            // Four segment items in a fixed order, all with the same selected background and text
            // color.
            ControlItemButtons = new List<SfSegmentItem>();
            
            ControlItemButtons.Add(new SfSegmentItem()
            {
                Text = "훈련시작",
                ImageSource= "cpr_data_96.png",
                SelectedSegmentBackground = Color.FromRgba("#BBDEFB"),
                SelectedSegmentTextColor = Colors.Black
            }); ;
            ControlItemButtons.Add(new SfSegmentItem()
            {
                
                Text = "훈련 및 평가진행",
                ImageSource="cpr_logo.png",
                SelectedSegmentBackground = Color.FromRgba("#BBDEFB"),
                SelectedSegmentTextColor = Colors.Black
            });
            
            ControlItemButtons.Add(new SfSegmentItem()
            {
                Text = "평가결과",
                ImageSource= "cprcoach_o_64.png",
                SelectedSegmentBackground = Color.FromRgba("#BBDEFB"),
                SelectedSegmentTextColor = Colors.Black
            });
            ControlItemButtons.Add(new SfSegmentItem()
            {
                Text = "알림",
                ImageSource="news_80.png",
                SelectedSegmentBackground = Color.FromRgba("#BBDEFB"),
                SelectedSegmentTextColor = Colors.Black
            });
            // The update check starts without being awaited, so the constructor goes on at once;
            // its answer comes back through CanUpdateArrived.
            UpdateServiceManager.Instance.ExecuteAsync();
            UpdateServiceManager.Instance.CanUpdateArrived += Instance_CanUpdateArrived;
            InitPage();

            
            // The icon property is a plain auto-property, so each branch raises the change by name
            // or the bound image would not change.
            Connectivity.ConnectivityChanged += (sender, e) =>
            {
                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    InternetConnectionIocon = "internet_connection.png";
                    this.OnPropertyChanged("InternetConnectionIocon");
                }
                else
                {
                    InternetConnectionIocon = "internet_connection_x.png";
                    this.OnPropertyChanged("InternetConnectionIocon");
                }
            };

            // Two-minute repeating timer that offers the move from complex practice to evaluation.
            timerTimElpased = Dispatcher.CreateTimer();
            timerTimElpased.Interval = TimeSpan.FromMinutes(2);
            timerTimElpased.IsRepeating = true;
            timerTimElpased.Tick += async (s, e) =>
            {
                // Whatever thread the tick comes on, the body ends up on the UI thread, which the
                // popup, speech and tab changes need.
                MainThread.BeginInvokeOnMainThread(async () => {

                    Dispatcher.Dispatch(async () =>
                    {
                    try
                    {
                        // Only the DoComplexPraticsInstruction state is handled; in any other
                        // state a tick does nothing.
                        switch (_CurrentCPRInstructionState)
                        {
                            case CPRInstructionState.DoComplexPraticsInstruction:
                                {
                                    if (CurrentPELTAVIACuratorReservationDataEntity != null)
                                    {
                                        if (!_isEvalStarted)
                                        {
                                            // The timer stops before the popup is awaited, so no
                                            // later tick can start a second prompt; it starts
                                            // again only on the paths below.
                                            timerTimElpased.Stop();
                                            // The _popup == null check keeps popups from stacking,
                                            // and while _popup holds the prompt ProcessBLEService
                                            // drops incoming messages.
                                            if (CurrentCPROperationState == CPROperationState.SelfTranining && _popup == null)
                                            {
                                                await TextToSpeech.Default.SpeakAsync("종합실습을 종료하겠습니다. 충분히 휴식을 취해 주시고 한번더 연습을 원하시면 종합실습하기를 누르고, 평가를 원하시면 평가하기를 터치해 주세요.").ConfigureAwait(true);
                                                _popup = new CPREvalMessagePopup(_CurrentCPRInstructionState);
                                                // The popup is sized from the page: a 1280 by 800
                                                // page gives a 896 by 640 popup.
                                                _popup.Size = new Size(this.Width * 0.7, this.Height * 0.8);
                                                var result = await this.ShowPopupAsync(_popup);
                                                
                                                // A result that is not a bool, such as a popup
                                                // closed without a choice, takes neither branch and
                                                // leaves the timer stopped.
                                                if (result is bool)
                                                {
                                                    var is_eval = (bool)result;
                                                    
                                                    // False means practice again: the timer restarts, so
                                                    // the prompt comes back two minutes later.
                                                    if (!is_eval)
                                                    {
                                                        timerTimElpased.Start();
                                                    }
                                                    else
                                                    {
                                                        if (CurrentPELTAVIACuratorReservationDataEntity != null)
                                                        {
                                                            // Evaluation is refused until the video education is
                                                            // marked complete; the toast tells the trainee and
                                                            // the method returns.
                                                            if (!_videoeducationcomplete)
                                                            {
                                                                SystemMessageHelper.ToastMessage("비디오 시청을 마무리해주세요.");
                                                                return;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.");
                                                            return;
                                                        }
                                                        await TextToSpeech.Default.SpeakAsync("여기까지 오시느라 고생 많으셨습니다. 마지막 단계로 CPR 평가입니다.").ConfigureAwait(true);
                                                        // The RestartCPREval command is wrapped in a
                                                        // ParserResult so the receiver can parse it like any
                                                        // other message.
                                                        var cmd = new CPRDeviceCommand() { Command = "RestartCPREval" };
                                                        ParserResult result1 = new ParserResult() { Result = "CPRDeviceCommand", Data = cmd };

                                                        // A live BLE link is used first; otherwise the same
                                                        // JSON goes through the pub/sub service to
                                                        // CuratorShareMicroCode.
                                                        if (_isServiceBLEConnected == true)
                                                        {
                                                            string jsonstring = JSONDataController.GetJSONStringFromData(result1);
                                                            DependencyService.Get<IBLEServerService>().Send(Encoding.Default.GetBytes(jsonstring));
                                                        }
                                                        else
                                                        {
                                                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(result1));
                                                        }
                                                        // Tab 1 is selected only if it is not already
                                                        // selected.
                                                        if (kindMethodTab.SelectedIndex != 1)
                                                        {
                                                            kindMethodTab.SelectedIndex = 1;
                                                        }

                                                        // The operation mode switch is awaited before the
                                                        // timer restarts.
                                                        await SetCheckCPROperationMode(CPROperationState.Evaulation, false);

                                                        timerTimElpased.Start();
                                                    }
                                                }

                                                // Cleared after either choice, so a later tick can
                                                // prompt again and ProcessBLEService stops dropping
                                                // messages.
                                                _popup = null;
                                            }
                                        }
                                    }
                                    break;
                                }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Errors in a tick are traced and logged under MicroCode, and the timer
                        // keeps its current running state.
                        Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                        LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                    }
                    });

                });
                
            };
            timerTimElpased.Start();

            timer = Dispatcher.CreateTimer();
            timer.Interval = TimeSpan.FromSeconds(7);
            timer.Tick +=  async (s, e) =>
            {
            };
            timer.Start();

            // Ten-minute repeating timer that reloads the items and recomputes both status icons.
            updatetimer = Dispatcher.CreateTimer();
            updatetimer.Interval = TimeSpan.FromMinutes(10);
            updatetimer.Tick += async (s, e) =>
            {
                Trace.WriteLine($"_position = {_position}");

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // While IsEnableCPREval is true the whole refresh is skipped: no reload and no
                    // icon change.
                    if (IsEnableCPREval == false)
                    {
                        // Items reload only when neither tab 1 nor tab 2 is selected and the
                        // device is online.
                        if (kindMethodTab.SelectedIndex != 1 && kindMethodTab.SelectedIndex != 2)
                        {
                            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                            {
                                await ExecuteLoadItemsCommand(false);
                            }
                        }

                        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                        {
                            InternetConnectionIocon = "internet_connection.png";
                        }
                        else
                        {
                            InternetConnectionIocon = "internet_connection_x.png";
                        }
                        // The Bluetooth icon follows the device manager's IsConnected, read at
                        // each tick, not the BLE server events.
                        if (BluetoothDeviceServiceManager.Instance.IsConnected)
                        {
                            BluetoothConnectionIocon = "disconnect_b_50.png";
                        }
                        else
                        {
                            BluetoothConnectionIocon = "bluetooth_96.png";

                        }
                        // Both icon names are raised after each refresh, whether or not they
                        // changed.
                        this.OnPropertyChanged("InternetConnectionIocon");

                        this.OnPropertyChanged("BluetoothConnectionIocon");
                    }
                });
            };
            updatetimer.Start();
        }
        catch (Exception ex)
        {
            // A constructor failure is traced at once; the toast and the log are dispatched to the
            // UI thread.
            Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);


            Dispatcher.Dispatch(async () =>
            {
                SystemMessageHelper.ToastMessage(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);

            });
        }

    }

    /// <summary>
    /// BTInternetConnectionIocon follows the BLE server connect events, InternetConnectionIocon
    /// follows connectivity, and BluetoothConnectionIocon is set by the ten-minute refresh.
    /// </summary>
    public string BTInternetConnectionIocon { get; set; } = "disconnect_b_50.png";
    public string InternetConnectionIocon { get; set; } = "internet_connection_x.png";
    public string BluetoothConnectionIocon { get; set; } = "disconnect_b_50.png";

    private bool _hasAck = true;
   

    /// <summary>
    /// The flag and icon change on the UI thread; from here on the two-minute prompt sends its
    /// command over BLE instead of pub/sub.
    /// </summary>
    private async void Bleserverservice_Connected(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(async () =>
        {
            _isServiceBLEConnected=true;
            BTInternetConnectionIocon = "bluetooth_64.png";
            this.OnPropertyChanged("BTInternetConnectionIocon");
            // The speech is the last step, so ConfigureAwait(false) leaves nothing that needs the
            // UI thread after the await.
            await TextToSpeech.Default.SpeakAsync("연결되었습니다. ").ConfigureAwait(false);

        });
    }

    /// <summary>
    /// Mirror of the connect handler: once the flag is false, commands go through pub/sub.
    /// </summary>
    private async void Bleserverservice_DisConnected(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(async () =>
        {
            _isServiceBLEConnected = false;
            BTInternetConnectionIocon = "disconnect_b_50.png";
            this.OnPropertyChanged("BTInternetConnectionIocon");
            await TextToSpeech.Default.SpeakAsync("연결이 끊어졌습니다. ").ConfigureAwait(false);

        });
    }



    public bool IsDetailView { get; set; } = false;
  
    /// <summary>
    /// Runs on the UI thread: acts on the message by its Result name, then passes it on in full
    /// form to the page's message handler.
    /// </summary>
    private void ProcessBLEService(ParserResult restult)
    {
        Dispatcher.Dispatch(async () =>
        {
            // With the navigation drawer open the message is dropped, not queued, and the handler
            // at the end does not get it either.
            var isVIEW = navigationDrawer.IsOpen;
            if (isVIEW == true)
            {
                return;
            }
            // The evaluation prompt is the popup the page keeps in _popup (popups are not pages
            // of the navigation stack).
            var currentPage = _popup;
            if (currentPage is CPREvalMessagePopup)
            {
                return;
            }
            
            // Result names are compared exactly, so a name with other casing falls through to the
            // forwarding step alone.
            if (restult.Result == "CurrentCPREnvData")
            {
                var evalConOltem = restult.Data as CPREnvData;
                CurrentCPREnvData = evalConOltem;
                this.OnPropertyChanged("CurrentCPREnvData");
            }
            else   if (restult.Result == "CPRDeviceCommand")
            {
                var evalConOltem = restult.Data as CPRDeviceCommand;
                
                if(evalConOltem.Command == "RestrtCPREval")
                {

                }
            }
            else if (restult.Result == "CPREvalStart")
            {
                // The mode switch is awaited before _isEvalStarted is set; the flag being true
                // stops the two-minute prompt from appearing.
                await SetCheckCPROperationMode(CPROperationState.SelfTranining);
                
				_isEvalStarted = true;
				if (kindMethodTab.SelectedIndex != 0)
                {

                    kindMethodTab.SelectedIndex = 0;
                }    

           
            }

            else if (restult.Result == "CCReady")
            {
                // The spoken prompt finishes before the display resets and tab 0 is shown; ARReady
                // below does the same but shows tab 1.
                await TextToSpeech.Default.SpeakAsync("좋습니다. 시작하겠습니다.");
                InitCPREval();
                if (kindMethodTab.SelectedIndex != 0)
                {
                    kindMethodTab.SelectedIndex = 0;
                }
            }
            else if (restult.Result == "ARReady")
            {
                await TextToSpeech.Default.SpeakAsync("좋습니다. 시작하겠습니다.");
                InitCPREval();
                if (kindMethodTab.SelectedIndex != 1)
                {
                    kindMethodTab.SelectedIndex = 1;
                }
            }
            else if (restult.Result == "CPRComplete")
            {
                // Clearing the flag lets the two-minute timer prompt again during complex
                // practice.
                _isEvalStarted = false;
                var contentsItem = restult.Data as DravaRen.Data.DataItem;
            }
            else if (restult.Result == "InitModeChanged")
            {
                var evalConOltem = restult.Data as CPREnvData;
            }

            // The branches of the first commit that name what exists nowhere are kept in
            // MainPage.other.cs. Every message also goes on to the page's message handler, which
            // takes the console's commands and events; the console sends the CPR events over this
            // link in their short form, the handler takes them in the full form.
            if (restult.Data is CPRSequenceDataTR tr)
            {
                restult.Data = new CPRSequenceData(tr);
            }
            _Instance_CRPDataIncomingMessageProtocal(this, restult);
        });
    }


    public bool CanUpdate { get; set; }
    /// <summary>
    /// Shows the update toast only when an update is available; CanUpdate is announced in both
    /// cases so a bound update button follows it.
    /// </summary>
    private void Instance_CanUpdateArrived(object sender, EventArgs e)
    {
        if (UpdateServiceManager.Instance.CanUpdate)
        {
            CanUpdate = true;
            SystemMessageHelper.ToastMessage("새로운 업데이트 버전: " + UpdateServiceManager.Instance.VersionString + "이 준비되었습니다. 업데이트 버튼을 클릭하면 업데이트가 진행됩니다.");
        }
        else
        {
            CanUpdate = false;
        }
        OnPropertyChanged("CanUpdate");
    }





    /// <summary>
    /// Elapsed time split into minute, second and millisecond parts, all starting at zero.
    /// </summary>
    public int ElapsedTimeSecond { get; set; } = 0;
    public int ElapsedTimeMiliSecond { get; set; } = 0;

    public int ElapsedTimeMinute { get; set; } = 0;


    public bool HasCPRAttError { get; set; } = false;
    public bool HasCPRIntervalError { get; set; } = false;


    /// <summary>
    /// Created on demand by InitCPREval, which adds one blue brush on each call, so after three
    /// evaluations the list holds three blue brushes.
    /// </summary>
    public List<Brush> CustomBrushes { get; set; }
    public int PointerValueCoount { get; set; } = 0;
    public int PointerValue { get; set; } = 0;
    public int CPREvalCompletePointerValue { get; set; }
    public int CPRDeptLevel { get; set; }
    public int CPRDeptSucessCount { get; set; }
    public int CPRSpeedLevel { get; set; }
    public int CPRSpeedSucessCount { get; set; }
    public int CPRRelaxLevel { get; set; }
    public int CPRRelaSucessCount { get; set; }
    public int CPRPostureLevel { get; set; }
    public int CPRPostureSucessCount { get; set; }
    public bool IsEvalComplete { get; set; }= false;
    /// <summary>
    /// Resets the evaluation display before a new CC or AR run: completion flag, pointer, error
    /// colors, status bars and error flags, then clears the collected data and restarts the
    /// practice instruction.
    /// </summary>
    void InitCPREval()
    {
        this.IsEvalComplete = false;
        this.OnPropertyChanged("IsEvalComplete");
        // The chained assignment zeroes both counters, but only PointerValue is announced.
        this.PointerValue = this.PointerValueCoount = 0;
        this.OnPropertyChanged("PointerValue");

        RelaxColor  = Colors.White;
        DepthUnderflowColor = Colors.White;
        DepthOverflowColor = Colors.White;
        PostureErrorColor = Colors.White;
        IntervalErrorColor = Colors.White;
        this.OnPropertyChanged("RelaxColor");
        this.OnPropertyChanged("DepthUnderflowColor");
        this.OnPropertyChanged("DepthOverflowColor");
        this.OnPropertyChanged("PostureErrorColor");
        this.OnPropertyChanged("IntervalErrorColor");
        // Both status bars go back to height 100 and green, the same values they start with.
        this.CPRStatusUpHeight = this.CPRStatusDownHeight = 100;
        this.CPRStatusDownColor = this.CPRStatusUpColor = Colors.Green;
        HasCPRAttError = false;
        HasCPRIntervalError = false;
        this.OnPropertyChanged("CPRStatusUpHeight");
        this.OnPropertyChanged("CPRStatusDownHeight");
        this.OnPropertyChanged("CPRStatusDownColor");
        this.OnPropertyChanged("CPRStatusUpColor");
        this.OnPropertyChanged("HasCPRAttError");
        this.OnPropertyChanged("HasCPRIntervalError");

        if(CustomBrushes == null)
        {
            CustomBrushes = new List<Brush>();
        }
        
        CustomBrushes.Add(new SolidColorBrush(Colors.Blue));

        this.OnPropertyChanged("CustomBrushes");
        // CPRDataList is cleared before InitPraticesIntruction runs, so the new instruction starts
        // with no earlier samples.
        CPRDataList.Clear();
        InitPraticesIntruction();

    }

    private void Instance_DeviceRead(object sender, DeviceEventArgs e)
    {
    }





    private void Instance_DeviceConnected(object sender, DeviceEventArgs e)
    {
    }



    private void Instance_DeviceFound(object sender, DeviceEventArgs e)
    {
    }


    /// <summary>
    /// Sends an ACK command, marked with the FromPELTAVIACurator parameter, to
    /// CuratorShareMicroCode through pub/sub, on a pool thread so the caller is not held up.
    /// </summary>
    private void ReplyAck()
    {
        Task.Run(async () =>
        {

          
            // With no share code set, nothing is sent and the task ends.
            if (!string.IsNullOrEmpty(CuratorShareMicroCode) )
            {
                
                var df = new CPRDeviceCommand() { Command = "ACK", CommandParam = "FromPELTAVIACurator" };
                ParserResult result1 = new ParserResult() { Result = "CPRDeviceCommand", Data = df };
                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(result1));
               
            }

        });
    }

    /// <summary>
    /// Parses a JSON message from the BLE server into a ParserResult: the Result field names the
    /// message, and Data is deserialized into the type that name calls for.
    /// </summary>
    private void Bleserverservice_Received(object sender, BLEServerServiceEventArgs e)
    {
        try
        {
            // Encoding.Default is UTF-8 on current .NET, so the bytes are read as UTF-8 text.
            System.Diagnostics.Trace.WriteLine(Encoding.Default.GetString(e.Data) ?? "");
            var jsonobject1 = Newtonsoft.Json.Linq.JObject.Parse(Encoding.Default.GetString(e.Data));
            ParserResult result = new ParserResult();
            // A message without a Result field makes tmp null, the next line throws, and the catch
            // drops the message.
            var tmp = jsonobject1["Result"];
            result.Result = tmp.ToObject<string>();
            // A Result name not listed below keeps Data null, and the message is still passed to
            // ProcessBLEService.
            switch (tmp.ToObject<string>())
            {

                case "CurrentCPREnvData":
                    {
                        var value = jsonobject1["Data"];
                        result.Data = value.ToObject<CPREnvData>();
                    }
                    break;
                case "CPRDeviceCommand":
                    {
                        var value = jsonobject1["Data"];
                        result.Data = value.ToObject<CPRDeviceCommand>();
                    }
                    break;
                case "CPRDeviceStatus":
                    {
                        var value = jsonobject1["Data"];
                        result.Data = value.ToObject<CPRDeviceStatus>();
                    }
                    break;
                case "CPREvalStart":
                    {
                        var value = jsonobject1["Data"];
                        result.Data = value.ToObject<CPRSequenceData>();
                    }
                    break;
                case "CCReady":
                    {
                        var value = jsonobject1["Data"];
                        result.Data = value.ToObject<CPRSequenceData>();
                    }
                    break;
                case "ARReady":
                    {
                        var value = jsonobject1["Data"];
                        result.Data = value.ToObject<CPRSequenceData>();
                    }
                    break;
                case "CCEventRelaxation":
                    {
                        var value = jsonobject1["Data"];
                        // Data is set here and set again below once DA has been converted; the
                        // converted object is the one passed on.
                        result.Data = value.ToObject<CPRSequenceDataTR>();

                        var crpSmiData = value.ToObject<CPRSequenceDataTR>();
                        // DK chooses the type of DA: "AR" gives CRPEvalAREventData and "CC" gives
                        // CRPEvalCCEventDataTR; any other DK leaves DA as the raw JSON token.
                        switch (crpSmiData.DK)
                        {
                            case "AR":
                                // The cast works because DA, deserialized without a known type,
                                // holds a JToken at this point.
                                crpSmiData.DA = ((JToken)crpSmiData.DA).ToObject<CRPEvalAREventData>();
                                break;
                            case "CC":
                                crpSmiData.DA = ((JToken)crpSmiData.DA).ToObject<CRPEvalCCEventDataTR>();
                                break;
                        }

                       

                        result.Data = crpSmiData;
                    }
                    break;

                case "CCEventCompression":
                    {
                        var value = jsonobject1["Data"];
                        result.Data = value.ToObject<CPRSequenceDataTR>();

                        var crpSmiData = value.ToObject<CPRSequenceDataTR>();
                        switch (crpSmiData.DK)
                        {
                            case "AR":
                                crpSmiData.DA = ((JToken)crpSmiData.DA).ToObject<CRPEvalAREventData>();
                                break;
                            case "CC":
                                crpSmiData.DA = ((JToken)crpSmiData.DA).ToObject<CRPEvalCCEventDataTR>();
                                break;
                        }



                        result.Data = crpSmiData;
                    }
                    break;
                case "AREventInH":
                    {
                        var value = jsonobject1["Data"];
                        result.Data = value.ToObject<CPRSequenceData>();
                        var crpSmiData = value.ToObject<CPRSequenceData>();
                        // The full form names the payload type in DataKind, where the short form
                        // uses a code in DK; anything else leaves Data as a raw token.
                        switch (crpSmiData.DataKind)
                        {
                            case "CRPEvalAREventData":
                                crpSmiData.Data = ((JToken)crpSmiData.Data).ToObject<CRPEvalAREventData>();
                                break;
                            case "CRPEvalCCEventData":
                                crpSmiData.Data = ((JToken)crpSmiData.Data).ToObject<CRPEvalCCEventData>();
                                break;
                        }
                        result.Data = crpSmiData;
                    }
                    break;
                case "AREventExH":
                    {
                        var value = jsonobject1["Data"];
                        result.Data = value.ToObject<CPRSequenceData>();
                        var crpSmiData = value.ToObject<CPRSequenceData>();
                        switch (crpSmiData.DataKind)
                        {
                            case "CRPEvalAREventData":
                                crpSmiData.Data = ((JToken)crpSmiData.Data).ToObject<CRPEvalAREventData>();
                                break;
                            case "CRPEvalCCEventData":
                                crpSmiData.Data = ((JToken)crpSmiData.Data).ToObject<CRPEvalCCEventData>();
                                break;
                        }
                        result.Data = crpSmiData;
                    }
                    break;
                case "CPRComplete":
                    {
                        var value11 = jsonobject1["Data"];
                        // A completed run carries a DataItem, which ProcessBLEService reads when
                        // it clears _isEvalStarted.
                        result.Data = value11.ToObject<DravaRen.Data.DataItem>();
                    }
                    break;


            }


            // Every message that parses is passed on, whatever its Result name.
            ProcessBLEService(result);
        }
        catch (Exception ex)
        {
            // A malformed message is only traced; the sender gets no reply and the page state
            // stays as it was.
            Trace.WriteLine($"{ex.Message} - {ex.InnerException?.Message} {ex.StackTrace?.ToString()}");
        }
    }

    public bool IsTestMode { get; set; } = false;
    private void Instance_Popped(object sender, RGPopup.Maui.Events.PopupNavigationEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
           
          
        });
    }

    public string Password { get; set; } = null;

}
