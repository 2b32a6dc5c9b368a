/*
 * Fills and clears the kiosk's CPR evaluation result screen, plays back the recorded evaluation
 * video, and switches operating modes when the method tab changes. InitEvalResult resets every
 * score to 0 and every colour to green, empties the cycle charts, and hides the result and video
 * views. UpdateCPREvalResult then reads a DataItem's string properties, builds one timeline chart
 * per cycle, and picks four score rows depending on whether any AR run exists. It colours each
 * total against CurrentCPREnvData.EvalPracticeLevel. Both methods assign values first and raise
 * OnPropertyChanged by name afterwards, because the flags declared here are plain auto-properties
 * whose changes reach bindings only through those explicit calls.
 */
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq.Expressions;
using Camera.MAUI;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Plugin.BLE.Abstractions.Contracts;
using TalmeRix.Views;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Newtonsoft.Json;
using RestSharp;

namespace TalmeRix;

public partial class TalmeRixKioskModePage : ContentPage  
{
    /// <summary>
    /// Returns the result screen to a neutral state: no timestamp or duration, zero scores, green
    /// colours, no cycle charts, a hidden report panel, four zero-level rows, and a stopped, hidden
    /// video player.
    /// </summary>
    void InitEvalResult()
    {
        // Null strings make the bound timestamp and duration labels show nothing until the next
        // result is loaded.
        TimestampString = null;        
        DurationString = null;        
        TotalCPRLevel = 0;
        TotalCCLevel = 0;
        TotalCCCLevel = 0;
        TotalCCRLevel = 0;
        TotalCCILevel = 0;
        TotalCCPLevel = 0;
        TotalARLevel = 0;      
        TotalHOTLevel = 0;
        TotalCCFLevel = 0;

        // Green is also the colour UpdateCPREvalResult gives a score above the practice level, so
        // a reset screen reads as passing, not failing.
        TotalCPRLevelColor = Microsoft.Maui.Graphics.Colors.Green;
        TotalCCLevelColor = Microsoft.Maui.Graphics.Colors.Green;
        TotalCCCLevelColor = Microsoft.Maui.Graphics.Colors.Green;
        TotalCCRLevelColor = Microsoft.Maui.Graphics.Colors.Green;
        TotalCCILevelColor = Microsoft.Maui.Graphics.Colors.Green;
        TotalCCPLevelColor = Microsoft.Maui.Graphics.Colors.Green;
        TotalARLevelColor = Microsoft.Maui.Graphics.Colors.Green;
        TotalHOTLevelColor = Microsoft.Maui.Graphics.Colors.Green;
        TotalCCFLevelColor = Microsoft.Maui.Graphics.Colors.Green;
        
        // Notifications are raised after every assignment so each bound view refreshes once
        // against the finished reset values.
        OnPropertyChanged("TotalCPRLevelColor");
        OnPropertyChanged("TotalCCLevelColor");
        OnPropertyChanged("TotalCCCLevelColor");
        OnPropertyChanged("TotalCCRLevelColor");
        OnPropertyChanged("TotalCCILevelColor");
        OnPropertyChanged("TotalCCPLevelColor");
        OnPropertyChanged("TotalARLevelColor");
        OnPropertyChanged("TotalHOTLevelColor");
        OnPropertyChanged("TotalCCFLevelColor");        
        
        OnPropertyChanged("TimestampString");        
        OnPropertyChanged("DurationString");        
        OnPropertyChanged("TotalCPRLevel");
        OnPropertyChanged("TotalCCCLevel");
        OnPropertyChanged("TotalCCRLevel");
        OnPropertyChanged("TotalCCILevel");
        OnPropertyChanged("TotalCCPLevel");
        OnPropertyChanged("TotalARLevel");
        OnPropertyChanged("TotalHOTLevel");
        OnPropertyChanged("TotalCCFLevel");

        // The null-conditional skips the clear when the chart list has not been assigned yet.
        // CPResultDataList below has no such guard, so it must already exist when this runs.
        TimeChartPanelList?.Clear();
        
        cprEvalReportViewPanel.IsVisible = false;
        cprEvalReportViewPanel.Init();
        
        // Four placeholder rows use the same labels and order as the CC-only branch of
        // UpdateCPREvalResult, so the bound score view keeps its four entries before any result
        // arrives.
        CPResultDataList.Clear();
        CPResultDataList.Add(new CPRResultData { Kind = "압박점수", Level = 0 });
        CPResultDataList.Add(new CPRResultData { Kind = "이완점수", Level = 0 });
        CPResultDataList.Add(new CPRResultData { Kind = "속도점수", Level = 0 });
        CPResultDataList.Add(new CPRResultData { Kind = "자세점수", Level = 0 });        
        
        // Stopping the media element and hiding the views is queued on the UI thread. Any
        // exception from Stop is swallowed so the two flags are still cleared.
        Dispatcher.Dispatch(() =>
        {
            try
            {
                cprevalMediaElement.Stop();

                IsCPREvalVideoPlayer = false;
                OnPropertyChanged("IsCPREvalVideoPlayer");
                
                IsCPREvalResultShow = false;
                OnPropertyChanged("IsCPREvalResultShow");                
            }
            catch
            {
                
            }
        });
    }
    
