/*
 * Replays a stored CPR evaluation session on a MAUI page next to its recorded video. When the page
 * appears, it loads the detailed session from a JSON file into Data and passes the summary item
 * _data to the analytics view model. It then points the media element at the cached video, resets
 * all counters through InitCPREval, and fetches the cloud entity if none was given. While the
 * dispatcher timer runs, each tick takes the next reading from Data.Items and UpdateCPRData turns
 * its flags into running error totals, audio cues, chart entries and an animation pulse.
 * InitLinearProgressBar maps reading timestamps to seconds from the video's recording date, and
 * leaving the page stops the timer and disposes the media element.
 */
using TalmeRix.Helpers;
using TalmeRix.TableDataEntity.Specific;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using DravaRen.Data;
using DravaRen.Helpers;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TalmeRix;

public partial class CPREvalPersonalSimulatorPage : ContentPage
{
    /// <summary>
    /// Cloud record for this session: set by the two-argument constructor, or looked up by RowKey
    /// in OnAppearing when it is still null.
    /// </summary>
    private AICPRDataItemEntity _entity;
    /// <summary>
    /// Summary item whose properties name the data file, the video file, the video recording date
    /// and the row key; OnAppearing and InitLinearProgressBar read it, so it must be set by a
    /// constructor or SetParam before the page appears.
    /// </summary>
    private DataItem _data;
    /// <summary>
    /// Replaces only the summary item; _entity is left as it was.
    /// </summary>
    public void SetParam(DataItem data)
    {
        _data = data;
    }
    public string TimeStamp { get; set; } = "--:--";
    public bool IsEvalComplete { get; set; } = true;

    public string ShareUrl { get; set; } = $"http://www.share-site.example";
    /// <summary>
    /// Tick index shared by the timer handler and InitCPREval; it goes back to 0 once it passes
    /// 1000.
    /// </summary>
    int timecounter = 0;

    /// <summary>
    /// Readings with none of the five error flags set.
    /// </summary>
    int errornormal = 0;
    /// <summary>
    /// Each error kind has a pair of fields: the plain one is the running total shown in the chart,
    /// and the delta one counts flagged readings toward the next audio cue and goes back to 0 when
    /// the cue plays.
    /// </summary>
    int errordepthoverfloweval = 0;
    int errordepthoverflowevaldelta = 0;
    int errordepthunderfloweval = 0;
    int errordepthunderflowevaldelta = 0;
    int errorrelaxundefloweval = 0;
    int errorrelaxundeflowevaldelta = 0;
    int errorpostureval = 0;
    int errorposturevaldelta = 0;
    int errorintervaleval = 0;
    int errorintervalevaldelta = 0;

    /// <summary>
    /// The reading being displayed; UpdateCPRData reads this field rather than its parameter.
    /// </summary>
    private DataItem _currentOffsetDataItem;

    IDispatcherTimer timerTimElpased;
    const string axicprdatacontainer = "axicprdatacontainer";
    /// <summary>
    /// Detailed session loaded from JSON in OnAppearing, separate from _data; it is null before
    /// loading and after teardown, and the tick handler does nothing while it is null.
    /// </summary>
    private DataItem Data;

    /// <summary>
    /// Lazy singleton built with the parameterless constructor, so its _data stays null until
    /// SetParam is called.
    /// </summary>
    static readonly Lazy<CPREvalPersonalSimulatorPage> instanceHolder = new(() => new CPREvalPersonalSimulatorPage());
    public static CPREvalPersonalSimulatorPage Instance { get => instanceHolder.Value; }

