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
}
