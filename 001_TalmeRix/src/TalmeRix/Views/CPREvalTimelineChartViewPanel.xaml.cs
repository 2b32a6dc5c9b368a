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
    public DateTime CPREvalMinTime { get; set; } = DateTime.Now;
    public DateTime CPREvalMaxTime { get; set; } = DateTime.Now.AddMinutes(1);
    public DateTime StartDate { get; set; } = DateTime.Now;
    public ICommand NavigateCommand { get; }

    /// <summary>
    /// Raised by the forward/backward buttons; the pages page through the cycles with them.
    /// </summary>
    public event EventHandler PlusButtonSelected;
    public event EventHandler MinusButtonSelected;

    /// <summary>
    /// At least half of the compressions of the cycles seen (30 per cycle) were made.
    /// </summary>
    public bool CalacOverhalfCount { get; private set; }

    /// <summary>
    /// The compression fraction (time spent in compression runs / whole time) reaches 60 %.
    /// </summary>
    public bool CalacIsOverCCF { get; private set; }

    List<CPRSequenceData> items = new();

    public CPREvalTimelineChartViewPanel()
    {
        // The named chart and its zoom and tooltip behaviors exist only after InitializeComponent.
        InitializeComponent();
        NavigateCommand = new Command<string>(Navigate);
        dateTimePicker.IsVisible = false;
        Content.BindingContext = this;
    }

    public void Init() => Update(new List<CPRSequenceData>());

    public void Update(CPREvalDataItemParser parser) => Update(parser.CPRSequenceDataList ?? new List<CPRSequenceData>());

    public void Update(List<CPRSequenceData> list)
    {
        items = list;
        CPREvalueData.Clear();
        CPRSessionInfo.Clear();
        foreach (var item in list)
            Chart(item);
        Calac();
        ResetChart();
    }

    /// <summary>
    /// Charts one new event; list is the page's whole sequence so far.
    /// </summary>
    public void Add(List<CPRSequenceData> list, CPRSequenceData data)
    {
        if (data == null)
            return;
        items = list;
        Chart(data);
        Calac();
        ResetChart();
    }

    void Chart(CPRSequenceData data)
    {
        DateTime date = EventDate(data);
        if (data.Data is CRPEvalCCEventData ccdata)
            CPREvalueData.Add(new CPREvalValue { EvalDate = date, EvalValue = ccdata.CompressDept / 100.0 });
        if (CPRSessionInfo.Count < 2)
            CPRSessionInfo.Add(new CPRSession { StartDate = date });
        else
            CPRSessionInfo[1] = new CPRSession { StartDate = date };
    }

    /// <summary>
    /// Charts a compression known only by its counts (runcount of the 30 of a cycle).
    /// </summary>
    public void Add(int cycle, int cccount, int runcount, int maxarruncount)
    {
        CPREvalueData.Add(new CPREvalValue { EvalDate = DateTime.UtcNow, EvalValue = Math.Min(1.0, runcount / 30.0) });
        ResetChart();
    }

    void Calac()
    {
        var cc = items.Where(x => x.Data is CRPEvalCCEventData).ToList();
        int cycles = items.Count == 0 ? 0 : items.Max(x => x.CycleCount);
        CalacOverhalfCount = cycles > 0 && cc.Count * 2 >= cycles * 30;
        var dates = items.Select(EventDate).ToList();
        double whole = dates.Count < 2 ? 0 : (dates.Max() - dates.Min()).TotalSeconds;
        double inruns = cc.GroupBy(x => x.CycleCount)
            .Select(g => g.Select(EventDate).ToList())
            .Sum(d => (d.Max() - d.Min()).TotalSeconds);
        CalacIsOverCCF = whole > 0 && inruns / whole >= 0.6;
    }

    static DateTime EventDate(CPRSequenceData data) => data.Data switch
    {
        CRPEvalCCEventData cc => cc.Date,
        CRPEvalAREventData ar => ar.Date,
        _ => DateTime.UtcNow
    };

    void ResetChart()
    {
        var dates = CPREvalueData.Select(x => x.EvalDate).Concat(CPRSessionInfo.Select(x => x.StartDate)).ToList();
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
                return;
            case "PanLeft":
                CPREvalMinTime -= window / 4;
                CPREvalMaxTime -= window / 4;
                MinusButtonSelected?.Invoke(this, EventArgs.Empty);
                break;
            case "PanRight":
                CPREvalMinTime += window / 4;
                CPREvalMaxTime += window / 4;
                PlusButtonSelected?.Invoke(this, EventArgs.Empty);
                break;
            case "IncreaseHour": StartDate = StartDate.AddHours(1); break;
            case "DecreaseHour": StartDate = StartDate.AddHours(-1); break;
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
        Refresh();
    }
}