    /// <summary>
    /// Unlike the two-argument constructor, this one steps every 0.3 s and does not subscribe to
    /// Loaded or Unloaded.
    /// </summary>
    public CPREvalPersonalSimulatorPage()
    {
        // An initialization failure is traced and reported, but construction goes on, so the timer
        // is still created.
        try
        {
            InitializeComponent();

            InitPage();
            mediaElement.StateChanged += MediaElement_StateChanged;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            // The toast and alert are dispatched so they run on the UI thread after the
            // constructor returns.
            this.Dispatcher.Dispatch(async () =>
            {
                SystemMessageHelper.ToastMessage($"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", ToastDuration.Long, 18);
                await DisplayAlert("", $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
            });
        }

        timerTimElpased = this.Dispatcher.CreateTimer();
        timerTimElpased.Interval = TimeSpan.FromSeconds(0.3);
        timerTimElpased.Tick += async (s, e) =>
        {
            int count = 0;
            // count takes the value before the increment, so the first tick reads index 0; when
            // timecounter is 1001 it is reset first, which gives count 0 and timecounter 1.
            if (timecounter > 1000)
            {
                timecounter = 0;
            }
            count = timecounter++;

            this.Dispatcher.Dispatch(() =>
            {
                // The progress bar values are recomputed on every tick.
                InitLinearProgressBar();
                if (Data != null && Data.Items != null && Data.Items.Count != 0)
                {
                    DataItem? item = null;
                    // The tick count is used directly as the position in Data.Items, so readings
                    // are replayed one per tick in stored order rather than matched to the video
                    // clock; the replay stops at the last one.
                    item = Data.Items[count];
                    // Stops on the last index, so with 50 readings the tick that shows index 49 is
                    // the final one.
                    if (count >= Data.Items.Count - 1) timerTimElpased.Stop();

                    if (item != null)
                    {
                        // Stored in the field because UpdateCPRData reads the current reading from
                        // there.
                        _currentOffsetDataItem = item;
                        UpdateCPRData(_currentOffsetDataItem);
                    }
                }
            });
        };
    }

    /// <summary>
    /// Takes the summary item and the cloud entity directly and, unlike the singleton path, tears
    /// itself down on Unloaded.
    /// </summary>
    public CPREvalPersonalSimulatorPage(DataItem data, AICPRDataItemEntity entity)
    {
        _data = data;
        _entity = entity;
        try
        {
            InitializeComponent();
            InitPage();
            mediaElement.StateChanged += MediaElement_StateChanged;
            this.Loaded += CPREvalSimulatorPage_Loaded;
            this.Unloaded += CPREvalSimulatorPage_Unloaded;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            this.Dispatcher.Dispatch(async () =>
            {
                SystemMessageHelper.ToastMessage($"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", ToastDuration.Long, 18);
                await DisplayAlert("", $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
            });
        }

        timerTimElpased = this.Dispatcher.CreateTimer();
        // At 0.2 s per tick, five readings are replayed each second, so 100 readings take about 20
        // s.
        timerTimElpased.Interval = TimeSpan.FromSeconds(0.2);
        timerTimElpased.Tick += async (s, e) =>
        {
            int count = 0;
            if (timecounter > 1000)
            {
                timecounter = 0;
            }
            count = timecounter++;
            this.Dispatcher.Dispatch(() =>
            {
                InitLinearProgressBar();
                {
                    if (Data != null && Data.Items != null && Data.Items.Count != 0)
                    {
                        DataItem? item = null;


                        // One stored reading per tick, in list order, as in the parameterless
                        // constructor; the replay stops at the last one.
                        item = Data.Items[count];
                        if (count >= Data.Items.Count - 1) timerTimElpased.Stop();
                        if (item != null)
                        {

                            _currentOffsetDataItem = item;
                            UpdateCPRData(_currentOffsetDataItem);
                        }
                    }
                }
            });

        };
    }

    /// <summary>
    /// After this runs Data is null, so any further tick dispatches nothing but the progress bar
    /// refresh.
    /// </summary>
    private void CPREvalSimulatorPage_Unloaded(object sender, EventArgs e)
    {
        timerTimElpased.Stop();
        mediaElement.Stop();
        mediaElement.Dispose();

        Data = null;
        CPRErrorDataList.Clear();
        GC.Collect();
    }

    private void CPREvalSimulatorPage_Loaded(object sender, EventArgs e)
    {
    }

    public int PointerValue { get; set; }

    public ObservableCollection<CPRErrorData> CPRErrorDataList { get; set; }

    /// <summary>
    /// Every reading must carry CPRRunCount and CPREvResult as integer strings and the five flag
    /// properties as "True" or "False" strings, because int.Parse and bool.Parse throw on null or
    /// other text.
    /// </summary>
    private void UpdateCPRData(DataItem? data)
    {
        if (CustomBrushes == null)
        {
            CustomBrushes = new List<Brush>();
        }

        if (CPRErrorDataList == null)
        {
            CPRErrorDataList = new ObservableCollection<CPRErrorData>();
        }
        // The run count goes to both PointerValue and PointerValueCoount, but only PointerValue
        // raises a change notification.
        this.PointerValue = this.PointerValueCoount = int.Parse(_currentOffsetDataItem.Properties.Get("CPRRunCount") as string);
        this.PointerLevelPercentValue = int.Parse(_currentOffsetDataItem.Properties.Get("CPREvResult") as string);
        this.OnPropertyChanged(nameof(PointerValue));
        this.OnPropertyChanged(nameof(PointerLevelPercentValue));
        bool isdepthunderflow = bool.Parse(_currentOffsetDataItem.Properties.Get("IsCPRDeptInsufficent") as string);
        bool isdepthoverflow = bool.Parse(_currentOffsetDataItem.Properties.Get("IsCPRDeptOverflow") as string);

        bool ispostureerror = bool.Parse(_currentOffsetDataItem.Properties.Get("IsCPRPosturError") as string);
        bool isrelaxundeflow = bool.Parse(_currentOffsetDataItem.Properties.Get("IsCPRRelaxInsufficent") as string);
        bool isintervalerror = bool.Parse(_currentOffsetDataItem.Properties.Get("IsCPRIntervalError") as string);

        // Under-depth and over-depth exclude each other: if both flags are set, only under-depth
        // is counted.
        if (isdepthunderflow == true)
        {
            errordepthunderfloweval++;
            errordepthunderflowevaldelta++;
            // The cue plays on the fourth flagged reading since the last cue, whether or not the
            // readings are consecutive; with flags on readings 1, 2, 5 and 7 the delta goes 1, 2,
            // 3, 4 and the cue plays on reading 7.
            if (errordepthunderflowevaldelta > 3)
            {
                AudioHelper.Instance.PlayAudio("cprer_compinsuf.mp3");
                errordepthunderflowevaldelta = 0;
            }
        }
        else if (isdepthoverflow == true)
        {
            errordepthoverfloweval++;
            errordepthoverflowevaldelta++;
            if (errordepthoverflowevaldelta > 3)
            {
                AudioHelper.Instance.PlayAudio("cprer_overcomp.mp3");
                errordepthoverflowevaldelta = 0;
            }
        }

        // Posture, relaxation and interval flags are checked independently, so a single reading
        // can add to several totals.
        if (ispostureerror == true)
        {
            errorpostureval++;
            errorposturevaldelta++;
            if (errorposturevaldelta > 3)
            {
                AudioHelper.Instance.PlayAudio("cprer_poster.mp3");
                errorposturevaldelta = 0;
            }
        }

        if (isrelaxundeflow == true)
        {
            errorrelaxundefloweval++;
            errorrelaxundeflowevaldelta++;
            if (errorrelaxundeflowevaldelta > 3)
            {
                AudioHelper.Instance.PlayAudio("cprer_relaxinsuf.mp3");
                errorrelaxundeflowevaldelta = 0;
            }
        }

        if (isintervalerror == true)
        {
            errorintervaleval++;
            errorintervalevaldelta++;
            if (errorintervalevaldelta > 3)
            {
                AudioHelper.Instance.PlayAudio("cprer_slowcomp.mp3");
                errorintervalevaldelta = 0;
            }
        }

        // A reading counts as normal only when all five flags are false.
        if (!isintervalerror && !isrelaxundeflow && !isdepthunderflow && !isdepthoverflow && !ispostureerror)
        {
            errornormal++;
        }
        // The chart list is rebuilt on every reading with six entries in a fixed order that
        // matches InitCPREval.
        CPRErrorDataList.Clear();
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "정상", ErrorCount = errornormal });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "이완부족", ErrorCount = errorrelaxundefloweval });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이초과", ErrorCount = errordepthoverfloweval });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이부족", ErrorCount = errordepthunderfloweval });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "자세이상", ErrorCount = errorpostureval });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "구간이상", ErrorCount = errorintervaleval });

        // Brushes line up with CPRErrorDataList by position, so the first entry (normal) is green,
        // the second red, and so on for all six.
        CustomBrushes.Clear();
        CustomBrushes.Add(new SolidColorBrush(Colors.Green));
        CustomBrushes.Add(new SolidColorBrush(Colors.Red));
        CustomBrushes.Add(new SolidColorBrush(Colors.OrangeRed));
        CustomBrushes.Add(new SolidColorBrush(Colors.Yellow));
        CustomBrushes.Add(new SolidColorBrush(Colors.DarkBlue));
        CustomBrushes.Add(new SolidColorBrush(Colors.Black));
        // Pulses the animation: it is switched on now and switched off on the main thread 500 ms
        // later.
        cprAnmation.IsAnimationPlaying = true;
        // The delay task is not awaited, so UpdateCPRData returns at once.
        Task.Run(async () =>
              {
                  await Task.Delay(500);
                  MainThread.BeginInvokeOnMainThread(() =>
                  {
                      cprAnmation.IsAnimationPlaying = false;
                  });
              }).ConfigureAwait(false);
    }

    public List<Brush> CustomBrushes { get; set; }

    public int PointerValueCoount { get; set; }

    public int PointerLevelPercentValue { get; set; }

    /// <summary>
    /// Resets all totals, cue counters and the tick index so that a replay starts again from the
    /// first reading.
    /// </summary>
    private void InitCPREval()
    {
        _currentOffsetDataItem = null;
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

        if (CPRErrorDataList == null)
            CPRErrorDataList = new ObservableCollection<CPRErrorData>();

        CPRErrorDataList.Clear();
        // Adds six zero entries in the same order UpdateCPRData uses, so the chart shows every
        // category before the first reading arrives.
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "정상", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "이완부족", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이초과", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이부족", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "자세이상", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "구간이상", ErrorCount = 0 });

        IsEvalComplete = false;
        this.OnPropertyChanged(nameof(IsEvalComplete));

        this.PointerValue = 0;
        this.PointerValueCoount = 0;
        this.OnPropertyChanged(nameof(PointerValue));

        this.PointerLevelPercentValue = 0;
        this.OnPropertyChanged(nameof(PointerLevelPercentValue));

        if (CustomBrushes == null)
            CustomBrushes = new List<Brush>();
        // The brushes are emptied, so the chart has no colours until UpdateCPRData fills them
        // again.
        CustomBrushes.Clear();
        this.OnPropertyChanged(nameof(CustomBrushes));
    }

    /// <summary>
    /// Returns the first item in list order whose timestamp is at or before start + span and, when
    /// last is given, also after last. Example: start 10:00:00 and span 5 s give 10:00:05; with
    /// items at 10:00:02 and 10:00:04 and last 10:00:02, the result is the 10:00:04 item.
    /// </summary>
    private DataItem GetOffsetDataItem(DateTime start, TimeSpan span, DateTime? last = null)
    {
        try
        {

            var current = start.Add(span);
            if (Data != null)
            {
                foreach (var item in Data?.Items)
                {
                    // A missing timestamp counts as now, and a present one is parsed and converted
                    // to local time; any parse failure ends in the catch and returns null.
                    DateTime tmstamp = item.Properties.Get("Timeestamp") == null ? DateTime.Now : DateTime.Parse(item.Properties.Get("Timeestamp") as string).ToLocalTime();
                    if (!last.HasValue)
                    {
                        if (current >= tmstamp)
                        {
                            return item;
                        }
                    }
                    else
                    {
                        if (tmstamp > last && current >= tmstamp)
                        {
                            return item;
                        }

                    }
                }
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }
        return null;
    }

    private void MediaElement_StateChanged(object sender, MediaStateChangedEventArgs e)
    {
        switch (e.NewState)
        {
            case MediaElementState.Buffering:


                break;
            // Once playback starts the media duration is known, so the progress bar is recomputed.
            case MediaElementState.Playing:

                this.Dispatcher.Dispatch(() =>
                {
                    InitLinearProgressBar();
                });
                break;
            default:
                break;
        }
    }

    public string MicroCodeLink { get; set; }

    public ICommand NavigateCommand { get; set; }

    public ICommand MDXContentItemCommand { get; set; }
    /// <summary>
    /// Must run before anything binds, because it creates the lists and sets the page itself as
    /// BindingContext, so the XAML binds to the page's own properties.
    /// </summary>
    private void InitPage()
    {
        // Each invocation hands its string parameter to CommandClick.
        NavigateCommand = new Command<string>(async (param) =>
         {
             await CommandClick(param);

         }, (allow) =>
         {
             // Every parameter can execute, including "VoiceRecoginition", whose case leaves the
             // result at true.
             var boleen = true;

             switch (allow)
             {
                 case "VoiceRecoginition":


                     break;
             }

             return boleen;
         });


        CPRErrorDataList = new ObservableCollection<CPRErrorData>();
        CustomBrushes = new List<Brush>();

        BindingContext = this;


        ((Command)NavigateCommand).ChangeCanExecute();

    }

    /// <summary>
    /// All four values are in seconds; RecordLength is the video duration and the Eval values are
    /// offsets into that video.
    /// </summary>
    public double RecordLength { get; set; }
    public double EvalStart { get; set; }
    public double EvalEnd { get; set; }
    public double EvalCurrent { get; set; }

    public double CurrentPos { get; set; }
    /// <summary>
    /// EvalStart and EvalEnd are the seconds from the video recording date to the first and last
    /// reading. For example, a recording at 10:00:00 with readings from 10:00:12 to 10:01:30 gives
    /// 12 and 90. Missing timestamps fall back to now.
    /// </summary>
    private void InitLinearProgressBar()
    {
        try
        {
            // Initial and final times  , RecordDate  초기화 시간
            DateTime initialTime = _data.Properties.Get("EvalVideoRecordDate") == null ? DateTime.Now : DateTime.Parse(_data.Properties.Get("EvalVideoRecordDate") as string).ToLocalTime(); // Initial time

            //녹음길이 초기화
            RecordLength = mediaElement.Duration.TotalSeconds;


            //평가실행시간
            DateTime finalTime = Data.Items.First().Properties.Get("Timeestamp") == null ? DateTime.Now : DateTime.Parse(Data.Items.First().Properties.Get("Timeestamp") as string).ToLocalTime(); // Final time
            // If Data or its items are not loaded yet, this access throws; RecordLength has
            // already been assigned, but no notifications are raised and the catch only traces the
            // error.
            DateTime finalTime1 = Data.Items.Last().Properties.Get("Timeestamp") == null ? DateTime.Now : DateTime.Parse(Data.Items.Last().Properties.Get("Timeestamp") as string).ToLocalTime(); // Final time

            // Initial and final seconds
            EvalStart = (finalTime - initialTime).TotalSeconds;
            EvalEnd = (finalTime1 - initialTime).TotalSeconds;

            // Ready to apply Value
            this.OnPropertyChanged(nameof(RecordLength));
            this.OnPropertyChanged(nameof(EvalStart));
            this.OnPropertyChanged(nameof(EvalEnd));
            this.OnPropertyChanged(nameof(EvalCurrent));
            this.OnPropertyChanged(nameof(CurrentPos));
            System.Diagnostics.Trace.WriteLine($"InitLinearProgressBar = {RecordLength}, {EvalStart},{EvalEnd}");
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }

    }

    /// <summary>
    /// Work is posted to the main thread after a 500 ms delay, so the page is shown before the file
    /// and video are loaded.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        MainThread.BeginInvokeOnMainThread(async () =>
        {

            try
            {
                await Task.Delay(500);
                // The file name is resolved against the app data directory; if it is empty or the
                // file is absent, Data keeps its current value.
                var datafileName = _data.Properties.Get("FileName") as string;
                if (!string.IsNullOrEmpty(datafileName))
                {
                    var path = Path.Combine(FileSystem.Current.AppDataDirectory, datafileName);
                    if (File.Exists(path))
                    {
                        var jsondata = File.ReadAllText(path);
                        // DateParseHandling.None keeps date-like values as strings, which the
                        // later "as string" reads and DateTime.Parse calls depend on.
                        this.Data = JsonConvert.DeserializeObject<DataItem>(jsondata, new JsonSerializerSettings()
                        {
                            DateParseHandling = DateParseHandling.None,
                        });
                        System.Diagnostics.Trace.WriteLine($"{jsondata}");
                        System.Diagnostics.Trace.WriteLine($"Name = {Data.Name} Count = {Data.Items.Count}");
                        if (Data != null)
                        {
                            foreach (var item in Data?.Items)
                            {
                                DateTime tmstamp = item.Properties.Get("Timeestamp") == null ? DateTime.UtcNow : DateTime.Parse(item.Properties.Get("Timeestamp") as string);
                            }
                        }

                    }
                }

                await Task.Delay(100);

                // The view model receives the summary item, not the detailed session.
                fullAanalyticViewModel.UpdateCPRData(_data);
                await Task.Delay(100);
                var evalvideofileName = _data.Properties.Get("EvalVideoFile") as string;
                if (!string.IsNullOrEmpty(evalvideofileName))
                {
                    // The video source is set only when the file exists in the cache directory;
                    // otherwise the source is left unchanged.
                    if (File.Exists(Path.Combine(FileSystem.Current.CacheDirectory, evalvideofileName)))
                    {
                        mediaElement.Source = MediaSource.FromFile(Path.Combine(FileSystem.Current.CacheDirectory, evalvideofileName));
                        System.Diagnostics.Trace.WriteLine($"file length ={evalvideofileName} => {new FileInfo(Path.Combine(FileSystem.Current.CacheDirectory, evalvideofileName)).Length}");

                    }
                }
                System.Diagnostics.Trace.WriteLine("EvalVideoFile = " + evalvideofileName);

                // Counters are reset after loading and before any replay, so totals from an
                // earlier showing do not carry over.
                InitCPREval();
                if (_entity == null)
                {
                    // Only the row key is used for the lookup; a null result leaves _entity null.
                    var id = _data.Properties.Get("RowKey") as string;
                    if (!string.IsNullOrEmpty(id))
                    {
                        var entity = await CloudServices.AICPRCloudServiceManagerV2.Instance.GetAICPRDataItemEntity(id);
                        if (entity != null)
                        {
                            _entity =
                     entity;

                        }
                    }
                }

                if (Data != null)
                {
                    // Traces each reading's index, run count and local time for diagnostics.
                    foreach (var item in Data?.Items)
                    {
                        DateTime tmstamp = item.Properties.Get("Timeestamp") != null ? DateTime.Parse(item.Properties.Get("Timeestamp") as string).ToLocalTime() : DateTime.Now;
                        System.Diagnostics.Trace.WriteLine($" Index =  {Data?.Items.IndexOf(item)},{item.Properties.Get("CPRRunCount") as string},  {tmstamp.ToLongTimeString()} ");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the sequence is traced and the remaining steps are skipped.
                System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        });

    }
    /// <summary>
    /// Performs the same teardown as the Unloaded handler: it stops and disposes the media element
    /// and drops the session data.
    /// </summary>
    protected override async void OnDisappearing()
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
    /// When the video ends, the replay timer stops as well and the buttons switch back so the run
    /// button is shown and the stop button hidden.
    /// </summary>
    private void mediaElement_MediaEnded(object sender, EventArgs e)
    {
        this.Dispatcher.Dispatch(async () =>
        {
            timerTimElpased.Stop();
            mediaElement.Stop();
            RunCPRPlay.IsVisible = true;
            StopCPRPlay.IsVisible = false;
        });
    }

    /// <summary>
    /// Opening the media gives a new duration, so the progress bar values are recomputed.
    /// </summary>
    private void mediaElement_MediaOpened(object sender, EventArgs e)
    {
        this.Dispatcher.Dispatch(() =>
        {
            InitLinearProgressBar();
        });
    }

    private void mediaElement_MediaFailed(object sender, MediaFailedEventArgs e)
    {

    }
}
