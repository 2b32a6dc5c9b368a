/*
 * Drives a CPR training panel that shows live compression and ventilation feedback from a
 * Bluetooth or serial device. Each constructor resets the state through InitCPREval, binds the
 * XAML content to this object and queries the device status after a short delay. Outside code then
 * pushes events into it: UpdateModeChange for phase changes, the UpdateRealtimeData overloads and
 * UpdateRealtimeItemData for live samples, and CompleteCPRData or UpdateCompleteData for final
 * results, which go to resultPanelView. The error counters, CPRErrorDataList, timecounter and the
 * gauge settings are shared by all these methods. The properties are plain auto-properties, so the
 * UI only updates when an explicit OnPropertyChanged call follows a change.
 */
using DeviceService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.BLE.Abstractions.Contracts;
using Syncfusion.Maui.Charts;

namespace TalmeRix.GALTEVIA.GALTEVIAComponents.SpecificComponents;

public partial class CPRTrainingPanelComponentSimpleView : ContentView
{
	/// <summary>
	/// One bar in CPRDataList. Its auto-properties raise nothing when set, so a caller that changes
	/// them in place must call Update to announce both values.
	/// </summary>
	public class CPRData : INotifyPropertyChanged
	{
		public string Name { get; set; }
		public double Height { get; set; }
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
		public void Update()
		{
			OnPropertyChanged("Height");
			OnPropertyChanged("Name");
		}
    }

	/// <summary>
	/// One row of the error chart. The rows sit at fixed indices: 0 normal, 1 insufficient
	/// relaxation, 2 depth exceeded, 3 depth insufficient, 4 posture abnormal, 5 insufficient
	/// speed. The update paths replace a whole row by index, and ObservableCollection reports that
	/// replacement, so Update is not needed on those paths.
	/// </summary>
	public class CPRErrorData : INotifyPropertyChanged
	{
		public string ErrorKind { get; set; }
		public double ErrorCount { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
		public void Update()
		{
			OnPropertyChanged("ErrorKind");
			OnPropertyChanged("ErrorCount");
		}
    }
	// 타이머 관련 stuff
	bool timerstarted = false;
	/// <summary>
	/// The one-second tick raises this by one while timerstarted is true. UpdateRealtimeItemData
	/// adds device timer deltas to it and UpdateTimer reads it as hundredths. StartTimer sets it
	/// back to zero.
	/// </summary>
	int timecounter = 0;
	/// <summary>
	/// The tick only advances the clock while timerstarted is true, so StartTimer and StopTimer
	/// pause the count without stopping the dispatcher timer itself.
	/// </summary>
	IDispatcherTimer timer4Registration;
	/// <summary>
	/// Holds the last raw TimerElasped value from the device, so the next sample can add only the
	/// difference. It starts at 0.
	/// </summary>
	int timetag = 0;
	IDispatcherTimer timerTimElpased;
	int elpasedcoount = 0; 
	/// <summary>
	/// Per-category counts that feed CPRErrorDataList. They are zeroed together with the rows
	/// whenever the list is rebuilt.
	/// </summary>
	int errornormal, errordepthoverfloweval, errordepthunderfloweval, errorrelaxundefloweval, errorpostureval,errorinterval;


	/// <summary>
	/// Stores the device and creates the timer if none exists; the timer is not started here. On
	/// the UI dispatcher it waits 500 ms, sends the Training control command, waits another 500 ms
	/// and then asks for the status, both by device id. Nothing is sent when Device is null.
	/// </summary>
	public void Start(IDevice device)
	{
		Device = device;
        if (timer4Registration == null)
        {
            timer4Registration = Application.Current.Dispatcher.CreateTimer();
            timer4Registration.Interval = TimeSpan.FromSeconds(1);
            timer4Registration.Tick += (sender, e) =>
            {
                if (timerstarted)
                {
                    Trace.WriteLine($"{DateTime.Now.Second}");
                    timecounter++;
                    // Example: timecounter 75 gives "01 : 15". The alignment of 0 adds no padding,
                    // so minutes past 99 gain a third digit.
                    TimeStamp = $"{timecounter / 60,0:D2} : {timecounter % 60,0:D2}";
                    OnPropertyChanged("TimeStamp");
                }
            };
        }
        this.Dispatcher.Dispatch(async () =>
        {
            if (Device != null)
            {
                await Task.Delay(500);
                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training", Device.Id.ToString());
                await Task.Delay(500);
                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", Device.Id.ToString());
            }
        });
    }

