using CommunityToolkit.Maui.Core.Primitives;
using DeviceService;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Timers;

namespace TalmeRix.GALTEVIA.GALTEVIAComponents.SpecificComponents;

/// <summary>
/// CPR 평가 결과 보드 데이터.
/// </summary>
public partial class CPRTrainingResultPanelComponentSimpleView : ContentView, IDisposable
{
    /// <summary>
    /// 수흡 시간 체크 타이머.
    /// </summary>
    IDispatcherTimer? timerTimElpased;

    /// <summary>
    /// 호흡 시간 체크 타이머 x10 계수 .
    /// </summary>
    int elpasedcoount = 0;

    /// <summary>
    /// 가슴압박 종합 진행율 점수 .
    /// </summary>
    public int TotalCPRLevel { get; set; }

    /// <summary>
    /// 가슴압박 종합 압박 점수 .
    /// </summary>
    public int TotalCCLevel { get; set; }

    /// <summary>
    /// 가슴압박 종합 압박 횟수 점수 .
    /// </summary>
    public int TotalCCCLevel { get; set; }

    /// <summary>
    /// 가슴압박 종합 이완 횟수 점수 .
    /// </summary>
    public int TotalCCRLevel { get; set; }

    /// <summary>
    /// 가슴압박 종합 압박 속도 점수 .
    /// </summary>
    public int TotalCCILevel { get; set; }

    /// <summary>
    /// 가슴압박 종합 압박 자세 점수 .
    /// </summary>
    public int TotalCCPLevel { get; set; }

    /// <summary>
    /// 가슴압박 종합 압박 인공호흡 점수 .
    /// </summary>
    public int TotalARLevel { get; set; }

    /// <summary>
    /// 가슴압박 종합 압박 HOT 점수 .
    /// </summary>
    public int TotalHOTLevel { get; set; }

    /// <summary>
    /// 가슴압박 종합 압박 압박 조원 일치율 점수 .
    /// </summary>
    public int TotalCCFLevel { get; set; }

    /// <summary>
    /// 상태 체크 업데이트 시 전체 CPR 평가 결과 완료 데이터 업데이트.
    /// </summary>
    /// <param name="data"></param>
    public void UpdateCompleteData(CPRDataParaser data)
    {
        // This overload always shows the score grid and hides the success-count gauges. The other
        // overload does the reverse, so whichever is called last decides what the panel shows.
        oldResultGrid.IsVisible = false;
        newResultGrid.IsVisible = true;

        // Ceiling rounds a fractional total up before the gauge sees it, so 72.1 shows as 73. Only
        // this gauge value and TotalCPRLevel are rounded this way at the top.
        CPREvalCompletePointerValue = (int)Math.Ceiling(data.TotalCPRLevel);
        TotalCPRLevel = (int)Math.Ceiling(data.TotalCPRLevel);
        OnPropertyChanged("CPREvalCompletePointerValue");

        // MAXARRunCount above zero selects the layout: any assessed ventilation shows the
        // compression, ventilation, HOT and CCF cells; zero or less shows the four
        // compression-only cells. IsCCOnlyMode is set to match so the XAML picks the right cell in
        // each pair.
        if (data.MAXARRunCount > 0)
        {
            // 인공호흡 평가 인 경우 CPR 학습으로 판단

            CPResultDataList.Clear();
            // The list entry uses a plain cast, which truncates, while TotalCCLevel below uses
            // Ceiling. With a total of 80.4 the list holds 80 and the cell shows 81.
            CPResultDataList.Add(new() { Kind = "가슴압박", Level = (int)data.TotalCCLevel });
            TotalCCLevel = (int)Math.Ceiling(data.TotalCCLevel);
            // TotalCCCLevel is also set in this branch, although its cell is hidden while
            // IsCCOnlyMode is false.
            TotalCCCLevel = (int)Math.Ceiling(data.TotalCCCLevel);
            // Ventilation, HOT and CCF are truncated in both the list and the property, so 66.9
            // becomes 66 in both places.
            CPResultDataList.Add(new() { Kind = "인공호흡", Level = (int)data.TotalARLevel });
            TotalARLevel = (int)data.TotalARLevel;
            CPResultDataList.Add(new() { Kind = "HOT", Level = (int)data.TotalHOTLevel });
            TotalHOTLevel = (int)data.TotalHOTLevel;
            CPResultDataList.Add(new() { Kind = "CCF", Level = (int)data.TotalCCFLevel });
            TotalCCFLevel = (int)data.TotalCCFLevel;

            IsCCOnlyMode = false;
        }
        else
        {
            // 인공호흡이 없는 가슴압박 단일 평가 인 경우 가슴압박 학습으로 판단

            CPResultDataList.Clear();
            // In this branch the list entry and the property both use Ceiling, so they always
            // agree.
            CPResultDataList.Add(new() { Kind = "압박점수", Level = (int)Math.Ceiling(data.TotalCCCLevel) });
            TotalCCCLevel = (int)Math.Ceiling(data.TotalCCCLevel);
            CPResultDataList.Add(new() { Kind = "이완점수", Level = (int)Math.Ceiling(data.TotalCCRLevel) });
            TotalCCRLevel = (int)Math.Ceiling(data.TotalCCRLevel);
            CPResultDataList.Add(new() { Kind = "속도점수", Level = (int)Math.Ceiling(data.TotalCCILevel) });
            TotalCCILevel = (int)Math.Ceiling(data.TotalCCILevel);
            CPResultDataList.Add(new() { Kind = "자세점수", Level = (int)Math.Ceiling(data.TotalCCPLevel) });
            TotalCCPLevel = (int)Math.Ceiling(data.TotalCCPLevel);

            IsCCOnlyMode = true;
        }

        // Notifications for both branches are raised together after either branch runs. Values not
        // set by the branch that ran keep their previous numbers and are re-announced unchanged.
        OnPropertyChanged("TotalCPRLevel");
        OnPropertyChanged("TotalCCLevel");
        OnPropertyChanged("TotalCCCLevel");
        OnPropertyChanged("TotalCCRLevel");
        OnPropertyChanged("TotalCCILevel");
        OnPropertyChanged("TotalCCPLevel");

        OnPropertyChanged("TotalARLevel");
        OnPropertyChanged("TotalHOTLevel");
        OnPropertyChanged("TotalCCFLevel");
        // IsCCOnlyMode has a plain auto-property with no notifier. Without this call the XAML
        // IsVisible bindings would not switch between the cell pairs.
        OnPropertyChanged("IsCCOnlyMode");
    }

