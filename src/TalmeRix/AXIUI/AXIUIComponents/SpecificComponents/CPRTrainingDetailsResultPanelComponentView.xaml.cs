using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;


#if WINDOWS
using Microsoft.Maui.Platform;
#endif

using Syncfusion.Maui.Popup;

using TalmeRix.Views;
using TalmeRix.Resources;

using DravaRen;
using DravaRen.Data;

using System.IO;
using System.Text.Json;


using System.Net.Mime;

using Microsoft.Maui.Storage;

using TalmeRix.AXIUI;


using System.Diagnostics;
using System.Net.Http;

using Microsoft.Maui.Graphics;
using System.Net.Http.Json;
using Microsoft.Maui.Controls.Shapes;


namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

public partial class CPRTrainingDetailsResultPanelComponentView: ContentView
{
    CPREvalDataItemParser _parser;

    public void Dispose()
    {
        CPResultDataList.Clear();
    }
    

    public int CPRStatusUpHeight { get; set; } = 100;
    public int CPRStatusDownHeight { get; set; } = 100;

    public Color CPRStatusUpColor { get; set; } = Colors.Green;
    public Color CPRStatusDownColor { get; set; } = Colors.Green;
    public CPRTrainingDetailsResultPanelComponentView()
	{
		InitializeComponent();

        this.CPResultDataList = new ObservableCollection<CPRResultData>();

        this.CPRDataList = new ObservableCollection<CPRData>();
        this.CPRBCDataList = new ObservableCollection<CPRData>();

        this.Content.BindingContext = this;

    
    }

    public void InitView()
    {
        this.CPResultDataList.Clear();
    }

    public string UserName { get; set; }
    public bool HasAREval { get; set; } = false;

    public string TimestampString { get; set; }
    public string DurationString { get; set; }

    public string MaxCycleCount { get; set; }
    public string MAXARRunCount { get; set; }
    public string MAXCCRunCount { get; set; }


    public int TotalCPRLevel { get; set; }

    public int TotalCCLevel { get; set; }

    public int TotalARLevel { get; set; }

    public int TotalHOTLevel { get; set; }
    public int TotalCCFLevel { get; set; }


    public void UpdateCompleteData(TalmeRix.CPRDataParaser data)
    {
        try
        {
            string file_path = System.IO.Path.Combine(FileSystem.AppDataDirectory, $"{data.Data.Guid}.CPR.JSON");

            if (!string.IsNullOrEmpty(file_path) && File.Exists(file_path))
            {
                DataItem dataItem = DataController.LoadDataItem(file_path);

                _parser = new CPREvalDataItemParser();

                _parser.Parse(dataItem);

                this.cprEvalTimelineChartViewPanel.Update(_parser);

                if (cprEvalReportViewPanel.IsVisible == false)
                    cprEvalReportViewPanel.IsVisible = true;

                this.cprEvalReportViewPanel.Update(_parser, true);

                foreach (var info in _parser.CycleResultList)
                {
                }
            }
        }
        catch(Exception)
        {
        }

        CPRDataList.Clear();
        CPRBCDataList.Clear();
       

        CPREvalCompletePointerValue = (int)data.TotalCPRLevel;


        TotalCPRLevel = (int)data.TotalCPRLevel;
        this.OnPropertyChanged(nameof(this.CPREvalCompletePointerValue));

        CPResultDataList.Clear();
        CPResultDataList.Add(new CPRResultData() { Kind = "가슴압박", Level = (int)data.TotalCCLevel });
        TotalCCLevel = (int)data.TotalCCLevel;
        CPResultDataList.Add(new CPRResultData() { Kind = "인공호흡", Level = (int)data.TotalARLevel });
        TotalARLevel = (int)data.TotalARLevel;
        CPResultDataList.Add(new CPRResultData() { Kind = "HOT", Level = (int)data.TotalHOTLevel });
        TotalHOTLevel = (int)data.TotalHOTLevel;
        TotalCCFLevel = (int)data.TotalCCFLevel;

        this.OnPropertyChanged(nameof(this.TotalCPRLevel));
        this.OnPropertyChanged(nameof(this.TotalCCLevel));
        this.OnPropertyChanged(nameof(this.TotalARLevel));
        this.OnPropertyChanged(nameof(this.TotalHOTLevel));
        this.OnPropertyChanged(nameof(this.TotalCCFLevel));


        this.Dispatcher.Dispatch(() =>
        {
            CPRDataList.Clear();
            CPRBCDataList.Clear();

            foreach (var ss in data.CurrentStreamingData)
            {
                var last_tstamp = CPRDataList.LastOrDefault() != null ? CPRDataList.LastOrDefault().Timestamp : 0;
                var last_timetag = CPRDataList.LastOrDefault() != null ? CPRDataList.LastOrDefault().TimeTag : 0;

                // CPR Timestamp는 255 주기로 반복되기에, 
                last_tstamp += ss.TimerElasped < last_timetag ? 255 - (last_timetag - ss.TimerElasped) : ss.TimerElasped - last_timetag;


                CPRData item = new CPRData() { TimeTag = ss.TimerElasped, Timestamp = last_tstamp, Time = string.Format("{0}", last_tstamp / 100.0), Height = ss.Depth };

                CPRDataList.Add(item);


                item = new CPRData() { Time = string.Format("{0}", last_tstamp / 100.0), Height = ss.BreathingCapacity };

                CPRBCDataList.Add(item);

             }
        });
    }

