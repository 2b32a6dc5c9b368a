using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Platform;
using DravaRen.Model;
using DravaRen.Helpers;
using TalmeRix.Helpers;
using RGPopup.Maui.Extensions;
using System.Diagnostics;
namespace TalmeRix;
public partial class TalmeRixKioskPublicModePage : ContentPage
{
    private async void DeviceService_DeviceChanged(object? sender, DeviceService.DeviceEventArgs e)
    {
        try
        {
            Dispatcher.Dispatch(async () =>
            {
            switch (e.Command)
            {
                case "CRPAckData":
                    break;

                case "CPRCompleteStatusExtData":
                    break;

                case "CRPEvalEventData":
                    break;

                case "CRPEvalExtTotalCompleteData":
                    break;

                case "ChestCompressionEvData":
                    {
                        var data = (e.Param as DeviceService.ParserResult)?.Data as DeviceService.ChestCompressionEvData;
                        Trace.WriteLine($"PointerValueCoount = {this.PointerValueCoount} {data?.DeviceID}");

                        var items = CPREvalltems.Where(s => s.Device?.Id.ToString() == data?.DeviceID);
                        if (items != null && items.Count() > 0)
                        {
                            items.First().UpdateRealtimeData(data);
                            this.timerTimElpased.Stop();
                            this.timerTimElpased.Interval = TimeSpan.FromSeconds(30);
                            this.timerTimElpased.Start();
                        }

                    }
                    break;

               case "CRPEvalCompleteData":
                    {
                        var data = (e.Param as DeviceService.ParserResult)?.Data as DeviceService.CRPEvalCompleteData;
                        var items = CPREvalltems.Where(s => s.Device?.Id.ToString() == data?.DeviceID);
                        if (items != null && items.Count() > 0)
                        {
                            items.First().UpdateCompleteData(data, this._currentEvalVideoRecordDate, this._currentEvalVideoFileName);
                        }
                        this.timerTimElpased.Stop();
                        this.timerTimElpased.Interval = TimeSpan.FromSeconds(30);

                        Dispatcher.Dispatch(async () =>
                        {
                            try
                            {
                                Trace.WriteLine("StopRecordingAsync......");
                                if (this.cameraView.NumCamerasDetected > 0 && this.cameraView.Camera != null)
                                {
                                    await Task.Delay(1500);
                                    var result = await this.cameraView.StopRecordingAsync();
                                    Trace.WriteLine("StopRecordingAsync =" + result.ToString() + "......");
                                }
                                this._isplayed = true;
                                this._isvideorecorderenable = false;
                                this.recordStatus.Source = "stoprecord_64.png";
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                            }
                        });

                    }
                    break;

                case "CPRRealTimeData":
                    {
                        var data = (e.Param as DeviceService.ParserResult)?.Data as DeviceService.CPRRealTimeData;

                        try
                        {
                            var items = this.CPREvalltems.Where(s => s.Device?.Id.ToString() == data?.DeviceID); ;
                            if (items != null && items.Count() > 0)
                            {
                                items.First().UpdateRealtimeData(data, this._currentEvalVideoRecordDate, this._currentEvalVideoFileName);
                            }

                        }
                        catch (Exception)
                        {
                        }

                    }
                    break;

               case "CPRDeviceStatus":
                    {
                        try
                        {
                            var data = (e.Param as DeviceService.ParserResult)?.Data as DeviceService.CPRDeviceStatus;
                            Trace.WriteLine("CPRDeviceStatus = " + this.CPREvalltems.Count);
                            if (this._statuscommandrequest)
                            {
                                    this._statuscommandrequest ^= true;
                                    var items = this.CPREvalltems.Where(s => s.Device?.Id.ToString() == data?.DeviceID);
                                    if (items != null && items.Count() > 0)
                                    {
#if ANDROID
                            this.InitEvalResult();
                            items.First().InitView();
                            items.First().CurrentCPRDataParaser.MaxCycleCount = this.CurrentCPREnvData.CycleCount;
#elif WINDOWS
                                       
                            this.InitEvalResult();
                            items.First().InitView();
                            items.First().CurrentCPRDataParaser.MaxCycleCount = this.CurrentCPREnvData.CycleCount;
                            items.First().CurrentCPRDataParaser.MAXCCRunCount = this.CurrentCPREnvData.CCCount;
                            items.First().CurrentCPRDataParaser.MAXARRunCount = this.CurrentCPREnvData.ARCount;
                            items.First().CurrentCPRDataParaser.CCEventInterval = this.CurrentCPREnvData.CCStandbyInterval;
                            items.First().CurrentCPREnvData = this.CurrentCPREnvData;

                            items.First().CurrentCPREvalParamters = this.CurrentCPREvalParamters;
                            items.First().UdapteStatus(data);

                            switch (data.Version.ToString())
                            {
                                case "32"://APP _BICPRM
                                    if(data.Mode == 1 && data.IsRealtimeMode == true)
                                    {
                                                               Dispatcher.Dispatch(async () =>
                                                               {
                                                                   await this.cameraView.StopCameraAsync();
                                                                   await Task.Delay(200);
                                                                   this._currentEvalVideoFileName = Guid.NewGuid().ToString().ToUpper() + ".mp4";
                                                                   var filePath = Path.Combine(FileSystem.CacheDirectory, this._currentEvalVideoFileName);
                                                                   if (this.cameraView.NumCamerasDetected > 0 && this.cameraView.Camera != null)
                                                                   {
                                                                       var resolutions = this.cameraView.Camera.AvailableResolutions.Where(s => s.Width == s.Height && s.Width < 1200);
                                                                       var size = resolutions.Any() ? new Microsoft.Maui.Graphics.Size(resolutions.First().Width, resolutions.First().Height) : default(Microsoft.Maui.Graphics.Size);
                                                                       await this.cameraView.StartRecordingAsync(filePath, size);
                                                                   }


                                                                   this.timerTimElpased.Stop();
                                                                   this.timerTimElpased.Interval = TimeSpan.FromSeconds(30);
                                                                   this.timerTimElpased.Start();
                                                                   this._currentEvalVideoRecordDate = DateTime.UtcNow;


                                                                   this._isplayed = true;
                                                                   this._isvideorecorderenable = true;
                                                                   this.recordStatus.Source = "startrecord_60.png";
                                                                   Dispatcher.Dispatch(async () =>
                                                                   {
                                                                       await Task.Delay(2000);
                                                                       await AXIAPIController.SynthesisToSpeakerAsync("00000000-0000-0000-0000-000000000000", "평가를 시작합니다.");
                                                                   });
                                                                  
                                                               });

                                    
                                    }
                                    break;

#if ANDROID
#elif WINDOWS
                                case "17"://APP_CPRM
                                    if (data.Mode == 1 && data.IsCPREvalCompleteMode == false)
                                    {
                                        Dispatcher.Dispatch(async () =>
                                        {
                                            await this.cameraView.StopCameraAsync();

                                            await Task.Delay(200);
                                            this._currentEvalVideoFileName = Guid.NewGuid().ToString().ToUpper() + ".mp4";
                                            var filePath = Path.Combine(FileSystem.CacheDirectory, this._currentEvalVideoFileName);

                                            await Task.Delay(3000);
                                            AudioHelper.Instance.PlayAudio("starteval.mp3");
                                            if (this.cameraView.NumCamerasDetected > 0 && this.cameraView.Camera != null)
                                            {
                                                foreach (var c in this.cameraView.Camera.AvailableResolutions)
                                                {
                                                    Trace.WriteLine($"x={c.Width}, y ={c.Height}");
                                                }
                                                var resolutions = this.cameraView.Camera.AvailableResolutions.Where(s => s.Width == s.Height && s.Width < 1200);

                                                var size = resolutions.Any() ? new Microsoft.Maui.Graphics.Size(resolutions.First().Width, resolutions.First().Height) : default(Microsoft.Maui.Graphics.Size);
                                                Trace.WriteLine($"first x={size.Width}, y ={size.Height}");
                                                await this.cameraView.StartRecordingAsync(filePath, size);
                                            }
                                            this.timerTimElpased.Stop();
                                            this.timerTimElpased.Interval = TimeSpan.FromSeconds(30);
                                            this.timerTimElpased.Start();
                                            this._currentEvalVideoRecordDate = DateTime.UtcNow;


                                            this._isplayed = true;
                                            this._isvideorecorderenable = true;
                                            this.recordStatus.Source = "startrecord_60.png";
                                        });
                                    }
                                    break;
#endif
                                default:
                                    break;
                            }
#endif
                        }
                    }
                            this.CurrentCPREnvData.Update();
                            this.OnPropertyChanged("CurrentCPREnvData");

                            Dispatcher.Dispatch(async () =>
                            {
                                if (CommunityToolkit.Maui.Core.Platform.KeyboardExtensions.IsSoftKeyboardShowing(this.editUserName))
                                {
                                    await this.editUserName.HideKeyboardAsync(CancellationToken.None);
                                }
                            });

                            Trace.WriteLine($"CPRDeviceStatus: Mode={data.Mode} Version = {data.Version} = {data.CPRCount} IsRealtimeMode = {data.IsRealtimeMode} IsCPREvalMode =  {data.IsCPREvalMode} IsCPREvalCompleteMode =  {data.IsCPREvalCompleteMode}");
                        }
                        catch (Exception ex)
                        {
                            await this.DisplayAlert("오류", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "확인");
                        }
                    }
                    break;

                default:
                    break;
            }
            });
        }
        catch (Exception ex)
        {
            await this.DisplayAlert("오류", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "확인");
        }
    }

}
