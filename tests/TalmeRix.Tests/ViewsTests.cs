/*
 * Tests drive the shared training views and the education page on the headless host: each test
 * starts the host, builds a view inside `HeadlessHost.Run`, feeds it data as the mode pages do,
 * and then reads back the view's properties, named children or rendered templates. Two helpers
 * build stored results as `DataItem` trees. The report panel and the details panel tests share
 * that stored compression-only result, and the details test also writes it to the app data
 * directory first.
 */
using DeviceService;
using Microsoft.Maui.Controls;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.Headless;

namespace TalmeRix.Tests;

// J26 shared views (training panel, timeline chart, report panel, coaching transcript, AXIUI frame) and
// J22 the education video page, built on the headless host and fed as the mode pages feed them.
public class ViewsTests
{
    [Fact]
    public void J26_TrainingPanel_GradesCompressionsThenShowsResult()
    {
        // Views are created and called only inside `Run`, and each test starts the host before its
        // first `Run`.
        HeadlessHost.Start();
        var panel = HeadlessHost.Run(() => new CPRTrainingPanelComponentView());
        HeadlessHost.Run(panel.InitView);
        // An empty `Run` gives the host one more pass, so anything the previous call queued is
        // done before the checks read the panel.
        HeadlessHost.Run(() => { });
        Assert.False(panel.IsEvalComplete);

        // An insufficient-depth compression sets the hint message and counts one error in the
        // fourth entry of the error list.
        HeadlessHost.Run(() => panel.UpdateRealtimeData(new ChestCompressionEvData { CPRRunCount = 1, IsCPRDeptInsufficent = true }));
        Assert.Equal("더 깊게 누르세요  ", panel.Message);
        Assert.Equal(1, panel.CPRErrorDataList[3].ErrorCount);
        HeadlessHost.Run(() => panel.UpdateRealtimeData(new ChestCompressionEvData { CPRRunCount = 2 }));
        // A compression with no error flags gives the normal message, and the pointer shows 2 for
        // the second compression.
        Assert.Equal(("정상입니다.", 2), (panel.Message, panel.PointerValue));
        // Breaths put the gauge on the breath scale; the next compression puts the depth scale (70 to 0) back.
        HeadlessHost.Run(() => { panel.UpdateRealtimeData("AR", 1, 1, null); panel.UpdateRealtimeData("CC", 2, 1, null); });
        Assert.Equal((70, 0), (panel.PointerValueMin, panel.PointerValueMax));

        // The result panel shows a total of 72.1 as 73, and it runs in compression-only mode here.
        HeadlessHost.Run(() => panel.CompleteCPRData(new CPRDataParaser { TotalCPRLevel = 72.1, TotalCCCLevel = 80 }));
        Assert.True(panel.IsEvalComplete);
        var result = panel.FindByName<TalmeRix.GALTEVIA.GALTEVIAComponents.SpecificComponents.CPRTrainingResultPanelComponentSimpleView>("resultPanelView");
        Assert.Equal((73, true), (result.TotalCPRLevel, result.IsCCOnlyMode));
        Assert.Equal("압박점수", result.CPResultDataList[0].Kind);
    }

    [Fact]
    public void J26_TimelineChart_ChartsSessionAndZooms()
    {
        HeadlessHost.Start();
        var chart = HeadlessHost.Run(() => new TalmeRix.Views.CPREvalTimelineChartViewPanel());
        DateTime t0 = new(2026, 1, 1, 10, 0, 0);
        var session = new List<CPRSequenceData>();
        HeadlessHost.Run(() =>
        {
            chart.Init();
            // Sixteen compressions one second apart give a 15-second range, from t0 to t0 plus 15
            // s. Each is added to the session list before `Add` receives both the list and the new
            // item.
            for (int i = 0; i < 16; i++)
            {
                var cc = new CPRSequenceData { CycleCount = 1, CCRunCount = i + 1, DataKind = "CRPEvalCCEventData", Data = new CRPEvalCCEventData { Date = t0.AddSeconds(i), CompressDept = 55 } };
                session.Add(cc);
                chart.Add(session, cc);
            }
        });
        Assert.Equal(16, chart.CPREvalueData.Count);
        // A compression depth of 55 is charted as 0.55.
        Assert.Equal(0.55, chart.CPREvalueData[0].EvalValue);
        Assert.Equal((t0, t0.AddSeconds(15)), (chart.CPREvalMinTime, chart.CPREvalMaxTime));

        HeadlessHost.Run(() => chart.NavigateCommand.Execute("ZoomIn"));
        // Zooming in halves the visible span from 15 s to 7.5 s.
        Assert.Equal(7.5, (chart.CPREvalMaxTime - chart.CPREvalMinTime).TotalSeconds);

        // `Update` rebuilds the chart from the list it is given, so only the first four
        // compressions remain.
        HeadlessHost.Run(() => chart.Update(session.Take(4).ToList()));
        Assert.Equal(4, chart.CPREvalueData.Count);
    }

