using CommunityToolkit.Maui.Views;

namespace TalmeRix.Views;

/// <summary>
/// CPR 평가 차트뷰
/// </summary>

public partial class CPREvalTimelineChartViewPanel : ContentView
{
    public CPREvalTimelineChartViewPanel()
    {
        // The named chart and its zoom and tooltip behaviors exist only after InitializeComponent.
        InitializeComponent();
    }
}
