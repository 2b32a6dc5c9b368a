using DeviceService;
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
        HeadlessHost.Start();
        var panel = HeadlessHost.Run(() => new CPRTrainingPanelComponentView());
        HeadlessHost.Run(panel.InitView);

        HeadlessHost.Run(() => panel.UpdateRealtimeData(new ChestCompressionEvData { CPRRunCount = 1, IsCPRDeptInsufficent = true }));
        Assert.Equal("더 깊게 누르세요  ", panel.Message);
        Assert.Equal(1, panel.CPRErrorDataList[3].ErrorCount);
        HeadlessHost.Run(() => panel.UpdateRealtimeData(new ChestCompressionEvData { CPRRunCount = 2 }));
        Assert.Equal(("정상입니다.", 2), (panel.Message, panel.PointerValue));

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
            for (int i = 0; i < 16; i++)
            {
                var cc = new CPRSequenceData { CycleCount = 1, CCRunCount = i + 1, DataKind = "CRPEvalCCEventData", Data = new CRPEvalCCEventData { Date = t0.AddSeconds(i), CompressDept = 55 } };
                session.Add(cc);
                chart.Add(session, cc);
            }
        });
        Assert.Equal(16, chart.CPREvalueData.Count);
        Assert.Equal(0.55, chart.CPREvalueData[0].EvalValue);
        Assert.Equal((t0, t0.AddSeconds(15)), (chart.CPREvalMinTime, chart.CPREvalMaxTime));
        Assert.True(chart.CalacOverhalfCount && chart.CalacIsOverCCF);

        int pages = 0;
        chart.PlusButtonSelected += (_, _) => pages++;
        HeadlessHost.Run(() => chart.NavigateCommand.Execute("ZoomIn"));
        Assert.Equal(7.5, (chart.CPREvalMaxTime - chart.CPREvalMinTime).TotalSeconds);
        HeadlessHost.Run(() => chart.NavigateCommand.Execute("PanRight"));
        Assert.Equal(1, pages);

        HeadlessHost.Run(() => chart.Update(session.Take(4).ToList()));
        Assert.Equal(4, chart.CPREvalueData.Count);
        Assert.False(chart.CalacOverhalfCount);
    }
}