    /// <summary>
    /// 사용자 요청에 의한 전체 CPR 평가 결과 완료 데이터 업데이트.
    /// </summary>
    /// <param name="data"></param>
    public void UpdateCompleteData(CRPEvalCompleteData data)
    {
        // This overload feeds the older gauge grid. It does not touch IsCCOnlyMode or any
        // Total*Level values, so the hidden grid keeps the state from its last update.
        oldResultGrid.IsVisible = true;
        newResultGrid.IsVisible = false;

        // The level is passed through without rounding or clamping. The gauge axis runs from 0 to
        // 100, so callers must keep values in that range for the needle to stay on scale.
        CPREvalCompletePointerValue = data.CPREvalLevel;
        OnPropertyChanged("CPREvalCompletePointerValue");

        CPRDeptLevel = data.CPRDeptLevel;
        CPRDeptSucessCount = data.CPRDeptSucessCount;
        // Each overload clears the list before adding, so it holds only the entries from the most
        // recent update. Here that means four entries in depth, speed, relax and posture order.
        CPResultDataList.Clear();
        CPResultDataList.Add(new() { Kind = "깊이", Level = CPRDeptLevel });

        CPRSpeedLevel = data.CPRSpeedLevel;
        CPRSpeedSucessCount = data.CPRSpeedSucessCount;
        CPResultDataList.Add(new() { Kind = "속도", Level = CPRSpeedLevel });

        CPRRelaxLevel = data.CPRRelaxLevel;
        CPRRelaSucessCount = data.CPRRelaSucessCount;
        CPResultDataList.Add(new() { Kind = "이완", Level = CPRRelaxLevel });

        CPRPostureLevel = data.CPRPostureLevel;
        CPRPostureSucessCount = data.CPRPostureSucessCount;
        CPResultDataList.Add(new() { Kind = "자세", Level = CPRPostureLevel });

        // All bound values here are plain auto-properties, so each one must be announced by name
        // after it is set for the gauges and counts to refresh.
        OnPropertyChanged("CPRDeptLevel");
        OnPropertyChanged("CPRDeptSucessCount");
        OnPropertyChanged("CPRSpeedLevel");
        OnPropertyChanged("CPRSpeedSucessCount");
        OnPropertyChanged("CPRRelaxLevel");
        OnPropertyChanged("CPRRelaSucessCount");
        OnPropertyChanged("CPRPostureLevel");
        OnPropertyChanged("CPRPostureSucessCount");
    }

    /// <summary>
    /// 초기화.
    /// </summary>
    public void InitView()
    {
        CPResultDataList.Clear();
    }

    /// <summary>
    /// 경과 시간 초(second) .
    /// </summary>
    public int ElapsedTimeSecond { get; set; }

    /// <summary>
    /// 경과 시간 분(minute) .
    /// </summary>
    public int ElapsedTimeMinute { get; set; }