    /// <summary>
    /// Holds one TimeChartPanel per CPR cycle, numbered from 1. UpdateCPREvalResult rebuilds it on
    /// every update.
    /// </summary>
    public ObservableCollection<TimeChartPanel> TimeChartPanelList { get; set; }
    
    /// <summary>
    /// Holds the four score rows shown on the result screen, replaced as a whole by InitEvalResult
    /// and UpdateCPREvalResult.
    /// </summary>
    public ObservableCollection<CPRResultData> CPResultDataList { get; set; }
    
    /// <summary>
    /// Toggles the result view. As an auto-property it raises nothing by itself, so every write
    /// here is followed by OnPropertyChanged.
    /// </summary>
    public bool IsCPREvalResultShow { get; set; } = false;

    /// <summary>
    /// Toggles the recorded-video overlay. It is set by LoadAndPlayCPREvalVideo and cleared by
    /// ClosePlayCPREvalVideo and InitEvalResult.
    /// </summary>
    public bool IsCPREvalVideoPlayer { get; set; } = false;
    
    /// <summary>
    /// Loads one finished evaluation into the screen. The method contains no await, so it runs to
    /// completion on the calling thread. Only the first step, showing the result view, is queued to
    /// the dispatcher, so that step may take effect after the rest has finished.
    /// </summary>
    async Task UpdateCPREvalResult(DravaRen.Data.DataItem data)
    {
        Dispatcher.Dispatch(() =>
        {
            IsCPREvalResultShow = true;
            OnPropertyChanged("IsCPREvalResultShow");              
        });
           
        // The outer try covers parsing and the report panel, and the inner one covers property
        // reads. Both only trace the error. A throw part-way leaves the earlier assignments in
        // place but skips the notification block at the end, so bindings keep their old values.
        try
        {
            // The parser output feeds two places: the report panel directly, and
            // CPRSequenceDataList, which the per-cycle charts below filter.
            var cprEval = new CPREvalDataItemParser();
            cprEval.Parse(data);
            
            cprEvalReportViewPanel.IsVisible = true;
            cprEvalReportViewPanel.Update(cprEval, true);

            try
            {
                // The name "Public" is replaced by the fixed display label. Any other value,
                // including null, is used unchanged.
                UserName = (data.Properties.Get("EvalUserName") as string) == "Public" ? "평가생" :
                                (data.Properties.Get("EvalUserName") as string);
                
                // A missing timestamp falls back to the current UTC time. A present but unparsable
                // one makes DateTime.Parse throw into the inner catch.
                var lastTimestamp = data.Properties.Get("LastTimeestamp") != null ? DateTime.Parse(data.Properties.Get("LastTimeestamp") as string) : DateTime.UtcNow;
                var evalTimestamp = data.Properties.Get("Timeestamp") != null ? DateTime.Parse(data.Properties.Get("Timeestamp") as string) : DateTime.UtcNow;
                    
                 // The start time is shown in local time in the form "yyyy-MM-dd HH:mm:ss".
                 var timeU      = evalTimestamp.ToLocalTime();
                TimestampString =  timeU.ToString("yyyy-MM-dd HH:mm:ss");;

                // The duration is the last timestamp minus the start. "mm\\:ss" shows only minutes
                // and seconds, so 95 seconds shows as "01:35" and 1 h 2 min 5 s shows as "02:05".
                var durationTS = lastTimestamp - evalTimestamp;
                DurationString = durationTS.ToString("mm\\:ss");

                // Missing counts default to 0. A non-numeric string makes int.Parse throw into the
                // inner catch.
                MaxCycleCount = data.Properties.Get("MaxCycleCount") != null ? int.Parse(data.Properties.Get("MaxCycleCount") as string) : 0;
                MAXARRunCount = data.Properties.Get("MAXARRunCount") != null ? int.Parse(data.Properties.Get("MAXARRunCount") as string) : 0;
                MAXCCRunCount = data.Properties.Get("MAXCCRunCount") != null ? int.Parse(data.Properties.Get("MAXCCRunCount") as string) : 0;
                    
                // Cycles are numbered 1 to MaxCycleCount, and each chart gets only the sequence
                // items whose CycleCount matches its cycle. With MaxCycleCount 3, panels 1, 2 and
                // 3 are built, and an item with CycleCount 0 or 4 appears in none. A count of 0
                // leaves the list empty.
                TimeChartPanelList.Clear();
                for (int i = 0; i < MaxCycleCount; i++)
                {
                    var timechart = new TimeChartPanel { Content = new CPREvalTimelineChartViewPanel(), Cycle = i + 1 };
                    TimeChartPanelList.Add(timechart);

                    var cprevallist = new List<CPRSequenceData>();
                    foreach(var item in cprEval.CPRSequenceDataList)
                    {
                        if (item.CycleCount == i+1)
                        {
                            cprevallist.Add(item);
                        }
                    }
                    timechart.Content.Update(cprevallist);
                    
                    System.Diagnostics.Trace.WriteLine($"TimeChartPanelList ={i}");                    
                }

                // Any AR run switches the screen to the full CPR layout. This method only ever
                // sets HasAREval to true, never back to false.
                if(MAXARRunCount > 0)
                {
                    HasAREval = true;                    
                    IsCCOnlyMode = false;
                }
                else
                {
                    IsCCOnlyMode = true;
                }
                
                // Totals arrive as strings and are rounded up: "72.1" becomes 73 and "72.0" stays
                // 72. A missing key passes null to double.Parse, which throws
                // ArgumentNullException. That ends the update before the rows, colours and
                // notifications below.
                TotalCPRLevel = (int)(Math.Ceiling(double.Parse(data.Properties.Get("TotalCPRLevel") as string)));
                TotalCCLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCCLevel") as string));
                TotalCCCLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCCCLevel") as string));
                TotalCCRLevel =(int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCCRLevel") as string));
                TotalCCILevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCCILevel") as string));
                TotalCCPLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCCPLevel") as string));
                TotalARLevel =(int)Math.Ceiling(double.Parse(data.Properties.Get("TotalARLevel") as string));
                TotalHOTLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalHOTLevel") as string));
                TotalCCFLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCCFLevel") as string));

                // The rows depend on the mode chosen above. CC-only mode shows the four
                // compression sub-scores in the same order InitEvalResult uses; full mode shows
                // the CC, AR, HOT and CCF totals.
                CPResultDataList.Clear();

                if (IsCCOnlyMode == true)
                {
                    CPResultDataList.Add(new CPRResultData { Kind = "압박점수", Level = this.TotalCCCLevel });
                    CPResultDataList.Add(new CPRResultData { Kind = "이완점수", Level = this.TotalCCRLevel });
                    CPResultDataList.Add(new CPRResultData { Kind = "속도점수", Level = this.TotalCCILevel });
                    CPResultDataList.Add(new CPRResultData { Kind = "자세점수", Level = this.TotalCCPLevel });                    
                }
                else
                {
                    CPResultDataList.Add(new CPRResultData { Kind = "가슴압박", Level = this.TotalCCLevel });
                    CPResultDataList.Add(new CPRResultData { Kind = "인공호흡", Level = this.TotalARLevel });
                    CPResultDataList.Add(new CPRResultData { Kind = "HOT", Level = this.TotalHOTLevel });
                    CPResultDataList.Add(new CPRResultData { Kind = "CCF", Level = this.TotalCCFLevel });
                }
                
                System.Diagnostics.Trace.WriteLine($"TotalCCCLevel = {TotalCCCLevel} TotalCCRLevel = {TotalCCRLevel} TotalCCILevel = {TotalCCILevel} TotalCCPLevel={TotalCCPLevel}");
                
                // Each total is compared strictly against EvalPracticeLevel, so a score equal to
                // the level is orange. With a level of 80, a score of 81 is green and 80 is
                // orange.
                if (TotalCPRLevel > this.CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCPRLevelColor = Microsoft.Maui.Graphics.Colors.Green;
                }
                else
                {
                    TotalCPRLevelColor = Microsoft.Maui.Graphics.Colors.Orange;
                }
                
                if (TotalCCLevel > this.CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCCLevelColor = Microsoft.Maui.Graphics.Colors.Green;
                }
                else
                {
                    TotalCCLevelColor = Microsoft.Maui.Graphics.Colors.Orange;
                }
                
                
                if (TotalARLevel > this.CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalARLevelColor = Microsoft.Maui.Graphics.Colors.Green;
                }
                else
                {
                    TotalARLevelColor = Microsoft.Maui.Graphics.Colors.Orange;
                }
                
                if (TotalHOTLevel > this.CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalHOTLevelColor = Microsoft.Maui.Graphics.Colors.Green;
                }
                else
                {
                    TotalHOTLevelColor = Microsoft.Maui.Graphics.Colors.Orange;
                }                

                if (TotalCCCLevel > this.CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCCCLevelColor = Microsoft.Maui.Graphics.Colors.Green;
                }
                else
                {
                    TotalCCCLevelColor = Microsoft.Maui.Graphics.Colors.Orange;
                }
                
                if (TotalCCRLevel > this.CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCCRLevelColor = Microsoft.Maui.Graphics.Colors.Green;
                }
                else
                {
                    TotalCCRLevelColor = Microsoft.Maui.Graphics.Colors.Orange;
                }

                if (TotalCCPLevel > this.CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCCPLevelColor = Microsoft.Maui.Graphics.Colors.Green;
                }
                else
                {
                    TotalCCPLevelColor = Microsoft.Maui.Graphics.Colors.Orange;
                }
                
                if (TotalCCILevel > this.CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCCILevelColor = Microsoft.Maui.Graphics.Colors.Green;
                }
                else
                {
                    TotalCCILevelColor = Microsoft.Maui.Graphics.Colors.Orange;
                }

                if (TotalCCFLevel > this.CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCCFLevelColor = Microsoft.Maui.Graphics.Colors.Green;
                }
                else
                {
                    TotalCCFLevelColor = Microsoft.Maui.Graphics.Colors.Orange;
                }
                    
                // These two names are raised although this method does not set them, so bindings
                // re-read them whenever a new result is shown.
                OnPropertyChanged("WebAppLinkUrl");  
                OnPropertyChanged("MicroCodeLink");  

                OnPropertyChanged("UserName");
                OnPropertyChanged("MAXCCRunCount");
                OnPropertyChanged("MAXARRunCount");
                OnPropertyChanged("MaxCycleCount");
                    
                OnPropertyChanged("TimestampString");
                OnPropertyChanged("DurationString");
                OnPropertyChanged("HasAREval");
                
                OnPropertyChanged("TotalCPRLevel");
                OnPropertyChanged("TotalCCLevel");
                OnPropertyChanged("TotalARLevel");
                OnPropertyChanged("TotalHOTLevel");
                OnPropertyChanged("TotalCCFLevel");
                
                OnPropertyChanged("TotalCCCLevel");
                OnPropertyChanged("TotalCCRLevel");
                OnPropertyChanged("TotalCCPLevel");
                OnPropertyChanged("TotalCCILevel");
                
                
                // Colour notifications follow the assignments above; without them the labels would
                // keep the colours from the previous result or from the reset.
                OnPropertyChanged("TotalCPRLevelColor");
                OnPropertyChanged("TotalCCLevelColor");
                OnPropertyChanged("TotalCCCLevelColor");
                OnPropertyChanged("TotalCCRLevelColor");
                OnPropertyChanged("TotalCCILevelColor");
                OnPropertyChanged("TotalCCPLevelColor");
                OnPropertyChanged("TotalARLevelColor");
                OnPropertyChanged("TotalHOTLevelColor");
                OnPropertyChanged("TotalCCFLevelColor");
                OnPropertyChanged("IsCCOnlyMode");

            }
            catch(Exception eee)
            {
                // Errors from property parsing are only traced; the result view stays visible with
                // whatever values were set before the failure.
                System.Diagnostics.Trace.WriteLine($"CPRComplete = {eee.Message}. {eee.StackTrace} {eee.InnerException?.StackTrace}");      
            }
            
        }
        catch (Exception exception)
        {
            System.Diagnostics.Trace.WriteLine($"CPRComplete = {exception.Message}. {exception.StackTrace} {exception.InnerException?.StackTrace}");      
        }
    }
    
    /// <summary>
    /// Closes the video overlay only when it is open. It stops the elapsed timer and restores the
    /// play button but leaves the media element itself as it is; InitEvalResult is where playback
    /// is stopped.
    /// </summary>
    void ClosePlayCPREvalVideo()
    {
        if (IsCPREvalVideoPlayer)
        {
            timerTimElpased.Stop();
            RunCPRPlay.IsVisible = true;
            StopCPRPlay.IsVisible = false;

            if (IsCPREvalVideoPlayer)
            {
                IsCPREvalVideoPlayer = false;
                 OnPropertyChanged("IsCPREvalVideoPlayer");
            }            
            
            IsCPREvalVideoPlayer = false;
            OnPropertyChanged("IsCPREvalVideoPlayer");  
        }
    }

    /// <summary>
    /// async void, so the caller cannot await it or observe its exceptions. The file name is
    /// resolved against FileSystem.CacheDirectory. A null or empty name or a missing file skips
    /// playback, but the overlay is still opened at the end.
    /// </summary>
    async void LoadAndPlayCPREvalVideo(DravaRen.Data.DataItem data)
    {
        await Task.Delay(100);
        var fileName = data.Properties.Get("EvalVideoFile") as string;
        
        System.Diagnostics.Trace.WriteLine("file = " + fileName);
        
        // The play button is hidden and the stop button shown only when playback actually starts.
        if (fileName != null && fileName.Length > 0 && File.Exists(Path.Combine(FileSystem.CacheDirectory, fileName)))
        {
            cprevalMediaElement.Source = MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, fileName));
            cprevalMediaElement.Play();
            RunCPRPlay.IsVisible = false;
            StopCPRPlay.IsVisible = true;

            System.Diagnostics.Trace.WriteLine($"file length ={fileName} => {new FileInfo(Path.Combine(FileSystem.CacheDirectory, fileName)).Length}");
        }

