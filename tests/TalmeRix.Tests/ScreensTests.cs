using CommunityToolkit.Maui.Views;
using DravaRen.Data;
using DravaRen.Helpers;
using TalmeRix.CloudServices;
using TalmeRix.Headless;
using TalmeRix.TableDataEntity.Specific;

namespace TalmeRix.Tests;

// J21, J23, J24, J30: the results board and replay page, the parameter editor, the popups and the
// other versions' screens, built and driven on the headless host. (J25: CertificateTests.)
public class ScreensTests
{
    static void WaitFor(Func<bool> done, bool onUiThread = true)
    {
        Func<bool> check = onUiThread ? () => HeadlessHost.Run(done) : done;
        for (int i = 0; i < 100 && !check(); i++) Thread.Sleep(100);
        Assert.True(check());
    }

    // J21: the board lists a stored result (its entry under "CPREvalResults") and opens the replay
    // page with it, which loads the record the entry names and shows its totals.
    [Fact]
    public void J21_Board_ListsStoredResult_ReplayLoadsIt()
    {
        HeadlessHost.Start();
        string guid = Guid.NewGuid().ToString("N").ToUpper();
        DataItem Item(string name, params (string Key, string Value)[] properties)
        {
            var item = new DataItem { Name = name, Guid = guid, Properties = new Properties(), Items = new List<DataItem>() };
            foreach (var (key, value) in properties) item.Properties.Set(key, value);
            return item;
        }
        var start = DateTime.UtcNow.AddMinutes(-1);
        (string, string)[] header = [("EvalUserName", "Public"), ("Timeestamp", start.ToString("O")), ("LastTimeestamp", start.AddSeconds(40).ToString("O")),
            ("MaxCycleCount", "2"), ("MAXARRunCount", "2"), ("MAXCCRunCount", "30"), ("TotalCPRLevel", "55.6"), ("TotalCCLevel", "100"),
            ("TotalARLevel", "46.7"), ("TotalHOTLevel", "20"), ("TotalCCFLevel", "92.9")];
        // One reading, a compression too shallow and otherwise right.
        var session = Item("CPRDataP400", header);
        session.Items.Add(Item("CPRDataEvent", ("Timeestamp", start.ToString("O")), ("CPRRunCount", "1"), ("CPREvResult", "80"), ("IsCPRDeptInsufficent", "True"),
            ("IsCPRDeptOverflow", "False"), ("IsCPRPosturError", "False"), ("IsCPRRelaxInsufficent", "False"), ("IsCPRIntervalError", "False")));
        DataController.SaveDataItem(Path.Combine(FileSystem.AppDataDirectory, guid + ".CPR.JSON"), session);
        // Its cloud record and the evaluation video, which sharing uploads.
        var record = new AICPRDataItemEntity(Guid.NewGuid().ToString("N").ToUpper(), guid) { BlobGuid = guid + ".CPR.JSON", MicroCodeLink = "K7Q2" };
        Assert.True(AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(record).Result);
        File.WriteAllBytes(Path.Combine(FileSystem.CacheDirectory, guid + ".mp4"), new byte[2048]);
        DataItem entry = Item("LocalCPREvalP400Result", [.. header, ("DataKind", "CRPEvalCompleteData"), ("FileName", guid + ".CPR.JSON"), ("DeviceName", "EvvaZo-01"),
            ("RowKey", record.RowKey), ("EvalVideoFile", guid + ".mp4")]);
        DataItem root = LocalStorageController.Instance.GetAXICPRDataItem();
        if (root.GetDataItemByName("CPREvalResults") == null) root.Items.Add(new DataItem { Name = "CPREvalResults", Guid = "R", Properties = new Properties(), Items = new List<DataItem>() });
        root.GetDataItemByName("CPREvalResults").Items.Insert(0, entry);

        // The board is opened from a mode page, which the app shows inside a Shell.
        Page before = HeadlessHost.Run(() => HeadlessHost.Window.Page);
        var shell = HeadlessHost.Run(() => new Shell { Items = { new ContentPage() } });
        HeadlessHost.Run(() => HeadlessHost.Window.Page = shell);
        try
        {
            var board = HeadlessHost.Run(() => AXICPREvalResultBoardPage.Instance);
            HeadlessHost.Await(() => shell.Navigation.PushModalAsync(board));
            WaitFor(() => board.CPRResultList.Any(r => r.Guid == guid && r.TotalCPRLevel == "56"));

            HeadlessHost.Run(() => board.MDXContentItemCommand.Execute(new CommandParamData { Guid = guid, CommandParam = "Select" }));
            WaitFor(() => shell.Navigation.ModalStack.LastOrDefault() is CPREvalSimulatorPage);
            var replay = (CPREvalSimulatorPage)HeadlessHost.Run(() => shell.Navigation.ModalStack.Last());
            WaitFor(() => replay.UserName == "평가생");
            Assert.Equal(("56", "93", "2", "00:40"), HeadlessHost.Run(() => (replay.TotalCPRLevel, replay.TotalCCFLevel, replay.MaxCycleCount, replay.DurationString)));

            // The replay buttons reach the page's handler: start shows the stop button, stop the start one.
            HeadlessHost.Run(() => replay.NavigateCommand.Execute("StartSimulator"));
            Assert.True(HeadlessHost.Run(() => replay.FindByName<View>("StopCPRPlay").IsVisible && !replay.FindByName<View>("RunCPRPlay").IsVisible));
            // The replayed reading counts as too shallow, not as right.
            WaitFor(() => replay.CPRErrorDataList?.Single(e => e.ErrorKind == "깊이부족").ErrorCount == 1);
            Assert.Equal(0, HeadlessHost.Run(() => replay.CPRErrorDataList.Single(e => e.ErrorKind == "정상").ErrorCount));
            HeadlessHost.Run(() => replay.NavigateCommand.Execute("StopSimulator"));
            Assert.True(HeadlessHost.Run(() => replay.FindByName<View>("RunCPRPlay").IsVisible));

            // Share uploads the video and shows the link of the result's record.
            HeadlessHost.Run(() => replay.NavigateCommand.Execute("ShareData"));
            WaitFor(() => replay.FindByName<View>("shareContentView").IsVisible);
            Assert.Equal(($"http://www.cprshare.example/ishareadv?guid={guid}&rowkey={record.RowKey}", "K7Q2"), HeadlessHost.Run(() => (replay.ShareUrl, replay.MicroCodeLink)));
            Assert.True(AICPRCloudServiceManagerV2.Instance.IsBolbExistsAsync(guid + ".mp4", "axicprdatacontainer").Result);
        }
        finally
        {
            HeadlessHost.Run(() => HeadlessHost.Window.Page = before);
        }
    }