    /// <summary>
    /// 경과 시간 밀리초(millisecond) .
    /// </summary>
    public int ElapsedTimeMiliSecond { get; set; }

    /// <summary>
    /// CPR 평가 결과 데이터 목록 .
    /// </summary>
    public ObservableCollection<CPRData> CPRDataList
    {
        get; set;
    }

    /// <summary>
    /// CPR 평가 결과 보드 데이터 목록 .
    /// </summary>
    public ObservableCollection<CPRResultData> CPResultDataList
    {
        get; set;
    }

    /// <summary>
    /// 가슴압박 단일 평가 여부 .
    /// </summary>
    public bool IsCCOnlyMode
    {
        get; set;
    } = true;

    /// <summary>
    /// CPR 자세 오류 .
    /// </summary>
    public bool HasCPRAttError
    {
        get;
        set;
    }

    /// <summary>
    /// CPR 인터벌 오류 .
    /// </summary>
    public bool HasCPRIntervalError
    {
        get;
        set;
    }

    public int CPRStatusUpHeight
    {
        get; set;
    } = 100;

    public int CPRStatusDownHeight
    {
        get; set;
    } = 100;

    public Color CPRStatusUpColor
    {
        get; set;
    } = Colors.Green;

    public Color CPRStatusDownColor
    {
        get; set;
    } = Colors.Green;

    /// <summary>
    /// 사용자 지정 브러시 목록 .
    /// </summary>
    public List<Brush>? CustomBrushes { get; set; }

    /// <summary>
    /// COUNT .
    /// </summary>
    public int PointerValueCoount
    {
        get;
        set;
    }

    /// <summary>
    /// 자세 측정 기준점 .
    /// </summary>
    public int PointerValue
    {
        get;
        set;
    }

    /// <summary>
    /// CPR 평가 종합 평가 결과 .
    /// </summary>
    public int CPREvalCompletePointerValue
    {
        get;
        set;
    }

    /// <summary>
    /// CPR 평가 결과 깊이 .
    /// </summary>
    public int CPRDeptLevel
    {
        get;
        set;
    }

    /// <summary>
    /// CPR 평가 결과 깊이 성공 수.
    /// </summary>
    public int CPRDeptSucessCount
    {
        get;
        set;
    }

    /// <summary>
    /// CPR 평가 결과 속도 .
    /// </summary>
    public int CPRSpeedLevel
    {
        get;
        set;
    }

    /// <summary>
    /// CPR 평가 결과 속도 성공수 .
    /// </summary>
    public int CPRSpeedSucessCount
    {
        get;
        set;
    }

    /// <summary>
    /// CPR 평가 결과 이완 .
    /// </summary>
    public int CPRRelaxLevel
    {
        get;
        set;
    }
    /// <summary>
    /// CPR 평가 결과 이완 성공수 .
    /// </summary>
    public int CPRRelaSucessCount
    {
        get;
        set;
    }

    /// <summary>
    /// CPR 평가 결과 자세 .
    /// </summary>
    public int CPRPostureLevel
    {
        get;
        set;
    }

    /// <summary>
    /// CPR 평가 결과 자세 성공수 .
    /// </summary>
    public int CPRPostureSucessCount
    {
        get;
        set;
    }

    public bool IsEvalComplete
    {
        get; set;
    }

    public CPRTrainingResultPanelComponentSimpleView()
    {
        InitializeComponent();

        // The list must exist before any Update or InitView call, since those call Clear on it
        // without a null check.
        CPResultDataList = [];

        // 바인딩 컨텍스트 설정
        Content.BindingContext = this;
    }

    /// <summary>
    /// 리소스 해제.
    /// </summary>
    public void Dispose()
    {
        // Dispose only empties the result list. The timer field is not stopped or released here.
        CPResultDataList.Clear();
    }

    /// <summary>
    /// CPR 평가 결과 데이터.
    /// </summary>
    public class CPRData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Name and Height have plain setters, so a caller changes them and then calls Update to
        /// refresh any bound view.
        /// </summary>
        public void Update()
        {
            OnPropertyChanged("Height");
            OnPropertyChanged("Name");
        }

        public string Name
        {
            get; set;
        }

        public double Height
        {
            get; set;
        }
    }

    /// <summary>
    /// CPR 평가 결과 보드 데이터.
    /// </summary>
    public class CPRResultData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Kind and Level raise no change events when they are set. Call this after changing them
        /// so bound views pick up the new values.
        /// </summary>
        public void Update()
        {
            OnPropertyChanged("Kind");
            OnPropertyChanged("Level");
        }

        public string Kind
        {
            get; set;
        }

        public double Level
        {
            get; set;
        }
    }

}
