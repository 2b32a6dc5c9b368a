/*
 * Plots CPR evaluation events on a time chart. Compression events become depth points, and every
 * event moves the end of a two-point session band. Update rebuilds both collections from a whole
 * sequence, while Add charts one more event. Both finish in ResetChart, which fits the visible
 * window to the charted dates and raises change notifications so the bindings redraw. Navigate,
 * run through the bound command, zooms or pans that window or steps StartDate, then notifies the
 * same way.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TalmeRix.Views;

/// <summary>
/// CPR 평가 차트뷰
/// </summary>

public partial class CPREvalTimelineChartViewPanel : ContentView
{
    /// <summary>
    /// One chart point: the compression depth (mm / 100, so the 0..1 Y axis holds it) at the event time.
    /// </summary>
    public class CPREvalValue
    {
        public DateTime EvalDate { get; set; }
        public double EvalValue { get; set; }
    }

    /// <summary>
    /// One point of the session band (blue) or the patient band (red).
    /// </summary>
    public class CPRSession
    {
        public DateTime StartDate { get; set; }
        public double SessionValue { get; set; }
    }

    public ObservableCollection<CPREvalValue> CPREvalueData { get; } = new();
    public ObservableCollection<CPRSession> CPRSessionInfo { get; } = new();
    public ObservableCollection<CPRSession> ClientInfo { get; } = new();
    /// <summary>
    /// Until data arrives, the window is one minute starting now.
    /// </summary>
    public DateTime CPREvalMinTime { get; set; } = DateTime.Now;
    public DateTime CPREvalMaxTime { get; set; } = DateTime.Now.AddMinutes(1);
    public DateTime StartDate { get; set; } = DateTime.Now;
    public ICommand NavigateCommand { get; }

    public CPREvalTimelineChartViewPanel()
    {
        // The named chart and its zoom and tooltip behaviors exist only after InitializeComponent.
        InitializeComponent();
        NavigateCommand = new Command<string>(Navigate);
        dateTimePicker.IsVisible = false;
        // Bindings in the XAML resolve against this panel's collections, window times and
        // NavigateCommand.
        Content.BindingContext = this;
    }

    /// <summary>
    /// Charting an empty list clears the points and returns the window to a minute from now.
    /// </summary>
    public void Init() => Update(new List<CPRSequenceData>());

    /// <summary>
    /// A null sequence list is charted as an empty one.
    /// </summary>
    public void Update(CPREvalDataItemParser parser) => Update(parser.CPRSequenceDataList ?? new List<CPRSequenceData>());

    public void Update(List<CPRSequenceData> list)
    {
        // Clearing first makes Update replace the chart rather than append to it.
        CPREvalueData.Clear();
        CPRSessionInfo.Clear();
        foreach (var item in list)
            Chart(item);
        ResetChart();
    }

    /// <summary>
    /// Charts one new event; list is the page's whole sequence so far.
    /// </summary>
    public void Add(List<CPRSequenceData> list, CPRSequenceData data)
    {
        if (data == null)
            return;
        Chart(data);
        ResetChart();
    }

    void Chart(CPRSequenceData data)
    {
        DateTime date = EventDate(data);
        if (data.Data is CRPEvalCCEventData ccdata)
            CPREvalueData.Add(new CPREvalValue { EvalDate = date, EvalValue = ccdata.CompressDept / 100.0 });
        // The first two events add the band's start and end, and later events overwrite index 1.
        // So events at 10:00, 10:01 and 10:03 give a band from 10:00 to 10:03.
        if (CPRSessionInfo.Count < 2)
            CPRSessionInfo.Add(new CPRSession { StartDate = date });
        else
            CPRSessionInfo[1] = new CPRSession { StartDate = date };
    }

    /// <summary>
    /// Events of any other type are placed at the current UTC time.
    /// </summary>
    static DateTime EventDate(CPRSequenceData data) => data.Data switch
    {
        CRPEvalCCEventData cc => cc.Date,
        CRPEvalAREventData ar => ar.Date,
        _ => DateTime.UtcNow
    };

    void ResetChart()
    {
        var dates = CPREvalueData.Select(x => x.EvalDate).Concat(CPRSessionInfo.Select(x => x.StartDate)).ToList();
        // With fewer than two dates the window is one minute wide from the earliest date, or from
        // now.
        CPREvalMinTime = dates.Count > 0 ? dates.Min() : DateTime.Now;
        CPREvalMaxTime = dates.Count > 1 ? dates.Max() : CPREvalMinTime.AddMinutes(1);
        Refresh();
    }

    void Refresh()
    {
        OnPropertyChanged(nameof(CPREvalMinTime));
        OnPropertyChanged(nameof(CPREvalMaxTime));
        OnPropertyChanged(nameof(StartDate));
    }

    void Navigate(string param)
    {
        // For a window of 10:00–10:08 the center is 10:04. ZoomIn gives 10:02–10:06, ZoomOut gives
        // 09:56–10:12, and each pan shifts the window by two minutes.
        TimeSpan window = CPREvalMaxTime - CPREvalMinTime;
        DateTime center = CPREvalMinTime + window / 2;
        switch (param)
        {
            case "ZoomIn":
                CPREvalMinTime = center - window / 4;
                CPREvalMaxTime = center + window / 4;
                break;
            case "ZoomOut":
                CPREvalMinTime = center - window;
                CPREvalMaxTime = center + window;
                break;
            case "ResetChart":
                ResetChart();
                // ResetChart already notifies, so the shared Refresh below is skipped.
                return;
            case "PanLeft":
                CPREvalMinTime -= window / 4;
                CPREvalMaxTime -= window / 4;
                break;
            case "PanRight":
                CPREvalMinTime += window / 4;
                CPREvalMaxTime += window / 4;
                break;
            case "IncreaseHour": StartDate = StartDate.AddHours(1); break;
            case "DecreaseHour": StartDate = StartDate.AddHours(-1); break;
            // The minute steps move StartDate by ten minutes.
            case "IncreaseMinute": StartDate = StartDate.AddMinutes(10); break;
            case "DecreaseMinute": StartDate = StartDate.AddMinutes(-10); break;
            case "IncreaseDay": StartDate = StartDate.AddDays(1); break;
            case "DecreaseDay": StartDate = StartDate.AddDays(-1); break;
            case "IncreaseMonth": StartDate = StartDate.AddMonths(1); break;
            case "DecreaseMonth": StartDate = StartDate.AddMonths(-1); break;
            case "ClosePicker":
                dateTimePicker.IsVisible = false;
                break;
        }
        // All three properties are notified whichever case ran.
        Refresh();
    }
}
