/*
 * Shows a finished CPR evaluation on the kiosk page and handles the page's tab switching.
 * UpdateCPREvalResult reads a DataItem through CPREvalDataItemParser and its string properties. It
 * fills the report panel, one timeline panel per cycle, a four-entry score list, and level and
 * colour properties, whose colours depend on CurrentCPREnvData.EvalPracticeLevel. It then raises
 * property-change notifications so bindings refresh. InitEvalResult returns the same state to
 * zeros, green and hidden panels. IsCPREvalVideoPlayer and the RunCPRPlay/StopCPRPlay buttons are
 * shared by the video load, close and media-ended handlers, and the tab handler switches the
 * operation mode by tab index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using TalmeRix.Views;
using DeviceService;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using DravaRen.Data;
using Microsoft.Maui.Storage;
using DravaRen.Helpers;

namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage : ContentPage
{
    /// <summary>
    /// Returns the result view to its empty state. It clears both time strings, zeroes the levels,
    /// paints every level colour green, hides the report panel and stops the evaluation video. This
    /// puts the page back to the same shape it has before any result arrives.
    /// </summary>
    private void InitEvalResult()
    {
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
        TotalCPRLevelColor = Colors.Green;
        TotalCCLevelColor = Colors.Green;
        TotalCCCLevelColor = Colors.Green;
        TotalCCRLevelColor = Colors.Green;
        TotalCCILevelColor = Colors.Green;
        TotalCCPLevelColor = Colors.Green;
        TotalARLevelColor = Colors.Green;
        TotalHOTLevelColor = Colors.Green;
        TotalCCFLevelColor = Colors.Green;
        // The values were assigned above and are announced here by name, so bound controls read
        // the reset values.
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
        // The null-conditional lets this reset run before TimeChartPanelList has been assigned,
        // whereas UpdateCPREvalResult clears it directly.
        TimeChartPanelList?.Clear();
        cprEvalReportViewPanel.IsVisible = false;
        cprEvalReportViewPanel.Init();
        // Refills the list with four placeholder entries at level 0, using the same labels as the
        // CC-only branch of UpdateCPREvalResult, so the list always holds four rows.
        CPResultDataList.Clear();
        CPResultDataList.Add(new CPRResultData() { Kind = "압박점수", Level = 0 });
        CPResultDataList.Add(new CPRResultData() { Kind = "이완점수", Level = 0 });
        CPResultDataList.Add(new CPRResultData() { Kind = "속도점수", Level = 0 });
        CPResultDataList.Add(new CPRResultData() { Kind = "자세점수", Level = 0 });
        // Stopping the player and hiding it run through the dispatcher on the UI thread. If Stop
        // throws, the exception is dropped and the two flags after it keep their old values.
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
            catch (Exception ex)
            {

            }
        });
    }

    public ObservableCollection<TimeChartPanel> TimeChartPanelList { get; set; }
    public ObservableCollection<CPRResultData> CPResultDataList { get; set; }

    /// <summary>
    /// Set true when UpdateCPREvalResult starts and false by InitEvalResult.
    /// </summary>
    public bool IsCPREvalResultShow { get; set; }
    /// <summary>
    /// Set true at the end of LoadAndPlayCPREvalVideo even when no file was found, and cleared by
    /// ClosePlayCPREvalVideo and InitEvalResult.
    /// </summary>
    public bool IsCPREvalVideoPlayer { get; set; }

    /// <summary>
    /// Contains no await, so apart from the dispatched show flag it runs to completion on the
    /// calling thread. The outer try covers parsing and the report panel, and the inner try covers
    /// reading the properties. A failure inside the inner try stops every later step, including the
    /// notification batch at the end, so values already assigned are not announced.
    /// </summary>
    async Task UpdateCPREvalResult(DataItem data)
    {
        this.Dispatcher.Dispatch(() =>
        {
            IsCPREvalResultShow = true;
            OnPropertyChanged("IsCPREvalResultShow");
        });
        try
        {

            // The parsed result feeds both the report panel and the per-cycle timeline panels
            // below.
            var result = new CPREvalDataItemParser();
            result.Parse(data);

            cprEvalReportViewPanel.IsVisible = true;

            cprEvalReportViewPanel.Update(result, true);

            try
            {
                // The stored name "Public" is shown as a fixed label, and any other name is shown
                // as stored.
                UserName = data.Properties.Get("EvalUserName") as string == "Public" ? "평가생" : data.Properties.Get("EvalUserName") as string;
                // A missing timestamp falls back to DateTime.UtcNow. If both are missing, the
                // duration is close to zero. If only one is missing, the duration runs between the
                // stored time and now. A string DateTime.Parse cannot read throws into the inner
                // catch.
                var t1Val = data.Properties.Get("LastTimeestamp") != null ? DateTime.Parse(data.Properties.Get("LastTimeestamp") as string) : DateTime.UtcNow;
                var t0Val = data.Properties.Get("Timeestamp") != null ? DateTime.Parse(data.Properties.Get("Timeestamp") as string) : DateTime.UtcNow;
                // ToLocalTime treats a parsed value of Unspecified kind as UTC, so timestamps
                // without an offset are shifted to local time for display.
                var lts = t0Val.ToLocalTime();
                TimestampString = lts.ToString("yyyy-MM-dd HH:mm:ss");
                var ts = t1Val - t0Val;
                // The custom format shows only the minutes and seconds parts. For example, 3
                // minutes 7 seconds gives "03:07", and 1 hour 2 minutes 5 seconds gives "02:05"
                // because the hours are dropped.
                DurationString = ts.ToString("mm\\:ss");

                // Each count is 0 when its key is absent. int.Parse throws on text that is not an
                // integer, such as "2.0", which ends the inner try.
                MaxCycleCount = data.Properties.Get("MaxCycleCount") != null ? int.Parse(data.Properties.Get("MaxCycleCount") as string) : 0;
                MAXARRunCount = data.Properties.Get("MAXARRunCount") != null ? int.Parse(data.Properties.Get("MAXARRunCount") as string) : 0;
                MAXCCRunCount = data.Properties.Get("MAXCCRunCount") != null ? int.Parse(data.Properties.Get("MAXCCRunCount") as string) : 0;

                // Builds one timeline panel per cycle, numbered from 1. Each panel gets only the
                // sequence items whose CycleCount equals its number. With MaxCycleCount 3, panels
                // 1 to 3 are made, and items marked 0 or 4 appear in none of them. The loop scans
                // the whole sequence list once per cycle.
                TimeChartPanelList.Clear();
                for (int i = 0; i < MaxCycleCount; i++)
                {
                    var tcp = new TimeChartPanel() { Content = new CPREvalTimelineChartViewPanel(), Cycle = i + 1 };
                    TimeChartPanelList.Add(tcp);
                    var tmpList = new List<CPRSequenceData>();
                    foreach (var item in result.CPRSequenceDataList)
                    {
                        if (item.CycleCount == (i + 1))
                            tmpList.Add(item);
                    }
                    tcp.Content.Update(tmpList);
                    System.Diagnostics.Trace.WriteLine($"TimeChartPanelList ={i}");
                }

                // Any recorded AR run switches the page out of CC-only mode. Only zero runs keeps
                // HasAREval false.
                if (MAXARRunCount > 0)
                {
                    HasAREval = true;
                    IsCCOnlyMode = false;
                }
                else
                {
                    HasAREval = false;
                    IsCCOnlyMode = true;
                }

                // Math.Ceiling rounds up, so "72.1" becomes 73 while "72" stays 72. A missing key
                // yields null, and double.Parse then throws. That skips the score list, the
                // colours and every notification below. Parsing uses the current culture's decimal
                // separator.
                TotalCPRLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCPRLevel") as string));
                TotalCCLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCCLevel") as string));
                TotalCCCLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCCCLevel") as string));
                TotalCCRLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCCRLevel") as string));
                TotalCCILevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCCILevel") as string));
                TotalCCPLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCCPLevel") as string));
                TotalARLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalARLevel") as string));
                TotalHOTLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalHOTLevel") as string));
                TotalCCFLevel = (int)Math.Ceiling(double.Parse(data.Properties.Get("TotalCCFLevel") as string));

                // In CC-only mode the list shows the four compression sub-scores. Otherwise it
                // shows the CC, AR, HOT and CCF totals, so the same four rows carry different
                // meanings in the two modes.
                CPResultDataList.Clear();
                if(IsCCOnlyMode)
                {
                    CPResultDataList.Add(new CPRResultData() { Kind = "압박점수", Level = TotalCCCLevel });
                    CPResultDataList.Add(new CPRResultData() { Kind = "이완점수", Level = TotalCCRLevel });
                    CPResultDataList.Add(new CPRResultData() { Kind = "속도점수", Level = TotalCCILevel });
                    CPResultDataList.Add(new CPRResultData() { Kind = "자세점수", Level = TotalCCPLevel });
                }
                else
                {
                    CPResultDataList.Add(new CPRResultData() { Kind = "가슴압박", Level = TotalCCLevel });
                    CPResultDataList.Add(new CPRResultData() { Kind = "인공호흡", Level = TotalARLevel });
                    CPResultDataList.Add(new CPRResultData() { Kind = "HOT", Level = TotalHOTLevel });
                    CPResultDataList.Add(new CPRResultData() { Kind = "CCF", Level = TotalCCFLevel });
                }
                System.Diagnostics.Trace.WriteLine($"TotalCCCLevel = {TotalCCCLevel} TotalCCRLevel = {TotalCCRLevel} TotalCCILevel = {TotalCCILevel} TotalCCPLevel={TotalCCPLevel}");

                // A level turns green only when it is strictly above EvalPracticeLevel, and it
                // turns orange when equal or below. With a threshold of 80, a level of 81 is green
                // and 80 is orange. TotalCPRLevel is coloured here but is not placed in
                // CPResultDataList.
                if(TotalCPRLevel > CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCPRLevelColor = Colors.Green;
                }
                else
                {
                    TotalCPRLevelColor = Colors.Orange;
                }
                if (TotalCCLevel > CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCCLevelColor = Colors.Green;
                }
                else
                {
                    TotalCCLevelColor = Colors.Orange;
                }
                if (TotalARLevel > CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalARLevelColor = Colors.Green;
                }
                else
                {
                    TotalARLevelColor = Colors.Orange;
                }
                if (TotalHOTLevel > CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalHOTLevelColor = Colors.Green;
                }
                else
                {
                    TotalHOTLevelColor = Colors.Orange;
                }
                if (TotalCCCLevel > CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCCCLevelColor = Colors.Green;
                }
                else
                {
                    TotalCCCLevelColor = Colors.Orange;
                }
                if (TotalCCRLevel > CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCCRLevelColor = Colors.Green;
                }
                else
                {
                    TotalCCRLevelColor = Colors.Orange;
                }
                if (TotalCCPLevel > CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCCPLevelColor = Colors.Green;
                }
                else
                {
                    TotalCCPLevelColor = Colors.Orange;
                }
                if (TotalCCILevel > CurrentCPREnvData.EvalPracticeLevel)
                {
                    TotalCCILevelColor = Colors.Green;
                }
                else
                {
                    TotalCCILevelColor = Colors.Orange;
                }
                // Same green/orange rule as the blocks above, written as a conditional expression.
                TotalCCFLevelColor = TotalCCFLevel > CurrentCPREnvData.EvalPracticeLevel ? Colors.Green : Colors.Orange;


                // All notifications are raised together after every value is set, so bindings see
                // one consistent result. They also cover values set earlier, such as UserName and
                // the run counts.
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
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"CPRComplete = {ex.Message}. {ex.StackTrace} {ex.InnerException?.StackTrace}");
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"CPRComplete = {ex.Message}. {ex.StackTrace} {ex.InnerException?.StackTrace}");
        }
    }
    /// <summary>
    /// Does something only while the video player flag is set. It stops the elapsed timer, shows
    /// the play button again and clears the flag.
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
    /// The async void method cannot be awaited by its caller, and an exception here reaches the
    /// synchronization context instead of the caller. The file name is resolved inside
    /// FileSystem.CacheDirectory. An empty name or a missing file plays nothing, but the player
    /// flag is still set true at the end.
    /// </summary>
    async void LoadAndPlayCPREvalVideo(DataItem data)
    {
        await Task.Delay(100);
        
        var file = data.Properties.Get("EvalVideoFile") as string;
        System.Diagnostics.Trace.WriteLine($"file = " + file);
        if (!string.IsNullOrEmpty(file))
        {
            if (File.Exists(Path.Combine(FileSystem.CacheDirectory, file)))
            {
                cprevalMediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, file));
                cprevalMediaElement.Play();
                // While playing, only the stop button is visible, and ClosePlayCPREvalVideo and
                // mediaElement_MediaEnded swap this back.
                RunCPRPlay.IsVisible = false;
                StopCPRPlay.IsVisible = true;

                // Logs the cached file's size in bytes for the video just started.
                System.Diagnostics.Trace.WriteLine($"file length ={file} => {new System.IO.FileInfo(Path.Combine(FileSystem.CacheDirectory, file)).Length}");
            }
        }
        IsCPREvalVideoPlayer = true;
        OnPropertyChanged("IsCPREvalVideoPlayer");
    }
    /// <summary>
    /// Media events can arrive off the UI thread, so the timer stop and the button swap are
    /// dispatched to it.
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
    private void mediaElement_MediaFailed(object sender, CommunityToolkit.Maui.Core.Primitives.MediaFailedEventArgs e)
    {
    }

    /// <summary>
    /// Switches the kiosk's operation mode by tab index: 0 registration, 1 video education, 2 self
    /// training, 3 closing. Each branch that completes ends with ResetSysTimer. Exceptions from the
    /// awaited steps are shown in an alert rather than thrown.
    /// </summary>
    private async void kindMethodTab_SelectionChanged(object sender, Syncfusion.Maui.TabView.TabSelectionChangedEventArgs e)
    {
        try
        {
            switch (kindMethodTab.SelectedIndex)
            {
                case 0:
                    // In standby mode, tab 0 returns at once, skipping the mode change, the name
                    // focus and the timer reset.
                    if(IsStandByMode)
                    {
                        return;
                    }

                    // 예약등록
                    await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration, true);
                    editUserName.Focus();

                    ResetSysTimer();

                    break;
                case 1:
                    // 영상교육훈련
                    await SetCheckCPROperationMode(CPROperationState.VideoEducation, true);
                    // The video list always restarts from the first index before SetVideoIndex
                    // runs. Indexing _videolist throws if the list is empty, and the outer catch
                    // turns that into an alert.
                    _videoplayIndex = 0;

                    this.SetVideoIndex();
                    var iie = _videolist[_videoplayIndex];
                    // Plays only when the cached file exists. Otherwise the source is left
                    // unchanged and just the timer is reset.
                    if (File.Exists(Path.Combine(FileSystem.CacheDirectory, iie)))
                    {
                        mediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, iie));
                        mediaElement.ShouldAutoPlay = true;
                        mediaElement.Play();
                    }
                    ResetSysTimer();
                    break;
                case 2:
                    // The work is queued on the dispatcher, so this handler returns before the
                    // devices are set up. The lambda catches its own exceptions and hides the busy indicator.
                    this.Dispatcher.Dispatch(async () =>
                    {
                        try
                        {
                        // The busy indicator is hidden again at the end of this lambda, whether it
                        // succeeds or fails.
                        busyindicator.IsVisible = true;

                        this.StopEvalTimer();

                        // An active recording is stopped before training starts. The timer is
                        // stopped, the flags are flipped and the icon shows the stopped state.
                        if (this._isvideorecorderenable)
                        {
                            timerTimElpased.Stop();
                            _isplayed = true;
                            _isvideorecorderenable = false;
                            recordStatus.Source = "stoprecord_64.png";
                        }

                        // Each evaluation item's view is reset before the mode switch, so stale
                        // readings from a previous session are cleared.
                        foreach (var v in CPREvalltems)
                        {
                            v.InitView();

                        }
                        // 자가 실습
                        await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);

                        // Over serial, a dummy command goes out first, followed by a 500 ms pause.
                        // Then each item gets a training command addressed by its Name and, 100 ms
                        // later, a status inquiry. All three version branches currently send the
                        // same command.
                        if (DeviceService.MAUISerialServiceManager.Instance.IsConnected)
                        {
                            await DeviceService.MAUISerialServiceManager.Instance.RequestCommand("SendDummy");
                            await Task.Delay(500);
                            foreach (var item in CPREvalltems)
                            {
                                switch (item.Version)
                                {
                                    case "P400":
                                        await DeviceService.MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Training", item.Name);
                                        break;
                                    case "L330":
                                        await DeviceService.MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Training", item.Name);
                                        break;
                                    default:
                                        await DeviceService.MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Training", item.Name);
                                        break;
                                }
                                await Task.Delay(100);
                                await DeviceService.MAUISerialServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", item.Name);
                            }
                        }
                        // The Bluetooth path addresses no item name and uses 500 ms pauses between
                        // the dummy, training and status steps. _statuscommandrequest is set
                        // before the status inquiry is sent.
                        if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                            await Task.Delay(500);

                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");
                            await Task.Delay(500);

                            _statuscommandrequest = true;

                            await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                        }
                        busyindicator.IsVisible = false;
                        ResetSysTimer();
                        }
                        catch (Exception ex)
                        {
                            busyindicator.IsVisible = false;
                            await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
                        }
                    });

                    break;
                case 3:
                    {
                        // A new AnswerPanel replaces the current one and is announced before the
                        // spoken message, so the panel appears while speech plays.
                        CurrentAnswerPanel = new AnswerPanel() { NavigateCommand = NavigateCommand, SelectedItem = -1 };
                        OnPropertyChanged("CurrentAnswerPanel");
                        // The speech call is awaited, so ResetSysTimer runs only after synthesis
                        // returns. If synthesis throws, the timer is not reset and an alert is
                        // shown instead.
                        await AXIAPIController.SynthesisToSpeakerAsync("00000000-0000-0000-0000-000000000000", "심폐소생술 체험을 마무리합니다.");
                        ResetSysTimer();
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            // Shows the page type name, the message, the inner message and the stack trace in a
            // single alert.
            await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");

        }

    }
}
