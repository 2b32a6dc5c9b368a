using System.Diagnostics;
using Microsoft.Maui.Controls;
using System.Drawing;
using Brush = Microsoft.Maui.Controls.Brush;
using Color = Microsoft.Maui.Graphics.Color;
using SolidColorBrush = Microsoft.Maui.Controls.SolidColorBrush;
using CommunityToolkit.Maui.Core.Primitives;
using DeviceService;
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics.Text;
using Path = System.IO.Path;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using VelleRio.CloudService.Azure.CloudServices;
using DravaRen.Data;
using TalmeRix.Helpers;
using SkiaSharp;
using Camera.MAUI;
using Microsoft.Maui.Graphics;

namespace TalmeRix
{
    public partial class AXICPRPersonalMainPage : ContentPage
    {
        IDispatcherTimer timer;
        int _position = 0;
        IDispatcherTimer updatetimer;
        IDispatcherTimer timerTimElpased;
        int elpasedcoount = 0;
        bool _IsSizeLoaded;
        bool _isplayed;
        bool _isvideorecordstarted;
        string _currentEvalVideoFileName;
        bool _IsLoaded;
        const string microdocumentblobcontainer = "microdocumentcontainer";
        const string smartkioskcontentsresources = "smartkioskcontentsresources";
        public static AXICPRPersonalMainPage Instance { get { return instanceHolder.Value; } }
        public void SetParam()
        {
            backButton.IsVisible = true;
        }
        int GetNextCount(int length, int offset)
        {
            if (offset < length)
            {
                return offset;
            }
            else
            {
                return offset - length;
            }
        }

        public int CPRStatusUpHeight { get; set; } = 100;
        public int CPRStatusDownHeight { get; set; } = 100;
        public Color CPRStatusUpColor { get; set; } = Colors.Green;
        public Color CPRStatusDownColor { get; set; } = Colors.Green;
        public Color RelaxColor { get; set; } = Colors.White;
        public Color DepthUnderflowColor { get; set; } = Colors.White;
        public Color DepthOverflowColor { get; set; } = Colors.White;
        public Color PostureErrorColor { get; set; } = Colors.White;
        public Color IntervalErrorColor { get; set; } = Colors.White;
        public string AddUSerUrl { get; set; } = "http://www.cpr-portal.example/iam?microcode=10001000";
        public string WebAppLinkUrl { get; set; } = "http://www.cpr-portal.example/iam?microcode=10001000";
        public bool IsEnableMainView { get; set; } = true;
        bool _isvideorecorderenable = true;
        const string axicprdatacontainer = "axicprdatacontainer";
        DateTime _currentEvalVideoRecordDate = DateTime.UtcNow;
        public string MicroQRCode { get; set; } = "https://www.qr-portal.example/default";
        public string InternetConnectionIocon { get; set; } = "internet_connection.png";
        public string BluetoothConnectionIocon { get; set; } = "disconnect_b_50.png";
        bool _hasAck = true;

