/*
 * Keeps the bindable state of a CPR training panel and updates it from device callbacks. That
 * state covers a gauge, a cycle and count display, a running clock and a six-category error chart.
 * Each constructor binds the view to itself, may set up a one-second dispatcher timer and queues a
 * status inquiry to either a serial or a Bluetooth device. Mode callbacks reset the tallies and
 * swap the animation. Realtime callbacks switch the gauge between a compression layout and a
 * ventilation layout and score each compression. Completion callbacks stop the clock and hand the
 * data to the result panel. The private error counters, timecounter and timerstarted are shared
 * between the timer tick and all of these callbacks.
 */
using CommunityToolkit.Maui.Converters;
using DeviceService;
using DravaRen.Helpers;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Plugin.BLE.Abstractions.Contracts;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Charts;
using Syncfusion.Maui.Gauges;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

#nullable disable
namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CPRTrainingPanelComponentView : ContentView
{
  /// <summary>
  /// Gates the timer tick. While false, ticks still arrive but return at once, so StopTimer freezes
  /// the clock without stopping or disposing the timer.
  /// </summary>
  private bool timerstarted;
  /// <summary>
  /// Counter shared by two sources: the tick handler adds one per second, and
  /// UpdateRealtimeItemData adds device timer deltas. StartTimer, UdapteStatus and InitCPREval
  /// reset it to zero.
  /// </summary>
  private int timecounter;
  /// <summary>
  /// These six tallies map one-to-one to the entries of CPRErrorDataList. They are always zeroed
  /// together with a rebuild of that list, and errornormal counts the compressions that hit no
  /// error branch.
  /// </summary>
  private int errornormal;
  private int errordepthoverfloweval;
  private int errordepthunderfloweval;
  private int errorrelaxundefloweval;
  private int errorpostureval;
  private int errorinterval;
  public int ElapsedTimeSecond { get; set; }

  public int ElapsedTimeMiliSecond { get; set; }

  public int ElapsedTimeMinute { get; set; }

  /// <summary>
  /// Holds thirty zero-height placeholder items that InitCPREval fills. Nothing else in this class
  /// writes to it.
  /// </summary>
  public ObservableCollection<CPRTrainingPanelComponentView.CPRData> CPRDataList { get; set; }

  /// <summary>
  /// Always rebuilt with six entries in the same category order, so a category's position in the
  /// list is fixed. The realtime handlers rely on this when they overwrite items 0 to 5 by index.
  /// </summary>
  public ObservableCollection<CPRTrainingPanelComponentView.CPRErrorData> CPRErrorDataList
  {
    get;
    set;
  }

  /// <summary>
  /// Chart palette. The constructors add five brushes, both realtime scoring paths rebuild it with
  /// a sixth black brush, and InitCPREval leaves it empty.
  /// </summary>
  public List<Brush> CustomBrushes { get; set; }

  public int PointerValueMax { get; set; }

  /// <summary>
  /// Always assigned the same run count as PointerValue, so two bindings can show it separately.
  /// </summary>
  public int PointerValueCoount { get; set; }

  public int PointerValue { get; set; }

  public int CycleValue { get; set; }

  /// <summary>
  /// Needle value for the gauge. It is the depth divided by 10 in the compression layout, the
  /// breathing capacity in the ventilation layout, and 0 after any reset.
  /// </summary>
  public int PointerLevelPercentValue { get; set; }

  public DeviceService.MAUIBTSerialDevice BTSDevice { get; set; }

  /// <summary>
  /// Text written by the tick handler as "mm : ss". It keeps this placeholder until the first tick
  /// that runs while timerstarted is true.
  /// </summary>
  public string TimeStamp { get; set; } = "--:--";

  public Color MessageColor { get; set; } = Color.FromArgb("#B9F6CA");

  public string Message { get; set; } = "준비중입니다.";

  /// <summary>
  /// Together with BandColor, the mark values and the pointer range, this selects the gauge layout.
  /// The compression layout is inverted with OrangeRed, Min 70, Max 0 and marks 50–60; the
  /// ventilation layout is not inverted, with Green, Min 0, Max 1000 and marks 500–600.
  /// </summary>
  public bool IsInverted { get; set; } = true;

  public Color BandColor { get; set; } = Colors.OrangeRed;

  /// <summary>
  /// These start at the ventilation marks while PointerValueMin starts at the compression value of
  /// 70. InitCPREval only checks PointerValueMin, so on the first call it skips the layout block
  /// and these 600/500 marks stay in place.
  /// </summary>
  public int MarkValueMax { get; set; } = 600;

  public int MarkValueMin { get; set; } = 500;

  public int PointerValueMin { get; set; } = 70;

  /// <summary>
  /// Attaches a Bluetooth device, makes sure a timer exists, and queues a fixed sequence of three
  /// commands. The timer is not started in this method, so its tick only fires once something else
  /// calls Start on it.
  /// </summary>
  public void Start(IDevice device)
  {
    this.Device = device;
    // Creating the timer only when none exists stops repeated calls from adding a second timer
    // with a second tick handler.
    if (this.timer4Registration == null)
    {
      this.timer4Registration = Application.Current.Dispatcher.CreateTimer();
      this.timer4Registration.Interval = TimeSpan.FromSeconds(1.0);
      this.timer4Registration.Tick += (sender, e) =>
      {
        if (!this.timerstarted)
          return;
        Trace.WriteLine($"{DateTime.Now.Second}");
        ++this.timecounter;
        // Example: a timecounter of 125 gives "02 : 05". Minutes are not wrapped, so 6000 seconds
        // gives "100 : 00".
        this.TimeStamp = $"{this.timecounter / 60:D2} : {this.timecounter % 60:D2}";
        this.OnPropertyChanged("TimeStamp");
      };
    }
    // Runs on the dispatcher and awaits each request in turn. The order is a dummy command, then
    // the Training control command, then the Status inquiry, all keyed by the device Id string. If
    // Device is null, none of them is sent.
    this.Dispatcher.Dispatch(async () =>
    {
      if (this.Device == null)
        return;
      await Task.Delay(1500);
      await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
      await Task.Delay(500);
      await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training", this.Device.Id.ToString());
      await Task.Delay(500);
      await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", this.Device.Id.ToString());
    });
  }

  public IDevice Device { get; set; }

  private IDispatcherTimer timer4Registration { get; set; }

  /// <summary>
  /// Serial-device constructor. It is the only constructor that calls InitCPREval synchronously and
  /// also starts the timer.
  /// </summary>
  public CPRTrainingPanelComponentView(MAUIBTSerialDevice device)
  {
    this.InitializeComponent();
    this.BTSDevice = device;
    this.CPRDataList = new ObservableCollection<CPRTrainingPanelComponentView.CPRData>();
    this.CPRErrorDataList = new ObservableCollection<CPRTrainingPanelComponentView.CPRErrorData>();
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "정상",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "이완부족",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "깊이초과",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "깊이부족",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "자세이상",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "속도부족",
      ErrorCount = 0.0
    });
    this.CustomBrushes = new List<Brush>();
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Green));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Red));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.OrangeRed));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Yellow));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.DarkBlue));
    // InitCPREval runs here before the binding context is set, so its property-change
    // notifications fire before any bindings exist. The bindings then read the already-reset
    // values.
    this.InitCPREval();
    // XAML bindings resolve against this view's own properties. They are plain auto-properties, so
    // every change must be followed by an OnPropertyChanged call with the matching name.
    this.Content.BindingContext = this;
    // The timer is created and started only when a serial device is supplied. Ticks are still
    // ignored until StartTimer sets timerstarted.
    if (this.BTSDevice != null)
    {
      this.timer4Registration = Application.Current.Dispatcher.CreateTimer();
      this.timer4Registration.Interval = TimeSpan.FromSeconds(1.0);
      this.timer4Registration.Tick += (sender, e) =>
      {
        if (!this.timerstarted)
          return;
        Trace.WriteLine($"{DateTime.Now.Second}");
        ++this.timecounter;
        this.TimeStamp = $"{this.timecounter / 60:D2} : {this.timecounter % 60:D2}";
        this.OnPropertyChanged("TimeStamp");
      };
      this.timer4Registration.Start();
    }
    this.Dispatcher.Dispatch(async () =>
    {
      if (this.BTSDevice == null)
        return;
      await Task.Delay(500);
      // Uses the serial manager and the device name, whereas the Bluetooth paths use
      // BluetoothDeviceServiceManager and the device Id.
      await MAUISerialServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", this.BTSDevice.DeviceName);
    });
  }

  /// <summary>
  /// Bluetooth-device constructor. It creates the timer without starting it, and it defers
  /// InitCPREval until after the status inquiry inside the dispatched lambda.
  /// </summary>
  public CPRTrainingPanelComponentView(IDevice device)
  {
    this.InitializeComponent();
    this.Device = device;
    this.CPRDataList = new ObservableCollection<CPRTrainingPanelComponentView.CPRData>();
    this.CPRErrorDataList = new ObservableCollection<CPRTrainingPanelComponentView.CPRErrorData>();
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "정상",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "이완부족",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "깊이초과",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "깊이부족",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "자세이상",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "속도부족",
      ErrorCount = 0.0
    });
    this.CustomBrushes = new List<Brush>();
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Green));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Red));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.OrangeRed));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Yellow));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.DarkBlue));
    this.Content.BindingContext = this;
    if (this.Device != null)
    {
      this.timer4Registration = Application.Current.Dispatcher.CreateTimer();
      this.timer4Registration.Interval = TimeSpan.FromSeconds(1.0);
      this.timer4Registration.Tick += (sender, e) =>
      {
        if (!this.timerstarted)
          return;
        Trace.WriteLine($"{DateTime.Now.Second}");
        ++this.timecounter;
        this.TimeStamp = $"{this.timecounter / 60:D2} : {this.timecounter % 60:D2}";
        this.OnPropertyChanged("TimeStamp");
      };
    }
    this.Dispatcher.Dispatch(async () =>
    {
      if (this.Device == null)
        return;
      await Task.Delay(500);
      await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", this.Device.Id.ToString());
      // Runs only after the 500 ms delay and the awaited inquiry. Any mode or realtime update
      // applied in that window is wiped by this reset, and with a null device the reset never
      // runs.
      this.InitCPREval();
    });
  }

  /// <summary>
  /// In this constructor Device is still null when it is checked. The timer branch and the
  /// dispatched inquiry are therefore both skipped, InitCPREval is never reached, and the panel
  /// shows the initial property values.
  /// </summary>
  public CPRTrainingPanelComponentView()
  {
    this.InitializeComponent();
    this.CPRDataList = new ObservableCollection<CPRTrainingPanelComponentView.CPRData>();
    this.CPRErrorDataList = new ObservableCollection<CPRTrainingPanelComponentView.CPRErrorData>();
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "정상",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "이완부족",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "깊이초과",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "깊이부족",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "자세이상",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "속도부족",
      ErrorCount = 0.0
    });
    this.CustomBrushes = new List<Brush>();
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Green));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Red));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.OrangeRed));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Yellow));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.DarkBlue));
    this.Content.BindingContext = this;
    if (this.Device != null)
    {
      this.timer4Registration = Application.Current.Dispatcher.CreateTimer();
      this.timer4Registration.Interval = TimeSpan.FromSeconds(1.0);
      this.timer4Registration.Tick += (sender, e) =>
      {
        if (!this.timerstarted)
          return;
        Trace.WriteLine($"{DateTime.Now.Second}");
        ++this.timecounter;
        this.TimeStamp = $"{this.timecounter / 60:D2} : {this.timecounter % 60:D2}";
        this.OnPropertyChanged("TimeStamp");
      };
    }
    this.Dispatcher.Dispatch(async () =>
    {
      if (this.Device == null)
        return;
      await Task.Delay(500);
      await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", this.Device.Id.ToString());
      this.InitCPREval();
    });
  }

  /// <summary>
  /// Treats timercnt as hundredths of a second. Example: 12345 gives 123 seconds, shown as "02 : 03
  /// : 45". The label is written directly instead of through TimeStamp, and any exception is
  /// swallowed, which leaves the previous text.
  /// </summary>
  public void UpdateTimer(int timercnt)
  {
    try
    {
      int num = timercnt / 100;
      this.timestampText.Text = $"{num / 60:D2} : {num % 60:D2} : {timercnt % 100:D2}";
    }
    catch (Exception ex)
    {
    }
  }

  /// <summary>
  /// The counter is reset before the gate opens, so every start counts from zero even if the clock
  /// was already running.
  /// </summary>
  private void StartTimer()
  {
    this.timecounter = 0;
    this.timerstarted = true;
  }

  private void StopTimer() => this.timerstarted = false;

  /// <summary>
  /// Queues the full reset on the dispatcher instead of running it inline, so it runs after the
  /// caller returns.
  /// </summary>
  public void InitView()
  {
    Trace.WriteLine("InitView-----------------");
    this.Dispatcher.Dispatch(async () => this.InitCPREval());
  }

  public string Mode { get; set; }

  public string EvalStatus { get; set; }

  public string Version { get; set; }

  /// <summary>
  /// Compares the string form of data.Version against two codes. Any other code leaves Version
  /// unchanged. Modes 0 and 1 reset the counter and other modes do not. No property-change
  /// notification is raised here.
  /// </summary>
  public void UdapteStatus(CPRDeviceStatus data)
  {
    switch (data.Version.ToString())
    {
      case "32":
        this.Version = "P400";
        this.timecounter = 0;
        break;
      case "17":
        this.Version = "L330";
        this.timecounter = 0;
        break;
    }
    switch (data.Mode)
    {
      case 0:
        this.timecounter = 0;
        break;
      case 1:
        this.timecounter = 0;
        break;
    }
  }

  /// <summary>
  /// Does the same as UpdateCompleteData but takes the parser type. It stops the clock, raises
  /// IsEvalComplete and forwards the data to the result panel.
  /// </summary>
  public void CompleteCPRData(CPRDataParaser data)
  {
    this.StopTimer();
    this.IsEvalComplete = true;
    this.OnPropertyChanged("IsEvalComplete");
    this.resultPanelView.UpdateCompleteData(data);
  }

  /// <summary>
  /// The device reported the end of the evaluation: stops the clock and shows the result panel.
  /// </summary>
  public void ShowResults(CPRDeviceStatus data = null)
  {
    this.StopTimer();
    this.IsEvalComplete = true;
    this.OnPropertyChanged("IsEvalComplete");
  }

  private string _mode { get; set; }

  /// <summary>
  /// The _mode guard makes a repeated kind a no-op. With "CC","CC" the second call is ignored, but
  /// with "CC","AR","CC" all three run. Unrecognised kinds are still stored, so they also break the
  /// repeat chain.
  /// </summary>
  public void UpdateModeChange(string kind, int cycle, int runcount)
  {
    if (this._mode == kind)
      return;
    this._mode = kind;
    switch (kind)
    {
      // Cancel only freezes the clock. The tallies, chart, gauge and animation stay as they are.
      case "Cancel":
        this.StopTimer();
        break;
      case "Start":
        this.StartTimer();
        // The animation is restarted by stopping it, swapping the source and playing it again.
        // PointerValueCoount is assigned in this branch, but no change is raised for it.
        this.cprAnmation.IsAnimationPlaying = false;
        this.cprAnmation.Source = "runcprsm.gif";
        this.cprAnmation.IsAnimationPlaying = true;
        this.CycleValue = cycle;
        this.PointerValueCoount = this.PointerValue = runcount;
        this.PointerLevelPercentValue = 0;
        this.OnPropertyChanged("PointerLevelPercentValue");
        this.OnPropertyChanged("CycleValue");
        this.OnPropertyChanged("PointerValue");
        break;
      // Zeroes the tallies and rebuilds all six chart entries so later index writes stay valid.
      // Unlike CCReady, it switches to the "runresm.gif" animation.
      case "ARReady":
        this.errornormal = 0;
        this.errordepthoverfloweval = 0;
        this.errordepthunderfloweval = 0;
        this.errorrelaxundefloweval = 0;
        this.errorpostureval = 0;
        this.errorinterval = 0;
        this.CPRErrorDataList.Clear();
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "정상",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "이완부족",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "깊이초과",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "깊이부족",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "자세이상",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "속도부족",
          ErrorCount = 0.0
        });
        this.cprAnmation.IsAnimationPlaying = false;
        this.cprAnmation.Source = "runresm.gif";
        this.cprAnmation.IsAnimationPlaying = true;
        this.CycleValue = cycle;
        this.PointerValueCoount = this.PointerValue = runcount;
        this.PointerLevelPercentValue = 0;
        this.OnPropertyChanged("PointerLevelPercentValue");
        this.OnPropertyChanged("CycleValue");
        this.OnPropertyChanged("PointerValue");
        break;
      case "CCReady":
        this.errornormal = 0;
        this.errordepthoverfloweval = 0;
        this.errordepthunderfloweval = 0;
        this.errorrelaxundefloweval = 0;
        this.errorpostureval = 0;
        this.errorinterval = 0;
        this.CPRErrorDataList.Clear();
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "정상",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "이완부족",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "깊이초과",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "깊이부족",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "자세이상",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "속도부족",
          ErrorCount = 0.0
        });
        this.cprAnmation.IsAnimationPlaying = false;
        this.cprAnmation.Source = "runcprsm.gif";
        this.cprAnmation.IsAnimationPlaying = true;
        this.CycleValue = cycle;
        this.PointerValueCoount = this.PointerValue = runcount;
        this.PointerLevelPercentValue = 0;
        this.OnPropertyChanged("PointerLevelPercentValue");
        this.OnPropertyChanged("CycleValue");
        this.OnPropertyChanged("PointerValue");
        break;
      // CC and AR only refresh the cycle and count and zero the needle. The error tallies carry
      // over.
      case "CC":
        this.CycleValue = cycle;
        this.PointerValueCoount = this.PointerValue = runcount;
        this.PointerLevelPercentValue = 0;
        this.OnPropertyChanged("PointerLevelPercentValue");
        this.OnPropertyChanged("CycleValue");
        this.OnPropertyChanged("PointerValue");
        break;
      case "AR":
        this.CycleValue = cycle;
        this.PointerValueCoount = this.PointerValue = runcount;
        this.PointerLevelPercentValue = 0;
        this.OnPropertyChanged("PointerLevelPercentValue");
        this.OnPropertyChanged("CycleValue");
        this.OnPropertyChanged("PointerValue");
        break;
      // Complete stops the clock and clears the tallies. It leaves the compression animation
      // loaded but not playing.
      case "Complete":
        this.CycleValue = cycle;
        this.PointerValueCoount = this.PointerValue = runcount;
        this.PointerLevelPercentValue = 0;
        this.OnPropertyChanged("PointerLevelPercentValue");
        this.OnPropertyChanged("CycleValue");
        this.OnPropertyChanged("PointerValue");
        this.StopTimer();
        this.errornormal = 0;
        this.errordepthoverfloweval = 0;
        this.errordepthunderfloweval = 0;
        this.errorrelaxundefloweval = 0;
        this.errorpostureval = 0;
        this.errorinterval = 0;
        this.CPRErrorDataList.Clear();
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "정상",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "이완부족",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "깊이초과",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "깊이부족",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "자세이상",
          ErrorCount = 0.0
        });
        this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "속도부족",
          ErrorCount = 0.0
        });
        this.cprAnmation.IsAnimationPlaying = false;
        this.cprAnmation.Source = "runcprsm.gif";
        break;
    }
  }

  /// <summary>
  /// Switches on a string kind. The CC and AR kinds update the count and set the gauge layout,
  /// while CCR scores one compression from the event data passed in obj.
  /// </summary>
  public void UpdateRealtimeData(string kind, int cycle, int runcount, object obj)
  {
    switch (kind)
    {
      case "CC":
        this.CycleValue = cycle;
        this.PointerValue = runcount;
        this.PointerValueCoount = runcount;
        // The compression layout is applied only when coming from another layout; checking Min !=
        // 70 detects the ventilation layout, whose Min is 0. This avoids raising six notifications
        // on every compression.
        if (this.PointerValueMin != 70)
        {
          this.IsInverted = true;
          this.BandColor = Colors.OrangeRed;
          this.PointerValueMax = 0;
          this.PointerValueMin = 70;
          this.MarkValueMax = 60;
          this.MarkValueMin = 50;
          this.OnPropertyChanged("IsInverted");
          this.OnPropertyChanged("BandColor");
          this.OnPropertyChanged("MarkValueMax");
          this.OnPropertyChanged("MarkValueMin");
          this.OnPropertyChanged("PointerValueMax");
          this.OnPropertyChanged("PointerValueMin");
        }
        this.OnPropertyChanged("CycleValue");
        this.OnPropertyChanged("PointerValue");
        this.OnPropertyChanged("PointerValueCoount");
        break;
      case "CCR":
        // Uses a safe cast, so an obj of another type gives null. The first property read below
        // would then throw.
        CRPEvalCCEventData crpEvalCcEventData = obj as CRPEvalCCEventData;
        // The chart restarts every 30 counts. A runcount of 0, 30 or 60 clears all tallies before
        // the current compression is scored, so compression 30 becomes the first of the new block.
        if (runcount % 30 == 0)
        {
          this.errornormal = 0;
          this.errordepthoverfloweval = 0;
          this.errordepthunderfloweval = 0;
          this.errorrelaxundefloweval = 0;
          this.errorpostureval = 0;
          this.errorinterval = 0;
          this.CPRErrorDataList.Clear();
          this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
          {
            ErrorKind = "정상",
            ErrorCount = 0.0
          });
          this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
          {
            ErrorKind = "이완부족",
            ErrorCount = 0.0
          });
          this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
          {
            ErrorKind = "깊이초과",
            ErrorCount = 0.0
          });
          this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
          {
            ErrorKind = "깊이부족",
            ErrorCount = 0.0
          });
          this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
          {
            ErrorKind = "자세이상",
            ErrorCount = 0.0
          });
          this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
          {
            ErrorKind = "속도부족",
            ErrorCount = 0.0
          });
        }
        // Each check adds to its own tally, so one compression can count in several categories. It
        // counts as normal only if no check fired.
        bool flag = false;
        if (!crpEvalCcEventData.IsCompressPostureStatus)
        {
          ++this.errorpostureval;
          flag = true;
        }
        // The return value of this call is not used, so it has no effect on the scoring below.
        CPRDataParaser.GetCompressionDepthLevel(crpEvalCcEventData.CompressDept);
        // The accepted depth is 500–600 inclusive. Example: 480 counts as too shallow, 620 as too
        // deep, and both 500 and 600 pass.
        if (crpEvalCcEventData.CompressDept < 500)
        {
          ++this.errordepthunderfloweval;
          flag = true;
        }
        if (crpEvalCcEventData.CompressDept > 600)
        {
          ++this.errordepthoverfloweval;
          flag = true;
        }
        if (crpEvalCcEventData.RelaxationHeight > 100)
        {
          ++this.errorrelaxundefloweval;
          flag = true;
        }
        // The interval must lie within 50–60 inclusive. Example: 49 or 61 increments
        // errorinterval, while 55 passes.
        if (crpEvalCcEventData.CompressInterval > 60 || crpEvalCcEventData.CompressInterval < 50)
        {
          ++this.errorinterval;
          flag = true;
        }
        if (!flag)
          ++this.errornormal;
        // Each item is replaced rather than having its ErrorCount changed. CPRErrorData setters do
        // not notify, whereas a replace in the ObservableCollection raises a collection change the
        // chart can see.
        this.CPRErrorDataList[0] = new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "정상",
          ErrorCount = this.errornormal
        };
        this.CPRErrorDataList[1] = new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "이완부족",
          ErrorCount = this.errorrelaxundefloweval
        };
        this.CPRErrorDataList[2] = new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "깊이초과",
          ErrorCount = this.errordepthoverfloweval
        };
        this.CPRErrorDataList[3] = new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "깊이부족",
          ErrorCount = this.errordepthunderfloweval
        };
        this.CPRErrorDataList[4] = new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "자세이상",
          ErrorCount = this.errorpostureval
        };
        this.CPRErrorDataList[5] = new CPRTrainingPanelComponentView.CPRErrorData()
        {
          ErrorKind = "속도부족",
          ErrorCount = this.errorinterval
        };
        // Rebuilds the palette with six brushes, one per category. No change is raised for
        // CustomBrushes here.
        this.CustomBrushes.Clear();
        this.CustomBrushes.Add(new SolidColorBrush(Colors.Green));
        this.CustomBrushes.Add(new SolidColorBrush(Colors.Red));
        this.CustomBrushes.Add(new SolidColorBrush(Colors.OrangeRed));
        this.CustomBrushes.Add(new SolidColorBrush(Colors.Yellow));
        this.CustomBrushes.Add(new SolidColorBrush(Colors.DarkBlue));
        this.CustomBrushes.Add(new SolidColorBrush(Colors.Black));
        break;
      case "AR":
        this.CycleValue = cycle;
        this.PointerValue = runcount;
        this.PointerValueCoount = runcount;
        // Switches to the ventilation layout once. The check on Max != 1000 detects the
        // compression layout, whose Max is 0.
        if (this.PointerValueMax != 1000)
        {
          this.IsInverted = false;
          this.BandColor = Colors.Green;
          this.PointerValueMax = 1000;
          this.PointerValueMin = 0;
          this.MarkValueMax = 600;
          this.MarkValueMin = 500;
          this.OnPropertyChanged("IsInverted");
          this.OnPropertyChanged("BandColor");
          this.OnPropertyChanged("MarkValueMax");
          this.OnPropertyChanged("MarkValueMin");
          this.OnPropertyChanged("PointerValueMax");
          this.OnPropertyChanged("PointerValueMin");
        }
        this.OnPropertyChanged("CycleValue");
        this.OnPropertyChanged("PointerValue");
        this.OnPropertyChanged("PointerValueCoount");
        break;
    }
  }

  /// <summary>
  /// Picks the gauge layout and needle value from the run state. Any state other than CC or AR
  /// leaves the gauge as it is but still advances the clock below.
  /// </summary>
  public void UpdateRealtimeItemData(CPRRunState state, CPRRealTimeData data)
  {
    if (state != CPRRunState.CCState)
    {
      if (state == CPRRunState.ARState)
      {
        if (this.PointerValueMax != 1000)
        {
          this.IsInverted = false;
          this.BandColor = Colors.Green;
          this.PointerValueMax = 1000;
          this.PointerValueMin = 0;
          this.MarkValueMax = 600;
          this.MarkValueMin = 500;
          this.OnPropertyChanged("IsInverted");
          this.OnPropertyChanged("BandColor");
          this.OnPropertyChanged("MarkValueMax");
          this.OnPropertyChanged("MarkValueMin");
          this.OnPropertyChanged("PointerValueMax");
          this.OnPropertyChanged("PointerValueMin");
        }
        this.PointerLevelPercentValue = data.BreathingCapacity;
        this.OnPropertyChanged("PointerLevelPercentValue");
      }
    }
    else
    {
      if (this.PointerValueMin != 70)
      {
        this.IsInverted = true;
        this.BandColor = Colors.OrangeRed;
        this.PointerValueMax = 0;
        this.PointerValueMin = 70;
        this.MarkValueMax = 60;
        this.MarkValueMin = 50;
        this.OnPropertyChanged("IsInverted");
        this.OnPropertyChanged("BandColor");
        this.OnPropertyChanged("MarkValueMax");
        this.OnPropertyChanged("MarkValueMin");
        this.OnPropertyChanged("PointerValueMax");
        this.OnPropertyChanged("PointerValueMin");
      }
      // Uses integer division. Example: a depth of 553 gives 55, which falls inside the 50–60
      // marks.
      this.PointerLevelPercentValue = data.Depth / 10;
      this.OnPropertyChanged("PointerLevelPercentValue");
    }
    // Adds the device timer delta since the previous sample and handles rollover using 255.
    // Example: timetag 250 then TimerElasped 5 adds 255 − 245 = 10. On the first sample timetag is
    // 0, so the whole TimerElasped value is added.
    this.timecounter += data.TimerElasped < this.timetag ? byte.MaxValue - (this.timetag - data.TimerElasped) : data.TimerElasped - this.timetag;
    this.timetag = data.TimerElasped;
    // UpdateTimer reads this running total as hundredths of a second.
    this.UpdateTimer(this.timecounter);
  }

  private int timetag { get; set; }

  /// <summary>
  /// Handles one compression event. It updates the count and needle, builds the feedback message
  /// and colour, adds to the tallies, rewrites the chart and briefly plays the animation.
  /// </summary>
  public void UpdateRealtimeData(ChestCompressionEvData data)
  {
    this.PointerValueCoount = this.PointerValue = data.CPRRunCount;
    this.PointerLevelPercentValue = data.CPREvResult;
    // The first compression of a run restarts the clock from zero.
    if (this.PointerValue == 1)
      this.StartTimer();
    // Starting from null works because += on a null string appends to an empty one. Example: too
    // shallow plus a posture error gives the two phrases, each followed by two spaces.
    this.Message = null;
    // The too-shallow and too-deep cases exclude each other through else-if. If both flags are
    // set, only the too-shallow case is counted.
    if (data.IsCPRDeptInsufficent)
    {
      ++this.errordepthunderfloweval;
      this.MessageColor = Color.FromArgb("#FFAB40");
      this.Message += "더 깊게 누르세요";
      this.Message += "  ";
    }
    else if (data.IsCPRDeptOverflow)
    {
      ++this.errordepthoverfloweval;
      this.MessageColor = Color.FromArgb("#FFAB40");
      this.Message += "살짝 누르세요";
      this.Message += "  ";
    }
    if (data.IsCPRPosturError)
    {
      ++this.errorpostureval;
      this.MessageColor = Color.FromArgb("#FFAB40");
      this.Message += "자세를  바르게 하세요";
      this.Message += "  ";
    }
    if (data.IsCPRRelaxInsufficent)
    {
      ++this.errorrelaxundefloweval;
      this.MessageColor = Color.FromArgb("#FFAB40");
      this.Message += "손을 더 떼세요";
      this.Message += "  ";
    }
    if (data.IsCPRIntervalError)
    {
      ++this.errorinterval;
      this.MessageColor = Color.FromArgb("#FFAB40");
      this.Message += "빠르게 누르세요";
    }
    // Only when all five flags are false does this branch add to errornormal. It then replaces the
    // message with the normal text and sets the colour back to green.
    if (!data.IsCPRIntervalError && !data.IsCPRRelaxInsufficent && !data.IsCPRPosturError && !data.IsCPRDeptInsufficent && !data.IsCPRDeptOverflow)
    {
      ++this.errornormal;
      this.MessageColor = Color.FromArgb("#B9F6CA");
      this.Message = "정상입니다.";
    }
    this.OnPropertyChanged("MessageColor");
    this.OnPropertyChanged("Message");
    // Indexes 0–5 require the list to hold six entries. InitCPREval, ARReady, CCReady, Complete
    // and the 30-count reset each build all six, and so do the constructors.
    this.CPRErrorDataList[0] = new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "정상",
      ErrorCount = this.errornormal
    };
    this.CPRErrorDataList[1] = new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "이완부족",
      ErrorCount = this.errorrelaxundefloweval
    };
    this.CPRErrorDataList[2] = new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "깊이초과",
      ErrorCount = this.errordepthoverfloweval
    };
    this.CPRErrorDataList[3] = new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "깊이부족",
      ErrorCount = this.errordepthunderfloweval
    };
    this.CPRErrorDataList[4] = new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "자세이상",
      ErrorCount = this.errorpostureval
    };
    this.CPRErrorDataList[5] = new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "속도부족",
      ErrorCount = this.errorinterval
    };
    this.CustomBrushes.Clear();
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Green));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Red));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.OrangeRed));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Yellow));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.DarkBlue));
    this.CustomBrushes.Add(new SolidColorBrush(Colors.Black));
    this.OnPropertyChanged("PointerValue");
    this.OnPropertyChanged("PointerValueCoount");
    this.OnPropertyChanged("PointerLevelPercentValue");
    Trace.WriteLine($"PointerValue = {this.PointerValue}");
    // Plays the animation for about 500 ms per compression. The delay runs off the UI thread and
    // the stop is dispatched back. With rapid events, an earlier delay can stop the animation
    // started by a later event.
    this.cprAnmation.IsAnimationPlaying = true;
    Task.Run((Func<Task>) (async () =>
    {
      await Task.Delay(500);
      this.Dispatcher.Dispatch(() => this.cprAnmation.IsAnimationPlaying = false);
    })).ConfigureAwait(false);
  }

  /// <summary>
  /// Ends the evaluation. It stops the clock, sets IsEvalComplete and passes the completion data to
  /// the result panel.
  /// </summary>
  public void UpdateCompleteData(CRPEvalCompleteData data)
  {
    this.StopTimer();
    this.IsEvalComplete = true;
    this.OnPropertyChanged("IsEvalComplete");
    this.resultPanelView.UpdateCompleteData(data);
  }

  /// <summary>
  /// Resets the panel to the start of an evaluation. It applies the compression layout, sets the
  /// cycle to 1, zeroes the count and needle, rebuilds six zeroed chart entries, empties the
  /// palette, refills thirty zero bars and clears the counter.
  /// </summary>
  private void InitCPREval()
  {
    if (this.PointerValueMin != 70)
    {
      this.IsInverted = true;
      this.BandColor = Colors.OrangeRed;
      this.PointerValueMax = 0;
      this.PointerValueMin = 70;
      this.MarkValueMax = 60;
      this.MarkValueMin = 50;
      this.OnPropertyChanged("IsInverted");
      this.OnPropertyChanged("BandColor");
      this.OnPropertyChanged("MarkValueMax");
      this.OnPropertyChanged("MarkValueMin");
      this.OnPropertyChanged("PointerValueMax");
      this.OnPropertyChanged("PointerValueMin");
    }
    this.cprAnmation.IsAnimationPlaying = false;
    this.cprAnmation.Source = "runcprsm.gif";
    this.CycleValue = 1;
    // PointerValue is set to 1 here and then set back to 0 further down, so after the reset the
    // count reads 0 while CycleValue stays 1.
    this.PointerValueCoount = this.PointerValue = 1;
    this.PointerLevelPercentValue = 0;
    this.OnPropertyChanged("PointerLevelPercentValue");
    this.OnPropertyChanged("CycleValue");
    this.OnPropertyChanged("PointerValue");
    this.errornormal = 0;
    this.errordepthoverfloweval = 0;
    this.errordepthunderfloweval = 0;
    this.errorrelaxundefloweval = 0;
    this.errorinterval = 0;
    this.errorpostureval = 0;
    this.CPRErrorDataList.Clear();
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "정상",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "이완부족",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "깊이초과",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "깊이부족",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "자세이상",
      ErrorCount = 0.0
    });
    this.CPRErrorDataList.Add(new CPRTrainingPanelComponentView.CPRErrorData()
    {
      ErrorKind = "속도부족",
      ErrorCount = 0.0
    });
    this.IsEvalComplete = false;
    this.OnPropertyChanged("IsEvalComplete");
    this.PointerValue = this.PointerValueCoount = 0;
    this.OnPropertyChanged("PointerValue");
    this.PointerLevelPercentValue = 0;
    this.OnPropertyChanged("PointerLevelPercentValue");
    // Leaves the palette empty and notifies the change. The chart has no custom brushes until the
    // next scored compression rebuilds them.
    if (this.CustomBrushes == null)
      this.CustomBrushes = new List<Brush>();
    this.CustomBrushes.Clear();
    this.OnPropertyChanged("CustomBrushes");
    this.CPRDataList.Clear();
    // Adds thirty items named "0" to "29", each with a height of 0.
    for (int index = 0; index < 30; ++index)
      this.CPRDataList.Add(new CPRTrainingPanelComponentView.CPRData()
      {
        Name = $"{index}",
        Height = 0.0
      });
    // Only the counter is cleared and timerstarted is left as it was, so a running clock keeps
    // ticking from zero.
    this.timecounter = 0;
  }

  /// <summary>
  /// Starts true and is set back to false only by InitCPREval.
  /// </summary>
  public bool IsEvalComplete { get; set; } = true;

  /// <summary>
  /// Bar item for CPRDataList. Its setters do not raise notifications, so a change is seen only
  /// after Update is called, which signals both Height and Name.
  /// </summary>
  public class CPRData : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The handler is copied to a local before the null test, so an unsubscribe between the test
    /// and the call cannot cause a null invoke.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, new PropertyChangedEventArgs(propertyName));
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
  /// Chart entry holding one category name and its count. Like CPRData, its setters do not notify,
  /// so this class replaces whole items instead of calling Update.
  /// </summary>
  public class CPRErrorData : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Raises change notifications for both properties after direct assignments.
    /// </summary>
    public void Update()
    {
      this.OnPropertyChanged("ErrorKind");
      this.OnPropertyChanged("ErrorCount");
    }

    public string ErrorKind { get; set; }

    public double ErrorCount { get; set; }
  }
}
