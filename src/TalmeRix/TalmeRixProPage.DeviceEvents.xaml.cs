/*
 * Handles parsed CPR device events for the page, choosing by each event's Command how its
 * ParserResult payload is used. The handler returns at once and does the work on a thread-pool
 * task, sending view changes through Dispatcher. Each payload is matched to an entry of
 * CPREvalltems by comparing the entry's device Id, as text, with the payload's DeviceID, and the
 * first match gets the data. The video file name and start time set when a status response starts
 * recording are passed along with real-time and completion data. Compression, completion and some
 * status data are also sent as JSON to the cloud pub/sub channel for the current micro code.
 */
using VelleRio.CloudService.Azure.CloudServices;

using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Media;

namespace TalmeRix;

public partial class TalmeRixProPage : ContentPage
{
    private void devicePage_OnReceivedCPREvalData(DeviceService.DeviceEventArgs e)
    {
        // Everything below runs on a thread-pool task, so the caller is not held up; any exception
        // not caught inside a case is logged by the outer catch rather than reaching the device
        // service.
        Task.Run(async () =>
        {
          
            try
            {
                // Commands that are not listed here, and the ones grouped at the end, fall through
                // with no effect.
                switch(e.Command)
                {
                    case "CPRRealTimeData":
                        // Real-time data updates view-bound entries, so the whole case runs later
                        // on the UI thread; the break below is reached before that work runs.
                        Dispatcher.Dispatch(() =>
                        {
                            try
                            {
                                // If Param is not a ParserResult this throws a
                                // NullReferenceException, which is swallowed by the catch inside
                                // this dispatched block and never reaches the outer log.
                                var data = (e.Param as DeviceService.ParserResult).Data as DeviceService.CPRRealTimeData;

                                // When data is null, data?.DeviceID is null, so an entry whose
                                // Device is null also compares equal and would be picked.
                                var s_collection = CPREvalltems.Where(s => (s.Device?.Id.ToString() == (data?.DeviceID)));
                                if (s_collection != null && s_collection.Count() > 0)
                                {
                                    var s = s_collection.First();
                                    // The video start time and file name are passed on so that the
                                    // sample can be tied to the recording started in the
                                    // CPRDeviceStatus case.
                                    s.UpdateRealtimeData(data, _currentEvalVideoRecordDate, _currentEvalVideoFileName);

                                }
                            }
                            catch (Exception ex)
                            {

                               
                            }
                               
                        });
                        break;
                    // Unlike the real-time case, this case runs directly on the background task,
                    // not through Dispatcher.
                    case "ChestCompressionEvData":
                        {
                           
                            var data = (e.Param as DeviceService.ParserResult).Data as DeviceService.ChestCompressionEvData;
                            // The trace line prints the page's pointer count and the device id,
                            // and writes "" for the id when data is null.
                            System.Diagnostics.Trace.WriteLine($"PointerValueCoount = {PointerValueCoount} {data?.DeviceID}");
                            var s_collection = CPREvalltems.Where(s => (s.Device?.Id.ToString() == (data?.DeviceID)));
                            if (s_collection != null && s_collection.Count() > 0)
                            {
                                var s = s_collection.First();
                                s.UpdateRealtimeData(data);
                                // Each compression event on a matched device stops the timer and
                                // starts it again with a 30 second interval, so the timer only
                                // fires after 30 seconds pass with no compression data.
                                timerTimElpased.Stop();
                                timerTimElpased.Interval = TimeSpan.FromSeconds(30);
                                timerTimElpased.Start();
                            }
                              
                        }
                        // The whole ParserResult is serialized and sent to the pub/sub channel on
                        // a separate task that is not awaited, whether or not a device entry
                        // matched.
                        Task.Run(() => { VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(e.Param)); });
                        break;

                   case "CRPEvalCompleteData":
                        {
                            // Completion data updates the matched entry with the same video date
                            // and file name that the real-time data used, so the final result
                            // stays linked to the same recording.
                            var data = (e.Param as DeviceService.ParserResult).Data as DeviceService.CRPEvalCompleteData;
                            var s_collection = CPREvalltems.Where(s => (s.Device?.Id.ToString() == (data?.DeviceID)));
                            if (s_collection != null && s_collection.Count() > 0)
                            {
                                var s = s_collection.First();
                                s.UpdateCompleteData(data, _currentEvalVideoRecordDate, _currentEvalVideoFileName);
                            }
                        }
                        // The timer is stopped and its interval set to 30 seconds, but it is not
                        // started again in this case.
                        timerTimElpased.Stop();
                        timerTimElpased.Interval = TimeSpan.FromSeconds(30);
                        Task.Run(() => { VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(e.Param)); });

                        // The announcement waits 5 seconds after completion; awaiting Task.Delay
                        // inside the dispatched lambda does not block the UI thread during the
                        // wait.
                        Dispatcher.Dispatch(async () =>
                        {
                            await Task.Delay(5000);
                            // Speaks a fixed Korean completion message through the platform
                            // text-to-speech service; the returned task is not awaited.
                            TextToSpeech.Default.SpeakAsync("응급환자 심폐소생술 품질 측정을 성공하였습니다. 응급의료지원을 종료하셔도 됩니다.").ConfigureAwait(false); ;
                        });
                        break;
                    case "CPRDeviceStatus":
                        try
                        {
                            // Errors in this case are logged here with the micro code and page
                            // type, so the outer catch does not see them.
                            var data = (e.Param as DeviceService.ParserResult).Data as DeviceService.CPRDeviceStatus;

                            System.Diagnostics.Trace.WriteLine("CPRDeviceStatus = " + this.CPREvalltems.Count);
                            // Only the first status after _statuscommandrequest is set gets
                            // handled: the flag is cleared before any work, so later status
                            // packets are ignored until the flag is set again.
                            if (_statuscommandrequest)
                            {
                                _statuscommandrequest = false;

                                var s_collection = CPREvalltems.Where(s => (s.Device?.Id.ToString() == (data?.DeviceID)));
                                if (s_collection != null && s_collection.Count() > 0)
                                {
                                    // The evaluation result is reset and the matched entry's view
                                    // is cleared before the limits are copied in, so a new run
                                    // starts from empty values.
                                    InitEvalResult();
                                    var s = s_collection.First();
                                    s.InitView();
                                    // Cycle, compression and ventilation limits and the
                                    // compression standby interval are copied from the page's
                                    // environment data into the entry's parser, which then judges
                                    // incoming samples against them.
                                    s.CurrentCPRDataParaser.MaxCycleCount = this.CurrentCPREnvData.CycleCount;
                                    s.CurrentCPRDataParaser.MAXCCRunCount = this.CurrentCPREnvData.CCCount;
                                    s.CurrentCPRDataParaser.MAXARRunCount = this.CurrentCPREnvData.ARCount;
                                    s.CurrentCPRDataParaser.CCEventInterval = this.CurrentCPREnvData.CCStandbyInterval;

                                    s.CurrentCPREnvData = this.CurrentCPREnvData;
                                    s.CurrentCPREvalParamters = this.CurrentCPREvalParamters;
                                    s.UdapteStatus(data);
                                    // When data is null the switch value is null and no branch
                                    // runs, so data is known to be non-null inside both branches.
                                    switch (data?.Version.ToString())
                                    {
                                        case "17":
                                            Task.Run(() =>
                                            {
                                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(e.Param));
                                            });

                                            // Mode 1 without complete mode starts a new evaluation
                                            // recording; a status that already reports completion
                                            // only publishes the data.
                                            if (data.Mode == 1 && data.IsCPREvalCompleteMode == false)
                                            {
                                                Dispatcher.Dispatch(async () =>
                                                {

                                                    // The camera is stopped and given 200 ms before a
                                                    // new file is made, then a further 3 second wait
                                                    // comes before the start sound and the recording.
                                                    await cameraView.StopCameraAsync();
                                                    await Task.Delay(200);
                                                    // Each recording gets a new upper-case GUID file
                                                    // name in the app cache directory, and the real-time
                                                    // and completion cases above use that name.
                                                    this._currentEvalVideoFileName = Guid.NewGuid().ToString().ToUpper() + ".mp4";
                                                    var filePath = Path.Combine(FileSystem.CacheDirectory, _currentEvalVideoFileName);
                                                    await Task.Delay(3000);
                                                    Helpers.AudioHelper.Instance.PlayAudio("starteval.mp3");


                                                    // Recording only starts when a camera is detected
                                                    // and selected; otherwise the timer, start time and
                                                    // flags below are still set and no file is written.
                                                    if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
                                                    {
                                                        foreach (var r in cameraView.Camera.AvailableResolutions)
                                                        {
                                                            System.Diagnostics.Trace.WriteLine($"x={r.Width}, y ={r.Height}");
                                                        }
                                                        // This picks the first square resolution narrower
                                                        // than 1200 px, in the camera's list order. For
                                                        // example, from 1920x1080, 1080x1080 and 1440x1440
                                                        // it takes 1080x1080. With none, the default size (0x0)
                                                        // lets the camera choose.
                                                        var squareResolutions = cameraView.Camera.AvailableResolutions.Where(s => (s.Width == s.Height && s.Width < 1200));

                                                        System.Diagnostics.Trace.WriteLine($"first x={squareResolutions.FirstOrDefault().Width}, y ={squareResolutions.FirstOrDefault().Height}");

                                                        // FirstOrDefault is called twice on the same filter;
                                                        // both calls return the same resolution as long as
                                                        // the camera's list is unchanged.
                                                        var result = await cameraView.StartRecordingAsync(filePath, new Size(squareResolutions.FirstOrDefault().Width, squareResolutions.FirstOrDefault().Height));
                                                    }



                                                    // The 30 second timer is restarted when the
                                                    // recording begins, and compression events then keep
                                                    // restarting it.
                                                    timerTimElpased.Stop();
                                                    timerTimElpased.Interval = TimeSpan.FromSeconds(30);



                                                    timerTimElpased.Start();
                                                    // The start time is taken in UTC after the recording
                                                    // call returns, so it is later than the moment the
                                                    // camera started writing.
                                                    this._currentEvalVideoRecordDate = DateTime.UtcNow;
                                                    this._isplayed = true;
                                                    this._isvideorecorderenable = true;

                                                    this.recordStatus.Source = "startrecord_60.png";

                                                });
                                            }
                                            break;
                                        case "32":
                                            {
                                                // Version 32 sends the page's environment data and
                                                // then the status back, over BLE when that link is
                                                // up and through the cloud pub/sub channel
                                                // otherwise, with a 200 ms gap so the two messages
                                                // are sent in that order.
                                                if(DeviceService.ServiceBLEManager.Instance.IsConnected)
                                                {
                                                    await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(new DeviceService.ParserResult { Result = "CurrentCPREnvData", Data = this.CurrentCPREnvData }));
                                                    await Task.Delay(200);
                                                    await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(new DeviceService.ParserResult { Result = "CPRDeviceStatus", Data = data }));
                                                 
                                                }
                                                else
                                                {
                                                    VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(new DeviceService.ParserResult { Result = "CurrentCPREnvData", Data = this.CurrentCPREnvData }));
                                                    await Task.Delay(200);
                                                    VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(new DeviceService.ParserResult { Result = "CPRDeviceStatus", Data = data }));
                                                }

                                                // In real-time mode the measurement label is set to
                                                // white text on the PointValueColor resource, and
                                                // the measurement views are hidden.
                                                if (data.Mode == 1 && data.IsRealtimeMode == true)
                                                {
                                                    Dispatcher.Dispatch(() =>
                                                    {
                                                        this.CurrentCPRMeasurementLabel.TextColor = Colors.White;
                                                        this.CurrentCPRMeasurementLabel.BackgroundColor = (Color)Resources["PointValueColor"];
                                                        try
                                                        {
                                                            // Cancelling the Lottie animation may throw; the
                                                            // error is ignored so the label and visibility
                                                            // changes after it still run.
                                                            lottieView.CancelAnimations();
                                                        }
                                                        catch (Exception ex)
                                                        {

                                                        }
                                                        // This block is only reached from the version 32
                                                        // branch, where it shows the disconnect label and
                                                        // hides the measurement labels and the device
                                                        // evaluation view.
                                                        switch (data.Version.ToString())
                                                        {
                                                            case "17":
                                                                this.disconnectLabel.IsVisible = false;

                                                                this.CurrentCPREvalMeasurementLabel.IsVisible = false;

                                                                this.CurrentCPRMeasurementLabel.IsVisible = false;
                                                                this.DevicesCPREvalView.IsVisible = false;
                                                                break;
                                                            case "32":
                                                                this.disconnectLabel.IsVisible = true;
                                                                this.CurrentCPREvalMeasurementLabel.IsVisible = false;

                                                                this.CurrentCPRMeasurementLabel.IsVisible = false;
                                                                this.DevicesCPREvalView.IsVisible = false;
                                                                break;
                                                        }





                                                    });

                                                }
                                            }
                                             break;
                                    }
                                }

