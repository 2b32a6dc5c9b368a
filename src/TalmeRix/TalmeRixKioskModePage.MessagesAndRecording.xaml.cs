/*
 * Handles messages from CPR training devices and drives evaluation recording on the kiosk page.
 * OnMessageArrived switches on the command string, finds the panel in CPREvalltems whose device
 * name matches the message, and forwards real-time, compression or completion data to it, along
 * with the current recording time and video file name. A device status message resets the
 * evaluation result and reconfigures the matching panel from CurrentCPREnvData, then refreshes the
 * environment data and requests an environment set on the UI thread. StartRecordingAsync sets the
 * shared file name and record time and restarts a 30-second timer. Completion data triggers
 * StopRecordingAsync, which stops that timer.
 */
namespace TalmeRix
{
    using CommunityToolkit.Maui.Storage;
    using DeviceService;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Layouts;
    using Syncfusion.Maui.ProgressBar;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using static TalmeRix.TalmeRixKioskModePage.CPREvalPanel;

    /// <summary>
    /// 응급처치 시 가슴압박 등의 실습평가 Page
    /// </summary>
    public partial class TalmeRixKioskModePage : ContentPage
    {
        /// <summary>
        /// 응급처치 시 가슴압박 등의 장치 메세지 수신함수
        /// </summary>
        private async void OnMessageArrived(CPRDevideMessageArgs e)
        {
            // Commands not listed here fall through with no action, and the port-closed and ack
            // commands are explicitly ignored.
            switch (e.Command)
            {
                case "CPRDevicePortClosed":
                case "CRPAckData":
                    break;
                case "CPRRealTimeData":
                    var data1 = (e.Param as ParserResult).Data as CPRRealTimeData;
                    // Any exception from the lookup or the panel update is caught and discarded,
                    // and handling continues with the next message.
                    try
                    {
                        // Panels are matched by device name, and if several share a name only the
                        // first one receives the data.
                        var temp = this.CPREvalltems.Where(s => s.BTSDevice?.DeviceName == data1?.DeviceName);
                        if (temp != null && temp.Count() > 0)
                        {
                            // Passes the record time and file name set by the last
                            // StartRecordingAsync call, so samples are tied to that recording.
                            temp.First().UpdateRealtimeData(data1, _currentEvalVideoRecordDate, _currentEvalVideoFileName);
                        }
                    }
                    catch (Exception){}
                    break;
                case "ChestCompressionEvData":
                    var data2 = (e.Param as ParserResult).Data as ChestCompressionEvData;
                    Trace.WriteLine($"PointerValueCoount = {this.PointerValueCoount} {data2?.DeviceID}");
                    var temp2 = this.CPREvalltems.Where(s => s.BTSDevice?.DeviceName == data2?.DeviceName);
                    if (temp2 != null && temp2.Count() > 0)
                    {
                        temp2.First().UpdateRealtimeData(data2);
                        // Stopping and restarting the timer resets its countdown, so each
                        // compression event postpones the next tick by a full interval (30 seconds
                        // after StartRecordingAsync).
                        timerTimElpased.Stop();
                        timerTimElpased.Start();
                    }
                    // The sound plays on a thread-pool task that is not awaited, so the handler
                    // does not wait for playback.
                    _ = Task.Run(() => this.PlayerpressionSound());
                    break;
                case "CRPEvalCompleteData":
                    var data3 = (e.Param as ParserResult).Data as CRPEvalCompleteData;

                    var temp3 = this.CPREvalltems.Where(s => s.BTSDevice?.DeviceName == data3?.DeviceName);
                    if (temp3 != null && temp3.Count() > 0)
                    {
                        // Completion data is stored with the same recording time and file name as
                        // the real-time samples of this run.
                        temp3.First().UpdateCompleteData(data3, _currentEvalVideoRecordDate, _currentEvalVideoFileName);
                    }

                    _ = Task.Run(() => this.PlayerCompleteSound());
                    // Stopping is queued on the UI dispatcher after the panel has received the
                    // completion data, and its task is discarded.
                    this.Dispatcher.Dispatch(() => {

                        _ = this.StopRecordingAsync();
                    });
                    break;
                case "CPRDeviceStatus":
                    try
                    {
                        var data = (e.Param as ParserResult).Data as CPRDeviceStatus;
                        Trace.WriteLine($"CPRDeviceStatus = {data?.DeviceName}");
                        var temp4 = this.CPREvalltems.Where(s => s.BTSDevice?.DeviceName == data?.DeviceName);
                        if (temp4 != null && temp4.Count() > 0)
                        {
                            // The page result and the panel view are cleared before the panel is
                            // configured for a new run.
                            this.InitEvalResult();

                            temp4.First().InitView();

                            // The parser limits come from CurrentCPREnvData: cycle count, CC and
                            // AR run counts, and the CC event interval taken from
                            // CCStandbyInterval.
                            temp4.First().CurrentCPRDataParaser.MaxCycleCount = this.CurrentCPREnvData.CycleCount;
                            temp4.First().CurrentCPRDataParaser.MAXCCRunCount = this.CurrentCPREnvData.CCCount;
                            temp4.First().CurrentCPRDataParaser.MAXARRunCount = this.CurrentCPREnvData.ARCount;
                            temp4.First().CurrentCPRDataParaser.CCEventInterval = this.CurrentCPREnvData.CCStandbyInterval;

                            temp4.First().CurrentCPREnvData = this.CurrentCPREnvData;
                            temp4.First().CurrentCPREvalParamters = this.CurrentCPREvalParamters;

                            // The status is applied only after the panel has its environment data
                            // and evaluation parameters.
                            temp4.First().UdapteStatus(data);

                            Trace.WriteLine($"CycleCount = {this.CurrentCPREnvData.CycleCount}, CCCount = {this.CurrentCPREnvData.CCCount} ARCount = {this.CurrentCPREnvData.ARCount} ");

                            switch (data.Version)
                            {
                                case 0x20:
                                    if (data.Mode == (int)CPRDeviceStatus.eCPRMode.CPREval && data.IsRealtimeMode)
                                    {
                                        this.Dispatcher.Dispatch(async () =>
                                        {

                                        });
                                    }
                                    break;
                                case 0x11:
                                    if (data.Mode == (int)CPRDeviceStatus.eCPRMode.CPREval && data.IsCPREvalCompleteMode == false)
                                    {
                                        this.Dispatcher.Dispatch(async () =>
                                        {

                                        });
                                    }
                                    break;
                            }
                        }

                        // This runs even when no panel matched, so every status message refreshes
                        // the environment data and queues an environment-set request on the UI
                        // thread.
                        CurrentCPREnvData.Update();
                        this.OnPropertyChanged("CurrentCPREnvData");
                        this.Dispatcher.Dispatch(() => { _=ReqeustEnvSet(); });

                        Trace.WriteLine($"CPRDeviceStatus: Mode={data.Mode} Version = {data.Version} = {data.CPRCount} IsRealtimeMode = {data.IsRealtimeMode} IsCPREvalMode =  {data.IsCPREvalMode} IsCPREvalCompleteMode =  {data.IsCPREvalCompleteMode}");
                    }
                    catch(Exception exe)
                    {
                        // Because the handler is async void, the alert is how errors in status
                        // handling are reported: it shows the message, the inner message and the
                        // stack trace.
                        await this.DisplayAlert("오류", $"{this.GetType().Name}= {exe.Message}{exe.InnerException?.Message} {exe.StackTrace}", "확인");
                    }
                    break;
            }
        }

