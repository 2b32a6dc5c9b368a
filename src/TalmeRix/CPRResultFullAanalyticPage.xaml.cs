using Camera.MAUI;
using CommunityToolkit.Mvvm.Messaging;
using DravaRen.Data;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions;
using SkiaSharp;
using Syncfusion.Maui.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows.Input;
using Trace = System.Diagnostics.Trace;

namespace TalmeRix;
#if IOS
    using Syncfusion.Maui.PopupView;
#endif

public partial class CPRResultFullAanalyticPage : ContentPage
{
    bool _IsLoaded = false;

    public static CPRResultFullAanalyticPage Instance => instanceHolder.Value;

    IDispatcherTimer timerTimElpased;
    int elpasedcoount;

    public void SetParam(DataItem data)
    {
        this.Data = data;
    }



    // 객체 생성자
    public CPRResultFullAanalyticPage()
    {
        InitializeComponent();

        this.InitPage();
    }



    // 사용자지정 명령.
    public ICommand NavigateCommand { get; set; }
    public ICommand MDXContentItemCommand { get; set; }

    void InitPage()
    {
        // 명령은 버튼이 클릭되면 뷰를 넘긴다. 
        this.NavigateCommand = new Command<string>(async (param) =>
        {


            if (param == "ExitPage")
            {
                await this.Navigation.PopModalAsync();
            }


            Trace.WriteLine($"NavigateCommand = {param}");

        }, (param) =>
        {

            switch (param)
            {

                case "VoiceRecoginition":

                default:

                    return true;
            }

        });


        CPResultDataList = new ObservableCollection<CPRResultData>();
        CPResultPercentTimelineList = new ObservableCollection<CPRTimelineData>();
        IntervalBusrh = new List<Brush>();
        CPResultIntervalTimelineList = new ObservableCollection<CPRTimelineData>();

        this.CurrentCPRExtCycleData = new CPRExtCycleData();

        /// 바인딩 컨텍스트는 xaml 에서 선언한 디자인 요소와 
        /// 클래스의 변수를 1:1 로 매칭시킨다.
        /// 즉, xaml 에서 클래스의 변수들을 사용 할 수 있게 된다.
        this.BindingContext = this;


        // 메세지 수신자 등록
        WeakReferenceMessenger.Default.Register<MessageData, string>(this, this.GetType().Name, (r, m) =>
        {

            MainThread.BeginInvokeOnMainThread(async () =>
            {

                Trace.WriteLine(this.GetType().Name + " = " + m.Command);

                switch (m.Command)
                {

                    case "RunGameCPR":

                        break;



                }



            });

        });


        // 버튼등 명령에 대해 변경된 상태를 UI에 반영한다. 
        (this.NavigateCommand as Command).ChangeCanExecute();
    }