    public void UpdateCompleteData(DravaRen.Data.DataItem data)
    {
        try
        {
            string file_path = System.IO.Path.Combine(FileSystem.AppDataDirectory, $"{data.Guid}.CPR.JSON");

            if (!string.IsNullOrEmpty(file_path) && File.Exists(file_path))
            {
                DataItem dataItem = DataController.LoadDataItem(file_path);

                _parser = new CPREvalDataItemParser();

                _parser.Parse(dataItem);

                this.cprEvalTimelineChartViewPanel.Update(_parser);

                this.cprEvalReportViewPanel.Update(_parser, true);

                foreach (var info in _parser.CycleResultList)
                {
                }
            }
        }
        catch (Exception)
        {
        }

        CPRDataList.Clear();
        CPRBCDataList.Clear();

        UserName = data.Properties.Get("EvalUserName") as string == "Public" ? "평가생" : data.Properties.Get("EvalUserName") as string;

        DateTime latestDateTime = data.Properties.Get("LastTimeestamp") != null ? DateTime.Parse(data.Properties.Get("LastTimeestamp") as string) : System.DateTime.UtcNow;
        DateTime startDateTime = data.Properties.Get("Timeestamp") != null ? DateTime.Parse(data.Properties.Get("Timeestamp") as string) : System.DateTime.UtcNow;

        TimestampString = startDateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        DurationString = (latestDateTime - startDateTime).ToString(@"mm\:ss");
        MaxCycleCount = data.Properties.Get("MaxCycleCount") as string;

        MAXARRunCount = data.Properties.Get("MAXARRunCount") as string;
        MAXCCRunCount = data.Properties.Get("MAXCCRunCount") as string;

        if (!string.IsNullOrEmpty(MAXARRunCount) && int.Parse(MAXARRunCount) > 0)
        {
            HasAREval = true;
        }
        
        TotalCPRLevel = (int)Math.Round(  double.Parse(data.Properties.Get("TotalCPRLevel") as string));
        TotalCCLevel = (int)Math.Round(double.Parse(data.Properties.Get("TotalCCLevel") as string));
        TotalARLevel = (int)Math.Round( double.Parse(data.Properties.Get("TotalARLevel") as string));
        TotalHOTLevel = (int)Math.Round(double.Parse(data.Properties.Get("TotalHOTLevel") as string));
        TotalCCFLevel =(int)Math.Round( double.Parse(data.Properties.Get("TotalCCFLevel") as string));


        CPResultDataList.Clear();
        CPResultDataList.Add(new CPRResultData() { Kind = "가슴압박", Level = TotalCCLevel });
        CPResultDataList.Add(new CPRResultData() { Kind = "인공호흡", Level = TotalARLevel });
        CPResultDataList.Add(new CPRResultData() { Kind = "HOT", Level = TotalHOTLevel });
        CPResultDataList.Add(new CPRResultData() { Kind = "CCF", Level = TotalCCFLevel });
       
        this.OnPropertyChanged(nameof(this.UserName));
        this.OnPropertyChanged(nameof(this.MAXCCRunCount));
        this.OnPropertyChanged(nameof(this.MAXARRunCount));
        this.OnPropertyChanged(nameof(this.MaxCycleCount));
        this.OnPropertyChanged(nameof(this.TimestampString));
        this.OnPropertyChanged(nameof(this.DurationString));

        this.OnPropertyChanged(nameof(this.HasAREval));

        this.OnPropertyChanged(nameof(this.TotalCPRLevel));
        this.OnPropertyChanged(nameof(this.TotalCCLevel));
        this.OnPropertyChanged(nameof(this.TotalARLevel));
        this.OnPropertyChanged(nameof(this.TotalHOTLevel));
        this.OnPropertyChanged(nameof(this.TotalCCFLevel));


        this.Dispatcher.Dispatch(() =>
        {
            string file_name = data.Properties.Get("ODFileName") as string;

            if (!string.IsNullOrEmpty(file_name))
            {
                string file_path = System.IO.Path.Combine(FileSystem.AppDataDirectory, file_name);

                if (System.IO.File.Exists(file_path))
                {
                    System.Diagnostics.Trace.WriteLine($"FileInfo = {new FileInfo(file_path).Length} Byte");

                    CPRDataList.Clear();
                    CPRBCDataList.Clear();

                    List<CPRRealTimeDataEx> datalist = DataController.LoadDataObject<List<CPRRealTimeDataEx>>(file_path);

                    if (datalist != null)
                    {
                        foreach (var ss in datalist)
                        {
                            var last_tstamp = CPRDataList.LastOrDefault() != null ? CPRDataList.LastOrDefault().Timestamp : 0;
                            var last_timetag = CPRDataList.LastOrDefault() != null ? CPRDataList.LastOrDefault().TimeTag : 0;

                            // CPR Timestamp는 255 주기로 반복되기에, 
                            last_tstamp += ss.TimerElasped < last_timetag ? 255 - (last_timetag - ss.TimerElasped) : ss.TimerElasped - last_timetag;


                            CPRData item = new CPRData() { TimeTag = ss.TimerElasped, Timestamp = last_tstamp, Time = string.Format("{0}", last_tstamp / 100.0), Height = ss.Depth };

                            CPRDataList.Add(item);


                            item = new CPRData() { Time = string.Format("{0}", last_tstamp / 100.0), Height = ss.BreathingCapacity };

                            CPRBCDataList.Add(item);

                        }
                    }
                }
            }
        });
    }