    // J23: the parameters are kept in AppData/{MachineID}.PARAM.JSON: made from the defaults and
    // uploaded on first appearing; a value typed into the editor is taken when the editor loses focus,
    // and once saved (after "예" to its question) the file, the blob and the reopened editor hold it.
    [Fact]
    public void J23_Parameters_FileMadeAndUploaded_TypedValueSavedAndShownAgain()
    {
        HeadlessHost.Start();
        string machineId = Guid.NewGuid().ToString("N").ToUpper(), blob = $"{machineId}.PARAM.JSON";
        LocalStorageController.Instance.GetCommonDataItem().Properties.Set("MachineID", machineId);
        string path = Path.Combine(FileSystem.AppDataDirectory, blob);
        CPREvalParamtersManager Show()
        {
            var page = HeadlessHost.Run(() => new CPREvalParamtersManager());
            HeadlessHost.Await(() => HeadlessHost.Window.Page.Navigation.PushModalAsync(page));
            WaitFor(() => page.CurrentCPREvalParamters.Guid == machineId);
            return page;
        }
        Entry Editor(Page page) => (Entry)((Grid)page.FindByName<View>("dataForm").GetVisualTreeDescendants().OfType<Label>()
            .Single(l => l.Text == "NormalCCDepthMin").Parent).Children[1];

        CPREvalParamtersManager manager = Show();
        WaitFor(() => AICPRCloudServiceManagerV2.Instance.IsBolbExistsAsync(blob, "axicprdatacontainer").Result, onUiThread: false);
        HeadlessHost.Run(() => manager.NavigateCommand.Execute("ExitPage"));

        manager = Show();
        HeadlessHost.Run(() =>
        {
            Entry editor = Editor(manager);
            Assert.Equal("50", editor.Text);
            ((IView)editor).IsFocused = true;
            editor.Text = "53";
            ((IView)editor).IsFocused = false;
        });
        HeadlessHost.AlertAnswer = true;
        try
        {
            HeadlessHost.Run(() => manager.NavigateCommand.Execute("Save"));
            WaitFor(() => DataController.LoadDataObject<CPREvalParamters>(path).NormalCCDepthMin == 53, onUiThread: false);
            WaitFor(() => AICPRCloudServiceManagerV2.Instance.DownloadToStringFromContainerAsync(blob, "axicprdatacontainer").Result is string json
                && Newtonsoft.Json.JsonConvert.DeserializeObject<CPREvalParamters>(json).NormalCCDepthMin == 53, onUiThread: false);
        }
        finally
        {
            HeadlessHost.AlertAnswer = false;
        }
        HeadlessHost.Run(() => manager.NavigateCommand.Execute("ExitPage"));
        CPREvalParamtersManager again = Show();
        Assert.Equal("53", HeadlessHost.Run(() => Editor(again).Text));
        HeadlessHost.Run(() => again.NavigateCommand.Execute("ExitPage"));
    }

