/*
 * Shows one trainee's CPR evaluation result inside a MAUI view. The constructor loads the XAML,
 * creates the result collection and binds the inner content to this instance. UpdateCompleteData
 * copies a completed evaluation into the level and success-count properties and rebuilds a
 * four-row result list. The properties are plain auto-properties, so bound controls see a new
 * value only when a change notification is raised for it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DeviceService;
using Microsoft.Maui.Dispatching;
using ContentPage = Microsoft.Maui.Controls.ContentPage;
using Image = Microsoft.Maui.Controls.Image;
using Label = Microsoft.Maui.Controls.Label;
using View = Microsoft.Maui.Controls.View;
using SkiaSharp;

namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

public partial class CPRTrainingPersonalResultPanelComponentView : ContentView, IDisposable
{
    private IDispatcherTimer timerTimElpased;
    int elpasedcoount;



    public int ElapsedTimeSecond { get; set; }

    public int ElapsedTimeMiliSecond { get; set; }


    public int ElapsedTimeMinute { get; set; }


    public ObservableCollection<CPRData> CPRDataList { get; set; }

    public ObservableCollection<CPRResultData> CPResultDataList { get; set; }


    public bool HasCPRAttError { get; set; }
    public bool HasCPRIntervalError { get; set; }
    public List<Brush> CustomBrushes
    {
        get; set;
    }


    /// <summary>
    /// Only empties the result list, and it needs the constructor to have created that list first.
    /// </summary>
    public void Dispose()
    {
        CPResultDataList.Clear();
    }


    /// <summary>
    /// The bar heights default to 100 and the colors to green; setting them later raises no
    /// notification, so bound controls keep the old value.
    /// </summary>
    public int CPRStatusUpHeight
    {
        get;
        set;
    } = 100;


    public int CPRStatusDownHeight
    {
        get;
        set;
    } = 100;


    public Color CPRStatusUpColor
    {
        get;
        set;
    } = Colors.Green;

    public Color CPRStatusDownColor
    {
        get;
        set;
    } = Colors.Green;




    public int PointerValueCoount { get; set; }
    public int PointerValue { get; set; }


    public int CPREvalCompletePointerValue { get; set; }


    public int CPRDeptLevel { get; set; }

    public int CPRDeptSucessCount { get; set; }


    public int CPRSpeedLevel { get; set; }

    public int CPRSpeedSucessCount { get; set; }


    public int CPRRelaxLevel { get; set; }

    public int CPRRelaSucessCount { get; set; }


    public int CPRPostureLevel { get; set; }
    public int CPRPostureSucessCount { get; set; }
    public bool IsEvalComplete { get; set; }


    /// <summary>
    /// The collection is created before the binding context is set, so list bindings never see a
    /// null source.
    /// </summary>
    public CPRTrainingPersonalResultPanelComponentView()
	{
		InitializeComponent();

        CPResultDataList = new ObservableCollection<CPRResultData>();
        // The context is set on Content rather than on the view, so the XAML inside binds to these
        // properties while the view's own context stays under the parent's control.
        Content.BindingContext = this;
    }




    /// <summary>
    /// Only the rows are removed; the level and count properties keep their last values.
    /// </summary>
    public void InitView()
    {
        CPResultDataList.Clear();
    }

    /// <summary>
    /// Rows are rebuilt as clear, then depth, speed, relax and posture, each Add notifying at once,
    /// while the scalar properties notify only at the end; for example a CPRDeptLevel of 3 becomes
    /// a first row with Level 3.0.
    /// </summary>
    public void UpdateCompleteData(DeviceService.CRPEvalCompleteData data)
    { 
        // The overall pointer is notified at once, before the rows are rebuilt.
        CPREvalCompletePointerValue = data.CPREvalLevel;
        OnPropertyChanged(nameof(CPREvalCompletePointerValue));

        CPRDeptLevel = data.CPRDeptLevel;
        CPRDeptSucessCount = data.CPRDeptSucessCount;
        CPResultDataList.Clear();
        CPResultDataList.Add(new CPRResultData() { Kind = "깊이", Level= CPRDeptLevel });

        CPRSpeedLevel = data.CPRSpeedLevel;
        CPRSpeedSucessCount = data.CPRSpeedSucessCount;
        CPResultDataList.Add(new CPRResultData() { Kind = "속도", Level = CPRSpeedLevel });

        CPRRelaxLevel = data.CPRRelaxLevel;
        CPRRelaSucessCount = data.CPRRelaSucessCount;
        CPResultDataList.Add(new CPRResultData() { Kind = "이완", Level = CPRRelaxLevel });

        CPRPostureLevel = data.CPRPostureLevel;
        CPRPostureSucessCount = data.CPRPostureSucessCount;
        CPResultDataList.Add(new CPRResultData() { Kind = "자세", Level = CPRPostureLevel });

        OnPropertyChanged(nameof(CPRDeptLevel));
        OnPropertyChanged(nameof(CPRDeptSucessCount));

        OnPropertyChanged(nameof(CPRSpeedLevel));
        OnPropertyChanged(nameof(CPRSpeedSucessCount));


        OnPropertyChanged(nameof(CPRRelaxLevel));
        OnPropertyChanged(nameof(CPRRelaSucessCount));

        OnPropertyChanged(nameof(CPRPostureLevel));
        OnPropertyChanged(nameof(CPRPostureSucessCount));
    }

    /// <summary>
    /// Its setters raise nothing, so callers set Name and Height and then call Update to refresh
    /// bound views.
    /// </summary>
    public class CPRData : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public double Height { get; set; }


        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given; Update passes
        /// each name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Update()
        {
            OnPropertyChanged(nameof(Height));
            OnPropertyChanged(nameof(Name));
        }
    }


    /// <summary>
    /// Update raises Kind and Level together because the setters do not notify; UpdateCompleteData
    /// adds new rows instead of calling it.
    /// </summary>
    public class CPRResultData : INotifyPropertyChanged
    {
        public string Kind { get; set; }
        public double Level { get; set; }


        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Update()
        {
            OnPropertyChanged(nameof(Kind));
            OnPropertyChanged(nameof(Level));
        }
    }
}
