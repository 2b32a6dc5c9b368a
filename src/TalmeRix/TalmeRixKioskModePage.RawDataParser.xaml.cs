/*
 * Routes each parsed device event, by its Command string, to the evaluation item in CPREvalltems
 * whose Device Id string equals the payload's DeviceID. Realtime and compression payloads go to
 * that item's realtime update. A completion payload stores the result and stops camera recording
 * after a short delay. A device status reply is handled only while _statuscommandrequest is set:
 * it resets results, copies the page's CPR settings into the item, and for version 32 or 17
 * devices entering evaluation it starts a new video file. timerTimElpased is restarted at 30
 * seconds on compression data and on recording start, and stopped on completion; UI and camera
 * work is queued through Dispatcher.Dispatch.
 */
using TalmeRix.Helpers;
using CommunityToolkit.Maui.Core.Platform;
using DeviceService;
using DravaRen.Helpers;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Syncfusion.Maui.Charts;
using System.Diagnostics;
namespace TalmeRix;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TalmeRixKioskPublicModePage : ContentPage
{
    private async void OnDevice_RawDataParser(object sender, DeviceService.DeviceEventArgs e)
    {
        switch (e.Command)
        {
            // Acknowledgement, status extension, evaluation event and total completion commands
            // are accepted but take no action here.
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
                    // The as casts give null when Data is not a ChestCompressionEvData;
                    // data?.DeviceID is then null, and the match below compares it with
                    // s.Device?.Id.ToString(), which is also null for items without a Device.
                    var data = (e.Param as DeviceService.ParserResult).Data as DeviceService.ChestCompressionEvData;

                    Trace.WriteLine($"PointerValueCoount = {PointerValueCoount} {data?.DeviceID}");
                    // Where is lazy, so Count() and First() each enumerate CPREvalltems again;
                    // only the first matching item is updated.
                    var v = this.CPREvalltems.Where(s => s.Device?.Id.ToString() == data?.DeviceID);
                    if (v != null && v.Count() > 0)
                    {
                        v.First().UpdateRealtimeData(data);
                        // Stop, set Interval, Start gives a fresh 30-second window from this
                        // compression, so the timer only fires after 30 seconds without
                        // compression data from a matched device.
                        timerTimElpased.Stop();
                        timerTimElpased.Interval = TimeSpan.FromSeconds(30);
                        timerTimElpased.Start();
                    }
                }
                break;
            case "CRPEvalCompleteData":
                {
                    var data = (e.Param as DeviceService.ParserResult).Data as DeviceService.CRPEvalCompleteData;
                    var v = this.CPREvalltems.Where(s => s.Device?.Id.ToString() == data?.DeviceID);
                    if (v != null && v.Count() > 0)
                    {
                        // The recording date and file name stored when recording began are passed
                        // with the result, tying this completion to that run's video.
                        v.First().UpdateCompleteData(data, _currentEvalVideoRecordDate, _currentEvalVideoFileName);
                    }
                    // The timer is stopped here and not restarted, so no timeout follows a
                    // completed evaluation.
                    timerTimElpased.Stop();
                    timerTimElpased.Interval = TimeSpan.FromSeconds(30);
                    // Camera and image changes are queued on the UI thread; the handler moves on
                    // to break before this block runs.
                    this.Dispatcher.Dispatch(async () =>
                    {
                        try
                        {
#pragma warning disable CA1416 // 플랫폼 호환성 유효성 검사
                            Trace.WriteLine($"StopRecordingAsync......");
                            // Recording is stopped only when a camera is detected and selected,
                            // and only after a 1500 ms wait, so capture continues that long past
                            // the completion event.
                            if (this.cameraView.NumCamerasDetected > 0 && this.cameraView.Camera != null)
                            {
                                await Task.Delay(1500);
                                var result = await this.cameraView.StopRecordingAsync();
                                Trace.WriteLine($"StopRecordingAsync ={result}......");
                            }
#pragma warning restore CA1416 // 플랫폼 호환성 유효성 검사
                            // These flags and the stop icon are set even when no camera was
                            // present.
                            _isplayed = true;
                            _isvideorecorderenable = false;
                            this.recordStatus.Source = "stoprecord_64.png";
                        }
                        catch (Exception ex)
                        {
                            // Failures are written to the trace with inner message and stack trace
                            // and not rethrown.
                            Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                        }
                    });
                }
                break;
            case "CPRRealTimeData":
                {
                    // This payload uses the realtime overload that also takes the current video
                    // date and file name.
                    var data = (e.Param as DeviceService.ParserResult).Data as DeviceService.CPRRealTimeData;
                    // Any exception from matching or updating is discarded without logging.
                    try
                    {
                        var v = this.CPREvalltems.Where(s => s.Device?.Id.ToString() == data?.DeviceID);
                        if (v != null && v.Count() > 0)
                        {
                            v.First().UpdateRealtimeData(data, _currentEvalVideoRecordDate, _currentEvalVideoFileName);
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
                        var data = (e.Param as DeviceService.ParserResult).Data as DeviceService.CPRDeviceStatus;
                        Trace.WriteLine($"CPRDeviceStatus = " + this.CPREvalltems.Count.ToString());
                        // The flag is cleared before any work, so a later status reply is skipped
                        // until something sets _statuscommandrequest again.
                        if (_statuscommandrequest)
                        {
                            _statuscommandrequest = false;
                            var v = this.CPREvalltems.Where(s => s.Device?.Id.ToString() == data?.DeviceID);
                            if (v != null && v.Count() > 0)
                            {
                                // Page results and the item's view are reset, then the cycle
                                // count, CC and AR run limits and CC standby interval are copied
                                // into the item's parser; all of this is assigned before
                                // UdapteStatus(data) is called.
                                InitEvalResult();
                                v.First().InitView();
                                v.First().CurrentCPRDataParaser.MaxCycleCount = this.CurrentCPREnvData.CycleCount;
                                v.First().CurrentCPRDataParaser.MAXCCRunCount = this.CurrentCPREnvData.CCCount;
                                v.First().CurrentCPRDataParaser.MAXARRunCount = this.CurrentCPREnvData.ARCount;
                                v.First().CurrentCPRDataParaser.CCEventInterval = this.CurrentCPREnvData.CCStandbyInterval;
                                v.First().CurrentCPREnvData = this.CurrentCPREnvData;
                                v.First().CurrentCPREvalParamters = this.CurrentCPREvalParamters;
                                v.First().UdapteStatus(data);
                                // Only versions 32 and 17 start recording; a null data or any
                                // other version matches no case. Version 32 needs Mode 1 with
                                // IsRealtimeMode, version 17 needs Mode 1 without
                                // IsCPREvalCompleteMode.
                                switch (data?.Version)
                                {
                                    case 32:
                                        if (data.Mode == 1 && data.IsRealtimeMode)
                                        {
                                            this.Dispatcher.Dispatch(async () =>
                                            {
                                                // The preview is stopped and 200 ms pass before a
                                                // new uppercase GUID file name is made in the app
                                                // cache directory.
                                                await this.cameraView.StopCameraAsync();
                                                await Task.Delay(200);
                                                _currentEvalVideoFileName = Guid.NewGuid().ToString().ToUpper() + ".mp4";
                                                var filePath = Path.Combine(FileSystem.CacheDirectory, _currentEvalVideoFileName);
                                                if (this.cameraView.NumCamerasDetected > 0 && this.cameraView.Camera != null)
                                                {
                                                    // For example, with 1280x720, 1080x1080 and 720x720
                                                    // listed in that order, the chosen size is
                                                    // 1080x1080; 1200x1200 would be rejected by the
                                                    // width limit.
                                                    var resolutions = this.cameraView.Camera.AvailableResolutions.Where(s => s.Width == s.Height && s.Width < 1200);
                                                    var size = resolutions.Any() ? new Microsoft.Maui.Graphics.Size(resolutions.First().Width, resolutions.First().Height) : default(Microsoft.Maui.Graphics.Size);
                                                    await this.cameraView.StartRecordingAsync(filePath, size);
                                                }
                                                // The 30-second timer starts only after
                                                // StartRecordingAsync has returned, or straight away
                                                // when no camera is present.
                                                timerTimElpased.Stop();
                                                timerTimElpased.Interval = TimeSpan.FromSeconds(30);
                                                timerTimElpased.Start();
                                                // The UTC start time and file name kept here are
                                                // what later realtime and completion updates
                                                // receive.
                                                _currentEvalVideoRecordDate = DateTime.UtcNow;
                                                _isplayed = true;
                                                _isvideorecorderenable = true;
                                                this.recordStatus.Source = "startrecord_60.png";
                                                // The spoken announcement is queued separately with
                                                // a 2000 ms wait, so the outer block finishes
                                                // setting flags and the icon first.
                                                this.Dispatcher.Dispatch(async () =>
                                                {
                                                    await Task.Delay(2000);
                                                    await AXIAPIController.SynthesisToSpeakerAsync("00000000-0000-0000-0000-000000000000", "평가를 시작합니다.");
                                                });
                                            });
                                        }
                                        break;
                                    case 17:
                                        if (data.Mode == 1 && !data.IsCPREvalCompleteMode)
                                        {
                                            this.Dispatcher.Dispatch(async () =>
                                            {
                                                await this.cameraView.StopCameraAsync();
                                                await Task.Delay(200);
                                                _currentEvalVideoFileName = Guid.NewGuid().ToString().ToUpper() + ".mp4";
                                                var filePath = Path.Combine(FileSystem.CacheDirectory, _currentEvalVideoFileName);
                                                // Unlike version 32, this branch waits a further
                                                // 3000 ms and plays starteval.mp3 before recording
                                                // starts.
                                                await Task.Delay(3000);
                                                AudioHelper.Instance.PlayAudio("starteval.mp3");
                                                if (this.cameraView.NumCamerasDetected > 0)
                                                {
                                                    if (this.cameraView.Camera != null)
                                                    {
                                                        // Every available resolution is written to the trace
                                                        // before one is chosen.
                                                        foreach (Microsoft.Maui.Graphics.Size s in this.cameraView.Camera.AvailableResolutions)
                                                        {
                                                            Trace.WriteLine($"x={s.Width}, y ={s.Height}");
                                                        }
                                                        // This takes the first square resolution narrower
                                                        // than 1200. If there is none, the default size is
                                                        // passed and the camera picks its own resolution.
                                                        var resolutions = this.cameraView.Camera.AvailableResolutions.Where(s => s.Width == s.Height && s.Width < 1200);
                                                        var size = resolutions.Any() ? new Microsoft.Maui.Graphics.Size(resolutions.First().Width, resolutions.First().Height) : default(Microsoft.Maui.Graphics.Size);
                                                        Trace.WriteLine($"first x={size.Width}, y ={size.Height}");
                                                        await this.cameraView.StartRecordingAsync(filePath, size);

                                                    }
                                                }
                                                // From here the steps match the version 32 branch:
                                                // timer restart, start time, flags and record icon.
                                                timerTimElpased.Stop();
                                                timerTimElpased.Interval = TimeSpan.FromSeconds(30);
                                                timerTimElpased.Start();
                                                _currentEvalVideoRecordDate = DateTime.UtcNow;
                                                _isplayed = true;
                                                _isvideorecorderenable = true;
                                                this.recordStatus.Source = "startrecord_60.png";
                                            });
                                        }
                                        break;
                                }
                            }
                            // Environment data is updated and change-notified for every status
                            // reply taken under the flag, even when no item matched.
                            this.CurrentCPREnvData.Update();
                            this.OnPropertyChanged("CurrentCPREnvData");
                            this.Dispatcher.Dispatch(async () =>
                            {
                                // The user name entry's soft keyboard is hidden if it is showing,
                                // on the UI thread.
                                if (this.editUserName.IsSoftKeyboardShowing())
                                {
                                    await this.editUserName.HideKeyboardAsync();
                                }
                            });
                            Trace.WriteLine($"CPRDeviceStatus: Mode={data?.Mode} Version = {data?.Version} = {data?.CPRCount} IsRealtimeMode = {data?.IsRealtimeMode} IsCPREvalMode =  {data?.IsCPREvalMode} IsCPREvalCompleteMode =  {data?.IsCPREvalCompleteMode}");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors in status handling are shown to the user in an alert with the
                        // exception message, inner message and stack trace instead of being
                        // rethrown.
                        await this.DisplayAlert("오류", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "확인");
                    }
                }
                break;
        }
    }
}