        public AXICPRPersonalMainPage()
        {
            try
            {
                InitializeComponent();

                DeviceService.BluetoothDeviceServiceManager.Instance.DeviceFound += Instance_DeviceFound;

                DeviceService.BluetoothDeviceServiceManager.Instance.DeviceConnected += Instance_DeviceConnected;

                DeviceService.BluetoothDeviceServiceManager.Instance.DeviceRead += Instance_DeviceRead;
                try
                {
                    RGPopup.Maui.Services.PopupNavigation.Instance.Popped += Instance_Popped;

                }
                catch
                {

                }
                Connectivity.ConnectivityChanged += (sender, e) =>
                {
                    if (e.NetworkAccess == NetworkAccess.Internet)
                    {

                        InternetConnectionIocon = "internet_connection.png";
                        OnPropertyChanged(nameof(InternetConnectionIocon));
                    }
                    else
                    {
                        InternetConnectionIocon = "internet_connection_x.png";
                        OnPropertyChanged(nameof(InternetConnectionIocon));
                    }
                };
                InitPage();
                cprEvalItemsView.ItemTemplate = LoadDataTemplate();
                btDeviceItemsListView.ItemTemplate = new DataTemplate(() => new CardTemplateLoader().LoadDataTemplate());
                evalUserItemsListView.ItemTemplate = new DataTemplate(LoadEvalUserDataTemplate);
            }
            catch (Exception exx)
            {
                Trace.WriteLine(exx.Message + exx.InnerException?.Message + " " + exx.StackTrace);
                Dispatcher.Dispatch(async () =>
                {
                    DravaRen.Helpers.SystemMessageHelper.ToastMessage(exx.Message + exx.InnerException?.Message + " " + exx.StackTrace, CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                    await DisplayAlert("", exx.Message + exx.InnerException?.Message + " " + exx.StackTrace, "OK");

                });

            }


            timerTimElpased = Dispatcher.CreateTimer();
            timerTimElpased.Interval = TimeSpan.FromSeconds(20);
            timerTimElpased.Tick += async (s, e) =>
            {

                MainThread.BeginInvokeOnMainThread(async () =>
                {

                    timerTimElpased.Stop();
                    if(cameraView.NumCamerasDetected > 0)
                    {
                        if (cameraView.Camera != null)
                        {
                            var recodeoutput = await cameraView.StopRecordingAsync();
                            _isvideorecorderenable = false;
                            recordStatus.Source = "stoprecord_64.png";
                            Trace.WriteLine("StopRecordingAsync =" + recodeoutput.ToString() + "......");

                        }

                    }

                    await Microsoft.Maui.Media.TextToSpeech.Default.SpeakAsync("20초 동안 평가가 진행되지 않아 교육모드로 전환합니다.");
                    if (startEvalMessage.IsVisible)
                    {
                        startEvalMessage.IsVisible = false;
                    }
                    Dispatcher.Dispatch(async () =>
                    {
                        foreach (var item in CPREvalltems)
                        {
                            item.InitView();
                        }

                        if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                        {

                          await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                            await Task.Delay(500);
                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");
                            await Task.Delay(500);
                         await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                        }

                    });

                });

            };

            this.Loaded += TalmeRixProPage_Loaded;
            cameraView.CamerasLoaded += CameraView_CamerasLoaded;
        }

        private async void CameraView_CamerasLoaded(object sender, EventArgs e)
        {
#if ANDROID
            if (cameraView.NumCamerasDetected > 0)
            {
                cameraView.Camera = (cameraView.Cameras.FirstOrDefault(s => s.Name == "string:0,front") ?? cameraView.Cameras.First());

            }
            
#endif
#if WINDOWS || MACCATALYST
            if(cameraView.NumCamerasDetected > 0)
            {

                if (cameraView.NumCamerasDetected == 1)
                {
                    cameraView.Camera = cameraView.Cameras.First();

                    foreach (var item in cameraView.Camera.AvailableResolutions)
                    {
                        Trace.WriteLine($"x={item.Width}, y ={item.Height}");
                    }
                }
                else
                {

                    foreach (var item in cameraView.Cameras)
                    {
                        Trace.WriteLine("cameraView = " + item.ToString());
                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("cameraView = " + item.Name.ToString(), CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                        if (item.Name == "Front Camera")
                        {
                            cameraView.Camera = item;
                            foreach (var camitem in item.AvailableResolutions)
                            {
                                Trace.WriteLine($"x={camitem.Width}, y ={camitem.Height}");
                            }
                        }
                    }
                }

                if (cameraView.NumMicrophonesDetected > 0)
                {
                    cameraView.Microphone = cameraView.Microphones.First();
                }
                MainThread.BeginInvokeOnMainThread(async () =>
                {


                    await cameraView.StartCameraAsync();


                });
            }


#endif
        }

        private void TalmeRixProPage_Loaded(object sender, EventArgs e)
        {

            Dispatcher.Dispatch(() =>
            {
            });

        }

        private void Instance_Popped(object? sender, RGPopup.Maui.Events.PopupNavigationEventArgs e)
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
        public bool IsEvalComplete { get; set; } = false;
        void InitCPREval()
        {
            IsEvalComplete = false;
            OnPropertyChanged(nameof(IsEvalComplete));
            PointerValueCoount = 0;
            PointerValue = 0;
            OnPropertyChanged(nameof(PointerValue));
            RelaxColor = DepthUnderflowColor = DepthOverflowColor = PostureErrorColor = IntervalErrorColor
                = Colors.White;
            OnPropertyChanged(nameof(RelaxColor));
            OnPropertyChanged(nameof(DepthUnderflowColor));
            OnPropertyChanged(nameof(DepthOverflowColor));
            OnPropertyChanged(nameof(PostureErrorColor));
            OnPropertyChanged(nameof(IntervalErrorColor));

            this.CPRStatusUpHeight = this.CPRStatusDownHeight = 100;
            this.CPRStatusDownColor = this.CPRStatusUpColor = Colors.Green;

            this.HasCPRAttError = false;
            this.HasCPRIntervalError = false;
            this.OnPropertyChanged(nameof(CPRStatusUpHeight));
            this.OnPropertyChanged(nameof(CPRStatusDownHeight));
            this.OnPropertyChanged(nameof(CPRStatusDownColor));
            this.OnPropertyChanged(nameof(CPRStatusUpColor));
            this.OnPropertyChanged(nameof(HasCPRAttError));
            this.OnPropertyChanged(nameof(HasCPRIntervalError));

            if (CustomBrushes == null)
            {
                CustomBrushes = new List<Brush>();
            }

            CustomBrushes.Add(new SolidColorBrush(Colors.Blue));

            OnPropertyChanged(nameof(CustomBrushes));
            CPRDataList.Clear();

        }
        private void Instance_DeviceRead(object? sender, DeviceEventArgs e)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                switch (e.Command)
                {
                    case "CRPAckData":
                        break;
                    case "ChestCompressionEvData":
                        {
                            DeviceService.ChestCompressionEvData? data = (e.Param as ParserResult).Data as DeviceService.ChestCompressionEvData;
                           
                            System.Diagnostics.Trace.WriteLine($"PointerValueCoount = {PointerValueCoount} {data?.DeviceID}");
                            var evalItem = CPREvalltems.Where(s => s.Device.Id.ToString() == data?.DeviceID);
                          
                            if (evalItem != null && evalItem.Count() > 0)
                            {
                                if(this.startEvalMessage.IsVisible)
                                {
                                    startEvalMessage.IsVisible = false;
                                }
                                evalItem.First().UpdateRealtimeData(data);
                                timerTimElpased.Stop();
                                timerTimElpased.Start();
                            }
                           
                            Task.Run(() =>
                            {
                                MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(e.Param));
                            });
                        }
                        break;
                    case "CRPEvalCompleteData":
                        {
                           
                            DeviceService.CRPEvalCompleteData? data = (e.Param as ParserResult).Data as DeviceService.CRPEvalCompleteData;
                            var evalItem = CPREvalltems.Where(s => s.Device.Id.ToString() == data?.DeviceID);
                            if (evalItem != null && evalItem.Count() > 0)
                            {
                                if (this.startEvalMessage.IsVisible)
                                {
                                    startEvalMessage.IsVisible = false;
                                }
                                evalItem.First().UpdateCompleteData(data, _currentEvalVideoRecordDate,_currentEvalVideoFileName);

                            }
                           
                            Task.Run(() =>
                            {
                                MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(e.Param));
                            });

                            
                            Dispatcher.Dispatch(async () =>
                          {



                              try
                              {
                                  Trace.WriteLine("StopRecordingAsync......");
                                  timerTimElpased.Stop();
                                  if (cameraView.NumCamerasDetected > 0)
                                  {
                                      if (cameraView.Camera != null)
                                      {
                                          await Task.Delay(1500);
                                          var recodeoutput = await cameraView.StopRecordingAsync();

                                          Trace.WriteLine("StopRecordingAsync =" + recodeoutput.ToString() + "......");

                                      }

                                  }
                               
                                _isplayed = true;
                               
                                _isvideorecorderenable = false;
                                recordStatus.Source = "stoprecord_64.png";
                              }
                              
                              catch(Exception ex)
                              {
                                  Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                              }
                          });
                           

                        }
                        break;


                    case "CPRRealTimeData":
                        {
                            var data = (e.Param as ParserResult).Data as CPRRealTimeData;

                            System.Diagnostics.Trace.WriteLine($"CPRRealTimeData: {GetType().Name} = { data.TimerElasped} Depth = {data.Depth} BreathingCapacity =  {data.BreathingCapacity}");
                        }

                        break;
                    case "CPRDeviceStatus":
                        {
                            DeviceService.CPRDeviceStatus? data = (e.Param as ParserResult).Data as DeviceService.CPRDeviceStatus;
                            var evalItem = CPREvalltems.Where(s => s.Device.Id.ToString() == data?.DeviceID);
                            if (evalItem != null && evalItem.Count() > 0)
                            {
                                evalItem.First().UdapteStatus(data);

                                Task.Run(() =>
                                {
                                    MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(e.Param));
                                });
                                if (data?.Mode == 1 && data.IsCPREvalCompleteMode == false)
                                {
                                    this.startEvalMessage.IsVisible = true;
                                    this.Dispatcher.Dispatch(async () =>
                                    {


                                        await cameraView.StopCameraAsync();
                                        await Task.Delay(200);

                                        _currentEvalVideoFileName = Guid.NewGuid().ToString().ToUpper() + ".mp4";
                                        var filePath = Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, _currentEvalVideoFileName);

                                        await  Task.Delay(3000);

                                        AudioHelper.Instance.PlayAudio("starteval.mp3");

                                        if (cameraView.NumCamerasDetected > 0)
                                        {
                                            if (cameraView.Camera != null)
                                            {

                                                foreach (var item in cameraView.Camera.AvailableResolutions)
                                                {
                                                    Trace.WriteLine($"x={item.Width}, y ={item.Height}");
                                                }

                                                var squareResolutions = cameraView.Camera.AvailableResolutions.Where(s => s.Width == s.Height && s.Width < 1200);

                                                Trace.WriteLine($"first x={squareResolutions.FirstOrDefault().Width}, y ={squareResolutions.FirstOrDefault().Height}");

                                                await cameraView.StartRecordingAsync(filePath, new Microsoft.Maui.Graphics.Size(squareResolutions.FirstOrDefault().Width, squareResolutions.FirstOrDefault().Height));
                                            }

                                        }
                                        timerTimElpased.Stop();
                                        timerTimElpased.Start();
                                        _currentEvalVideoRecordDate = DateTime.UtcNow;
                                        _isplayed = true;
                                        _isvideorecorderenable = true;
                                        recordStatus.Source = "startrecord_60.png";

                                    });

                                }
                            }
                            System.Diagnostics.Trace.WriteLine($"CPRDeviceStatus: Mode={data.Mode} Version = {data.Version} = {data.CPRCount} IsRealtimeMode = {data.IsRealtimeMode} IsCPREvalMode =  {data.IsCPREvalMode} IsCPREvalCompleteMode =  {data.IsCPREvalCompleteMode}");
                        }

                        break;
                    default:
                        break;
                }
            });
        }


        public ObservableCollection<BTDevice> BTDeviceltems { get; set; }
        public ObservableCollection<CPREvalPanel> CPREvalltems { get; set; }
        CPREvalPanel GetSelectedCPREvalPanel(string guid)
        {
            foreach (var item in CPREvalltems)
            {
                if (item.Guid == guid)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