    // J24: each popup's main button closes it, and ShowPopupAsync returns the result it closed with.
    [Fact]
    public void J24_Popups_MainButtonClosesWithResult()
    {
        HeadlessHost.Start();
        object Show(Func<Popup> create, string param, Func<Popup, System.Windows.Input.ICommand> command) => HeadlessHost.Await(async () =>
        {
            Popup popup = create();
            Task<object?> shown = HeadlessHost.Window.Page.ShowPopupAsync(popup);
            command(popup).Execute(param);
            return await shown.WaitAsync(TimeSpan.FromSeconds(10));
        });

        Assert.Equal(true, Show(() => new CPREvalStartPopup { CaptureReadyTime = 1 }, "StartEval", p => ((CPREvalStartPopup)p).NavigateCommand));
        Assert.Equal(false, Show(() => new CPREvalStartPopup(), "ExitPage", p => ((CPREvalStartPopup)p).NavigateCommand));
        Assert.Equal(true, Show(() => new CPRPraticsInfoPopup(CPRInstructionState.CompressInstruction), "StartCommand", p => ((CPRPraticsInfoPopup)p).NavigateCommand));
        Assert.Equal(true, Show(() => new CPREvalMessagePopup(CPRInstructionState.CompressInstruction), "StartCommand", p => ((CPREvalMessagePopup)p).NavigateCommand));
        Assert.Equal(false, Show(() => new CPREvalMessagePopup(CPRInstructionState.CompressInstruction), "CancelCommand", p => ((CPREvalMessagePopup)p).NavigateCommand));
        Assert.Equal(true, Show(() => new CPREvalStartMessagePopup(CPRInstructionState.CompressInstruction), "StartCommand", p => ((CPREvalStartMessagePopup)p).NavigateCommand));
    }

    // J30: the other versions' screens compile once and load their XAML on the headless host.
    [Fact]
    public void J30_OtherScreens_AreBuilt()
    {
        HeadlessHost.Start();
        Func<VisualElement>[] screens =
        [
            () => new CPRExperienceModePage(), () => new MyPage(), () => new SelviRixPortalPage(), () => new WebViewPage(),
            () => new LanguageSelectPage(), () => new CPRCofCManager(), () => new CPRResultFullAanalyticPage(),
            () => new CPRResultFullAanalyticViewModel(), () => new AXICPREvalResultMainBoardPage(), () => new ChatPage(),
        ];
        foreach (Func<VisualElement> create in screens)
        {
            VisualElement screen = HeadlessHost.Run(create);
            Assert.NotNull(HeadlessHost.Run(() => screen is ContentPage page ? page.Content : ((ContentView)screen).Content));
        }

        // The text dialog takes a written line into its list.
        var chat = HeadlessHost.Run(() => new ChatPage());
        HeadlessHost.Run(() => { var entry = chat.FindByName<Entry>("writeText"); entry.Text = "안녕하세요"; entry.SendCompleted(); });
        Assert.Equal(["안녕하세요"], HeadlessHost.Run(() => chat.ChatItems.ToList()));
    }
}
