/*
 * Backs a per-device CPR training panel: realtime compression events from a Bluetooth device
 * update the live counters, coaching message, per-category error tallies and a short animation
 * pulse, and a completion event stops the clock and hands the result to an embedded result panel.
 * The properties are plain auto-properties bound through the view's own BindingContext, so every
 * change is followed by an explicit OnPropertyChanged call with the property name. A one-second
 * dispatcher timer runs from construction, but it advances the displayed clock only between
 * StartTimer (the first compression) and StopTimer (completion). InitCPREval resets all counters
 * and collections and must run after the collections exist.
 */
using DeviceService;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

public partial class CPRTrainingPersonalPanelComponentView: ContentView
{
    /// <summary>
    /// Gates the always-running tick handler; the clock advances only while this is true.
    /// </summary>
    private bool timerstarted = false;
    /// <summary>
    /// Seconds counted since StartTimer; the tick handler formats it into TimeStamp.
    /// </summary>
    private int timecounter = 0;
    private IDispatcherTimer timer4Registration;
    private IDispatcherTimer? timerTimElpased;
    private int elpasedcoount = 0;
    /// <summary>
    /// Running tallies, one per error category, copied into CPRErrorDataList after each realtime
    /// update and zeroed by InitCPREval.
    /// </summary>
    private int errornormal = 0;
    private int errordepthoverfloweval = 0;
    private int errordepthunderfloweval = 0;
    private int errorrelaxundefloweval = 0;
    private int errorpostureval = 0;
    public IDevice? Device { get; set; }
    public string TimeStamp { get; set; } = "--:--";
    public Color MessageColor { get; set; } = Color.FromArgb("#B9F6CA");
    public string Message { get; set; } = "준비중입니다.";
    public bool IsEvalComplete { get; set; } = true;
               
    public CPRTrainingPersonalPanelComponentView(IDevice device = null)
    {
        InitializeComponent();
        this.Device = device;

        // Both collections must exist before InitCPREval, which clears them and would otherwise
        // throw.
        this.CPRDataList = new ObservableCollection<CPRData>();
        this.CPRErrorDataList = new ObservableCollection<CPRErrorData>();
        this.CPRErrorDataList.Add(new CPRErrorData { ErrorKind = "정상", ErrorCount = 0 });
        this.CPRErrorDataList.Add(new CPRErrorData { ErrorKind = "이완부족", ErrorCount = 0 });
        this.CPRErrorDataList.Add(new CPRErrorData { ErrorKind = "깊이초과", ErrorCount = 0 });
        this.CPRErrorDataList.Add(new CPRErrorData { ErrorKind = "깊이부족", ErrorCount = 0 });
        this.CPRErrorDataList.Add(new CPRErrorData { ErrorKind = "자세이상", ErrorCount = 0 });
        // Five brushes, one for each position of CPRErrorDataList, in the same order as the
        // categories above.
        CustomBrushes = new List<Brush>();
        this.CustomBrushes.Add(new SolidColorBrush(Microsoft.Maui.Graphics.Colors.Green));
        this.CustomBrushes.Add(new SolidColorBrush(Microsoft.Maui.Graphics.Colors.Red));
        this.CustomBrushes.Add(new SolidColorBrush(Microsoft.Maui.Graphics.Colors.OrangeRed));
        this.CustomBrushes.Add(new SolidColorBrush(Microsoft.Maui.Graphics.Colors.Yellow));
        this.CustomBrushes.Add(new SolidColorBrush(Microsoft.Maui.Graphics.Colors.DarkBlue));

        this.InitCPREval();
        // Bindings resolve against this view, so the manual OnPropertyChanged calls below are what
        // refresh them.
        this.Content.BindingContext = this;

        timer4Registration = Application.Current.Dispatcher.CreateTimer();
        timer4Registration.Interval = TimeSpan.FromSeconds(1);
        // The timer runs for the life of the view; with timecounter = 75, TimeStamp becomes "01 :
        // 15" (75 / 60 = 1, 75 % 60 = 15, each padded to two digits by D2).
        timer4Registration.Tick += (sender, e) =>
        {
            if (timerstarted == true)
            {
                Trace.WriteLine($"{DateTime.Now.Second}");
                timecounter++;
                TimeStamp = $"{timecounter / 60,0:D2} : {timecounter % 60,0:D2}";
                this.OnPropertyChanged("TimeStamp");
            }
        };

        timer4Registration.Start();
        // Deferred onto the dispatcher and delayed 500 ms before asking the connected device for
        // its status by its Id; nothing is requested when no device was passed.
        this.Dispatcher.Dispatch(async () =>
        {
            if (this.Device != null)
            {
                await Task.Delay(500);
                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", this.Device.Id.ToString());
            }
        });
    }

