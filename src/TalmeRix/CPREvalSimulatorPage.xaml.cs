/*
 * Plays back a recorded CPR evaluation next to its video and shows the session summary and error
 * counts through bindings on the page itself. OnAppearing reads the descriptor in _data. It loads
 * the recorded data file into Data, parses it for the timeline chart and report panels, and fills
 * the summary properties. It then loads the video and calls InitCPREval to reset the counters.
 * Media events call InitLinearProgressBar to place the recorded data on the video's time axis.
 * UpdateCPRData turns flags on _currentOffsetDataItem into per-error totals, spoken cues and chart
 * rows. OnDisappearing and Unloaded stop the timer and media and release the loaded data.
 */
using TalmeRix.TableDataEntity.Specific;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.Dispatching;
using System.ComponentModel;
using System.Windows.Input;
using Syncfusion.Maui.Buttons;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Popup;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using System.IO;
using System.Timers;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.ProgressBar;
using CommunityToolkit.Maui.Views;

namespace TalmeRix;

public partial class CPREvalSimulatorPage : ContentPage, INotifyPropertyChanged {


    /// <summary>
    /// Incremented on each tick of the parameterless constructor's timer and reset to zero by
    /// InitCPREval.
    /// </summary>
    int timecounter = 0;
    /// <summary>
    /// Each error kind below has two counters. The plain one is the running total shown in
    /// CPRErrorDataList. The "delta" one counts toward the next audio cue and goes back to zero
    /// after each cue. errornormal counts samples with no error flag set.
    /// </summary>
    int errornormal = 0;
    int errordepthoverfloweval = 0;
    int errordepthoverflowevaldelta = 0;
    int errordepthunderfloweval = 0;
    int errordepthunderflowevaldelta = 0;
    int errorrelaxundefloweval =0;
    int errorrelaxundeflowevaldelta = 0;
    int errorpostureval = 0;
    int errorposturevaldelta = 0;
    int errorintervaleval = 0;
    int errorintervalevaldelta = 0;
    /// <summary>
    /// The sample whose properties UpdateCPRData and the 0.3 s timer tick read. InitCPREval sets it
    /// to null, so reads before it is assigned throw and land in the callers' catch blocks.
    /// </summary>
    DataItem _currentOffsetDataItem;

    const string axicprdatacontainer = "axicprdatacontainer";
    public static CPREvalSimulatorPage Instance => instanceHolder.Value;
    /// <summary>
    /// Only stores the descriptor. OnAppearing reads it after its 500 ms delay, so the call must
    /// happen before then for the data and video to load.
    /// </summary>
    public void SetParam(DataItem data)
    {
        _data = data;
    }

    AICPRDataItemEntity _entity;
    /// <summary>
    /// The descriptor item. It holds FileName, EvalVideoFile, EvalVideoRecordDate and RowKey, which
    /// point to the recorded data, the video and the cloud entity.
    /// </summary>
    DataItem _data;
    /// <summary>
    /// The recorded session loaded from the file named by _data. Its Items are the timestamped
    /// samples that GetOffsetDataItem and InitLinearProgressBar walk. It is set to null again when
    /// the page disappears or unloads.
    /// </summary>
    DataItem Data;
    CPREvalDataItemParser _parser;
    /// <summary>
    /// Created in both constructors after their try/catch, so a timer exists even when
    /// InitializeComponent or InitPage throws.
    /// </summary>
    Microsoft.Maui.Dispatching.IDispatcherTimer timerTimElpased;
    public string TimeStamp { get; set; } = "--:--";
    public bool IsEvalComplete { get; set; } = true;
    public string ShareUrl { get; set; } = "http://www.cprshare.example";
    /// <summary>
    /// Errors during XAML setup are traced and then shown as a toast and an alert. Both run through
    /// Dispatcher.Dispatch, so they appear after construction returns rather than from inside the
    /// constructor.
    /// </summary>
    public CPREvalSimulatorPage()
    {
        try
        {
            InitializeComponent();
            InitPage();
            mediaElement.StateChanged += MediaElement_StateChanged;
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine(e.Message + e.InnerException?.Message + " " + e.StackTrace);
            Dispatcher.Dispatch(async () =>
            {
                SystemMessageHelper.ToastMessage(e.Message + e.InnerException?.Message + " " + e.StackTrace, ToastDuration.Long, 18);
                await DisplayAlert("", e.Message + e.InnerException?.Message + " " + e.StackTrace, "OK");
            });
        }
        timerTimElpased = Dispatcher.CreateTimer();
        timerTimElpased.Interval = TimeSpan.FromSeconds(0.3);
        timerTimElpased.Tick += async (s, e) =>
        {
            try
            {
                timecounter++;

                // Post-increment: if the counter is 5, PointerValue becomes 5 and the counter 6.
                // The pointer therefore advances one step per 0.3 s tick.
                PointerValue = PointerValueCoount++;
                OnPropertyChanged(nameof(PointerValue));

                // This parse throws while _currentOffsetDataItem is null. PointerValue has already
                // been updated and notified above, so the pointer still moves, and the catch
                // swallows the exception silently.
                int depth = int.Parse(this._currentOffsetDataItem.Properties.Get("CPRDepth") as string);
            }
            catch (Exception ex)
            {

            }
        };
    }
    /// <summary>
    /// Plain auto-properties like this one reach the bindings only through the explicit
    /// OnPropertyChanged calls made after each assignment.
    /// </summary>
    public int PointerValue { get; set; }
    public int PointerValueCoount { get; set; }

