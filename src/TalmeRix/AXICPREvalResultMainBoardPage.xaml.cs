/*
 * Shows a list of stored CPR evaluation results and lets the user open one in a detail popup or an
 * analytic view. Each time the page appears it waits briefly and reads the CPR data tree from
 * local storage. It then adds each result under "CPREvalResults" whose Guid is not yet listed,
 * wrapping it in an item that carries the shared item command and its own Select and LongPressed
 * parameters. Selecting an item goes through MDXContentItemCommand, which finds the item by Guid
 * and hands its stored data to the detail view, while NavigateCommand closes the page or leaves
 * the popup and analytic modes. The nested view model loads one result from a JSON file in app
 * data and turns its level values into a four-entry collection.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.Platform;
using Newtonsoft.Json;
using PointerEventArgs = Microsoft.Maui.Controls.PointerEventArgs;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Charts;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Core;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.DataForm;
using Syncfusion.Maui.NavigationDrawer;
using IImage = Microsoft.Maui.Graphics.IImage;
using TapGestureRecognizer = Microsoft.Maui.Controls.TapGestureRecognizer;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using Grid = Microsoft.Maui.Controls.Grid;

namespace TalmeRix;

public partial class AXICPREvalResultMainBoardPage : ContentPage
{
    private bool _IsLoaded = false;
    public class CPRResultData:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Kind and Level are plain auto-properties that raise nothing when set, so after changing
        /// them callers must call this to push both values to any binding.
        /// </summary>
        public void Update()
        {
            OnPropertyChanged(nameof(Kind));
            OnPropertyChanged(nameof(Level));
        }
        public string Kind { get; set; }
        public double Level { get; set; }
        public CPRResultData() { }
    }
    /// <summary>
    /// Holds one parsed CPR result: the constructor fills the level and success-count fields from a
    /// stored data item and builds CPResultDataList from the four levels. None of its setters raise
    /// PropertyChanged, so bindings only see values that are present when they first read them.
    /// </summary>
    public class CPRResultViewModel:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public ObservableCollection<CPRResultData> CPResultDataList { get; set; }
        public string Guid { get; set; }

        public ICommand MDXItemCommand { get; set; }
        public CommandParamData CurrentCommandParamData { get; set; }
        public CommandParamData CurrentLongPressedCommandParamData { get; set; }
        public DravaRen.Data.DataItem Data { get; set; }
        public DravaRen.Data.DataItem ListOnData { get; set; }

        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public int CPREvalLevel { get; set; }
        public int CPRDeptLevel { get; set; }
        public int CPRDeptSucessCount { get; set; }
        public int CPRSpeedLevel { get; set; }
        public int CPRSpeedSucessCount { get; set; }
        public int CPRRelaxLevel { get; set; }
        public int CPRRelaSucessCount { get; set; }
        public int CPRPostureLevel { get; set; }
        public int CPRPostureSucessCount { get; set; }
        public string TimeStamp { get; set; }

        public CPRResultViewModel() { }
        /// <summary>
        /// The passed item only supplies the "FileName" property; the full record is read from that
        /// file under the app data directory. If the name is empty or the file is absent, Data
        /// stays null and the first access to Data.Name throws, which the outer catch logs, leaving
        /// every field at its default.
        /// </summary>
        public CPRResultViewModel(DravaRen.Data.DataItem data)
        {
            try
            {
                var filename = data.Properties.Get("FileName") as string;
                if (!string.IsNullOrEmpty(filename))
                {
                    var datafilepath = System.IO.Path.Combine(FileSystem.AppDataDirectory, filename);
                    if (File.Exists(datafilepath))
                    {
                        string content = File.ReadAllText(datafilepath);
                        // DateParseHandling.None keeps date-like JSON values as their original
                        // text instead of DateTime objects, so the "as string" reads below still
                        // see text.
                        Data = JsonConvert.DeserializeObject<DravaRen.Data.DataItem>(content, new JsonSerializerSettings
                        {
                            DateParseHandling = DateParseHandling.None
                        });
                    }
                }


                // Only "CPRData" records fill the fields; "CPRDataP400" and any other name leave
                // the levels at zero and CPResultDataList null.
                switch (Data.Name)
                {
                    case "CPRDataP400":
                        break;
                    case "CPRData":
                        // Each value is stored as a string. Int32.Parse throws on a missing key
                        // (null) or on non-numeric text, and the outer catch then skips the rest
                        // of this block, so fields after the failing one keep 0 and the list is
                        // not built. For example, "3" parses to 3, while a missing "CPRSpeedLevel"
                        // leaves the speed, relax and posture values at 0.
                        CPREvalLevel = Int32.Parse(Data.Properties.Get("CPREvalLevel") as string);
                        CPRDeptLevel = Int32.Parse(Data.Properties.Get("CPRDeptLevel") as string);
                        CPRDeptSucessCount = Int32.Parse(Data.Properties.Get("CPRDeptSucessCount") as string);


                        CPRSpeedLevel = Int32.Parse(Data.Properties.Get("CPRSpeedLevel") as string);
                        CPRSpeedSucessCount = Int32.Parse(Data.Properties.Get("CPRSpeedSucessCount") as string);


                        CPRRelaxLevel = Int32.Parse(Data.Properties.Get("CPRRelaxLevel") as string);
                        CPRRelaSucessCount = Int32.Parse(Data.Properties.Get("CPRRelaSucessCount") as string);


                        CPRPostureLevel = Int32.Parse(Data.Properties.Get("CPRPostureLevel") as string);
                        CPRPostureSucessCount = Int32.Parse(Data.Properties.Get("CPRPostureSucessCount") as string);
                        // Entries follow a fixed order, one per level field: Dept, Speed, Relax,
                        // then Posture, each labelled by its Kind string; levels 3, 2, 4, 1 give
                        // Level values 3, 2, 4, 1 in that order.
                        CPResultDataList = new ObservableCollection<CPRResultData>();
                        CPResultDataList.Add(new CPRResultData { Kind = "깊이", Level = CPRDeptLevel });
                        CPResultDataList.Add(new CPRResultData { Kind = "속도", Level = CPRSpeedLevel });
                        CPResultDataList.Add(new CPRResultData { Kind = "이완", Level = CPRRelaxLevel });
                        CPResultDataList.Add(new CPRResultData { Kind = "자세", Level = CPRPostureLevel });

                        break;

                    default: break;
                }

                // Timestamp failures are caught separately, so a bad or missing "LastTimeestamp"
                // leaves TimeStamp null without discarding the levels parsed above.
                try
                {
                    var dt = DateTime.Parse(Data.Properties.Get("LastTimeestamp") as string);
                    dt = dt.ToLocalTime();
                    // Both halves come from the same value converted to local time: the long date
                    // form, a dash, then the short date form of that same date, with no time of
                    // day.
                    TimeStamp = dt.ToLongDateString() + " - " + DateTime.Parse(Data.Properties.Get("LastTimeestamp") as string).ToLocalTime().ToShortDateString();

                }
                catch (Exception ex) { }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(this.GetType().Name + "= " + ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            }
        }
    }
   
    
    /// <summary>
    /// Returns one shared page created on first access; Lazy's default mode builds it only once
    /// even if several threads ask at the same time. The public constructor can still create
    /// separate instances.
    /// </summary>
    public static AXICPREvalResultMainBoardPage Instance { get { return instanceHolder.Value; } }
  

    private static readonly Lazy<AXICPREvalResultMainBoardPage> instanceHolder
        = new Lazy<AXICPREvalResultMainBoardPage>(() => new AXICPREvalResultMainBoardPage());

    public void SetParam()
    {
    }

    /// <summary>
    /// InitializeComponent must run first because the commands set up in InitPage use named XAML
    /// elements such as detailEvalViewGrid.
    /// </summary>
    public AXICPREvalResultMainBoardPage()
    {
        InitializeComponent();
        InitPage();
    }

    /// <summary>
    /// Both commands are assigned once in InitPage. These properties raise no change notification,
    /// so they are set before BindingContext is assigned.
    /// </summary>
    public System.Windows.Input.ICommand NavigateCommand { get; set; }
    public System.Windows.Input.ICommand MDXContentItemCommand { get; set; }
    void InitPage()
    {
        NavigateCommand = new Command<string>(async (param) =>
        {
            switch (param)
            {
                case "ExitPage":
                    // PopModalAsync removes the top page of the modal stack.
                    await Navigation.PopModalAsync();
                    break;
                case "ExitPopupMode":
                    detailEvalViewGrid.IsVisible = false;

                    break;
                case "ExitAnalyticMode":
                    // IsEnableAnalyticMode is an auto-property, so the change is announced by hand
                    // for bindings to hide the analytic view, which InitView then resets.
                    IsEnableAnalyticMode = false;
                    OnPropertyChanged("IsEnableAnalyticMode");
                    fullAanalyticViewModel.InitView();
                    break;
                default:
                    break;

            }
            System.Diagnostics.Trace.WriteLine($"NavigateCommand = {param}");
        }
            , (arg) =>

            {
                // You can use the arg parameters here to determine the state of the button.
                bool allowToExecute = true;

                if ((string)arg == "VoiceRecoginition")
                {

                }
                return allowToExecute;
            });

        // Receives either a plain string or a CommandParamData from list items; only a
        // CommandParamData whose CommandParam is "Select" changes the UI.
        MDXContentItemCommand = new Command<object>((param) =>
        {
            if (param is string)
            {
                var p = param as string;
                switch (p)
                {
                    case "LongPressed":

                        break;
                    case "Select":
                        break;
                    default:
                        break;
                }
            }
            else
                if (param is CommandParamData)
            {
                CommandParamData pd = (CommandParamData)param;
                switch (pd.CommandParam)
                {
                    case "Select":
                        // The Guid carried in the item's own parameter finds the matching list
                        // entry, and the detail grid is shown and filled with that entry's stored
                        // data item. A Guid that is no longer in the list does nothing.
                        var panel = GetSelectedCPREvalPanel(pd.Guid);
                        if (panel != null)
                        {
                            detailEvalViewGrid.IsVisible = true;
                            detailEvalView.UpdateCompleteData(panel.ListOnData);
                            System.Diagnostics.Trace.WriteLine("CommandParamData = " + panel.DeviceName);
                        }
                        break;
                    case "LongPressed":
                        // A long press only looks up and traces the entry.
                        var panela = GetSelectedCPREvalPanel(pd.Guid);
                        if (panela != null)
                        {

                            System.Diagnostics.Trace.WriteLine("CommandParamData = " + panela.DeviceName);
                        }
                        break;
                    default:
                        break;
                }
            }
            System.Diagnostics.Trace.WriteLine($"MDXContentItemCommand = {param}");
        }
            , (arg) =>
            {
                bool allowToExecute = true;
                if (arg is string)
                {
                    string buttonId = arg as string;
                    if (buttonId == "VoiceRecoginition")
                    {

                    }
                }

                return allowToExecute;
            });


        // The list is created before BindingContext is set because the property raises no change
        // notification; a list assigned later would not reach bindings that already exist.
        CPRResultList = new ObservableCollection<CPREvalResultDataItem>();
        this.BindingContext = this;
        // Registers with the page's type name as token, so only messages sent with that token
        // arrive, and the weak messenger does not keep the page alive. The handler moves to the
        // main thread before reading the command.
        WeakReferenceMessenger.Default.Register<MessageData, string>(this, this.GetType().Name, (r, m) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                System.Diagnostics.Trace.WriteLine(this.GetType().Name + " = " + m.Command);

                switch (m.Command)
                {
                    case "RunGameCPR":

                        break;
                }
            });
        });
        ((Command)NavigateCommand).ChangeCanExecute();
    }

    /// <summary>
    /// Runs on every appearance: the dispatched work waits 500 ms and then reloads results, and
    /// exceptions inside it are traced instead of escaping the dispatcher callback. Because the
    /// loader skips known Guids, later appearances only add new results.
    /// </summary>
    protected async override void OnAppearing()
    {
        base.OnAppearing();
        this.Dispatcher.Dispatch(async () =>
        {
            try
            {
                if (!_IsLoaded)
                {
                    _IsLoaded = true;

                }
                await Task.Delay(500);
                await LoadCPRResults();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            }

        });

    }

    /// <summary>
    /// Scans CPRResultList in order and returns the first entry with an equal Guid, or null when
    /// none matches or the list is empty.
    /// </summary>
    CPREvalResultDataItem GetSelectedCPREvalPanel(string guid)
    {
        foreach (var datapanel in CPRResultList)
        {
            if (datapanel.Guid == guid)
                return datapanel;
        }
        return null;
    }
        
    public ObservableCollection<CPREvalResultDataItem> CPRResultList { get; set; }

    /// <summary>
    /// False until a load finds the "CPREvalResults" node. It decides whether new entries are
    /// appended (first load, in storage order) or inserted at the top (later loads).
    /// </summary>
    bool _isLoaded = false;



    /// <summary>
    /// Reads the stored CPR tree, walks the children of "CPREvalResults" and adds each new
    /// completed result to CPRResultList. IsBusy is cleared after the catch, so it is reset even if
    /// loading fails midway.
    /// </summary>
    async Task LoadCPRResults()
    {
        IsBusy = true;
        try
        {

            var doc = LocalStorageController.Instance.GetAXICPRDataItem();
            System.Diagnostics.Trace.WriteLine("rootdata = " + JsonDataController.GetJSONStringFromData(doc));

            var cprItem = doc.GetDataItemByName("CPREvalResults");
            if (cprItem != null)
            {

                foreach (var cprdataitem in cprItem.Items)
                {

                    var datakind = cprdataitem.Properties.Get("DataKind") as string;



                    // Entries already listed under the same Guid are skipped, so repeated loads do
                    // not duplicate items.
                    if (!CPRResultList.Where(s => s.Guid == cprdataitem.Guid).Any())
                    {
                        System.Diagnostics.Trace.WriteLine("datakind = " + datakind + " " + cprdataitem.Name);
                        // Only items whose DataKind is "CRPEvalCompleteData" and whose Name
                        // matches one of the two cases below are listed; all others are ignored.
                        if (datakind == "CRPEvalCompleteData")
                        {
                            switch (cprdataitem.Name)
                            {
                                case "LocalCPREvalResult":
                                    // Guid, ListOnData and both command parameters come from the
                                    // same stored item, so a later Select or LongPressed can find
                                    // this entry again by Guid.
                                    var d = new CPREvalResultDataItem(cprdataitem)
                                    {
                                        Guid = cprdataitem.Guid,
                                        ListOnData = cprdataitem,
                                        MDXItemCommand = MDXContentItemCommand,
                                        DeviceName = cprdataitem.Properties.Get("DeviceName") as string,
                                        CurrentCommandParamData = new CommandParamData { Guid = cprdataitem.Guid, CommandParam = "Select" },
                                        CurrentLongPressedCommandParamData = new CommandParamData { Guid = cprdataitem.Guid, CommandParam = "LongPressed" }
                                    };
                                    
                                    // Example: a first load of A then B gives [A, B]; if a later
                                    // load finds C and then D, each is inserted at index 0, giving
                                    // [D, C, A, B].
                                    if (!_isLoaded)
                                    {
                                        CPRResultList.Add(d);

                                    }
                                    else
                                    {
                                        CPRResultList.Insert(0,d);
                                    }
                                        
                                    break;
                                case "LocalCPREvalP400Result":
                                    // Built the same way as the case above; both names produce the
                                    // same item type.
                                    var dd = new CPREvalResultDataItem(cprdataitem)
                                    {
                                        Guid = cprdataitem.Guid,
                                        ListOnData = cprdataitem,
                                        MDXItemCommand = MDXContentItemCommand,
                                        DeviceName = cprdataitem.Properties.Get("DeviceName") as string,
                                        CurrentCommandParamData = new CommandParamData { Guid = cprdataitem.Guid, CommandParam = "Select" },
                                        CurrentLongPressedCommandParamData = new CommandParamData { Guid = cprdataitem.Guid, CommandParam = "LongPressed" }
                                    };
                                    if (!_isLoaded)
                                    {
                                        CPRResultList.Add(dd);

                                    }
                                    else
                                    {
                                        CPRResultList.Insert(0, dd);
                                        
                                    }
                                        
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                // Set only when the results node exists; if the node is missing, the next load
                // still appends.
                _isLoaded = true;
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }

        IsBusy = false;
    }


    /// <summary>
    /// Set from the tapped item's raw "LastTimeestamp" string; as an auto-property it raises no
    /// change notification.
    /// </summary>
    public string TimeStamp
    {
        get;
        set;
    }
    /// <summary>
    /// Only taps on CPRTrainingResultViewModelTemplate items are handled, and other taps are
    /// ignored. Analytic mode is switched on at once, while loading the item's data into the
    /// analytic view is deferred to a dispatcher callback.
    /// </summary>
    private void btDeviceItemsListView_ItemTapped(object sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
    {
        var tapped = e.DataItem as CPRTrainingResultViewModelTemplate;


        if (tapped != null)
        {
            IsEnableAnalyticMode = true;
            OnPropertyChanged("IsEnableAnalyticMode");


            this.Dispatcher.Dispatch(()=>
            {
                var data = tapped.ListOnData;
                TimeStamp = data.Properties.Get("LastTimeestamp") as string;
                fullAanalyticViewModel.UpdateCPRData(data);
            });
        }
    }
    /// <summary>
    /// Bindings learn of changes only through the explicit OnPropertyChanged calls made wherever
    /// this is set.
    /// </summary>
    public bool IsEnableAnalyticMode { get; set; } = false;

    private void btDeviceItemsListView_ItemLongPress(object sender, Syncfusion.Maui.ListView.ItemLongPressEventArgs e)
    {

    }

    private void CollectionView_SelectionChanged(object sender, Microsoft.Maui.Controls.SelectionChangedEventArgs e)
    {

    }
}