    private void StartTimer()
    {
        // Restarting resets the clock to zero rather than resuming.
        timecounter = 0;
        timerstarted = true;
    }
    private void StopTimer()
    {
        timerstarted = false;
    }

    public void InitView()
    {
        Trace.WriteLine($"InitView-----------------");
        this.InitCPREval();
    }
    public string Mode { get; set; }
    public string EvalStatus { get; set; }
    public string Version { get; set; }

    public void UdapteStatus(CPRDeviceStatus data)
    {

    }
    public void UpdateRealtimeData(ChestCompressionEvData data)
    {
        // The run count drives both pointer properties; a count of 1 marks the first compression
        // of a session and starts the clock.
        this.PointerValueCoount = this.PointerValue = data.CPRRunCount;
        this.PointerLevelPercentValue = data.CPREvResult;
        if (this.PointerValue == 1)
        {
            this.StartTimer();
            
        }

        // Resetting to null lets each flagged error append its hint with +=, so several faults in
        // one event show as one message separated by two spaces.
        this.Message = null;
        // Depth too shallow and depth too deep are exclusive here; only the first true flag is
        // counted.
        if (data.IsCPRDeptInsufficent == true)
        {
            errordepthunderfloweval++;
            this.MessageColor = Color.FromArgb("#FFAB40");
            this.Message += "더 깊게 누르세요";
            this.Message += "  ";
        }
        else if (data.IsCPRDeptOverflow == true)
        {
            errordepthoverfloweval++;
            this.MessageColor = Color.FromArgb("#FFAB40");
            this.Message += "살짝 누르세요";
            this.Message += "  ";
        }

        if (data.IsCPRPosturError == true)
        {
            errorpostureval++;
            this.MessageColor = Color.FromArgb("#FFAB40");
            this.Message += "자세를  바르게 하세요";
            this.Message += "  ";
        }

        if (data.IsCPRRelaxInsufficent == true)
        {
            errorrelaxundefloweval++;
            this.MessageColor = Color.FromArgb("#FFAB40");
            this.Message += "손을 더 떼세요";
            this.Message += "  ";
        }

        // The interval hint sets the color and text only; no tally tracks it.
        if (data.IsCPRIntervalError == true)
        {
            this.MessageColor = Color.FromArgb("#FFAB40");
            this.Message += "빠르게 누르세요";
        }

        // Only when all five flags are false is the event counted as normal; this replaces any
        // text and restores the green color.
        if (data.IsCPRIntervalError == false
            && data.IsCPRRelaxInsufficent == false
            && data.IsCPRPosturError == false
            && data.IsCPRDeptInsufficent == false
            && data.IsCPRDeptOverflow == false
            )
        {
            errornormal++;
            this.MessageColor = Color.FromArgb("#B9F6CA");
            this.Message = "정상입니다.";
        }

        this.OnPropertyChanged("MessageColor");
        this.OnPropertyChanged("Message");
        // Replacing items by index raises a collection Replace for each slot, which refreshes the
        // bound view; the slot order must match InitCPREval.
        this.CPRErrorDataList[0] = new CPRErrorData { ErrorKind = "정상", ErrorCount = errornormal };
        this.CPRErrorDataList[1] = new CPRErrorData { ErrorKind = "이완부족", ErrorCount = errorrelaxundefloweval };
        this.CPRErrorDataList[2] = new CPRErrorData { ErrorKind = "깊이초과", ErrorCount = errordepthoverfloweval };
        this.CPRErrorDataList[3] = new CPRErrorData { ErrorKind = "깊이부족", ErrorCount = errordepthunderfloweval };
        this.CPRErrorDataList[4] = new CPRErrorData { ErrorKind = "자세이상", ErrorCount = errorpostureval};
        // The brush list is rebuilt with the same five colors so positions stay aligned with the
        // five categories.
        CustomBrushes.Clear();
        this.CustomBrushes.Add(new SolidColorBrush(Microsoft.Maui.Graphics.Colors.Green));
        this.CustomBrushes.Add(new SolidColorBrush(Microsoft.Maui.Graphics.Colors.Red));
        this.CustomBrushes.Add(new SolidColorBrush(Microsoft.Maui.Graphics.Colors.OrangeRed));
        this.CustomBrushes.Add(new SolidColorBrush(Microsoft.Maui.Graphics.Colors.Yellow));
        this.CustomBrushes.Add(new SolidColorBrush(Microsoft.Maui.Graphics.Colors.DarkBlue));
        this.OnPropertyChanged("PointerValue");
        this.OnPropertyChanged("PointerValueCoount");
        this.OnPropertyChanged("PointerLevelPercentValue");
        Trace.WriteLine($"PointerValue = {PointerValue}");
        // Plays the animation for about 500 ms per event; the reset runs on a background task and
        // is dispatched back because the control must be changed on the UI thread.
        cprAnmation.IsAnimationPlaying = true;
        Task.Run(async () =>
        {
            await Task.Delay(500);
            this.Dispatcher.Dispatch(()=>
            {
                cprAnmation.IsAnimationPlaying = false;
            });
        }).ConfigureAwait(false);
    }