    public bool HasAREval { get; set; }

    public string TimestampString
    {
        get;set;
    }
    public string DurationString
    {
        get; set;
    }
    public string MaxCycleCount { get; set; }

    public string MAXARRunCount { get; set; }

    public string MAXCCRunCount { get; set; }

    public string TotalCPRLevel { get; set; }
    public string TotalCCLevel { get; set; }
    public string TotalARLevel { get; set; }

    public string TotalHOTLevel { get; set; }

    public string TotalCCFLevel { get; set; }

    public string DeviceID { get; set; }

    public string DeviceName { get; set; }

    public int CPREvalLevel { get; set; } = 0;

    public int CPRDeptLevel { get; set; }
    public int CPRDeptSucessCount { get; set; } = 0;

    public int CPRSpeedLevel { get; set; } = 0;
    public int CPRSpeedSucessCount { get; set; } = 0;

    public int CPRRelaxLevel { get; set; } = 0;
    public int CPRRelaSucessCount { get; set; } = 0;

    public int CPRPostureLevel { get; set; }
    public int CPRPostureSucessCount { get; set; } = 0;

    /// <summary>
    /// Only the "CPRDataEvent" name does anything. The flags and counts are read from
    /// _currentOffsetDataItem, not from the data argument, so that field must be set to the
    /// matching sample first. Any missing or unparsable property throws out of this method before
    /// the counters change.
    /// </summary>
    private void UpdateCPRData(DataItem data)
    {
        switch(data.Name)
        {
            case "CPRDataEvent":
                if (this.CustomBrushes == null)
                {
                    this.CustomBrushes = new List<Brush>();
                }
                if (this.CPRErrorDataList == null)
                {
                    this.CPRErrorDataList = new ObservableCollection<CPRErrorData>();
                }

                // Jumps both the pointer and its counter to the sample's run count, so later timer
                // ticks continue from that count.
                PointerValueCoount = PointerValue = int.Parse(this._currentOffsetDataItem.Properties.Get("CPRRunCount") as string);
                PointerLevelPercentValue= int.Parse(this._currentOffsetDataItem.Properties.Get("CPREvResult") as string);
                OnPropertyChanged(nameof(PointerValue));
                OnPropertyChanged(nameof(PointerLevelPercentValue));
                // bool.Parse accepts only "True" or "False", ignoring case and surrounding
                // whitespace. A null value, when the property is absent, throws
                // ArgumentNullException.
                var isCPRDeptInsufficent = bool.Parse(this._currentOffsetDataItem.Properties.Get("IsCPRDeptInsufficent") as string);
                var isCPRDeptOverflow = bool.Parse(this._currentOffsetDataItem.Properties.Get("IsCPRDeptOverflow") as string);
                var isCPRPosturError = bool.Parse(this._currentOffsetDataItem.Properties.Get("IsCPRPosturError") as string);
                var IsCPRRelaxInsufficent = bool.Parse(this._currentOffsetDataItem.Properties.Get("IsCPRRelaxInsufficent") as string);
                var IsCPRIntervalError = bool.Parse(this._currentOffsetDataItem.Properties.Get("IsCPRIntervalError") as string);

                // Insufficient and excessive depth are exclusive here: when both flags are set,
                // only the insufficient-depth total and cue advance. Posture, relaxation and
                // interval are each checked on their own, so one sample can add to several totals.
                if (isCPRDeptInsufficent)
                {
                    errordepthunderfloweval++;
                    errordepthunderflowevaldelta++;
                    // The cue plays when the delta exceeds 3 and then resets it, so it sounds on
                    // the 4th, 8th, 12th and later occurrences of that error since InitCPREval.
                    // The errors need not be consecutive.
                    if (errordepthunderflowevaldelta > 3)
                    {
                        TalmeRix.Helpers.AudioHelper.Instance.PlayAudio("cprer_compinsuf.mp3");
                        errordepthunderflowevaldelta = 0;
                    }
                }
                else if (isCPRDeptOverflow)
                {
                    errordepthoverfloweval++;
                    errordepthoverflowevaldelta++;
                    if (errordepthoverflowevaldelta > 3)
                    {
                        TalmeRix.Helpers.AudioHelper.Instance.PlayAudio("cprer_overcomp.mp3");
                        errordepthoverflowevaldelta = 0;
                    }
                }
                
                if(isCPRPosturError)
                {
                    errorpostureval++;
                    errorposturevaldelta++;
                    if (errorposturevaldelta > 3)
                    {
                        TalmeRix.Helpers.AudioHelper.Instance.PlayAudio("cprer_poster.mp3");
                        errorposturevaldelta = 0;
                    }
                }
                if (IsCPRRelaxInsufficent)
                {
                    errorrelaxundefloweval++;
                    errorrelaxundeflowevaldelta++;
                    if (errorrelaxundeflowevaldelta > 3)
                    {
                        TalmeRix.Helpers.AudioHelper.Instance.PlayAudio("cprer_relaxinsuf.mp3");
                        errorrelaxundeflowevaldelta = 0;
                    }
                }
                if(IsCPRIntervalError)
                {
                    errorintervaleval++;
                    errorintervalevaldelta++;
                    if (errorintervalevaldelta > 3)
                    {
                        TalmeRix.Helpers.AudioHelper.Instance.PlayAudio("cprer_slowcomp.mp3");
                        errorintervalevaldelta = 0;
                    }
                }
                // A sample counts as normal only when all five flags are false, so the normal
                // total plus the error totals can exceed the number of samples.
                if (!IsCPRIntervalError && !IsCPRRelaxInsufficent && !isCPRPosturError && !isCPRDeptInsufficent && !isCPRDeptOverflow)
                {
                    errornormal++;
                }

                // Rebuilds all six rows in a fixed order on every event: normal, relaxation, depth
                // over, depth under, posture, interval. That order matches InitCPREval and the
                // brush list below.
                this.CPRErrorDataList.Clear();
                this.CPRErrorDataList.Add(new CPRErrorData
                {
                    ErrorKind = "정상",
                    ErrorCount = errornormal,
                });
                this.CPRErrorDataList.Add(new CPRErrorData
                {
                    ErrorKind = "이완부족",
                    ErrorCount = errorrelaxundefloweval
                });
                this.CPRErrorDataList.Add(new CPRErrorData
                {
                    ErrorKind = "깊이초과",
                    ErrorCount = errordepthoverfloweval
                });
                this.CPRErrorDataList.Add(new CPRErrorData
                {
                    ErrorKind = "깊이부족",
                    ErrorCount = errordepthunderfloweval,
                });
                this.CPRErrorDataList.Add(new CPRErrorData
                {
                    ErrorKind = "자세이상",
                    ErrorCount = errorpostureval
                });
                this.CPRErrorDataList.Add(new CPRErrorData
                {
                    ErrorKind = "구간이상",
                    ErrorCount = errorintervaleval
                });
                // Brush i colours row i of CPRErrorDataList: green for normal, red for relaxation,
                // orange-red for depth over, yellow for depth under, dark blue for posture and
                // black for interval. Keep both lists in the same order when adding a kind.
                this.CustomBrushes.Clear();
                this.CustomBrushes.Add(new SolidColorBrush(Colors.Green));
                this.CustomBrushes.Add(new SolidColorBrush(Colors.Red));
                this.CustomBrushes.Add(new SolidColorBrush(Colors.OrangeRed));
                this.CustomBrushes.Add(new SolidColorBrush(Colors.Yellow));
                this.CustomBrushes.Add(new SolidColorBrush(Colors.DarkBlue));
                this.CustomBrushes.Add(new SolidColorBrush(Colors.Black));
                break;
            default:
                break;
        }
    }

