/*
 * Handles packets from CPR training devices for a page that shows several evaluation panels,
 * choosing what to do from each packet's Command string. Each packet is matched to a panel by its
 * DeviceID and handed to that panel. Compression, completion and status packets are also turned
 * into JSON and sent to a cloud pub/sub channel on a background task. A status packet that enters
 * evaluation mode starts a camera recording, and a completion packet stops it. The video file name
 * and UTC start time set at that point are shared fields, passed to later realtime and completion
 * updates. In debug mode, realtime samples also go through a step parser whose events are logged
 * to a text panel.
 */
using Camera.MAUI;
using System.Runtime.CompilerServices;

namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{
    void Instance_DeviceRead(object sender, DeviceService.DeviceEventArgs e)
    {
        // Every branch below changes page controls or page fields, so the whole switch runs on the
        // main thread. The device event's own thread only queues the work.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            switch (e.Command)
            {
                // Acknowledgement packets are accepted and ignored.
                case "CRPAckData":
                    break;
                case "CPRRealTimeData":
                    // The payload comes out with two as-casts. If the parser result holds another
                    // type, data is null, and only the null-conditional checks below guard against
                    // it.
                    DeviceService.CPRRealTimeData data = (e.Param as DeviceService.ParserResult).Data as DeviceService.CPRRealTimeData;
                    try
                    {
                        // A panel matches when its device Id, as a string, equals the packet's
                        // DeviceID text. Only the first match is updated, together with the
                        // current video file name and record date.
                        var PanelList = CPREvalltems.Where(s => s.Device?.Id.ToString() == data?.DeviceID);

                        if (PanelList != null && PanelList.Count() > 0)
                        {
                            PanelList.First().UpdateRealtimeData(data, _currentEvalVideoRecordDate, _currentEvalVideoFileName);
                        }

                        // For Debug
                        if (IsDebugMode)
                        {

                            // Everything in this debug block is skipped outside debug mode,
                            // including the rolling lists and the three value labels updated at
                            // the end. Each sample is fed to the parser, which returns a CPRState
                            // telling which log line to write.
                            var evt = _CPRDataParaser.Add(data);
                            switch (evt)
                            {
                                case CPRState.CancelEvent:
                                    // Depth values are in tenths of a millimetre and times in
                                    // hundredths of a second. For example, Depth 523 shows as
                                    // 52.3mm and CCEventInterval 60 shows as 0.6s.
                                    chatPELTAVIAViewPanel.Add($"CancelEvent : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회:  {_CPRDataParaser.Depth / 10.0}mm, {_CPRDataParaser.DepthMax / 10.0}mm. {_CPRDataParaser.DepthMin / 10.0}mm  Interval: {_CPRDataParaser.CCEventInterval / 100.0}s Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                                    break;

                                case CPRState.Debug:
                                    chatPELTAVIAViewPanel.Add($"DebugString :" + _CPRDataParaser.DebugString, Colors.Red, true);
                                    break;

                                case CPRState.AREventReady:
                                    chatPELTAVIAViewPanel.Add($"AREventReady : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회 Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                                    break;

                                case CPRState.CCEventReady:
                                    // The ready message is logged only when the parser has AR data
                                    // stored for the current cycle. Its HOT value is read from
                                    // that entry.
                                    var ardata = _CPRDataParaser.GetLastARDataOnCycle(_CPRDataParaser.CycleCount);
                                    if (ardata != null)
                                    {
                                        var _ardata = ardata.Data as CRPEvalAREventData;
                                        chatPELTAVIAViewPanel.Add($"CCEventReady : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회 HOT: {_ardata?.HOT / 100.0}s  Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                                    }
                                    break;

                                case CPRState.CCEventCompression:
                                    // On the first cycle, a start marker is logged once, at the
                                    // first compression.
                                    if (_CPRDataParaser.CycleCount == 1)
                                    {
                                        if (_CPRDataParaser.CCRunCount == 1)
                                        {
                                            chatPELTAVIAViewPanel.Add($"DebugString Ouput : Start.... ", Colors.Red, true);
                                        }
                                    }
                                    else
                                    {
                                        // On later cycles, the second compression of a cycle
                                        // (CCRunCount 2) is the point where the last AR event of
                                        // the cycle is logged, with one line for each breath in
                                        // its List.
                                        if (_CPRDataParaser.CCRunCount - 1 == 1)
                                        {
                                            var _lastardata = _CPRDataParaser.GetLastAREventDataOnCycle(_CPRDataParaser.CycleCount);
                                            if (_lastardata != null)
                                            {
                                                chatPELTAVIAViewPanel.Add($"LastAR Data : HOT  {_lastardata.HOT / 100.0}s  PostureChangeTime1  {_lastardata.PostureChangeTime1 / 100.0}s PostureChangeTime2  {_lastardata.PostureChangeTime2 / 100.0}s :Timestamp{_CPRDataParaser.TimeStamp}s", Colors.Red, true);
                                                foreach (var item in _lastardata.List)
                                                {
                                                    chatPELTAVIAViewPanel.Add($"LastAR DataItem : {item.BreathingCapacity}ml   BreathingInHTime  {item.BreathingInHTime / 100.0}s  BreathingExHTime  {item.BreathingExHTime / 100.0} :Timestamp{_CPRDataParaser.TimeStamp}s", Colors.Red, true);
                                                }

                                            }
                                            else
                                            {
                                                chatPELTAVIAViewPanel.Add($"DebugString Ouput : ardata = null", Colors.Red, true);
                                            }

                                        }
                                    }

                                    // The entry for the current cycle and compression count is
                                    // logged. If the parser holds none for that pair, only the
                                    // counts are written, in red.
                                    var lastdata = _CPRDataParaser.GetLastCCDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
                                    if (lastdata != null)
                                    {

                                        chatPELTAVIAViewPanel.Add($"CCEventCompression : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회: {lastdata.CompressDept / 10.0}mm,  {lastdata.RelaxationHeight / 10.0}mm, Interval: {lastdata.CompressInterval / 100.0}s  :EvtTimestamp{lastdata.EventTimestamp / 100.0}s :Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                                    }
                                    else
                                    {
                                        chatPELTAVIAViewPanel.Add($"DebugString Ouput : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회", Colors.Red, true);
                                    }
                                    break;

                                case CPRState.AREventInH:
                                    // On inhalation, the entry is looked up by the current
                                    // ARRunCount.
                                    var ardatain = _CPRDataParaser.GetLastARDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);
                                    if (ardatain != null)
                                    {
                                        chatPELTAVIAViewPanel.Add($"AREventInH :Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회: {ardatain.BreathingCapacity}ml {ardatain.BreathingInHTime / 100.0}s / {ardatain.BreathingExHTime / 100.0}s  Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                                    }

                                    break;

                                case CPRState.AREventExH:
                                    // On exhalation, the lookup uses ARRunCount minus one, so it
                                    // reads the breath counted before the current value.
                                    var ardataex = _CPRDataParaser.GetLastARDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount - 1);
                                    if (ardataex != null)
                                    {
                                        chatPELTAVIAViewPanel.Add($"AREventExH : Cycle {_CPRDataParaser.CycleCount} 회 / {_CPRDataParaser.ARRunCount}회: {ardataex.BreathingCapacity}ml {ardataex.BreathingInHTime / 100.0}s / {ardataex.BreathingExHTime / 100.0}s   Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue, true);
                                    }

                                    break;

                                case CPRState.Complete:
                                    // Prints the parser's total levels and the total compression
                                    // and HOT times, in seconds.
                                    chatPELTAVIAViewPanel.Add($"Complete : Total {_CPRDataParaser.TotalCPRLevel} CC {_CPRDataParaser.TotalCCLevel} 점 AR {_CPRDataParaser.TotalARLevel} 점 HOT {_CPRDataParaser.TotalHOTLevel} 점  CCF {_CPRDataParaser.TotalCCFLevel} 점  CCTime {_CPRDataParaser.TotalComressionTime / 100.0}s HOTTime {_CPRDataParaser.TotalHOTTime / 100.0}s", Colors.Red, true);

                                    break;
                            }

                            // Takes the previous sample's running timestamp and its raw 8-bit tag.
                            // Both are 0 when the list is empty, so the first sample's timestamp
                            // equals its own tag.
                            var lasttime = CPRDataList.LastOrDefault() != null ? CPRDataList.LastOrDefault().Timestamp : 0;
                            var lastdata2 = CPRDataList.LastOrDefault() != null ? CPRDataList.LastOrDefault().TimeTag : 0;
                            // Adds the tag difference to the running timestamp and allows for the
                            // tag wrapping around. For example, previous tag 250 and new tag 5
                            // give 0xFF minus 245, which is 10 added. Previous tag 10 and new tag
                            // 30 give 20 added.
                            lasttime += data.TimerElasped < lastdata2 ? 0xFF - (lastdata2 - data.TimerElasped) : data.TimerElasped - lastdata2;
                            CPRData cprdata = new CPRData { TimeTag = data.TimerElasped, Timestamp = lasttime, Time = $"{lasttime / 100.0}", Height = data.Depth };

                            CPRDataList.Add(cprdata);
                            // Both lists keep a rolling window of the newest 200 samples, dropping
                            // the oldest first.
                            if (CPRDataList.Count > 200) { CPRDataList.RemoveAt(0); }

                            // The breathing sample reuses the compression sample's time, so both
                            // lists share one time axis.
                            CPRData cprBcdata = new CPRData { Time = $"{lasttime / 100.0}", Height = data.BreathingCapacity };
                            CPRBCDataList.Add(cprBcdata);
                            if (CPRBCDataList.Count > 200) { CPRBCDataList.RemoveAt(0); }

                            ccDepth.Text = $"{data.Depth / 10.0} mm";
                            arBC.Text = $"{data.BreathingCapacity}ml";
                            // The posture label shows one of two fixed strings, chosen only by
                            // whether IsNormalPressurePosture is true.
                            postureData.Text = data.IsNormalPressurePosture == true ? "정상" : "오류";
                        }
                    }
                    catch (Exception ) { }
                    break;

                case "ChestCompressionEvData":

                    DeviceService.ChestCompressionEvData chestcomdata = (e.Param as DeviceService.ParserResult).Data as DeviceService.ChestCompressionEvData;
                    // For debug
                    System.Diagnostics.Trace.WriteLine($"PointerValueCoount = {PointerValueCoount} {chestcomdata?.DeviceID}");
                    // Same DeviceID matching as the realtime case. The first compression event
                    // hides the start message.
                    var PanelchestList = CPREvalltems.Where(s => s.Device?.Id.ToString() == chestcomdata?.DeviceID);

                    if (PanelchestList != null && PanelchestList.Count() > 0)
                    {
                        if (startEvalMessage.IsVisible)
                        {
                            startEvalMessage.IsVisible = false;
                        }

                        PanelchestList.First().UpdateRealtimeData(chestcomdata);
                        // Stopping and then starting the timer restarts it on every compression
                        // event that matches a panel.
                        timerTimElpased.Stop();
                        timerTimElpased.Start();
                    }

                    // The whole parser result is sent to the channel named by the current code,
                    // whether or not a panel matched. Task.Run keeps the serialization and send
                    // off the main thread. The task is discarded, so a failure there is not seen
                    // here.
                    _ = Task.Run(() =>
                    {

                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(e.Param));
                    });
                    break;
                case "CRPEvalCompleteData":

                    DeviceService.CRPEvalCompleteData evaldata = (e.Param as DeviceService.ParserResult).Data as DeviceService.CRPEvalCompleteData;
                    var PanleEvalList = CPREvalltems.Where(s => s.Device?.Id.ToString() == evaldata?.DeviceID);

                    if (PanleEvalList != null && PanleEvalList.Count() > 0)
                    {
                        if (startEvalMessage.IsVisible)
                        {
                            startEvalMessage.IsVisible = false;
                        }

                        // The completion data is stored with the same video name and record date
                        // as the realtime updates, which links the result to its recording.
                        PanleEvalList.First().UpdateCompleteData(evaldata, _currentEvalVideoRecordDate, _currentEvalVideoFileName);
                    }

                    _ = Task.Run(() =>
                    {
                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(e.Param));
                    });

                    //video stop
                    this.Dispatcher.Dispatch(async () =>
                    {
                        try
                        {

                            System.Diagnostics.Trace.WriteLine("StopRecordingAsync......");
                            timerTimElpased.Stop();
                            if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
                            {
                                // The 1.5 second wait keeps the camera recording a little past the
                                // completion packet before stopping. The wait and the stop happen
                                // only when a camera is present.
                                await Task.Delay(1500);
                                var result = await cameraView.StopRecordingAsync();
                                System.Diagnostics.Trace.WriteLine($"StopRecordingAsync ={result.ToString()}......");
                            }
                            // The flags and the stop icon are set even when no camera was found. A
                            // failure in the stop is only traced.
                            _isplayed = true;
                            _isvideorecorderenable = false;
                            recordStatus.Source = "stoprecord_64.png";
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                        }
                    });
                    break;

                case "CPRDeviceStatus":

                    DeviceService.CPRDeviceStatus statusdata = (e.Param as DeviceService.ParserResult).Data as DeviceService.CPRDeviceStatus;
                    var PanleList = CPREvalltems.Where(s => s.Device?.Id.ToString() == statusdata?.DeviceID);

                    if (PanleList != null && PanleList.Count() > 0)
                    {
                        PanleList.First().UdapteStatus(statusdata);

                        // Unlike the other packets, a status packet is forwarded to the cloud only
                        // when a panel matched its DeviceID.
                        _ = Task.Run(() =>
                        {
                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(e.Param));
                        });

                        // Mode 1 with no completion flag starts an evaluation. Every status packet
                        // that meets this condition runs the start sequence again and creates a
                        // new file name.
                        if (statusdata.Mode == 1 && statusdata.IsCPREvalCompleteMode == false)
                        {
                            startEvalMessage.IsVisible = true;

                            this.Dispatcher.Dispatch(async () =>
                            {
                                // The camera preview is stopped before recording. The pause
                                // afterwards gives it time before the file path is built.
                                await cameraView.StopCameraAsync();

                                await Task.Delay(200);
                                // Each evaluation records to a new upper-case GUID file in the app
                                // cache directory. The later realtime and completion updates use
                                // this name to refer to it.
                                _currentEvalVideoFileName = Guid.NewGuid().ToString().ToUpper() + ".mp4";
                                var filePath = System.IO.Path.Combine(FileSystem.CacheDirectory, _currentEvalVideoFileName);
                                // About 3.2 seconds pass between the status packet and the start
                                // prompt sound. The recording starts only after that.
                                await Task.Delay(3000);
                                Helpers.AudioHelper.Instance.PlayAudio("starteval.mp3");
                                if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
                                {
                                    foreach (var d in cameraView.Camera.AvailableResolutions)
                                    {
                                        System.Diagnostics.Trace.WriteLine($"x={d.Width}, y ={d.Height}");
                                    }

                                    // Only square resolutions narrower than 1200 are used. If the
                                    // camera offers none, the default size is passed and the
                                    // camera picks its own resolution.
                                    var list = cameraView.Camera.AvailableResolutions.Where(s => s.Width == s.Height && s.Width < 1200);
                                    // Takes the first resolution, in the camera's listing order,
                                    // that meets the filter.
                                    var res = list.FirstOrDefault();
                                    System.Diagnostics.Trace.WriteLine($"first x={res.Width}, y ={res.Height}");
                                    await cameraView.StartRecordingAsync(filePath, new Size(res.Width, res.Height));
                                }

                                // The elapsed timer restarts and the UTC record date is set only
                                // after recording has been asked to start. Updates that arrive
                                // before then still carry the previous name and date.
                                timerTimElpased.Stop();
                                timerTimElpased.Start();
                                _currentEvalVideoRecordDate = DateTime.UtcNow;
                                _isplayed = true;
                                _isvideorecorderenable = true;
                                recordStatus.Source = "startrecord_60.png";
                            });
                        }
                    }

                    // Every status packet is traced, whether or not a panel matched.
                    System.Diagnostics.Trace.WriteLine($"CPRDeviceStatus: Mode={statusdata.Mode} Version = {statusdata.Version} = {statusdata.CPRCount} IsRealtimeMode = {statusdata.IsRealtimeMode} IsCPREvalMode =  {statusdata.IsCPREvalMode} IsCPREvalCompleteMode =  {statusdata.IsCPREvalCompleteMode}");
                    break;
            }
        });
    }
}