    public void UpdateCompleteData(DeviceService.CRPEvalCompleteData data)
    {
        CPREvalCompletePointerValue = data.CPREvalLevel;
        this.OnPropertyChanged(nameof(this.CPREvalCompletePointerValue));

        this.CPRDeptLevel = data.CPRDeptLevel;
        this.CPRDeptSucessCount = data.CPRDeptSucessCount;
        CPResultDataList.Clear();
        CPResultDataList.Add(new CPRResultData() {  Kind="깊이", Level= this.CPRDeptLevel });

        this.CPRSpeedLevel = data.CPRSpeedLevel;
        this.CPRSpeedSucessCount = data.CPRSpeedSucessCount;
        CPResultDataList.Add(new CPRResultData() { Kind = "속도", Level = this.CPRSpeedLevel });

        this.CPRRelaxLevel = data.CPRRelaxLevel;
        this.CPRRelaSucessCount = data.CPRRelaSucessCount;
        CPResultDataList.Add(new CPRResultData() { Kind = "이완", Level = this.CPRRelaxLevel});

        this.CPRPostureLevel = data.CPRPostureLevel;
        this.CPRPostureSucessCount = data.CPRPostureSucessCount;
        CPResultDataList.Add(new CPRResultData() { Kind = "자세", Level = this.CPRPostureLevel});

        this.OnPropertyChanged(nameof(this.CPRDeptLevel));
        this.OnPropertyChanged(nameof(this.CPRDeptSucessCount));

        this.OnPropertyChanged(nameof(this.CPRSpeedLevel));
        this.OnPropertyChanged(nameof(this.CPRSpeedSucessCount));

        this.OnPropertyChanged(nameof(this.CPRRelaxLevel));
        this.OnPropertyChanged(nameof(this.CPRRelaSucessCount));

        this.OnPropertyChanged(nameof(this.CPRPostureLevel));
        this.OnPropertyChanged(nameof(this.CPRPostureSucessCount));
  
    }


    public int ElapsedTimeSecond { get; set; }
    public int ElapsedTimeMiliSecond { get; set; }
    public int ElapsedTimeMinute { get; set; }

    private IDispatcherTimer timerTimElpased;
    private int elpasedcoount = 0;



    public ObservableCollection<CPRData> CPRDataList { get; set; }
    public ObservableCollection<CPRData> CPRBCDataList { get; set; }

    public ObservableCollection<CPRResultData> CPResultDataList { get; set; }

    public bool HasCPRAttError { get; set; }
    public bool HasCPRIntervalError { get; set; }

    public List<Brush> CustomBrushes { get; set; }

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

    public bool IsEvalComplete { get; set; } = false;


}