	public IDevice Device { get; set; }
    public MAUIBTSerialDevice BTSDevice { get; set; }

    /// <summary>
    /// Shown until the first counted tick replaces it.
    /// </summary>
    public string TimeStamp { get; set; } = "--:--";
    public Color MessageColor { get; set; } = Color.FromArgb("#B9F6CA");
    /// <summary>
    /// The default text reads "preparing" in Korean until a compression event replaces it.
    /// </summary>
    public string Message { get; set; } = "준비중입니다.";
    /// <summary>
    /// These defaults match the compression layout: inverted, orange-red band, marks at 500–600,
    /// PointerValueMin 700 with PointerValueMax 0. The CC code paths look for PointerValueMin being
    /// 700 to tell that this layout is already in place.
    /// </summary>
    public bool IsInverted { get; set; } = true;
    public Color BandColor { get; set; } = Colors.OrangeRed;
    public int MarkValueMax { get; set; } = 600;
    public int MarkValueMin { get; set; } = 500;
    public int PointerValueMin {  get; set; } = 700;

    /// <summary>
    /// Starts true, but InitCPREval sets it false during construction. The completion methods set
    /// it true again.
    /// </summary>
    public bool IsEvalComplete { get; set; } = true;
    /// <summary>
    /// Both lists must exist before InitCPREval runs, because it clears and refills them. The five
    /// rows and five brushes added here are replaced by six rows and an emptied brush list right
    /// afterwards.
    /// </summary>
    public CPRTrainingPanelComponentSimpleView(IDevice device = null)
    {
        InitializeComponent();
        Device = device;
        CPRDataList = new ObservableCollection<CPRData>();
        CPRErrorDataList = new ObservableCollection<CPRErrorData>();
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "정상", ErrorCount = 0});
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "이완부족", ErrorCount = 0});
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이초과", ErrorCount = 0});
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이부족", ErrorCount = 0});
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "자세이상", ErrorCount = 0});

        CustomBrushes = new List<Brush>()
        {
			new SolidColorBrush(Colors.Green),
			new SolidColorBrush(Colors.Red),
			new SolidColorBrush(Colors.OrangeRed),
			new SolidColorBrush(Colors.Yellow),
            new SolidColorBrush(Colors.DarkBlue)
        };
        InitCPREval();
        // The binding context is set on Content, so the XAML bindings inside it resolve against
        // this object's properties.
        this.Content.BindingContext = this;

		if (Device != null)
		{
			// This overload creates the timer but does not call Start on it, unlike the serial
			// overload.
			timer4Registration = Application.Current.Dispatcher.CreateTimer();
			timer4Registration.Interval = TimeSpan.FromSeconds(1);
			timer4Registration.Tick += (sender, e) =>
			{
				if (timerstarted)
				{
					Trace.WriteLine($"{DateTime.Now.Second}");
					timecounter++;
					TimeStamp =  $"{timecounter / 60,0:D2} : {timecounter % 60,0:D2}";
					OnPropertyChanged("TimeStamp");
				}
			};
		}
        // The status query goes through BluetoothDeviceServiceManager by device id, after a 500 ms
        // wait on the UI dispatcher.
        this.Dispatcher.Dispatch(async () =>
        {
            if (Device != null)
            {
                await Task.Delay(500);
                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", Device.Id.ToString());
            }
        });
    }
    /// <summary>
    /// Does the same setup for a serial device. It addresses the device by DeviceName through
    /// MAUISerialServiceManager and starts the one-second timer at once.
    /// </summary>
    public CPRTrainingPanelComponentSimpleView(MAUIBTSerialDevice device = null)
    {
        InitializeComponent();
        BTSDevice = device;
        CPRDataList = new ObservableCollection<CPRData>();
        CPRErrorDataList = new ObservableCollection<CPRErrorData>();
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "정상", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "이완부족", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이초과", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이부족", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "자세이상", ErrorCount = 0 });

        CustomBrushes = new List<Brush>()
        {
            new SolidColorBrush(Colors.Green),
            new SolidColorBrush(Colors.Red),
            new SolidColorBrush(Colors.OrangeRed),
            new SolidColorBrush(Colors.Yellow),
            new SolidColorBrush(Colors.DarkBlue)
        };
        InitCPREval();
        this.Content.BindingContext = this;

        if (BTSDevice != null)
        {
            timer4Registration = Application.Current.Dispatcher.CreateTimer();
            timer4Registration.Interval = TimeSpan.FromSeconds(1);
            timer4Registration.Tick += (sender, e) =>
            {
                if (timerstarted)
                {
                    Trace.WriteLine($"{DateTime.Now.Second}");
                    timecounter++;
                    TimeStamp = $"{timecounter / 60,0:D2} : {timecounter % 60,0:D2}";
                    OnPropertyChanged("TimeStamp");
                }
            };
            // Ticks run from construction onward but only count once StartTimer sets timerstarted.
            timer4Registration.Start();
        }
        this.Dispatcher.Dispatch(async () =>
        {
            if (BTSDevice != null)
            {
                await Task.Delay(500);
                await MAUISerialServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", BTSDevice.DeviceName);
            }
        });
    }

	/// <summary>
	/// Treats timercnt as hundredths of a second. Example: 12345 gives tc2 = 123 and the text "02 :
	/// 03 : 45". It writes straight to the timestampText label, not to TimeStamp.
	/// </summary>
	public void UpdateTimer(int timercnt)
	{
		int tc2 = timercnt / 100;
		timestampText.Text =  $"{tc2 / 60,0:D2} : {tc2 % 60,0:D2} : {timercnt % 100,0:D2}";
    }
    /// <summary>
    /// Restarts the count from zero and enables counting on the next tick.
    /// </summary>
    private void StartTimer()
    {
        timecounter = 0;
        timerstarted = true;
    }
    /// <summary>
    /// Leaves timecounter unchanged, so the last shown time stays on screen.
    /// </summary>
    private void StopTimer()
    {
        timerstarted = false;
    }

    /// <summary>
    /// Public reset between sessions. It runs the same InitCPREval used by the constructors.
    /// </summary>
    public void InitView()
    {
        Trace.WriteLine("InitView-----------------");
        InitCPREval();
    }

    public string Mode { get; set; }
    public string EvalStatus { get; set; }
    public string Version { get; set; }
    /// <summary>
    /// Compares the text form of data.Version against two codes and maps each to a model label. Any
    /// other code leaves Version as it was. Modes 0 and 1 both zero timecounter, and other modes
    /// change nothing. None of these assignments raise change notifications.
    /// </summary>
    public void UdapteStatus(CPRDeviceStatus data)
    {
        switch (data.Version.ToString())
        {
            case "32":
                Version = "P400";
                break;
            case "17":
                Version = "L330";
                break;
        }
        switch (data.Mode)
        {
            case 0:
                timecounter = 0;
                break;
            case 1:
                timecounter = 0;
                break;
        }
    }

    /// <summary>
    /// Stops the clock, sets IsEvalComplete and notifies it so its bindings update, then hands the
    /// parsed result to resultPanelView.
    /// </summary>
    public void CompleteCPRData(CPRDataParaser data)
	{
        StopTimer();

        IsEvalComplete = true;
        OnPropertyChanged("IsEvalComplete");
        resultPanelView.UpdateCompleteData(data);
    }

    /// <summary>
    /// Dispatches on the phase name. Unknown kinds are ignored. cycle and runcount become
    /// CycleValue and PointerValue, and the gauge level drops to 0 in every case except Cancel.
    /// </summary>
    public void UpdateModeChange(string kind, int cycle, int runcount)
	{
        switch (kind)
		{
			case "Cancel":
                StopTimer();
				break;
			case "Start":
                // Starts the clock from zero but keeps the current error counts.
                StartTimer();
                cprAnmation.Source = "runcprsm.gif";
                CycleValue = cycle;
                PointerValue = runcount; this.PointerValueCoount = PointerValue;
                this.PointerLevelPercentValue = 0;
                OnPropertyChanged("PointerLevelPercentValue");
                OnPropertyChanged("CycleValue");
                OnPropertyChanged("PointerValue");
                break;
			// Rebuilds all six rows at zero. The realtime paths write to index 5, so the sixth row
			// must exist. This case shows the breathing animation.
			case "ARReady":
                errornormal = 0;
                errordepthoverfloweval = 0;
                errordepthunderfloweval = 0;
                errorrelaxundefloweval = 0;
                errorpostureval = 0;
                errorinterval = 0;
                CPRErrorDataList.Clear();
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "정상", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "이완부족", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이초과", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이부족", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "자세이상", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "속도부족", ErrorCount = 0 });
                cprAnmation.Source = "runresm.gif";
                CycleValue = cycle;
                PointerValue = runcount; this.PointerValueCoount = PointerValue;
                this.PointerLevelPercentValue = 0;
                OnPropertyChanged("PointerLevelPercentValue");
                OnPropertyChanged("CycleValue");
                OnPropertyChanged("PointerValue");
                break;
			// Same reset as ARReady, but with the compression animation.
			case "CCReady":
                errornormal = 0;
                errordepthoverfloweval = 0;
                errordepthunderfloweval = 0;
                errorrelaxundefloweval = 0;
                errorpostureval = 0;
                errorinterval = 0;
                CPRErrorDataList.Clear();
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "정상", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "이완부족", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이초과", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이부족", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "자세이상", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "속도부족", ErrorCount = 0 });
                cprAnmation.Source = "runcprsm.gif";
                CycleValue = cycle;
                PointerValue = runcount; this.PointerValueCoount = PointerValue;
                this.PointerLevelPercentValue = 0;
                OnPropertyChanged("PointerLevelPercentValue");
                OnPropertyChanged("CycleValue");
                OnPropertyChanged("PointerValue");
                break;
			// Within a cycle, CC and AR only refresh the cycle and count and reset the gauge
			// level.
			case "CC":    
                CycleValue = cycle ;
                PointerValue = runcount; this.PointerValueCoount = PointerValue; 
                this.PointerLevelPercentValue = 0; 
                OnPropertyChanged("PointerLevelPercentValue");
                OnPropertyChanged("CycleValue"); 
                OnPropertyChanged("PointerValue");
                break;
			case "AR":    
                CycleValue = cycle ;
                PointerValue = runcount; this.PointerValueCoount = PointerValue; 
                this.PointerLevelPercentValue = 0; 
                OnPropertyChanged("PointerLevelPercentValue");
                OnPropertyChanged("CycleValue"); 
                OnPropertyChanged("PointerValue");
                break;
			// Stops the clock and then zeroes every counter and row, so the next session starts
			// from empty charts. The compression animation is restored.
			case "Complete":
                CycleValue = cycle;
                PointerValue = runcount; this.PointerValueCoount = PointerValue;
                this.PointerLevelPercentValue = 0;
                OnPropertyChanged("PointerLevelPercentValue");
                OnPropertyChanged("CycleValue");
                OnPropertyChanged("PointerValue");
                StopTimer();

                errornormal = 0;
                errordepthoverfloweval = 0;
                errordepthunderfloweval = 0;
                errorrelaxundefloweval = 0;
                errorpostureval = 0;
                errorinterval = 0;
                CPRErrorDataList.Clear();
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "정상", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "이완부족", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이초과", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이부족", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "자세이상", ErrorCount = 0 });
                CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "속도부족", ErrorCount = 0 });

                cprAnmation.Source = "runcprsm.gif";
                break;
        }
	}
    /// <summary>
    /// The CC path casts obj to CRPEvalCCEventData, switches the gauge back to the compression
    /// layout if needed and sorts the compression into error categories. The AR path only updates
    /// the counters and the gauge layout.
    /// </summary>
    public void UpdateRealtimeData(string kind, int cycle, int runcount, object obj)
    {
        switch (kind)
		{
            case "CC":
                CRPEvalCCEventData data = obj as CRPEvalCCEventData;
                CycleValue = cycle;
                PointerValue = runcount; PointerValueCoount = PointerValue;
                if (PointerValueMin != 700)
				{
                    IsInverted = true;
                    BandColor = Colors.OrangeRed;
                    PointerValueMax = 0; PointerValueMin = 700;
                    MarkValueMax = 600; MarkValueMin = 500;
                    OnPropertyChanged("IsInverted");
                    OnPropertyChanged("BandColor");
                    OnPropertyChanged("MarkValueMax");
                    OnPropertyChanged("MarkValueMin");
                    OnPropertyChanged("PointerValueMax");
                    OnPropertyChanged("PointerValueMin");
                }
                OnPropertyChanged("CycleValue");
                OnPropertyChanged("PointerValue");
                OnPropertyChanged("PointerValueCoount");

                // depthflag marks any error in this compression, not only depth errors. One
                // compression can raise several counters, and normal is counted only when none
                // fired. Example: depth 450, relaxation 120, good posture, interval 30 adds one to
                // depth insufficient and one to relaxation, and nothing to normal.
                int depthflag = 0;
				if (data.IsCompressPostureStatus == false)
				{
                    errorpostureval++;
                    depthflag =1;
				}
                var depthlevel = CPRDataParaser.GetCompressionDepthLevel(data.CompressDept);
                // The 500 and 600 limits match MarkValueMin and MarkValueMax, the marked band on
                // the gauge.
                if (data.CompressDept < 500)
                {
                    errordepthunderfloweval ++;
                    depthflag = 1;
                }
                if (data.CompressDept > 600)
                {
                    errordepthoverfloweval++;
                    depthflag = 1;
                }
                if(data.RelaxationHeight > 100)
				{
                    errorrelaxundefloweval++;
                    depthflag = 1;
                }
                if(data.CompressInterval > 50)
				{
                    errorinterval++;
                    depthflag = 1;
                }
               
                if(depthflag == 0)
				{
                    errornormal++;
				}
                // Replacing rows by index needs six rows, which InitCPREval and the Ready and
                // Complete cases guarantee.
                CPRErrorDataList[0] = new CPRErrorData() { ErrorKind = "정상", ErrorCount = errornormal };
                CPRErrorDataList[1] = new CPRErrorData() { ErrorKind = "이완부족", ErrorCount = errorrelaxundefloweval };
                CPRErrorDataList[2] = new CPRErrorData() { ErrorKind = "깊이초과", ErrorCount = errordepthoverfloweval };
                CPRErrorDataList[3] = new CPRErrorData() { ErrorKind = "깊이부족", ErrorCount = errordepthunderfloweval };
                CPRErrorDataList[4] = new CPRErrorData() { ErrorKind = "자세이상", ErrorCount = errorpostureval };
                CPRErrorDataList[5] = new CPRErrorData() { ErrorKind = "속도부족", ErrorCount = errorinterval };
                // The brush order pairs by index with the rows: green normal, red relaxation,
                // orange-red too deep, yellow too shallow, dark blue posture, black speed.
                // CustomBrushes is a plain List, so these changes raise no change events.
                CustomBrushes.Clear();
                CustomBrushes.Add(new SolidColorBrush(Colors.Green));
                CustomBrushes.Add(new SolidColorBrush(Colors.Red));
                CustomBrushes.Add(new SolidColorBrush(Colors.OrangeRed));
                CustomBrushes.Add(new SolidColorBrush(Colors.Yellow));
                CustomBrushes.Add(new SolidColorBrush(Colors.DarkBlue));
                CustomBrushes.Add(new SolidColorBrush(Colors.Black));
                break;
            // The ventilation layout is not inverted, uses a green band and a pointer range of 0
            // to 1000. No error sorting happens on this path.
            case "AR":
                CycleValue = cycle;
                PointerValue = runcount; PointerValueCoount = PointerValue;
                if (PointerValueMax != 1000)
                {
                    IsInverted = false;
                    BandColor = Colors.Green;
                    PointerValueMax = 1000; PointerValueMin = 0;
                    MarkValueMax = 600;MarkValueMin = 500;
                    OnPropertyChanged("IsInverted");
                    OnPropertyChanged("BandColor");
                    OnPropertyChanged("MarkValueMax");
                    OnPropertyChanged("MarkValueMin");
                    OnPropertyChanged("PointerValueMax");
                    OnPropertyChanged("PointerValueMin");
                }
                OnPropertyChanged("CycleValue");
                OnPropertyChanged("PointerValue");
                OnPropertyChanged("PointerValueCoount");
                break;
        }

    }
    /// <summary>
    /// Handles a streaming sample. The gauge level comes from Depth in CCState and from
    /// BreathingCapacity in ARState. Other states skip the gauge but still advance the clock.
    /// </summary>
    public void UpdateRealtimeItemData(CPRRunState state, CPRRealTimeData data)
    {
        if (state == CPRRunState.CCState)
        {
            if (PointerValueMin != 700)
            {
                IsInverted = true;
                BandColor = Colors.OrangeRed;
                PointerValueMax = 0; PointerValueMin = 700;
                MarkValueMax = 600; MarkValueMin = 500;
                OnPropertyChanged("IsInverted");
                OnPropertyChanged("BandColor");
                OnPropertyChanged("MarkValueMax");
                OnPropertyChanged("MarkValueMin");
                OnPropertyChanged("PointerValueMax");
                OnPropertyChanged("PointerValueMin");
            }
            PointerLevelPercentValue = data.Depth;
            OnPropertyChanged("PointerLevelPercentValue");
        }
        else if (state == CPRRunState.ARState)
        {
            if (PointerValueMax != 1000)
            {
                IsInverted = false;
                BandColor = Colors.Green;
                PointerValueMax = 1000; PointerValueMin = 0;
                MarkValueMax = 600; MarkValueMin = 500;
                OnPropertyChanged("IsInverted");
                OnPropertyChanged("BandColor");
                OnPropertyChanged("MarkValueMax");
                OnPropertyChanged("MarkValueMin");
                OnPropertyChanged("PointerValueMax");
                OnPropertyChanged("PointerValueMin");
            }
            PointerLevelPercentValue = data.BreathingCapacity;
            OnPropertyChanged("PointerLevelPercentValue");
        }
        // The device timer wraps. When the new value is smaller, the added amount is 255 -
        // (timetag - new): timetag 250 and new 5 adds 10. Otherwise the plain difference is added,
        // so 40 to 55 adds 15. Because timetag starts at 0, the first sample adds its whole value.
        this.timecounter += (data.TimerElasped < this.timetag) ? (255 - (this.timetag - data.TimerElasped)) : (data.TimerElasped - this.timetag);
		timetag = data.TimerElasped;
        // The one-second tick also raises timecounter while timerstarted is set, so both paths
        // write to the same count.
        UpdateTimer(this.timecounter);
    }
    /// <summary>
    /// Handles one finished compression: the count, the gauge level, the spoken-style feedback
    /// message and the error counters.
    /// </summary>
    public void UpdateRealtimeData(ChestCompressionEvData data)
    {
        PointerValue = data.CPRRunCount;
        PointerValueCoount = PointerValue;
        PointerLevelPercentValue = data.CPREvResult;
        // The first compression of a run starts the clock from zero.
        if(PointerValue == 1)
        {
            StartTimer();
        }
        // Message is cleared to null and then built by concatenation; in C#, null plus a string
        // gives that string. Too shallow and too deep exclude each other through else-if, while
        // the other warnings can stack. Example: a posture error plus an interval error gives the
        // posture text, two spaces, then the speed text.
        Message = null;
        if (data.IsCPRDeptInsufficent == true)
        {
            errordepthunderfloweval++;
            // Amber marks a warning. The last warning to fire sets the final color.
            this.MessageColor = Microsoft.Maui.Graphics.Color.FromArgb("#FFAB40");
            Message += "더 깊게 누르세요";
            Message += "  ";
        }
        else if (data.IsCPRDeptOverflow == true)
        {
            errordepthoverfloweval++;
            this.MessageColor = Microsoft.Maui.Graphics.Color.FromArgb("#FFAB40");
            Message += "살짝 누르세요";
            Message += "  ";
        }
        if (data.IsCPRPosturError == true)
        {
            errorpostureval++;
            this.MessageColor = Microsoft.Maui.Graphics.Color.FromArgb("#FFAB40");
            Message += "자세를  바르게 하세요";
            Message += "  ";
        }
        if (data.IsCPRRelaxInsufficent == true)
        {
            errorrelaxundefloweval++;
            this.MessageColor = Microsoft.Maui.Graphics.Color.FromArgb("#FFAB40");
            Message += "손을 더 떼세요";
            Message += "  ";
        }
        // The speed message comes last, so it has no trailing spaces.
        if (data.IsCPRIntervalError == true)
        {
            errorinterval++;
            this.MessageColor = Microsoft.Maui.Graphics.Color.FromArgb("#FFAB40");
            Message += "빠르게 누르세요";
        }
        // Only when all five flags are false is the compression counted as normal. The message
        // then becomes "정상입니다." on the pale green background.
        if (data.IsCPRDeptInsufficent == false
            && data.IsCPRDeptOverflow == false
            && data.IsCPRRelaxInsufficent == false
            && data.IsCPRPosturError == false
            && data.IsCPRIntervalError == false)
        {
            errornormal++;
            this.MessageColor = Microsoft.Maui.Graphics.Color.FromArgb("#B9F6CA");
            Message = "정상입니다.";
        }
        OnPropertyChanged("MessageColor");
        OnPropertyChanged("Message");
        // Rebuilds the same six rows as the CC path of the other UpdateRealtimeData overload,
        // again relying on index 5 existing.
        CPRErrorDataList[0] = new CPRErrorData() { ErrorKind = "정상", ErrorCount = errornormal };
        CPRErrorDataList[1] = new CPRErrorData() { ErrorKind = "이완부족", ErrorCount = errorrelaxundefloweval };
        CPRErrorDataList[2] = new CPRErrorData() { ErrorKind = "깊이초과", ErrorCount = errordepthoverfloweval };
        CPRErrorDataList[3] = new CPRErrorData() { ErrorKind = "깊이부족", ErrorCount = errordepthunderfloweval };
        CPRErrorDataList[4] = new CPRErrorData() { ErrorKind = "자세이상", ErrorCount = errorpostureval };
        CPRErrorDataList[5] = new CPRErrorData() { ErrorKind = "속도부족", ErrorCount = errorinterval };
        CustomBrushes.Clear();
        CustomBrushes.Add(new SolidColorBrush(Colors.Green));
        CustomBrushes.Add(new SolidColorBrush(Colors.Red));
        CustomBrushes.Add(new SolidColorBrush(Colors.OrangeRed));
        CustomBrushes.Add(new SolidColorBrush(Colors.Yellow));
        CustomBrushes.Add(new SolidColorBrush(Colors.DarkBlue));
        CustomBrushes.Add(new SolidColorBrush(Colors.Black));

        OnPropertyChanged("PointerValue");
        OnPropertyChanged("PointerValueCoount");
        OnPropertyChanged("PointerLevelPercentValue");
        Trace.WriteLine($"PointerValue = {PointerValue}");
        // Plays the animation as a 500 ms pulse. The wait runs off the UI thread, and the stop is
        // dispatched back because view properties must be changed on the UI thread.
        cprAnmation.IsAnimationPlaying = true;
        Task.Run(async () =>
        {
            await Task.Delay(500);
            this.Dispatcher.Dispatch(() =>
            {
                cprAnmation.IsAnimationPlaying = false;
            });
        }).ConfigureAwait(false);

	}


	// 최종 결과
	public void UpdateCompleteData(CRPEvalCompleteData data)
	{
		// Same completion steps as CompleteCPRData, for a CRPEvalCompleteData result.
		StopTimer();

		IsEvalComplete = true;
		OnPropertyChanged("IsEvalComplete");
        resultPanelView.UpdateCompleteData(data);
	}
	// 시간
    public int ElapsedTimeSecond { get; set; }
    public int ElapsedTimeMiliSecond { get; set; }
    public int ElapsedTimeMinute { get; set; }
    // 압박 깊이 및 점수
    public ObservableCollection<CPRData> CPRDataList { get; set; }
    /// <summary>
    /// Chart rows at fixed indices, rebuilt with six entries by every reset path.
    /// </summary>
    public ObservableCollection<CPRErrorData> CPRErrorDataList { get; set; }
    /// <summary>
    /// Brushes paired by index with CPRErrorDataList rows. They are empty after InitCPREval until
    /// the first compression event refills them.
    /// </summary>
    public List<Brush> CustomBrushes { get; set; }
	/// <summary>
	/// Works with PointerValueMin to set the gauge range: 0 in the inverted compression layout with
	/// Min 700, and 1000 in the ventilation layout.
	/// </summary>
	public int PointerValueMax { get; set; } 
	/// <summary>
	/// A copy of PointerValue, always set right after it.
	/// </summary>
	public int PointerValueCoount { get; set; }
	public int PointerValue { get; set; } 
	public int CycleValue { get; set; }
    /// <summary>
    /// The live reading, either compression depth or breathing capacity. The mode changes reset it
    /// to 0.
    /// </summary>
    public int PointerLevelPercentValue { get; set; }

    /// <summary>
    /// Puts the view back into its pre-session state: compression gauge layout, zeroed counters,
    /// six zero rows, cleared level and brushes, and thirty empty bars.
    /// </summary>
    private void InitCPREval()
    {
        // At construction the defaults already hold the compression layout, so this block only
        // runs when switching back from the ventilation layout.
        if (PointerValueMin != 700)
        {
            IsInverted = true;
            BandColor = Colors.OrangeRed;
            PointerValueMax = 0; PointerValueMin = 700;
            MarkValueMax = 600; MarkValueMin = 500;
            OnPropertyChanged("IsInverted");
            OnPropertyChanged("BandColor");
            OnPropertyChanged("MarkValueMax");
            OnPropertyChanged("MarkValueMin");
            OnPropertyChanged("PointerValueMax");
            OnPropertyChanged("PointerValueMin");
        }
        errornormal = 0;
        errordepthoverfloweval = 0;
        errordepthunderfloweval = 0;
        errorrelaxundefloweval = 0;
        errorinterval = 0;
        errorpostureval = 0;
        CPRErrorDataList.Clear();
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "정상", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "이완부족", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이초과", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "깊이부족", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "자세이상", ErrorCount = 0 });
        CPRErrorDataList.Add(new CPRErrorData() { ErrorKind = "속도부족", ErrorCount = 0 });
        IsEvalComplete = false;
        OnPropertyChanged("IsEvalComplete");
        this.PointerValue = this.PointerValueCoount = 0;
        OnPropertyChanged("PointerValue");


        PointerLevelPercentValue = 0;
        OnPropertyChanged("PointerLevelPercentValue");
        // The null check lets this run even if CustomBrushes has not been assigned yet.
        if (CustomBrushes == null)
        {
            CustomBrushes = new List<Brush>();
        }
        CustomBrushes.Clear();
        OnPropertyChanged("CustomBrushes");
        CPRDataList.Clear();

        // Fills thirty placeholder bars named "0" to "29", each with height 0.
        for (int i = 0; i < 30; i++)
        {
            CPRDataList.Add(new CPRData() { Name = $"{i}", Height = 0 });
        }
    }

    private void cprEvalModeKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {

    }
}