    public List<Brush> CustomBrushes { get; set; }

    public ObservableCollection<CPRErrorData> CPRErrorDataList { get; set; }

    public string UserName { get; set; }
    /// <summary>
    /// Returns the evaluation to its starting state. It zeroes every total and cue counter, clears
    /// the current sample and seeds the six chart rows with zero counts. It marks the evaluation
    /// incomplete and zeroes the pointer and its percentage. It also empties the brushes, so the
    /// chart has no custom colours until UpdateCPRData refills them.
    /// </summary>
    private void InitCPREval()
    {
        this._currentOffsetDataItem = null;

        timecounter = 0;
        errornormal = 0;
        errordepthoverfloweval = 0;
        errordepthoverflowevaldelta = 0;
        errordepthunderfloweval = 0;
        errordepthunderflowevaldelta = 0;
        errorrelaxundefloweval = 0;
        errorrelaxundeflowevaldelta = 0;
        errorpostureval = 0;
        errorposturevaldelta = 0;
        errorintervaleval = 0;
        errorintervalevaldelta = 0;

        if (this.CPRErrorDataList == null)
        {
            this.CPRErrorDataList = new ObservableCollection<CPRErrorData>();
        }
        // The collection is cleared and refilled in place rather than replaced, so the instance
        // the view is bound to keeps receiving the changes.
        this.CPRErrorDataList.Clear();
        this.CPRErrorDataList.Add(new CPRErrorData
        {
            ErrorKind = "정상",
            ErrorCount = 0
        });
        this.CPRErrorDataList.Add(new CPRErrorData
        {
            ErrorKind = "이완부족",
            ErrorCount = 0
        });
        this.CPRErrorDataList.Add(new CPRErrorData
        {
            ErrorKind = "깊이초과",
            ErrorCount = 0
        });
        this.CPRErrorDataList.Add(new CPRErrorData
        {
            ErrorKind = "깊이부족",
            ErrorCount = 0
        });
        this.CPRErrorDataList.Add(new CPRErrorData
        {
            ErrorKind = "자세이상",
            ErrorCount = 0
        });
        this.CPRErrorDataList.Add(new CPRErrorData
        {
            ErrorKind = "구간이상",
            ErrorCount = 0
        });

        this.IsEvalComplete = false;
        OnPropertyChanged(nameof(IsEvalComplete));

        this.PointerValue = PointerValueCoount = 0;
        OnPropertyChanged(nameof(PointerValue));

        this.PointerLevelPercentValue = 0;
        OnPropertyChanged(nameof(PointerLevelPercentValue));
        if (this.CustomBrushes == null)
        {
            this.CustomBrushes = new List<Brush>();
        }
        this.CustomBrushes.Clear();
        OnPropertyChanged(nameof(CustomBrushes));
    }

