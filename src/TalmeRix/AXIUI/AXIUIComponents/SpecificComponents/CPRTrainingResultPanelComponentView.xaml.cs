/*
 * A result panel for a CPR training session that shows one of two grids and fills a four-entry
 * score list for a chart, taking its values from either a CPRDataParaser or a CRPEvalCompleteData.
 * Each UpdateCompleteData overload switches which grid is visible and sets the gauge value. It
 * then rebuilds CPResultDataList in a fixed order and copies the scores into plain properties.
 * Those properties have no change notification of their own, so each overload raises
 * OnPropertyChanged by name after assigning them. The view serves as the binding context of its
 * own Content, so the XAML reads these members directly.
 */
using Syncfusion.Maui.Charts;
using System.Collections.ObjectModel;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

public partial class CPRTrainingResultPanelComponentView : ContentView, IDisposable
{
    /// <summary>
    /// Only empties the score list, the same as InitView, so the instance can still be used
    /// afterward.
    /// </summary>
    public void Dispose()
    {
        CPResultDataList.Clear();
    }
    /// <summary>
    /// Starts as true, so compression-only bindings apply until the CPRDataParaser overload shows
    /// otherwise.
    /// </summary>
    public bool IsCCOnlyMode { get; set; } = true;
    public int CPRStatusUpHeight { get; set; } = 100;
    public int CPRStatusDownHeight { get; set; } = 100;
    public Color CPRStatusUpColor { get; set; } = Colors.Green;
    public Color CPRStatusDownColor { get; set; } = Colors.Green;

    public CPRTrainingResultPanelComponentView()
    {

        InitializeComponent();

            // This is created after InitializeComponent but before the binding context is set, so
            // bindings see a live collection when they first resolve.
            CPResultDataList = new ObservableCollection<CPRResultData>();
 


        // The context is set on Content and not on the view itself, so a binding context set by a
        // parent page does not replace it.
        Content.BindingContext = this;
    }
    public void InitView()
    {
        CPResultDataList.Clear();
    }
    public int TotalCPRLevel { get; set; }
    
    public int TotalCCLevel { get; set; }
    public int TotalCCCLevel { get; set; }
    public int TotalCCRLevel { get; set; }
    public int TotalCCILevel { get; set; }
    public int TotalCCPLevel { get; set; }
    public int TotalARLevel { get; set;}
    public int TotalHOTLevel { get; set; }
    public int TotalCCFLevel { get; set; }
    /// <summary>
    /// Shows the new grid. It picks the full CPR breakdown when MAXARRunCount is positive and the
    /// compression-only breakdown otherwise.
    /// </summary>
    public  void UpdateCompleteData(CPRDataParaser data)
    {
        oldResultGrid.IsVisible = false;
        newResultGrid.IsVisible = true;


        // Rounds up, so 72.1 shows as 73 on the gauge and in TotalCPRLevel.
        CPREvalCompletePointerValue = (int)Math.Ceiling(data.TotalCPRLevel);
        TotalCPRLevel = (int)Math.Ceiling(data.TotalCPRLevel);
        OnPropertyChanged("CPREvalCompletePointerValue");


        // Each branch clears the list before adding, so repeated calls replace the four entries
        // instead of adding to them.
        if (data.MAXARRunCount > 0)
        {
            CPResultDataList.Clear();
            // The chart entries here use a plain cast, which truncates. The Total properties use
            // Math.Ceiling where it is applied, so a 72.4 score is listed as 72 while TotalCCLevel
            // becomes 73.
            CPResultDataList.Add(new CPRResultData()
            {
                Kind = "가슴압박",
                Level = (int)data.TotalCCLevel
            });
            TotalCCLevel = (int)Math.Ceiling(data.TotalCCLevel);
            TotalCCCLevel= (int)Math.Ceiling(data.TotalCCCLevel);


            CPResultDataList.Add(new CPRResultData()
            {
                Kind = "인공호흡",
                Level = (int)data.TotalARLevel
            });
            TotalARLevel= (int)data.TotalARLevel;


            CPResultDataList.Add(new CPRResultData()
            {
                Kind = "HOT",
                Level = (int)data.TotalHOTLevel
            });
            TotalHOTLevel=(int) data.TotalHOTLevel;



            CPResultDataList.Add(new CPRResultData()
            {
                Kind = "CCF",
                Level = (int)data.TotalCCFLevel
            });
            TotalCCFLevel = (int)data.TotalCCFLevel;
            IsCCOnlyMode = false;
        }
        else
        {

            // Fills the compression-only entries in the order compression, recoil, rate, posture,
            // each rounded up.
            CPResultDataList.Clear();
            CPResultDataList.Add(new CPRResultData()
            {
                Kind = "압박점수",
                Level = (int)Math.Ceiling(data.TotalCCCLevel)
            });
            TotalCCCLevel = (int)Math.Ceiling(data.TotalCCCLevel);

            CPResultDataList.Add(new CPRResultData()
            {
                Kind = "이완점수",
                Level = (int)Math.Ceiling(data.TotalCCRLevel)
            });
            TotalCCRLevel = (int)Math.Ceiling(data.TotalCCRLevel);

            CPResultDataList.Add(new CPRResultData()
            {
                Kind = "속도점수",
                Level = (int)Math.Ceiling(data.TotalCCILevel)
            });
            TotalCCILevel = (int)Math.Ceiling(data.TotalCCILevel);

            CPResultDataList.Add(new CPRResultData()
            {
                Kind = "자세점수",
                Level = (int)Math.Ceiling(data.TotalCCPLevel)
            });
            TotalCCPLevel = (int)Math.Ceiling(data.TotalCCPLevel);

            IsCCOnlyMode = true;
        }
        // All nine totals are raised whichever branch ran, so totals the branch did not assign
        // still show their earlier values.
        OnPropertyChanged("TotalCPRLevel");
        OnPropertyChanged("TotalCCLevel");
        OnPropertyChanged("TotalCCCLevel");
        OnPropertyChanged("TotalCCRLevel");
        OnPropertyChanged("TotalCCILevel");
        OnPropertyChanged("TotalCCPLevel");

        OnPropertyChanged("TotalARLevel");
        OnPropertyChanged("TotalHOTLevel");
        OnPropertyChanged("TotalCCFLevel");

        OnPropertyChanged("IsCCOnlyMode");
    }