        // The overlay flag is raised on every path, whether or not a file was found.
        IsCPREvalVideoPlayer = true;                        
        OnPropertyChanged("IsCPREvalVideoPlayer");
    }
    
    
    /// <summary>
    /// Media events are marshalled to the UI thread before the timer and button visibility are
    /// changed. When playback ends, the timer stops and the play button returns, matching
    /// ClosePlayCPREvalVideo.
    /// </summary>
    private void mediaElement_MediaEnded(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(async () => 
        {
            timerTimElpased.Stop();
            RunCPRPlay.IsVisible = true;
            StopCPRPlay.IsVisible = false;
        });
    }

    private void mediaElement_MediaOpened(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(() =>
        {
        });
    }
 
    private void mediaElement_MediaFailed(object sender, MediaFailedEventArgs e)
    {
 

    }

    /// <summary>
    /// Maps tab indexes 0 to 3 to reservation, video education, self training and the closing
    /// answer panel. Any exception outside the dispatched lambda is shown as an alert with the type
    /// name, message and stack trace.
    /// </summary>
    private async void kindMethodTab_SelectionChanged(object? sender, Syncfusion.Maui.TabView.TabSelectionChangedEventArgs e)
    {
        try
        {
            switch (kindMethodTab.SelectedIndex)
            {
                case 0: 
                    
                    // Outside standby, the reservation tab switches mode, focuses the name entry
                    // and restarts the system timer; in standby it does nothing.
                    if(!IsStandByMode)
                    {
                        await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration, true);
                        editUserName.Focus();
                        ResetSysTimer();
                    }

                    break;

                case 1:
                    
                    await SetCheckCPROperationMode(CPROperationState.VideoEducation, true);                      
                    // Video education always restarts from the first entry of _videolist. If that
                    // file is not cached, nothing plays, but the mode switch and timer reset still
                    // happen.
                    _videoplayIndex = 0;
                    SetVideoIndex();
                    
                    var fileName = _videolist[_videoplayIndex];
                    
                    if (File.Exists(Path.Combine(FileSystem.CacheDirectory, fileName)))
                    {
                        mediaElement.Source = MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, fileName));
                        mediaElement.ShouldAutoPlay= true;
                        mediaElement.Play();
                    }
                    
                    ResetSysTimer();
                    
                    break;
                
                case 2:
                    
                    // The work runs inside a dispatched async lambda, so this handler returns
                    // before it finishes. Exceptions thrown inside the lambda are not caught by
                    // the try above, so the lambda handles them itself.
                    Dispatcher.Dispatch(async () =>
                    {
                        try
                        {
                        busyindicator.IsVisible = true; 

                        // 타이머 종료
                        StopEvalTimer();


                        // An active recording is stopped and its icon switched before training
                        // mode is entered.
                        if (_isvideorecorderenable == true)
                        {
                            timerTimElpased.Stop();
                            _isplayed = true;
                            _isvideorecorderenable = false;
                            recordStatus.Source = "stoprecord_64.png";
                        }

                        // Every evaluation panel's view is reset before the mode change and device
                        // commands, so old readings are not shown during the new session.
                        foreach(var item in CPREvalltems)
                        {
                            item.InitView();
                        }

                        await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);

                        // Over serial, a dummy command and a 500 ms wait come first. Then each
                        // panel gets a Training command addressed by its Name, followed after 100
                        // ms by a Status query; every version case sends the same Training
                        // command. An item that is not a CPREvalPanel makes the cast null and
                        // throws into the lambda's catch.
                        if (DeviceService.MAUISerialServiceManager.Instance.IsConnected == true)
                        {                                   
                            await DeviceService.MAUISerialServiceManager.Instance.RequestCommand("SendDummy", null, null);
                            await Task.Delay(500);
                            
                            foreach (var item in CPREvalltems)
                            {
                                
                                switch (item.Version)
                                {
                                    case "P400":
                                        await DeviceService.MAUISerialServiceManager.Instance.RequestCommand ("ControlCommand", "Training", (item as CPREvalPanel).Name);
                                        break;
                                    case "L330":
                                        await DeviceService.MAUISerialServiceManager.Instance.RequestCommand ("ControlCommand", "Training", (item as CPREvalPanel).Name);
                                        break;
                                    default:
                                        await DeviceService.MAUISerialServiceManager.Instance.RequestCommand ("ControlCommand", "Training", (item as CPREvalPanel).Name);
                                        break;
                                }

                                await Task.Delay(100);    
                                await DeviceService.MAUISerialServiceManager.Instance.RequestCommand ("InqueryControlCommand", "Status", (item as CPREvalPanel).Name);                                
                            }
                        }
                        
                        // Over Bluetooth, the commands go out with a null target and 500 ms gaps.
                        // _statuscommandrequest is set just before the Status query is sent.
                        if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected == true)
                        {                                   
                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                            await Task.Delay(500);
                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand ("ControlCommand", "Training", null);                                
                            await Task.Delay(500);
                            _statuscommandrequest = true;
                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand ("InqueryControlCommand", "Status", null);                                
                        }

                        // The busy indicator is hidden on both the success path and the catch
                        // path, so a failed device command does not leave it showing.
                        busyindicator.IsVisible = false;
                        ResetSysTimer();
                        }
                        catch (Exception dispatchException)
                        {
                            busyindicator.IsVisible = false;
                            await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {dispatchException.Message}{dispatchException.InnerException?.Message} {dispatchException.StackTrace}", "OK");
                        }
                    });
                    
                    break;
                
                case 3:

                     // Each visit to the last tab builds a fresh AnswerPanel with SelectedItem -1,
                     // so no answer starts selected.
                     CurrentAnswerPanel = new AnswerPanel
                     {
                         NavigateCommand = NavigateCommand,
                         SelectedItem = -1
                     };
                     OnPropertyChanged("CurrentAnswerPanel");

                     // The closing phrase is awaited, so the system timer resets only after the
                     // speech call returns.
                     await DravaRen.Helpers.AXIAPIController.SynthesisToSpeakerAsync("00000000-0000-0000-0000-000000000000", "심폐소생술 체험을 마무리합니다.");

                    ResetSysTimer();
                    break;
            }
        }
        catch (Exception exception)
        {
            await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {exception.Message}{exception.InnerException?.Message} {exception.StackTrace}", "OK");
            return;      
        }        
    }
}