    [Fact]
    public void J22_EducationPage_ChapterTapSeeksVideo()
    {
        HeadlessHost.Start();
        var page = HeadlessHost.Run(() => new CPREducationPage());
        // The page is pushed modally inside a `NavigationPage`, so that `ExitPage` has a modal
        // entry to remove.
        HeadlessHost.Await(() => HeadlessHost.Window.Navigation.PushModalAsync(new NavigationPage(page)));
        var video = page.FindByName<CommunityToolkit.Maui.Views.MediaElement>("mediaElement");
        var list = page.FindByName<Syncfusion.Maui.ListView.SfListView>("ItemsListView");

        // Tapping the fourth chapter in the list seeks the video to 420 s.
        HeadlessHost.Run(() => Finger.TapItem(list, page.MenuInfos[3]));
        HeadlessHost.Run(() => { });
        Assert.Equal(TimeSpan.FromSeconds(420), video.Position);

        HeadlessHost.Run(() => page.NavigateCommand.Execute("ExitPage"));
        HeadlessHost.Run(() => { });
        // After exiting, no modal `NavigationPage` in the stack has this page as its root.
        Assert.DoesNotContain(HeadlessHost.Window.Navigation.ModalStack, p => p is NavigationPage n && n.RootPage == page);
    }

    // The texts a view shows (labels and their spans).
    static List<string> Texts(View view) => view.GetVisualTreeDescendants().OfType<Label>()
        .SelectMany(l => l.FormattedText?.Spans.Select(s => s.Text) ?? [l.Text]).Where(t => t != null).ToList();

    [Fact]
    public void J26_ChatTranscript_ShowsCoachingItemsThroughTheirTemplates()
    {
        HeadlessHost.Start();
        var chat = HeadlessHost.Run(() => new TalmeRix.Views.ChatPELTAVIAViewPanel());
        // The transcript's own template selector is used to render each item the way its list
        // would.
        var selector = (DataTemplateSelector)chat.Resources["chatTemplateSelector"];
        HeadlessHost.Run(() =>
        {
            chat.Add("AddStartEval");
            chat.Add("AddStartEvalMsg", null, "가습압박을 30회를 진행에 주세요");
            // The calls to `Add` take different argument shapes for each kind of entry, such as a
            // start marker, a message, compression data, compression results or an image.
            chat.Add("AddEvalData", "CCEventCompression", 2, 17, new CRPEvalCCEventData(), null, null, true);
            chat.Add("AddEvalData", "ChestCompressionEvData", new ChestCompressionEvData { CPRRunCount = 12, CPREvResult = 90 }, null, null);
            chat.Add("EvalData", "pi1.svg", true);
        });
        var shown = HeadlessHost.Run(() => chat.TalkDataItemViewList.Select(item =>
        {
            // Each item is rendered by building its chosen template and binding it to the item,
            // and then its label and span texts are collected.
            var template = selector.SelectTemplate(item, chat);
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            return (template, texts: Texts(view));
        }).ToList());

        Assert.Same(chat.Resources["timeStampTemplate"], shown[0].template);
        // The start entry shows today's date, so this check reads the clock at assertion time.
        Assert.Contains(DateTime.Now.ToString("yyyy-MM-dd"), string.Join("", shown[0].texts));
        Assert.Same(chat.Resources["genericTextTemplate"], shown[1].template);
        Assert.Contains("가습압박을 30회를 진행에 주세요", shown[1].texts);
        Assert.Same(chat.Resources["ccRunTextTemplate"], shown[2].template);
        Assert.Contains("17", shown[2].texts);
        Assert.Same(chat.Resources["cprRunTextTemplate"], shown[3].template);
        Assert.Contains("90", shown[3].texts);
        Assert.Same(chat.Resources["genericContentTemplate"], shown[4].template);

        HeadlessHost.Run(chat.Clear);
        Assert.Empty(chat.TalkDataItemViewList);
    }

    /// <summary>
    /// Builds a named `DataItem` and sets each key and value pair on it in the order given.
    /// </summary>
    static DravaRen.Data.DataItem Item(string name, params (string key, string value)[] properties)
    {
        var item = new DravaRen.Data.DataItem { Name = name };
        foreach (var (key, value) in properties) item.Properties.Set(key, value);
        return item;
    }

    // A stored compression-only result: one cycle of two compressions (as the pages save it).
    static DravaRen.Data.DataItem StoredResult()
    {
        // The AR run count and the AR, HOT and CCF levels are zero, which makes this result
        // compression-only. The stored depth is "5500", and the event timestamps come out as 55
        // and 110.
        var result = Item("CPREvalData", ("EvalUserName", "Public"), ("MaxCycleCount", "1"), ("MAXARRunCount", "0"), ("MAXCCRunCount", "2"),
            ("TotalCPRLevel", "87.6"), ("TotalCCLevel", "87.6"), ("TotalARLevel", "0"), ("TotalHOTLevel", "0"), ("TotalCCFLevel", "0"));
        // A fresh Guid names the file that the details test saves, so each run writes its own
        // file.
        result.Guid = System.Guid.NewGuid().ToString();
        for (int run = 1; run <= 2; run++)
            result.Items.Add(Item("CRPEvalCCEventData", ("CycleCount", "1"), ("CCRunCount", $"{run}"), ("TimeStamp", $"2026-01-01T10:00:0{run}"),
                ("CompressDept", "5500"), ("RelaxationHeight", "0"), ("IsCompressPostureStatus", "true"), ("CompressInterval", "55"), ("EventTimestamp", $"{run * 55}")));
        return result;
    }