        /// <summary>
        /// 평가 녹화 시작
        /// </summary>
        private async Task StartRecordingAsync()
        {
            // Returns at once while the page is busy, keeping the previous file name and record
            // time.
            if (this.IsBusy) { return; }
            try
            {
                await Task.Delay(200);

                // Each call builds a new uppercase GUID followed by .mp4, so every recording gets
                // a distinct name.
                _currentEvalVideoFileName = $"{Guid.NewGuid().ToString().ToUpper()}.mp4";
                var PhotoFilePath = Path.Combine(FileSystem.CacheDirectory, _currentEvalVideoFileName);

                timerTimElpased.Stop();
                // The interval is changed while the timer is stopped, so it takes effect from the
                // following Start.
                timerTimElpased.Interval = TimeSpan.FromSeconds(30);

                timerTimElpased.Start();

                // The record time is stored in UTC and is passed on with each later data message.
                _currentEvalVideoRecordDate = DateTime.UtcNow;
                _isplayed = true;
                _isvideorecorderenable = true;
                recordStatus.Source = "startrecord_60.png";

                // The spoken announcement is queued on the dispatcher and waits 2 seconds; it is
                // not awaited, so this method returns before the speech.
                this.Dispatcher.Dispatch(async () => {

                    await Task.Delay(2000);
                    await DravaRen.Helpers.AXIAPIController.SynthesisToSpeakerAsync("YOUR_SPEECH_APP_ID", "평가를 시작합니다.");
                });
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("오류", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "확인");
            }
        }

        /// <summary>
        /// 평가 녹화 종료
        /// </summary>
        private async Task StopRecordingAsync()
        {
            try
            {
                Trace.WriteLine("StopRecordingAsync......");

                // Only the timer is stopped here, and errors are written to the trace instead of
                // being shown in an alert.
                timerTimElpased.Stop();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }
    }
}