                                // Runs on every handled status, even when no device entry matched,
                                // so the environment data is updated and bindings are refreshed
                                // either way.
                                this.CurrentCPREnvData.Update();
                                OnPropertyChanged("CurrentCPREnvData");



                                Dispatcher.Dispatch(() =>
                                {




                                });


                                // With a null payload every field prints as empty text rather than
                                // throwing.
                                System.Diagnostics.Trace.WriteLine($"CPRDeviceStatus: Mode={data?.Mode} Version = {data?.Version} = {data?.CPRCount} IsRealtimeMode = {data?.IsRealtimeMode} IsCPREvalMode =  {data?.IsCPREvalMode} IsCPREvalCompleteMode =  {data?.IsCPREvalCompleteMode}");
                            }
                        }
                        catch (Exception ex)
                        {
                            // The message joins the exception text, the inner exception text if
                            // there is one, and the stack trace.
                            Helpers.LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);

                        }

                        break;

                    // These acknowledgement and extended data commands are accepted and ignored.
                    case "CRPAckData":
                    case "CPRCompleteStatusExtData":
                    case "CRPEvalEventData":
                    case "CRPEvalExtTotalCompleteData":
                        break;

                }
                
            }
            catch (Exception ex)
            {
                // Logs any failure not already caught in a case, such as a null Param in the
                // compression or completion case.
                Helpers.LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);

            }
        });

    }
       

    }