    protected override async void OnAppearing()
    {
        base.OnAppearing();

        this.Dispatcher.Dispatch(async () =>
        {

            try
            {
                if (!this._IsLoaded)
                {
                    this._IsLoaded = true;

                    await Task.Delay(500);

                    this.InitView();

                    this.UpdateCPRData(Data);


                    for (int i = 0; i < 2; i++)
                    {
                        for (int j = 0; j < 30; j++)
                        {
                            if(i == 1 && j > 1)
                            {

                            }
                            else
                            {
                                var pulLab = new DataItem
                                {
                                    Name = $"CPREXtData",
                                    Guid = Guid.NewGuid().ToString().ToUpper(),
                                    Properties = new Properties(),
                                    Items = new List<DataItem>(),
                                };

                                pulLab.Properties.Set<string>("MaxDepth", 0.ToString());
                                pulLab.Properties.Set<string>("MinDepth",60.ToString());
                                pulLab.Properties.Set<string>("CPRInterval", 500.ToString());
                                pulLab.Properties.Set<string>("CPRExtDataKind", "ChestCompression");
                                pulLab.Properties.Set<string>("CPRExtCycleIndex", i.ToString());

                                this.CurrentCPRExtCycleData.AddCycle(pulLab);
                            }
                            
                        }


                        for (int k = 0; k < 4; k++)
                        {
                            if(i != 1) // 흉부압박이 30번 이후에는 호흡을 보여주지 않음
                            {
                                var pulLab = new DataItem
                                {
                                    Name = $"CPREXtData",
                                    Guid = Guid.NewGuid().ToString().ToUpper(),
                                    Properties = new Properties(),
                                    Items = new List<DataItem>(),
                                };

                                switch (k)
                                {
                                    case 0:

                                        pulLab.Properties.Set<string>("ElapsedTime", 1000.ToString());
                                        pulLab.Properties.Set<string>("RespirationIndex", 0.ToString());
                                        pulLab.Properties.Set<string>("RCapacity", 500.ToString());
                                        pulLab.Properties.Set<string>("CPRInterval", 500.ToString());

                                        break;

                                    case 1:

                                        pulLab.Properties.Set<string>("ElapsedTime", 1000.ToString());
                                        pulLab.Properties.Set<string>("RespirationIndex", 1.ToString());
                                        pulLab.Properties.Set<string>("RCapacity", 500.ToString());
                                        pulLab.Properties.Set<string>("CPRInterval", 500.ToString());

                                        break;

                                    case 2:

                                        pulLab.Properties.Set<string>("ElapsedTime", 1000.ToString());
                                        pulLab.Properties.Set<string>("RespirationIndex", 0.ToString());
                                        pulLab.Properties.Set<string>("RCapacity", 500.ToString());
                                        pulLab.Properties.Set<string>("CPRInterval", 500.ToString());

                                        break;

                                    case 3:

                                        pulLab.Properties.Set<string>("ElapsedTime", 1000.ToString());
                                        pulLab.Properties.Set<string>("RespirationIndex", 1.ToString());
                                        pulLab.Properties.Set<string>("RCapacity", 500.ToString());
                                        pulLab.Properties.Set<string>("CPRInterval", 500.ToString());

                                        break;
                                }


                                pulLab.Properties.Set<string>("CPRExtDataKind", "Respiration");
                                pulLab.Properties.Set<string>("CPRExtCycleIndex", i.ToString());

                                this.CurrentCPRExtCycleData.AddCycle(pulLab);

                            }

                        }


                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            }

        });
    }



    public void InitView()
    {
        this.CPResultDataList.Clear();
        this.CPResultIntervalTimelineList.Clear();
        this.CPResultIntervalTimelineList.Clear();
    }



    public CPRExtCycleData CurrentCPRExtCycleData { get; set; }
    public DataItem Data { get; set; }

    public void UpdateCPRData(DataItem data)
    {
        try
        {
            var fileName = data.Properties.Get("FileName") as string;

            if (!string.IsNullOrEmpty(fileName))
            {
                var path = Path.Combine(FileSystem.AppDataDirectory, fileName);
                if (File.Exists(path))
                {
                    var text = File.ReadAllText(path);

                    this.Data = JsonConvert.DeserializeObject<DataItem>(text, new JsonSerializerSettings
                    {
                        DateParseHandling = DateParseHandling.None // 날짜 자동 파싱 비활성화
                    });

                    Trace.WriteLine(text ?? "");
                }

            }


            Trace.WriteLine("UpdateCPRData...");


            this.CPREvalCompletePointerValue = Int32.Parse(Data.Properties.Get("CPREvalLevel") as string);
            this.OnPropertyChanged("CPREvalCompletePointerValue");

            this.CPRDeptLevel = Int32.Parse(Data.Properties.Get("CPRDeptLevel") as string);
            this.CPRDeptSucessCount = Int32.Parse(Data.Properties.Get("CPRDeptSucessCount") as string);
            this.CPRSpeedLevel = Int32.Parse(Data.Properties.Get("CPRSpeedLevel") as string);
            this.CPRSpeedSucessCount = Int32.Parse(Data.Properties.Get("CPRSpeedSucessCount") as string);
            this.CPRRelaxLevel = Int32.Parse(Data.Properties.Get("CPRRelaxLevel") as string);
            this.CPRRelaSucessCount = Int32.Parse(Data.Properties.Get("CPRRelaSucessCount") as string);
            this.CPRPostureLevel = Int32.Parse(Data.Properties.Get("CPRPostureLevel") as string);
            this.CPRPostureSucessCount = Int32.Parse(Data.Properties.Get("CPRPostureSucessCount") as string);




            if (CPResultDataList != null)
            {
                CPResultDataList.Clear();

            }
            else
            {
                CPResultDataList = new ObservableCollection<CPRResultData>();
            }


            // 리스트에 추가 할때마다 뷰가 갱신됨

            CPResultDataList.Add(new CPRResultData { Kind = "깊이", Level = this.CPRDeptLevel });
            CPResultDataList.Add(new CPRResultData { Kind = "속도", Level = this.CPRSpeedLevel });
            CPResultDataList.Add(new CPRResultData { Kind = "이완", Level = this.CPRRelaxLevel });
            CPResultDataList.Add(new CPRResultData { Kind = "자세", Level = this.CPRPostureLevel });

            this.OnPropertyChanged("CPRDeptLevel");
            this.OnPropertyChanged("CPRDeptSucessCount");
            this.OnPropertyChanged("CPRSpeedLevel");
            this.OnPropertyChanged("CPRSpeedSucessCount");
            this.OnPropertyChanged("CPRRelaxLevel");
            this.OnPropertyChanged("CPRRelaSucessCount");
            this.OnPropertyChanged("CPRPostureLevel");
            this.OnPropertyChanged("CPRPostureSucessCount");


            if (CPResultPercentTimelineList != null)
            {
                CPResultPercentTimelineList.Clear();

            }
            else
            {
                CPResultPercentTimelineList = new ObservableCollection<CPRTimelineData>();
            }

            if (IntervalBusrh != null)
            {
                IntervalBusrh.Clear();

            }
            else
            {
                IntervalBusrh = new List<Brush>();
            }

            CPResultIntervalTimelineList.Clear();


            foreach (var item in Data.Items)
            {
                Trace.WriteLine(item.Name ?? "");

                if (item.Name == "CPRDataEvent")
                {
                    var dataKind = item.Properties.Get("DataKind") as string;
                    Trace.WriteLine(dataKind ?? "");

                    if (dataKind == "ChestCompressionEvData")
                    {
                        var index = item.Properties.Get("CPRRunCount") as string;
                        var val = Double.Parse(item.Properties.Get("CPREvResult") as string);


                        CPResultPercentTimelineList.Add(new CPRTimelineData
                        {

                            XValue = index,
                            YValue = val,
                        });
                        Trace.WriteLine($"CPRRunCount = {index} CPREvResult ={val}");


                        if (Boolean.Parse(item.Properties.Get("IsCPRIntervalError") as string))
                        {
                            IntervalBusrh.Add(Colors.Red);
                        }
                        else
                        {
                            IntervalBusrh.Add(Colors.Green);
                        }

                        int intervval = Int32.Parse(item.Properties.Get("CPRInterval") as string);

                        CPResultIntervalTimelineList.Add(new CPRTimelineData
                        {

                            XValue = index,
                            YValue = intervval/1000.0,
                        });


                    }
                }
            }


            try
            {
                var date = DateTime.Parse(Data.Properties.Get("LastTimeestamp") as string);
                date = date.ToLocalTime();
                var longDate = date.ToLongDateString();

                string separator = " - ";

                date = DateTime.Parse(Data.Properties.Get("LastTimeestamp") as string);
                date = date.ToLocalTime();

                this.TimeStamp = longDate + separator + date.ToLongTimeString();
            }
            catch (Exception ex)
            { 
            }



        }
        catch (System.Exception ex)
        {
            Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }
    }

    public void UpdateCompleteData(DeviceService.CRPEvalCompleteData data)
    {
        this.CPREvalCompletePointerValue = data.CPREvalLevel;
        this.OnPropertyChanged("CPREvalCompletePointerValue");

        this.CPRDeptLevel = data.CPRDeptLevel;
        this.CPRDeptSucessCount = data.CPRDeptSucessCount;
        this.CPRSpeedLevel = data.CPRSpeedLevel;
        this.CPRSpeedSucessCount = data.CPRSpeedSucessCount;
        this.CPRRelaxLevel = data.CPRRelaxLevel;
        this.CPRRelaSucessCount = data.CPRRelaSucessCount;
        this.CPRPostureLevel = data.CPRPostureLevel;
        this.CPRPostureSucessCount = data.CPRPostureSucessCount;



        CPResultDataList.Clear();

        CPResultDataList.Add(new CPRResultData { Kind = "깊이", Level = this.CPRDeptLevel });
        CPResultDataList.Add(new CPRResultData { Kind = "속도", Level = this.CPRSpeedLevel });
        CPResultDataList.Add(new CPRResultData { Kind = "이완", Level = this.CPRRelaxLevel });
        CPResultDataList.Add(new CPRResultData { Kind = "자세", Level = this.CPRPostureLevel });

        this.OnPropertyChanged("CPRDeptLevel");
        this.OnPropertyChanged("CPRDeptSucessCount");
        this.OnPropertyChanged("CPRSpeedLevel");
        this.OnPropertyChanged("CPRSpeedSucessCount");
        this.OnPropertyChanged("CPRRelaxLevel");
        this.OnPropertyChanged("CPRRelaSucessCount");
        this.OnPropertyChanged("CPRPostureLevel");
        this.OnPropertyChanged("CPRPostureSucessCount");
    }



    public int ElapsedTimeSecond { get; set; }
    public int ElapsedTimeMiliSecond { get; set; }
    public int ElapsedTimeMinute { get; set; }
    public ObservableCollection<CPRData> CPRDataList { get; set; }
    public ObservableCollection<CPRResultData> CPResultDataList { get; set; }

    public List<Brush> IntervalBusrh { get; set; }
    public ObservableCollection<CPRTimelineData> CPResultIntervalTimelineList { get; set; }
    public ObservableCollection<CPRTimelineData> CPResultPercentTimelineList { get; set; }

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
    public string TimeStamp { get; set; }
}
