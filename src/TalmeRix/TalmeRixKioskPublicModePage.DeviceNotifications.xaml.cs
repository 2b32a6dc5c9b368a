/*
 * Handles notifications from connected CPR training devices, choosing work by the command string
 * of each BaseNotify. Each payload is unwrapped from a ParserResult, matched to an evaluation item
 * by device name, and passed to that item. The page's recording flags, elapsed timer, record date
 * and video file name are shared between cases, so a status message that starts an evaluation sets
 * the date and file name that later realtime and completion messages carry. UI work goes through
 * Dispatcher, while some timer stops run on the thread pool.
 */
using TalmeRix.AppUtil;
using Bluebird.DeviceLibrary;
using DeviceService;
using Microsoft.CognitiveServices.Speech;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using System.ComponentModel;
using System.Diagnostics;


namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage : ContentPage,INotifyPropertyChanged
{
  


    /// <summary>
    /// Being async void, callers cannot await it, and it returns to them at the first await inside
    /// a case.
    /// </summary>
    private async void HandlePageOpen(BaseNotify e)
    {
        string command = e.Command;
        switch (command)
        {
            // Port-closed and ack commands are accepted but do nothing, and any other command
            // string matches no case and is ignored.
            case "CPRDevicePortClosed":
                break;

            case "CPRRealTimeData":
                {
                    // The as casts yield null for a payload of another type, and a null event then
                    // matches only items that have no device or no device name.
                    var event1 = (e.Param as ParserResult).Data as CPRRealTimeData;
                    //컨프롤링 이벤트 시작
                    try
                    {
                        // Only the first item whose device name matches gets the data, together
                        // with the current record date and video file name; when nothing matches,
                        // the sample is dropped.
                        var rr = CPREvalltems.Where(s => s.BTSDevice?.DeviceName == event1?.DeviceName);
                        if (rr != null && rr.Count() > 0)
                            rr.First().UpdateRealtimeData(event1, _currentEvalVideoRecordDate, _currentEvalVideoFileName);
                    }
                    catch (Exception ex)
                    {

                    }
                    //컨프롤링 이벤트 종료
                }
                break;
            case "ChestCompressionEvData":
                {
                    var event1 = (e.Param as ParserResult).Data as ChestCompressionEvData;

                    // With a null event, the device ID prints as blank.
                    Trace.WriteLine($"PointerValueCoount = {PointerValueCoount} {event1?.DeviceID}");


                    var rr = CPREvalltems.Where(s => s.BTSDevice?.DeviceName == event1?.DeviceName);
                    if (rr != null && rr.Count() > 0)
                    {
                        rr.First().UpdateRealtimeData(event1);
                        // Restarting the timer on every matched compression pushes back its next
                        // tick, so it fires only after a full interval with no compressions; with
                        // the 30-second interval set at evaluation start, a compression at 10 s
                        // moves the tick to 40 s.
                        timerTimElpased.Stop();
                        timerTimElpased.Start();
                    }



                    // The parameterless HandlePageOpen overload runs on the thread pool and is not
                    // awaited, so this case returns before it finishes.
                    Task.Run(async () =>
                    {
                        await HandlePageOpen();
                    });
                }
                break;

            case "CRPEvalCompleteData":
                var event2 = (e.Param as ParserResult).Data as CRPEvalCompleteData;
                
                // The completion summary is stored with the same record date and file name that
                // the realtime samples of this session used.
                var rr3 = CPREvalltems.Where(s => s.BTSDevice?.DeviceName == event2?.DeviceName);
                if (rr3 != null && rr3.Count() > 0)
                    rr3.First().UpdateCompleteData(event2,_currentEvalVideoRecordDate,_currentEvalVideoFileName);

                // Any error from stopping the timer off the UI thread is only traced.
                Task.Run(async () =>
                {
                    try
                    {
                        Trace.WriteLine("StopRecordingAsync......");
                        timerTimElpased.Stop();
                    }
                    catch (Exception exc)
                    {
                        Trace.WriteLine($"{GetType().Name}= {exc.Message}{exc.InnerException?.Message} {exc.StackTrace}");
                    }
                });
                // The results page opens on the UI thread with evalDataList, queued separately
                // from the timer stop, so the two have no fixed order.
                Dispatcher.Dispatch(async () =>
                {
                    await StartEvalResultedPage(evalDataList);
                });

                break;
            case "CPRDeviceStatus":
                // Unlike the other cases, any exception here, including a null status event, is
                // shown to the user as an alert with message and stack trace.
                try
                {
                    var event1 = (e.Param as ParserResult).Data as CPRDeviceStatus;
                    Trace.WriteLine($"CPRDeviceStatus = {event1?.DeviceName}");

                    var rr = CPREvalltems.Where(s => s.BTSDevice?.DeviceName == event1?.DeviceName);
                    if (rr != null && rr.Count() > 0)
                    {
                        // Results and view are reset first, and the cycle, compression and airway
                        // limits and the standby interval are copied from CurrentCPREnvData onto
                        // the item's parser before its status is applied.
                        InitEvalResult();
                        rr.First().InitView();
                        rr.First().CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                        rr.First().CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                        rr.First().CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                        rr.First().CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                        rr.First().CurrentCPREnvData = CurrentCPREnvData;
                        rr.First().CurrentCPREvalParamters = CurrentCPREvalParamters;
                        rr.First().UdapteStatus(event1);

                        Trace.WriteLine($"CycleCount = {CurrentCPREnvData.CycleCount}, CCCount = {CurrentCPREnvData.CCCount} ARCount = {CurrentCPREnvData.ARCount} ");


                        // Only versions 0x20 and 0x11 lead to further work; any other version gets
                        // just the status update above.
                        switch (event1.Version)
                        {
                            case 0x20:
                                if (event1.Mode == 1 &&
                                    event1.IsRealtimeMode)
                                {
                                    Dispatcher.Dispatch(async () =>
                                    {
                                        // After a 200 ms wait on the UI thread, a new upper-case
                                        // GUID file name is made, and with the UTC date set below
                                        // it tags all later data of this evaluation.
                                        await Task.Delay(200);

                                        _currentEvalVideoFileName = $"{Guid.NewGuid().ToString().ToUpper()}.mp4";

                                        var rt = Path.Combine(FileSystem.CacheDirectory, _currentEvalVideoFileName);


                                        // Stopping before setting the 30-second interval makes the
                                        // countdown begin now.
                                        timerTimElpased.Stop();
                                        timerTimElpased.Interval = TimeSpan.FromSeconds(30);
                                        timerTimElpased.Start();

                                        _currentEvalVideoRecordDate = DateTime.UtcNow;
                                        _isplayed = true;
                                        _isvideorecorderenable = true;
                                        recordStatus.Source = "startrecord_60.png";

                                        // The nested dispatch waits another 2 seconds, so the
                                        // fixed Korean announcement plays about 2.2 s after the
                                        // status message.
                                        Dispatcher.Dispatch(async () =>
                                        {
                                            await Task.Delay(2000);
                                            await DravaRen.Helpers.AXIAPIController.SynthesisToSpeakerAsync("B0834B53-88F1-45D3-92DA-5848C5491CAF", "평가를 시작합니다.");
                                        });
                                    });
                                }
                                break;
                            case 0x11:
                                if (event1.Mode == 1 &&
                                    !event1.IsCPREvalCompleteMode)
                                {
                                    Dispatcher.Dispatch(async () =>
                                    {
                                        // Nothing happens unless the page is paused; playback then
                                        // resumes on MediaElement on Android tablets and on
                                        // RawAVPlayer elsewhere.
                                        if (_ispaused)
                                        {
                                            if (MAAPageContent != null)
                                            {
                                                // Removing the handler before playback and adding it
                                                // back afterwards leaves at most one extra
                                                // subscription of OnPageDidAppear.
                                                MAAPageContent.PageDidAppear -= OnPageDidAppear;
                                            }
                                            if (CommonDataServices.IsAndroidTabletDevice)
                                            {
                                                if (MediaElement != null)
                                                {

                                                    if (MediaElement != null)
                                                    {
                                                        MediaElement.Play();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (RawAVPlayer != null)
                                                {
                                                    RawAVPlayer.Play();

                                                }
                                            }

                                            if (MAAPageContent != null)
                                            {
                                                MAAPageContent.PageDidAppear += OnPageDidAppear;
                                            }


                                            // Recording state is reset for the resumed session:
                                            // timer stopped, cached parser data cleared from the
                                            // current time, record flags set to started, elapsed
                                            // counter zeroed and elapsed data emptied.
                                            timerTimElpased.Stop();

                                            _ispaused = false;
                                            CashCPRDataParaser.Clear(DateTime.UtcNow);
                                            _isrecordStarted = true;
                                            _isrecordend = false;
                                            _iselapsedstarted = 0;

                                            _isvideorecorderenable = true;
                                            elapsedTimeData = [];
                                            recordStatus.Source = "recple_60.png";
                                        }

                                    });


                                }
                                break;

                        }
                    }


                    // This runs even when no item matched, refreshing the environment data binding
                    // and relaying out EnvDataView on the UI thread.
                    CurrentCPREnvData.Update();
                    OnPropertyChanged(nameof(CurrentCPREnvData));
                    Dispatcher.Dispatch(async () =>
                    {
                        await EnvDataView.SetNeedsLayout();
                    });


                    // event1 is used without a null check, so a null status ends up in the catch
                    // and the alert.
                    Trace.WriteLine($"CPRDeviceStatus: Mode={event1.Mode} Version = {event1.Version} = {event1.CPRCount} IsRealtimeMode = {event1.IsRealtimeMode} IsCPREvalMode =  {event1.IsCPREvalMode} IsCPREvalCompleteMode =  {event1.IsCPREvalCompleteMode}");
                }
                catch (Exception exc)
                {
                 
                    await DisplayAlert("오류", $"{GetType().Name}= {exc.Message}{exc.InnerException?.Message} {exc.StackTrace}", "확인");
                }


                break;
            case "CRPAckData":
                break;

        }
    }

    /// <summary>
    /// Reads IsBusy and returns early when the page is busy; any exception from that read is
    /// swallowed.
    /// </summary>
    private async void OnBusyCheck()
    {
        try
        {
            if (IsBusy)
                return;
        }
        catch
        {

        }
    }
}