    /// <summary>
    /// Shows the old grid and copies level and success-count pairs for depth, speed, recoil and
    /// posture, in that order, without rounding. IsCCOnlyMode and the Total properties are left
    /// unchanged.
    /// </summary>
    public void UpdateCompleteData(DeviceService.CRPEvalCompleteData data)
    {
        oldResultGrid.IsVisible = true;
        newResultGrid.IsVisible = false;

        CPREvalCompletePointerValue = data.CPREvalLevel;
        OnPropertyChanged("CPREvalCompletePointerValue");

        CPRDeptLevel = data.CPRDeptLevel;
        CPRDeptSucessCount = data.CPRDeptSucessCount;

        CPResultDataList.Clear();
        CPResultDataList.Add(new CPRResultData()
        {
            Kind = "깊이",
            Level = this.CPRDeptLevel

        });

        CPRSpeedLevel = data.CPRSpeedLevel;
        CPRSpeedSucessCount = data.CPRSpeedSucessCount;


        CPResultDataList.Add(new CPRResultData()
        {
            Kind = "속도",
            Level = this.CPRSpeedLevel

        });

        CPRRelaxLevel = data.CPRRelaxLevel;
        CPRRelaSucessCount = data.CPRRelaSucessCount;
        
        CPResultDataList.Add(new CPRResultData()
        {
            Kind = "이완",
            Level = this.CPRRelaxLevel

        });
        CPRPostureLevel = data.CPRPostureLevel;
        CPRPostureSucessCount = data.CPRPostureSucessCount;
        CPResultDataList.Add(new CPRResultData()
        {
            Kind = "자세",
            Level = this.CPRPostureLevel

        });

        // CPREvalCompletePointerValue was already raised above. These pairs are raised only after
        // all four list entries have been added.
        OnPropertyChanged("CPRDeptLevel");
        OnPropertyChanged("CPRDeptSucessCount");

        OnPropertyChanged("CPRSpeedLevel");
        OnPropertyChanged("CPRSpeedSucessCount");

        OnPropertyChanged("CPRRelaxLevel");
        OnPropertyChanged("CPRRelaSucessCount");

        OnPropertyChanged("CPRPostureLevel");
        OnPropertyChanged("CPRPostureSucessCount");
    }

  

    IDispatcherTimer timerTimElpased;
    int elpasedcoount = 0;
    public int ElapsedTimeSecond { get; set; }
    public int ElapsedTimeMiliSecond { get; set; }
    public int ElapsedTimeMinute { get; set; }
    public ObservableCollection<CPRData> CPRDataList { get; set; }
    public ObservableCollection<CPRData> CPRBCDataList { get; set; }
    public ObservableCollection<CPRResultData> CPResultDataList { get; set; }
   

    public bool HasCPRAttError { get; set; }
    public bool HasCPRIntervalError { get; set; }
    public List<Brush>? CustomBrushes { get; set; }
    public int PointerValueCoount { get; set; }

    public int PointerValue { get; set; }
    /// <summary>
    /// Set by both overloads. Only the CPRDataParaser overload rounds it up.
    /// </summary>
    public int CPREvalCompletePointerValue { get; set; }

    /// <summary>
    /// The four level and success-count pairs are assigned only by the CRPEvalCompleteData
    /// overload.
    /// </summary>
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
    /// One point of the depth (CPRDataList) or breathing (CPRBCDataList) chart.
    /// </summary>
    public class CPRData
    {
        public string Time { get; set; }
        public double Height { get; set; }
    }


}
