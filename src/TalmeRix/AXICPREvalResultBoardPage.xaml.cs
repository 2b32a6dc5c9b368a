/*
 * Shows a list of stored CPR evaluation results and opens a simulator page for a chosen one. The
 * page is reached through a lazily built Instance, and each time it appears it waits half a second
 * and runs LoadCPRResults. That method reads the "CPREvalResults" item from
 * LocalStorageController, wraps each completed result not yet listed in a CPREvalResultDataItem
 * and adds it to CPRResultList. Each wrapped item carries MDXContentItemCommand and two
 * CommandParamData objects keyed by its Guid, so its taps and long presses come back through that
 * command, which finds the item again by Guid. Taps on the collection or list views either switch
 * on analytic mode or push CPREvalSimulatorPage, and the nested CPRResultViewModel rebuilds
 * per-category levels from a JSON file in app data.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using DravaRen.Data;
using DravaRen.Helpers;
using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using TalmeRix.TableDataEntity.Specific;
using Colors = Microsoft.Maui.Graphics.Colors;
using ImageSource = Microsoft.Maui.Controls.ImageSource;

namespace TalmeRix;

public partial class AXICPREvalResultBoardPage : ContentPage
{
    #region ########  Lazy Singleton Section
    /// <summary>
    /// Lazy&lt;T&gt; in its default thread-safety mode runs the factory once, on the first read of
    /// Instance, even when several threads read it at the same time.
    /// </summary>
    private static readonly Lazy<AXICPREvalResultBoardPage> instanceHolder = new Lazy<AXICPREvalResultBoardPage>(() => new AXICPREvalResultBoardPage());

    public static AXICPREvalResultBoardPage Instance
    {
        get
        {
            return instanceHolder.Value;
        }
    }

    public void SetParam()
    {

    }

    #endregion

    public AXICPREvalResultBoardPage()
    {
        this.InitializeComponent();
        this.InitPage();
    }

    public ICommand NavigateCommand { get; set; }
    public ICommand MDXContentItemCommand { get; set; }

    void InitPage()
    {

        // Handles string parameters. "ExitPage" closes this modal page. "ExitAnalyticMode" clears
        // the analytic flag and resets fullAanalyticViewModel through InitView. Any other string
        // is only written to the trace.
        NavigateCommand = new Command<string>(
            async (string param) =>
            {
                switch (param)
                {
                    case "ExitPage":
                        await this.Navigation.PopModalAsync();
                        break;

                    case "ExitAnalyticMode":
                        this.IsEnableAnalyticMode = false;
                        // IsEnableAnalyticMode is an auto-property that raises no change event, so
                        // the notification is sent here by hand for bindings to see false.
                        this.OnPropertyChanged(nameof(IsEnableAnalyticMode));
                        this.fullAanalyticViewModel.InitView();
                        break;
                }
                System.Diagnostics.Trace.WriteLine($"NavigateCommand = {param}");
            },
            (string arg) =>
            {
                // The "VoiceRecoginition" branch changes nothing, so the predicate returns true
                // for every argument and the command is never disabled.
                bool bResult = true;
                if (arg == "VoiceRecoginition")
                {
                }
                return bResult;
            }
        );

        // This command is handed to every list item built in LoadCPRResults. Items send back a
        // CommandParamData whose Guid names them. Plain string parameters reach the switch, but
        // neither case does anything.
        MDXContentItemCommand = new Command<object>(
            async (object param) =>
            {
                if (param is string)
                {
                    switch ((string)param)
                    {
                        case "LongPressed":
                            break;
                        case "Select":
                            break;
                    }
                }
                else if (param is CommandParamData)
                {
                    var paramData = (CommandParamData)param;
                    switch (paramData.CommandParam)
                    {
                        case "Select":

                            // "Select" looks the item up by Guid and pushes CPREvalSimulatorPage
                            // modally on the current Shell with the item's Data, at a fixed 781 by
                            // 1250 size request. If the Guid is no longer in CPRResultList,
                            // nothing opens.
                            var selecteditem = this.GetSelectedCPREvalPanel(paramData.Guid);
                            if (selecteditem != null)
                            {
                                await Shell.Current.Navigation.PushModalAsync(new CPREvalSimulatorPage(selecteditem.Data) { WidthRequest = 781, HeightRequest = 1250 });
                                Trace.WriteLine("CommandParamData = " + selecteditem.DeviceName);
                            }
                            break;
                        case "LongPressed":
                            // "LongPressed" only traces the device name of the matching item.
                            var longdeselecteditem = this.GetSelectedCPREvalPanel(paramData.Guid);
                            if (longdeselecteditem != null)
                            {
                                Trace.WriteLine("CommandParamData = " + longdeselecteditem.DeviceName);

                            }
                            break;
                    }
                }
                System.Diagnostics.Trace.WriteLine($"MDXContentItemCommand = {param}");
            },
            (object arg) =>
            {
                // Same as NavigateCommand: the predicate returns true for any argument.
                bool bResult = true;
                if (arg is string)
                {
                    switch ((string)arg)
                    {
                        case "VoiceRecoginition":

                            break;
                    }
                }
                return bResult;
            });

        // The collection is created once here, and LoadCPRResults only adds to it, so items
        // persist across appearances.
        this.CPRResultList = new ObservableCollection<CPREvalResultDataItem>();
        // BindingContext is set only after the commands and the list exist. These are
        // auto-properties without change events, so bindings read them correctly on their first
        // evaluation.
        this.BindingContext = this;


        // Listens for MessageData sent with a token equal to this class's name. The handler moves
        // to the main thread with BeginInvokeOnMainThread and traces the command; "RunGameCPR" has
        // no action.
        WeakReferenceMessenger.Default.Register<MessageData, string>(this, this.GetType().Name, (r, m) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                System.Diagnostics.Trace.WriteLine($"{this.GetType().Name} = {m.Command}");
                switch (m.Command)
                {
                    case "RunGameCPR":
                        break;
                }
            });

            return;
        });

        ((Command)NavigateCommand).ChangeCanExecute();
    }


    /// <summary>
    /// Runs on every appearance, not only the first. Dispatch returns at once, so the page appears
    /// before the 500 ms delay and the load. Repeated loads skip results already listed because of
    /// the Guid check. Exceptions are only traced, so a failed load leaves the list as it was.
    /// </summary>
    protected async override void OnAppearing()
    {
        base.OnAppearing();


        this.Dispatcher.Dispatch(async () =>
        {
            try
            {


                if (this._IsLoaded == false)
                {
                    this._IsLoaded = true;
                }
                await Task.Delay(500);

                await this.LoadCPRResults();

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            }
        });


    }

    #region CPREvalData

    /// <summary>
    /// Linear scan that returns the first item whose Guid matches with ordinal, case-sensitive
    /// string equality. It returns null when none matches.
    /// </summary>
    private CPREvalResultDataItem GetSelectedCPREvalPanel(string guid)
    {
        foreach (var devicePanel in CPRResultList)
        {
            if (devicePanel.Guid == guid)
                return devicePanel;
        }
        return null;
    }


    #region AXICPREvalResult

    public ObservableCollection<CPREvalResultDataItem> CPRResultList { get; set; }

    bool _IsLoaded = false;
    /// <summary>
    /// Chooses where new results go. On the first pass it is false, so results are appended in
    /// storage order. Afterwards new ones are inserted at index 0. For example, a first load of A
    /// and B gives [A, B], and a later load that finds new C gives [C, A, B].
    /// </summary>
    bool _isLoaded = false;

    /// <summary>
    /// IsBusy is set true for the load and reset at the end. Because the catch swallows the
    /// exception, the reset also runs after a failure.
    /// </summary>
    private async Task LoadCPRResults()
    {
        this.IsBusy = true;
        try
        {

            var storageData = LocalStorageController.Instance.GetAXICPRDataItem();

            Trace.WriteLine("rootdata = " + JsonDataController.GetJSONStringFromData(storageData));

            // Only the child named "CPREvalResults" is read. If it is absent, nothing is added and
            // _isLoaded stays false, so the next successful load still appends.
            var deviceequipmentrootitem = storageData.GetDataItemByName("CPREvalResults");
            if (deviceequipmentrootitem != null)
            {

                foreach (var cprdataitem in deviceequipmentrootitem.Items)
                {
                    // A DataKind that is missing or not a string becomes null and fails the
                    // "CRPEvalCompleteData" checks below.
                    var datakind = cprdataitem.Properties.Get("DataKind") as string;

                    // Skips any stored item whose Guid is already in CPRResultList. Reloading the
                    // same storage twice therefore adds nothing the second time.
                    if (!(from s in this.CPRResultList where s.Guid == cprdataitem.Guid select s).Any())
                    {
                        Trace.WriteLine("datakind = " + datakind + " " + cprdataitem.Name);
                        // Only these two names are accepted, both need DataKind
                        // "CRPEvalCompleteData", and both build identical list items. Any other
                        // name is skipped.
                        switch (cprdataitem.Name)
                        {
                            case "LocalCPREvalResult":
                                {
                                    if (datakind == "CRPEvalCompleteData")
                                    {
                                        // The two CommandParamData objects carry this item's Guid.
                                        // MDXContentItemCommand uses that Guid to find the item
                                        // again through GetSelectedCPREvalPanel.
                                        var cprdeviceinfo = new CPREvalResultDataItem(cprdataitem)
                                        {
                                            Guid = cprdataitem.Guid,
                                            ListOnData = cprdataitem,
                                            MDXItemCommand = this.MDXContentItemCommand,
                                            DeviceName = cprdataitem.Properties.Get("DeviceName") as string,
                                            CurrentCommandParamData = new CommandParamData { Guid = cprdataitem.Guid, CommandParam = "Select" },
                                            CurrentLongPressedCommandParamData = new CommandParamData { Guid = cprdataitem.Guid, CommandParam = "LongPressed" }
                                        };
                                        // Once a load has run, results found later are shown at
                                        // the top.
                                        if (this._isLoaded == true)
                                        {
                                            this.CPRResultList.Insert(0, cprdeviceinfo);
                                        }
                                        else
                                        {
                                            this.CPRResultList.Add(cprdeviceinfo);
                                        }
                                    }
                                }
                                break;


                            case "LocalCPREvalP400Result":
                                {
                                    if (datakind == "CRPEvalCompleteData")
                                    {
                                        var cprdeviceinfo = new CPREvalResultDataItem(cprdataitem)
                                        {
                                            Guid = cprdataitem.Guid,
                                            ListOnData = cprdataitem,
                                            MDXItemCommand = this.MDXContentItemCommand,
                                            DeviceName = cprdataitem.Properties.Get("DeviceName") as string,
                                            CurrentCommandParamData = new CommandParamData { Guid = cprdataitem.Guid, CommandParam = "Select" },
                                            CurrentLongPressedCommandParamData = new CommandParamData { Guid = cprdataitem.Guid, CommandParam = "LongPressed" }
                                        };
                                        if (this._isLoaded == true)
                                        {
                                            this.CPRResultList.Insert(0, cprdeviceinfo);
                                        }
                                        else {
                                            this.CPRResultList.Add(cprdeviceinfo);
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
                // Set after the loop, so every result from the first successful pass is appended
                // rather than inserted.
                this._isLoaded = true;
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }
        this.IsBusy = false;
    }

    #endregion

    #endregion

    #region  Analytic Data Section

    /// <summary>
    /// Kind and Level are auto-properties that raise no events. Update raises PropertyChanged for
    /// both, so call it after changing either for bindings to refresh.
    /// </summary>
    public class CPRResultData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Update()
        {
            this.OnPropertyChanged(nameof(Kind));
            this.OnPropertyChanged(nameof(Level));
        }


        public string Kind { get; set; }
        public double Level { get; set; }
    }


    public class CPRResultViewModel : INotifyPropertyChanged
    {
        #region  Model

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public CPRResultViewModel()
        {

        }


        /// <summary>
        /// Loads a result from the JSON file named by the "FileName" property. The file path is
        /// relative to FileSystem.AppDataDirectory. An exception is traced and leaves the remaining
        /// fields at their defaults.
        /// </summary>
        public CPRResultViewModel(DravaRen.Data.DataItem data)
        {
            try
            {

                var fname = data.Properties.Get("FileName") as string;
                if (string.IsNullOrEmpty(fname) == false)
                {
                    var path = Path.Combine(FileSystem.AppDataDirectory, fname);
                    if (File.Exists(path) == true)
                    {
                        var jsoncontent = File.ReadAllText(path);

                        // DateParseHandling.None keeps date-like JSON strings as strings rather
                        // than DateTime values. The `as string` read of "LastTimeestamp" below
                        // relies on this.
                        this.Data = JsonConvert.DeserializeObject<DataItem>(jsoncontent, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                    }
                }


                // If FileName is empty or the file does not exist, Data is still null here.
                // Reading Name then throws, and the outer catch leaves every level at 0 and
                // TimeStamp null.
                switch (this.Data.Name)
                {
                    // "CPRDataP400" extracts no levels, but it still reaches the timestamp parse
                    // below.
                    case "CPRDataP400":

                        break;

                    case "CPRData":
                        {
                            // Each int.Parse throws on a missing (null) or non-numeric value.
                            // Either failure jumps to the outer catch, skipping the remaining
                            // parses, the list and the timestamp.
                            this.CPREvalLevel = int.Parse(this.Data.Properties.Get("CPREvalLevel") as string);
                            this.CPRDeptLevel = int.Parse(this.Data.Properties.Get("CPRDeptLevel") as string);
                            this.CPRDeptSucessCount = int.Parse(this.Data.Properties.Get("CPRDeptSucessCount") as string);

                            this.CPRSpeedLevel = int.Parse(this.Data.Properties.Get("CPRSpeedLevel") as string);
                            this.CPRSpeedSucessCount = int.Parse(this.Data.Properties.Get("CPRSpeedSucessCount") as string);

                            this.CPRRelaxLevel = int.Parse(this.Data.Properties.Get("CPRRelaxLevel") as string);
                            this.CPRRelaSucessCount = int.Parse(this.Data.Properties.Get("CPRRelaSucessCount") as string);

                            this.CPRPostureLevel = int.Parse(this.Data.Properties.Get("CPRPostureLevel") as string);
                            this.CPRPostureSucessCount = int.Parse(this.Data.Properties.Get("CPRPostureSucessCount") as string);


                            // Builds four entries, one per category, paired in order with the
                            // depth, speed, relax and posture levels. Each int level is widened to
                            // the double Level.
                            this.CPResultDataList = new ObservableCollection<AXICPREvalResultBoardPage.CPRResultData>();

                            this.CPResultDataList.Add(new AXICPREvalResultBoardPage.CPRResultData { Kind = "깊이", Level = this.CPRDeptLevel });
                            this.CPResultDataList.Add(new AXICPREvalResultBoardPage.CPRResultData { Kind = "속도", Level = this.CPRSpeedLevel });
                            this.CPResultDataList.Add(new AXICPREvalResultBoardPage.CPRResultData { Kind = "이완", Level = this.CPRRelaxLevel });
                            this.CPResultDataList.Add(new AXICPREvalResultBoardPage.CPRResultData { Kind = "자세", Level = this.CPRPostureLevel });
                        }
                        break;
                }
                try
                {
                    // The inner try means a bad or missing timestamp only leaves TimeStamp null.
                    // ToLocalTime treats an Unspecified parse result as UTC. The text is the long
                    // date, " - ", then the short time.
                    var last = DateTime.Parse(this.Data.Properties.Get("LastTimeestamp") as string);
                    last = last.ToLocalTime();
                    this.TimeStamp = last.ToLongDateString() + " - " + last.ToShortTimeString();
                }
                catch (Exception)
                {

                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }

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




        #region CPREval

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



        #endregion //CPREval

        #endregion
    }

    #region Analytic_P400 Section

    public string TimeStamp { get; set; }


    /// <summary>
    /// Only taps on a CPRTrainingResultViewModelTemplate count, and any other item is ignored. The
    /// method turns analytic mode on, then hands the item's ListOnData to
    /// fullAanalyticViewModel.UpdateCPRData. Here TimeStamp keeps the raw stored string and raises
    /// no change event.
    /// </summary>
    private void btDeviceItemsListView_ItemTapped(object sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
    {

        var viewmodel = e.DataItem as CPRTrainingResultViewModelTemplate;

        if (viewmodel is CPRTrainingResultViewModelTemplate)
        {
            this.IsEnableAnalyticMode = true;

            this.OnPropertyChanged(nameof(this.IsEnableAnalyticMode));

            this.Dispatcher.Dispatch(() =>
            {
                var dataitem = viewmodel.ListOnData;



                this.TimeStamp = dataitem.Properties.Get("LastTimeestamp") as string;
                this.fullAanalyticViewModel.UpdateCPRData(dataitem);
            });
        }

    }

    private void btDeviceItemsListView_ItemLongPress(object sender, Syncfusion.Maui.ListView.ItemLongPressEventArgs e)
    {

    }

    /// <summary>
    /// Auto-property without notification. The tap handler sets it and "ExitAnalyticMode" clears
    /// it, each raising OnPropertyChanged by hand.
    /// </summary>
    public bool IsEnableAnalyticMode { get; set; }


    #endregion


    #endregion

    #region Analytic_Section

    private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

        var viewmodel = this.cprResultCollectionView.SelectedItem as CPRTrainingResultViewModelTemplate;

        if (viewmodel is CPRTrainingResultViewModelTemplate)
        {
            this.Dispatcher.Dispatch(async () =>
            {
                // viewmodel was captured before the selection is cleared below, so the dispatched
                // work still has the tapped item.
                var dataitem = viewmodel.ListOnData;

                try
                {
                    // Builds the long date, a space, then the long time, and notifies bindings. A
                    // parse failure is swallowed, leaving the previous TimeStamp, and the
                    // simulator page still opens.
                    var last = DateTime.Parse(dataitem.Properties.Get("LastTimeestamp") as string);
                    last = last.ToLocalTime();
                    this.TimeStamp = last.ToLongDateString() + " " + last.ToLongTimeString();
                    this.OnPropertyChanged(nameof(this.TimeStamp));
                }
                catch { }
                await Shell.Current.Navigation.PushModalAsync(new CPREvalSimulatorPage(dataitem) { WidthRequest = 781, HeightRequest = 1250 });

            });

        }
        // Clearing the selection lets the same item be chosen again. Clearing it raises
        // SelectionChanged once more, but SelectedItem is then null, so the cast fails and nothing
        // is dispatched.
        this.cprResultCollectionView.SelectedItem = null;
    }
    #endregion
}