    public void UpdateCompleteData(CRPEvalCompleteData data)
    {
        // Stops the clock, shows the completed state and forwards the summary data to the embedded
        // result panel.
        this.StopTimer();
        this.IsEvalComplete = true;
        this.OnPropertyChanged("IsEvalComplete");
        resultPanelView.UpdateCompleteData(data);
    }

    public int ElapsedTimeSecond { get; set; }
    public int ElapsedTimeMiliSecond { get; set; }
    public int ElapsedTimeMinute { get; set; }

    public ObservableCollection<CPRData> CPRDataList { get; set; }
    public ObservableCollection<CPRErrorData> CPRErrorDataList { get; set; }
    public List<Brush>? CustomBrushes { get; set; }
    public int PointerValueCoount  { get; set; }
    public int PointerValue { get; set; }
    public int PointerLevelPercentValue { get; set; }

    /// <summary>
    /// Called from the constructor and from InitView to start a fresh session: zeroes the tallies,
    /// rebuilds the five categories with zero counts, clears the completed flag, pointers and
    /// brushes, and refills CPRDataList.
    /// </summary>
    private void InitCPREval()
    {
        errornormal = 0;
        errordepthoverfloweval = 0;
        errordepthunderfloweval = 0;
        errorrelaxundefloweval = 0;
        errorpostureval = 0;
        this.CPRErrorDataList.Clear();
        this.CPRErrorDataList.Add(new CPRErrorData { ErrorKind = "정상", ErrorCount = 0 });
        this.CPRErrorDataList.Add(new CPRErrorData { ErrorKind = "이완부족", ErrorCount = 0 });
        this.CPRErrorDataList.Add(new CPRErrorData { ErrorKind = "깊이초과", ErrorCount = 0 });
        this.CPRErrorDataList.Add(new CPRErrorData { ErrorKind = "깊이부족", ErrorCount = 0 });
        this.CPRErrorDataList.Add(new CPRErrorData { ErrorKind = "자세이상", ErrorCount = 0 });
        this.IsEvalComplete = false;
        this.OnPropertyChanged("IsEvalComplete");

        // PointerValueCoount is zeroed here alongside PointerValue.
        PointerValue = PointerValueCoount = 0;
        this.OnPropertyChanged("PointerValue");
        PointerLevelPercentValue = 0;
        this.OnPropertyChanged("PointerLevelPercentValue");

        // CustomBrushes is nullable, so it is created if absent before being cleared.
        if(this.CustomBrushes == null)
        {
            this.CustomBrushes = new List<Brush>();
        }
        this.CustomBrushes.Clear();
        this.OnPropertyChanged("CustomBrushes");


        this.CPRDataList.Clear();
        // Thirty placeholder entries named "0" through "29", each with zero height.
        for (int i = 0; i < 30; i++)
        {
            this.CPRDataList.Add(new CPRData { Name = $"{i}", Height = 0 });
        }
    }

    /// <summary>
    /// Its setters raise no notifications; callers change Name or Height and then call Update to
    /// notify bindings of both.
    /// </summary>
    public class CPRData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Update()
        {
            this.OnPropertyChanged("Height");
            this.OnPropertyChanged("Name");
        }

        public string Name { get; set; }
        public double Height { get; set; }

    }
    /// <summary>
    /// As with CPRData, changing a property does not notify by itself; Update raises change events
    /// for both ErrorKind and ErrorCount.
    /// </summary>
    public class CPRErrorData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public void Update()
        {
            this.OnPropertyChanged("ErrorKind");
            this.OnPropertyChanged("ErrorCount");
        }
        public string ErrorKind { get; set; }
        public double ErrorCount { get; set; }
    }

    private void cprEvalModeKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
    }
}