    [Fact]
    public void J26_ReportPanel_ShowsCyclesOfAStoredResult()
    {
        var result = StoredResult();
        var parser = new CPREvalDataItemParser();
        // The parser turns the stored item into cycle results and totals, and the panel then reads
        // them.
        parser.Parse(result);

        HeadlessHost.Start();
        // The panel starts hidden so the test can check that `Update` makes it visible.
        var report = HeadlessHost.Run(() => new TalmeRix.Views.CPREvalReportViewPanel { IsVisible = false });
        HeadlessHost.Run(() => report.Update(parser, true));

        Assert.True(report.IsVisible && report.IsCCOnlyMode);
        // In compression-only mode, cycles go only to the compression-only list, and the full list
        // stays empty.
        Assert.Empty(report.CPREvalCycleReportViewItemList);
        var cycle = Assert.Single(report.CCOnlyCPREvalCycleReportViewItemList);
        Assert.Equal("1", cycle.CycleCount);
        // The cycle depth is shown as the parser's fraction times 100, rounded and turned into
        // text.
        Assert.Equal(Math.Round(parser.CycleResultList[0].DepthLevel * 100).ToString(), cycle.DepthLevel);
        Assert.Equal(Math.Round(parser.TotalCPRLevel).ToString(), report.TotalCPRLevel);
    }

    [Fact]
    public void J26_AXIUIFrame_BuildsBlocksWhoseTapsReachThePageCommand()
    {
        HeadlessHost.Start();
        var taps = new List<TalmeRix.AXIUI.AXIUICommandParam>();
        // Every tap that reaches the page command is recorded, together with its parameter.
        var command = new Command<object>(p => taps.Add((TalmeRix.AXIUI.AXIUICommandParam)p));
        var manager = new TalmeRix.AXIUI.AXIUIFrameManager();
        var root = new Grid();
        // The frame is started with the page command and a 1000 by 2000 size, and it is added to
        // `root` before `UpdateAXUI` lays out blocks within that root.
        HeadlessHost.Run(() => root.Children.Add((View)manager.StartAXIUI(null, command, 1000, 2000)));
        HeadlessHost.Run(() => manager.UpdateAXUI(root, 50, 50));

        Assert.IsType<AIBookContentItemView>(manager.GetAXUI(root, "ShowGroupBlockComponent", "AIBookContentItemView"));
        var menu = root.GetVisualTreeDescendants().OfType<TalmeRix.AXIUI.AXIUIComponents.IconBlockComponentView>()
            .Single(v => ((TalmeRix.AXIUI.AXIUIComponents.AXIUIItem)v.BindingContext).CommandParam.CommandParam == "MenuIconSelect");
        var touch = menu.GetVisualTreeDescendants().OfType<View>().SelectMany(v => v.Behaviors).OfType<CommunityToolkit.Maui.Behaviors.TouchBehavior>().Single();
        // The tap is fired through the touch behavior that the icon block carries, which is the
        // same path a real touch would take.
        HeadlessHost.Run(() => touch.Command.Execute(touch.CommandParameter));

        var tap = Assert.Single(taps);
        Assert.Equal("MenuIconSelect", tap.CommandParam);
        // The Guid in the tap maps back to the same item the icon is bound to, and the tapped item
        // has a shadow set.
        var item = manager.GetAXUIbyGuid(root, tap.Guid);
        Assert.Same(menu.BindingContext, item);
        Assert.NotNull(item.CurrentShadow);
    }

    [Fact]
    public void J26_DetailsPanel_LoadsTheStoredResultIntoChartAndReport()
    {
        HeadlessHost.Start();
        var result = StoredResult();
        // The result is saved under its Guid in the app data directory before the panel is given
        // the item.
        DravaRen.Data.DataController.SaveDataItem(Path.Combine(FileSystem.AppDataDirectory, $"{result.Guid}.CPR.JSON"), result);
        var details = HeadlessHost.Run(() => new CPRTrainingDetailsResultPanelComponentView());
        HeadlessHost.Run(() => details.UpdateCompleteData(result));
        HeadlessHost.Run(() => { });

        // The stored user "Public" is shown as 평가생, and the total of 87.6 is shown as 88.
        Assert.Equal(("평가생", 88), (details.UserName, details.TotalCPRLevel));
        Assert.Equal(2, details.FindByName<TalmeRix.Views.CPREvalTimelineChartViewPanel>("cprEvalTimelineChartViewPanel").CPREvalueData.Count);
        // The chart has one point for each of the two compressions, and the report holds the
        // single compression-only cycle.
        Assert.Single(details.FindByName<TalmeRix.Views.CPREvalReportViewPanel>("cprEvalReportViewPanel").CCOnlyCPREvalCycleReportViewItemList);
    }
}
