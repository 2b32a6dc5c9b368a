using AXAI.View.ViewModel;
using AXAI.View.Views;
using TalmeRix.Helpers;
using TalmeRix.Models;
using Azure.Data.Tables;
using Microsoft.Extensions.Options;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using VelleRio.Extensions;
using SkiaSharp;
using Syncfusion.Maui.ListView;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Tables;
using System;
using System.Buffers.Text;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Timers;
using static DeviceService.CommandEnum;
using static DravaRen.Data.MACodeIndex;
using static SkiaSharp.HarfBuzz.SKShaper;
using static System.Net.Mime.MediaTypeNames;
using System.Runtime.CompilerServices;
using VelleRio.AI.AzureSpeechService;
using System.Net.NetworkInformation;
using VelleRio;
using static TalmeRix.Helpers.PELTAVIAConstants;
using Camera.MAUI;
using Microsoft.Maui.Storage;
using System.Net.Mail;
using SkiaSharp.Views.Maui;
using Microsoft.Maui.ApplicationModel.Communication;
using ApplicationModel = Microsoft.Maui.ApplicationModel;


#if WINDOWS
using WinRT;
#endif

namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage    
{   
    private async void CPREvalPanel_OnMessage(object? sender, DeviceService.DeviceEventArgs e)
        {
            try
            {
                switch (e.Command)
                {
                    case nameof(DeviceCommand.CPRRealTimeData):
                        Dispatcher.Dispatch(() =>
                        {
                            try
                            {
                                var data = (e.Param as DeviceService.ParserResult).Data as DeviceService.CPRRealTimeData;
                                var eval = this.CPREvalltems.Where((s) => s.Device?.Id.ToString() == data?.DeviceID);
                                if (eval is not null && eval.Count() > 0)
                                    eval.First().UpdateRealtimeData(data, _currentEvalVideoRecordDate, _currentEvalVideoFileName);
                            }
                            catch (Exception)
                            {
                            }
                        });
                        break;
                    case nameof(DeviceCommand.CPRDeviceStatus):

                        try
                        {
                            var data = (e.Param as DeviceService.ParserResult).Data as DeviceService.CPRDeviceStatus;

                            var s = $"CPRDeviceStatus = {CPREvalltems.Count}";
                            System.Diagnostics.Trace.WriteLine(s);
                            if (_statuscommandrequest == true)
                            {
                                _statuscommandrequest = false;
                                var eval = this.CPREvalltems.Where((s) => s.Device?.Id.ToString() == data.MacAddress);
                                if (eval is not null && eval.Count() > 0)
                                {
                                    InitEvalResult();

                                    eval.First().InitView();
                                    eval.First().CurrentCPRDataParaser.MaxCycleCount = this.CurrentCPREnvData.CycleCount;
                                    eval.First().CurrentCPRDataParaser.MAXCCRunCount = this.CurrentCPREnvData.CCCount;
                                    eval.First().CurrentCPRDataParaser.MAXARRunCount = this.CurrentCPREnvData.ARCount;
                                    eval.First().CurrentCPRDataParaser.CCEventInterval = this.CurrentCPREnvData.CCStandbyInterval;
                                    eval.First().CurrentCPREnvData = this.CurrentCPREnvData;
                                    eval.First().CurrentCPREvalParamters = this.CurrentCPREvalParamters;
                                    eval.First().UdapteStatus(data);

                                    switch (data.Version)
                                    {
                                        case 17:
                                            Task.Run(() =>
                                            {
                                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(e.Param));
                                            });

                                            if (data.Mode == 1 && data.IsCPREvalCompleteMode == false)
                                            {
                                                Dispatcher.Dispatch(async () =>
                                                { 
                                                    await cameraView.StopCameraAsync();
                                                    await Task.Delay(200);
                                        

                                                    _currentEvalVideoFileName = $"{Guid.NewGuid().ToString().ToUpper()}.mp4";
                                                    var filePath = Path.Combine(FileSystem.CacheDirectory, _currentEvalVideoFileName);
                       

                                                    await Task.Delay(3000);
                                                    Helpers.AudioHelper.Instance.PlayAudio("starteval.mp3");

                                                    if (cameraView.NumCamerasDetected > 0)
                                                    {
                                                        var _camera = cameraView.Camera;
                                                        if (_camera is not null)
                                                        {
                                                            foreach (var size in cameraView.Camera.AvailableResolutions)
                                                                System.Diagnostics.Trace.WriteLine($"x={size.Width}, y ={size.Height}");

                                                            var square = cameraView.Camera.AvailableResolutions.Where(s => s.Width == s.Height && s.Width < 1200);
                                                            if (square.Any())
                                                            {
                                                                System.Diagnostics.Trace.WriteLine($"first x={square.First().Width}, y ={square.First().Height}");

                                                                await cameraView.StartRecordingAsync(filePath, new Size(square.First().Width, square.First().Height));
                                                            }
                                                        }
                                                    }

                                                    timerTimElpased.Stop();
                                                    timerTimElpased.Interval = TimeSpan.FromSeconds(60);
                                                    timerTimElpased.Start();

                                                    _currentEvalVideoRecordDate = DateTime.UtcNow;
                                                    _isplayed = true;
                                                    _isvideorecorderenable = true;
                                                    recordStatus.Source = "startrecord_60.png";
                                                });
                                            }
                                            break;
                                        case 32:
                                            if (DeviceService.ServiceBLEManager.Instance.IsConnected == true)
                                            {
                                                var param = new DeviceService.ParserResult
                                                {
                                                    Result = nameof(DeviceCommand.CurrentCPREnvData),
                                                    Data = this.CurrentCPREnvData,
                                                };
                                                await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(param));
                                                await Task.Delay(200);

                                                param = new DeviceService.ParserResult
                                                {
                                                    Result = nameof(DeviceCommand.CPRDeviceStatus),
                                                    Data = data
                                                };
                                                await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(param));
                                            }
                                            else
                                            {
                                                var param = new DeviceService.ParserResult
                                                {
                                                    Result = nameof(DeviceCommand.CurrentCPREnvData),
                                                    Data = this.CurrentCPREnvData,
                                                };

                                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(param));
                                                await Task.Delay(200);

                                                param = new DeviceService.ParserResult
                                                {
                                                    Result = nameof(DeviceCommand.CPRDeviceStatus),
                                                    Data = data
                                                };

                                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(param));
                                            }

                                            if (data.Mode == 1 && data.IsRealtimeMode == true)
                                            {
                                                Dispatcher.Dispatch(async () =>
                                                {
                                                    await Task.Delay(200);

                                                    _currentEvalVideoFileName = $"{Guid.NewGuid().ToString().ToUpper()}.mp4";
                                                    var filePath = Path.Combine(FileSystem.CacheDirectory, _currentEvalVideoFileName);

                                                    if (cameraView.NumCamerasDetected > 0)
                                                    {
                                                        var _camera = cameraView.Camera;
                                                    }

                                                    timerTimElpased.Stop();
                                                    timerTimElpased.Interval = TimeSpan.FromSeconds(60);
                                                    timerTimElpased.Start();

                                                    _currentEvalVideoRecordDate = DateTime.UtcNow;
                                                    _isplayed = true;
                                                    _isvideorecorderenable = true;
                                                    recordStatus.Source = "startrecord_60.png";

                                                    Dispatcher.Dispatch(async () =>
                                                    {
                                                        await Task.Delay(2000);
                                                        await TextToSpeech.Default.SpeakAsync("평가를 시작합니다.").ConfigureAwait(false);
                                                    });
                                                });
                                            }
                                            break;
                                        default:
                                            break;

                                    }
                                }

                                CurrentCPREnvData.Update();
                                OnPropertyChanged(nameof(CurrentCPREnvData));
                                Dispatcher.Dispatch(UpdateDeviceStatusView);
                                System.Diagnostics.Trace.WriteLine($"CPRDeviceStatus: Mode={data.Mode} Version = {data.Version} = {data.CPRCount} IsRealtimeMode = {data.IsRealtimeMode} IsCPREvalMode =  {data.IsCPREvalMode} IsCPREvalCompleteMode =  {data.IsCPREvalCompleteMode}");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogServiceHelper.Instance.Log(this.MicroCode, Microsoft.Extensions.Logging.LogLevel.Error.ToString(), this?.GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                        }
                        break;
                    case nameof(DeviceCommand.CRPAckData):
                        break;
                    case nameof(DeviceCommand.ChestCompressionEvData):
                        {
                            var data = (e.Param as DeviceService.ParserResult).Data as DeviceService.ChestCompressionEvData;

                            System.Diagnostics.Trace.WriteLine($"PointerValueCoount = {PointerValueCoount} {data?.DeviceID}");
                            var eval = this.CPREvalltems.Where((s) => s.Device?.Id.ToString() == data?.DeviceID);
                            if (eval is not null && eval.Count() > 0)
                            {
                                eval.First().UpdateRealtimeData(data);

                                timerTimElpased.Stop();
                                timerTimElpased.Interval = TimeSpan.FromSeconds(60);
                                timerTimElpased.Start();
                            }
                        }
                        Task.Run(() =>
                        {
                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(e.Param));
                        });

                        break;
                    case nameof(DeviceCommand.CRPEvalCompleteData):

                        {
                            var data = (e.Param as DeviceService.ParserResult).Data as DeviceService.CRPEvalCompleteData;
                            var eval = this.CPREvalltems.Where((s) => s.Device?.Id.ToString() == data?.DeviceID);
                            if (eval is not null && eval.Count() > 0)
                            {
                                eval.First().UpdateCompleteData(data, _currentEvalVideoRecordDate, _currentEvalVideoFileName);
                            }

                            timerTimElpased.Stop();
                            timerTimElpased.Interval = TimeSpan.FromSeconds(60);

                            Task.Run(() =>
                            {
                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(e.Param));
                            });
                            Dispatcher.Dispatch(async () =>
                            {
                                await _stopRecordingAsync();
                                await Task.Delay(200);

#if ANDROID || IOS
                                GenerateCPREvalReportDoc();
#endif

                                if (ConnectivityHelper.IsNetworkAvailable())
                                {

                                    CKEvalReportItem item = null;
#if ANDROID
                                    item = await GenerateCPREvalPDFEvalPrintDoc(evaldata: CPREvalPanelSelectItem, filePath: FileSystem.Current.CacheDirectory);
#endif

                                    if (item is not null)
                                        RieviewCKEvalReportItem = item;

                                    System.Diagnostics.Trace.WriteLine($"RieviewCKEvalReportItem = {RieviewCKEvalReportItem?.pdfUrl}");
                                }
                                else
                                {
                                    await Task.Delay(4000);
                                    var item = await GenerateCPREvalPDFEvalPrintDoc(evaldata: CPREvalPanelSelectItem, filePath: FileSystem.Current.CacheDirectory);
                                    RieviewCKEvalReportItem = item;

                                    System.Diagnostics.Trace.WriteLine($"RieviewCKEvalReportItem = {RieviewCKEvalReportItem?.pdfUrl}");
                                    _currentEvalVideoFileName = null;
                                }
                            });
                        }
                        break;
                    case nameof(DeviceCommand.CRPEvalExtTotalCompleteData):
                        break;
                    case nameof(DeviceCommand.CPRCompleteStatusExtData):
                        break;
                    case nameof(DeviceCommand.CRPEvalEventData):
                    default:
                        break;

                }
            }

            catch (Exception ex)
            {
                LogServiceHelper.Instance.Log(this.MicroCode, Microsoft.Extensions.Logging.LogLevel.Error.ToString(), this?.GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }
    }