    public ICommand NavigateCommand { get; set; }
    public ICommand MDXContentItemCommand { get; set; }

    /// <summary>
    /// Scans Data.Items in order and returns the first sample whose local timestamp is at or before
    /// start + span. When last is given, the timestamp must also be strictly after last. Example:
    /// start 10:00:00 and span 5 s give a limit of 10:00:05. With last 10:00:02 and samples at :01,
    /// :03, :04, the :03 sample is returned. It returns null when Data is null, nothing matches, or
    /// a timestamp fails to parse, which is traced.
    /// </summary>
    private DataItem GetOffsetDataItem(DateTime start, TimeSpan span, DateTime? last = null)
    {
        try
        {
            DateTime stepoverdatetime = start.Add(span);
            if (Data != null)
            {
                foreach (DataItem p in Data.Items)
                {
                    // A sample with no "Timeestamp" property is treated as stamped with the
                    // current time, so whether it matches depends on when the scan runs.
                    DateTime recorddatetime = p.Properties.Get("Timeestamp") is not null ? DateTime.Parse(p.Properties.Get("Timeestamp") as string).ToLocalTime() : DateTime.Now;
                    if (last.HasValue)
                    {
                        if (recorddatetime > last.Value && stepoverdatetime >= recorddatetime)
                            return p;
                    }
                    else if (stepoverdatetime >= recorddatetime)
                    {
                        return p;
                    }
                }
            }
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}");
        }
        return null;
    }
    /// <summary>
    /// Like SetParam, but also supplies the cloud entity, which stops OnAppearing from fetching one
    /// by RowKey.
    /// </summary>
    public void SetData(DataItem data, AICPRDataItemEntity entity)
    {
        _data = data;
        _entity = entity;
    }
    /// <summary>
    /// Chains to the two-argument constructor with no entity, so OnAppearing looks it up from the
    /// descriptor's RowKey.
    /// </summary>
    public CPREvalSimulatorPage(DataItem data) : this(data, null)
    {
    }
    /// <summary>
    /// Unlike the parameterless constructor, this one also hooks Loaded and Unloaded, and its timer
    /// ticks every 0.2 s into OncheckTime.
    /// </summary>
    public CPREvalSimulatorPage(DataItem data, AICPRDataItemEntity entity)
    {
        this._data = data;
        this._entity = entity;
        try
        {
            InitializeComponent();
            InitPage();
            mediaElement.StateChanged += MediaElement_StateChanged;
            Loaded += CPREvalSimulatorPage_Loaded;
            Unloaded += CPREvalSimulatorPage_Unloaded;
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine(e.Message + e.InnerException?.Message + " " + e.StackTrace);
            Dispatcher.Dispatch(async () =>
            {
                SystemMessageHelper.ToastMessage(e.Message + e.InnerException?.Message + " " + e.StackTrace, ToastDuration.Long, 18);
                await DisplayAlert("", e.Message + e.InnerException?.Message + " " + e.StackTrace, "OK");
            });
        }
        
        timerTimElpased = Dispatcher.CreateTimer();
        timerTimElpased.Interval = TimeSpan.FromSeconds(0.2);
        timerTimElpased.Tick += async (s, e) =>
        {
        };
        timerTimElpased.Tick += OncheckTime;
    }
    

    /// <summary>
    /// Performs the same teardown as OnDisappearing, with a null check on the list because
    /// construction may have failed before InitPage created it.
    /// </summary>
    void CPREvalSimulatorPage_Unloaded(object sender, EventArgs e)
    {
        timerTimElpased.Stop();
        mediaElement.Stop();
        mediaElement.Dispose();
        Data = null;
        if (this.CPRErrorDataList != null)
            this.CPRErrorDataList.Clear();

        // Requests a full collection right after releasing the media element and loaded data.
        GC.Collect();

    }

    void CPREvalSimulatorPage_Loaded(object sender, EventArgs e)
    {
    }
    public int PointerLevelPercentValue { get; set; } = 0;

    public double RecordLength { get; set; }
    public double EvalStart { get; set; }
    public double EvalEnd { get; set; }

    public double EvalCurrent { get; set; }
    public double CurrentPos { get; set; }
    /// <summary>
    /// Places the recorded data on the video's time axis in seconds. It throws, and only traces,
    /// when Data is null or has no items.
    /// </summary>
    private void InitLinearProgressBar()
    {
        try
        {
            DateTime readtostart = _data.Properties.Get("EvalVideoRecordDate") == null ? DateTime.Now : DateTime.Parse(_data.Properties.Get("EvalVideoRecordDate") as string).ToLocalTime();
            RecordLength = mediaElement.Duration.TotalSeconds;
            // The first and last samples bound the evaluation window. A missing timestamp falls
            // back to the current time.
            DateTime firstdatapoint = Data.Items.First().Properties.Get("Timeestamp") == null ? DateTime.Now : DateTime.Parse(Data.Items.First().Properties.Get("Timeestamp") as string).ToLocalTime();
            DateTime enddatapoint = Data.Items.Last().Properties.Get("Timeestamp") == null ? DateTime.Now : DateTime.Parse(Data.Items.Last().Properties.Get("Timeestamp") as string).ToLocalTime();
            // Offsets are measured from the video recording start. With recording at 10:00:00, a
            // first sample at 10:00:04 and a last at 10:01:30, EvalStart is 4 and EvalEnd is 90.
            EvalStart = (firstdatapoint - readtostart).TotalSeconds;
            EvalEnd = (enddatapoint - readtostart).TotalSeconds;
            OnPropertyChanged(nameof(RecordLength));
            OnPropertyChanged(nameof(EvalStart));
            OnPropertyChanged(nameof(EvalEnd));//totalseconds
            OnPropertyChanged(nameof(EvalCurrent));//totalseconds
            OnPropertyChanged(nameof(CurrentPos));//totalseconds
            System.Diagnostics.Trace.WriteLine(string.Format("InitLinearProgressBar = {0}, {1},{2}", RecordLength, EvalStart, EvalEnd));
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}");
        }
    }

    /// <summary>
    /// The loading runs as a queued main-thread callback, so OnAppearing returns at once. A failure
    /// anywhere in it is traced and ends the remaining steps, including video loading and
    /// InitCPREval.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                // _data is read only after this delay, so a SetParam or SetData call made within
                // the 500 ms is still picked up. A null _data ends the load with nothing shown.
                await Task.Delay(500);
                if (_data == null)
                    return;

                string fileName = _data.Properties.Get("FileName") as string;
                if (!string.IsNullOrEmpty(fileName))
                {
                    string dataPath = Path.Combine(FileSystem.AppDataDirectory, fileName);
                    if (File.Exists(dataPath))
                    {
                        // Both panels receive the same parsed result, and the report panel gets an
                        // extra true flag.
                        Data = DataController.LoadDataItem(dataPath);
                        _parser = new CPREvalDataItemParser();
                        _parser.Parse(Data);
                        cprEvalTimelineChartViewPanel.Update(_parser);
                        cprEvalReportViewPanel.Update(_parser, true);
                        System.Diagnostics.Trace.WriteLine($"Name = {Data.Name} Count = {Data.Items.Count}");

                        // The record's Name selects which summary properties are filled. Any other
                        // name fills none, but the video is still loaded.
                        switch (Data.Name)
                        {
                            case "CPRDataP400":
                                try
                                {
                                    string evalUserName = Data.Properties.Get("EvalUserName") as string;
                                    UserName = evalUserName == "Public" ? "평가생" : evalUserName;
                                    // Timestamps are parsed without local conversion so their
                                    // difference is an exact duration. Only the displayed start
                                    // time is converted to local time.
                                    DateTime lastTimestamp = Data.Properties.Get("LastTimeestamp") != null ? DateTime.Parse(Data.Properties.Get("LastTimeestamp") as string) : DateTime.UtcNow;
                                    DateTime firstTimestamp = Data.Properties.Get("Timeestamp") != null ? DateTime.Parse(Data.Properties.Get("Timeestamp") as string) : DateTime.UtcNow;
                                    TimestampString = firstTimestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                                    // The custom format shows only the minutes and seconds
                                    // components. A 2 min 5 s session gives "02:05".
                                    DurationString = (lastTimestamp - firstTimestamp).ToString("mm\\:ss");
                                    DeviceName = Data.Properties.Get("DeviceName") as string;
                                    MaxCycleCount = Data.Properties.Get("MaxCycleCount") as string;
                                    MAXARRunCount = Data.Properties.Get("MAXARRunCount") as string;
                                    MAXCCRunCount = Data.Properties.Get("MAXCCRunCount") as string;
                                    // Set only when the run count parses above zero. Nothing here
                                    // sets it back to false.
                                    if (!string.IsNullOrEmpty(MAXARRunCount) && int.Parse(MAXARRunCount) > 0)
                                        HasAREval = true;

                                    // Math.Round uses banker's rounding by default, so "87.6"
                                    // gives "88" but "2.5" gives "2".
                                    TotalCPRLevel = Math.Round(double.Parse(Data.Properties.Get("TotalCPRLevel") as string)).ToString();
                                    TotalCCLevel = Math.Round(double.Parse(Data.Properties.Get("TotalCCLevel") as string)).ToString();
                                    TotalARLevel = Math.Round(double.Parse(Data.Properties.Get("TotalARLevel") as string)).ToString();
                                    TotalHOTLevel = Math.Round(double.Parse(Data.Properties.Get("TotalHOTLevel") as string)).ToString();
                                    TotalCCFLevel = Math.Round(double.Parse(Data.Properties.Get("TotalCCFLevel") as string)).ToString();

                                    // Notifications are raised only after every parse succeeds. A
                                    // single failed parse above skips all of them through the
                                    // empty catch.
                                    OnPropertyChanged(nameof(UserName));
                                    OnPropertyChanged(nameof(DeviceName));
                                    OnPropertyChanged(nameof(TimestampString));
                                    OnPropertyChanged(nameof(DurationString));
                                    OnPropertyChanged(nameof(MaxCycleCount));
                                    OnPropertyChanged(nameof(MAXARRunCount));
                                    OnPropertyChanged(nameof(MAXCCRunCount));
                                    OnPropertyChanged(nameof(HasAREval));
                                    OnPropertyChanged(nameof(TotalCPRLevel));
                                    OnPropertyChanged(nameof(TotalCCLevel));
                                    OnPropertyChanged(nameof(TotalARLevel));
                                    OnPropertyChanged(nameof(TotalHOTLevel));
                                    OnPropertyChanged(nameof(TotalCCFLevel));
                                }
                                catch (Exception)
                                {
                                }
                                break;
                            case "CPRData":
                                // These parses have no local catch, so a missing or non-numeric
                                // value aborts the whole load through the outer catch, before the
                                // video is set.
                                CPREvalLevel = int.Parse(Data.Properties.Get("CPREvalLevel") as string);
                                CPRDeptLevel = int.Parse(Data.Properties.Get("CPRDeptLevel") as string);
                                CPRDeptSucessCount = int.Parse(Data.Properties.Get("CPRDeptSucessCount") as string);
                                CPRSpeedLevel = int.Parse(Data.Properties.Get("CPRSpeedLevel") as string);
                                CPRSpeedSucessCount = int.Parse(Data.Properties.Get("CPRSpeedSucessCount") as string);
                                CPRRelaxLevel = int.Parse(Data.Properties.Get("CPRRelaxLevel") as string);
                                CPRRelaSucessCount = int.Parse(Data.Properties.Get("CPRRelaSucessCount") as string);
                                CPRPostureLevel = int.Parse(Data.Properties.Get("CPRPostureLevel") as string);
                                CPRPostureSucessCount = int.Parse(Data.Properties.Get("CPRPostureSucessCount") as string);
                                OnPropertyChanged(nameof(CPREvalLevel));
                                OnPropertyChanged(nameof(CPRDeptLevel));
                                OnPropertyChanged(nameof(CPRDeptSucessCount));
                                OnPropertyChanged(nameof(CPRSpeedLevel));
                                OnPropertyChanged(nameof(CPRSpeedSucessCount));
                                OnPropertyChanged(nameof(CPRPostureLevel));
                                OnPropertyChanged(nameof(CPRPostureSucessCount));
                                try
                                {
                                    // Any parse failure is swallowed, and TimeStamp keeps its
                                    // "--:--" default.
                                    DateTime lastLocal = DateTime.Parse(Data.Properties.Get("LastTimeestamp") as string).ToLocalTime();
                                    TimeStamp = lastLocal.ToLongDateString() + " - " + lastLocal.ToLongTimeString();
                                }
                                catch (Exception)
                                {
                                }
                                break;
                        }
                    }
                }

                await Task.Delay(100);
                await Task.Delay(100);

                // The video is looked up in the cache directory, while the data file comes from
                // the app data directory. If the file is absent, no source is set.
                string videoFile = _data.Properties.Get("EvalVideoFile") as string;
                System.Diagnostics.Trace.WriteLine("file = " + videoFile);
                if (!string.IsNullOrEmpty(videoFile) && File.Exists(Path.Combine(FileSystem.CacheDirectory, videoFile)))
                {
                    string videoPath = Path.Combine(FileSystem.CacheDirectory, videoFile);
                    mediaElement.Source = MediaSource.FromFile(videoPath);
                    System.Diagnostics.Trace.WriteLine($"file length ={videoFile} => {new FileInfo(videoPath).Length}");
                }
                System.Diagnostics.Trace.WriteLine("EvalVideoFile = " + videoFile);

                // Runs after the summary load, so the error counters and chart rows start from
                // zero for playback.
                InitCPREval();

                // Fetched only when no entity came through a constructor or SetData and the
                // descriptor carries a RowKey.
                if (_entity == null)
                {
                    string rowKey = _data.Properties.Get("RowKey") as string;
                    if (!string.IsNullOrEmpty(rowKey))
                        _entity = await TalmeRix.CloudServices.AICPRCloudServiceManagerV2.Instance.GetAICPRDataItemEntity(rowKey);
                }

                // Traces each sample's index, run count and local time as a diagnostic listing.
                foreach (DataItem item in Data?.Items)
                {
                    DateTime recorddatetime = item.Properties.Get("Timeestamp") == null ? DateTime.Now : DateTime.Parse(item.Properties.Get("Timeestamp") as string).ToLocalTime();
                    System.Diagnostics.Trace.WriteLine($" Index =  {Data?.Items.IndexOf(item)},{item.Properties.Get("CPRRunCount") as string},  {recorddatetime.ToLongTimeString()} ");
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}");
            }
        });
    }

    /// <summary>
    /// InitPage creates CPRErrorDataList, so it is non-null here whenever construction succeeded.
    /// The media element is disposed, so a later reappearance sets a new source on that same
    /// instance.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        timerTimElpased.Stop();
        mediaElement.Stop();
        mediaElement.Dispose();
        Data = null;
        CPRErrorDataList.Clear();
        GC.Collect();
    }

    /// <summary>
    /// Recomputes the time axis each time playback enters the Playing state, so values refresh on
    /// every start and resume. The call is dispatched so the property notifications run on the UI
    /// thread.
    /// </summary>
    private void MediaElement_StateChanged(object sender, CommunityToolkit.Maui.Core.Primitives.MediaStateChangedEventArgs e)
    {
        if(e.NewState == MediaElementState.Playing)
        {
            Dispatcher.Dispatch(() =>
            {
                InitLinearProgressBar();
            });
        }
    }

    /// <summary>
    /// At the end of the video, the timer and player stop and the play and stop controls go back to
    /// their idle state, with play shown and stop hidden.
    /// </summary>
    private void mediaElement_MediaEnded(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(async () =>
        {
            timerTimElpased.Stop();
            mediaElement.Stop();
            RunCPRPlay.IsVisible = true;
            StopCPRPlay.IsVisible = false;
        });
    }

    /// <summary>
    /// Also computes the time axis when the media opens, which is when the duration is first read
    /// from the player.
    /// </summary>
    private void mediaElement_MediaOpened(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(() =>
        {
            InitLinearProgressBar();
        });
    }

    private void mediaElement_MediaFailed(object sender, CommunityToolkit.Maui.Core.Primitives.MediaFailedEventArgs e)
    {
    }

    public string MicroCodeLink { get; set; }

    /// <summary>
    /// Wires the navigation command and the empty collections, and makes the page its own binding
    /// context. Both constructors call it before the media handlers are attached.
    /// </summary>
    private void InitPage()
    {
        NavigateCommand = new Command<string>(async (param) =>
        {
            // Pushes the voice-recognition popup only when the top page of the first window is not
            // already titled "AICardPCRWhatPopup", which keeps a second copy off the stack. Every
            // other parameter goes to ExecuteNavigateCommand.
            if (param == "VoiceRecoginition" &&
            Application.Current.Windows[0].Page.Navigation.NavigationStack.LastOrDefault().Title != "AICardPCRWhatPopup")
                await Application.Current.Windows[0].Page.Navigation.PushAsync(new AICardPCRWhatPopup("CPR-0000", "심폐 소생술"));
            else
                ExecuteNavigateCommand(param);
        }, (arg) => true) ;

        CPRErrorDataList = new ObservableCollection<CPRErrorData>();
        this.CustomBrushes = new List<Brush>();

        // Binding to the page itself means the XAML reads the properties declared here, and
        // OnPropertyChanged on this page drives their updates.
        this.BindingContext = this;

        ((Command)NavigateCommand).ChangeCanExecute();
    }

}
