/*
 * A page that reports CPR evaluation state through bindable properties: colours, bar heights,
 * status icons, counters and data lists. The constructor keeps the screen awake and subscribes to
 * the shared Bluetooth device manager and to connectivity changes. It then runs InitPage, and any
 * setup failure is traced and shown to the user. The properties are plain auto-properties, so
 * every change is followed by OnPropertyChanged with the exact property name. InitCPREval puts the
 * evaluation indicators back to their starting values.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using CommunityToolkit.Maui.Core;
using DeviceService;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using TalmeRix.Views;
using Microsoft.Maui.Dispatching;
using Syncfusion.Maui.DataForm;
using DravaRen.Helpers;
using Microsoft.Maui.Layouts;

namespace TalmeRix;
public partial class TestModeCuratorPage : ContentPage
{
    IDispatcherTimer timer;
    int _position;
    IDispatcherTimer updatetimer;
    IDispatcherTimer timerTimElpased;
    int elpasedcoount;
    int index;
    /// <summary>
    /// These heights and the green colours below are the starting state, and InitCPREval restores
    /// them.
    /// </summary>
    public int CPRStatusUpHeight { get; set; } = 100;
    public int CPRStatusDownHeight { get; set; } = 100;
    public Color CPRStatusUpColor { get; set; } = Colors.Green;
    public Color CPRStatusDownColor { get; set; } = Colors.Green;
    public Color RelaxColor { get; set; } = Colors.White;
    public Color DepthUnderflowColor { get; set; } = Colors.White;
    public Color DepthOverflowColor { get; set; } = Colors.White;
    public Color PostureErrorColor { get; set; } = Colors.White;
    public Color IntervalErrorColor { get; set; } = Colors.White;
    CPRDataParaser _CPRDataParaser = new CPRDataParaser();
    public string AddUSerUrl { get; set; } = "http://www.cpr-portal.example/iam?microcode=10001000";
    public string WebAppLinkUrl { get; set; } = "http://www.cpr-portal.example/iam?microcode=10001000";
    public string MicroQRCode { get; set; } = "https://www.qrpage.example/default";

    public string InternetConnectionIocon { get; set; } = "internet_connection.png";
    public string BluetoothConnectionIocon { get; set; } = "disconnect_b_50.png";

    public string CurrentLocale { get; set; } = "default";
    private const string axicprdatacontainer = "axicprdatacontainer";
    private bool _IsLoaded = false;
    bool _hasAck = true;
    public TestModeCuratorPage()
    {

        try
        {
            // InitializeComponent sits inside the try, so a XAML load failure is reported instead
            // of ending construction.
            InitializeComponent();
            DeviceDisplay.KeepScreenOn = true;

            // The manager is a shared singleton, so these handlers receive whatever device
            // activity it reports.
            BluetoothDeviceServiceManager.Instance.DeviceFound += Instance_DeviceFound;
            BluetoothDeviceServiceManager.Instance.DeviceConnected += Instance_DeviceConnected;
            BluetoothDeviceServiceManager.Instance.DeviceRead += Instance_DeviceRead;

            // Only NetworkAccess.Internet shows the normal icon; every other access level,
            // including constrained or local-only, shows the crossed-out one.
            Connectivity.ConnectivityChanged += (sender, e) =>
            {
                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    InternetConnectionIocon = "internet_connection.png";
                    // The string must match the property name exactly, or the bound image will not
                    // refresh.
                    OnPropertyChanged("InternetConnectionIocon");
                }
                else
                {
                    InternetConnectionIocon = "internet_connection_x.png";
                    OnPropertyChanged("InternetConnectionIocon");
                }
            };
            InitPage();

        }
        catch (Exception ex)
        {
            // The inner exception message is appended directly after the outer one with no
            // separator.
            Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            // Dispatching queues the toast and alert on the UI thread, so they appear after the
            // constructor has returned.
            Dispatcher.Dispatch(async () =>
            {
                SystemMessageHelper.ToastMessage(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace, ToastDuration.Long, 18);
                await DisplayAlert("", ex.Message + ex.InnerException?.Message + " " + ex.StackTrace, "OK");
            });
        }

        // The timer is created outside the try, so it exists even when setup threw. It is one-shot
        // at 30 seconds, and each tick stops it and sets the interval back to 30 seconds.
        timerTimElpased = Dispatcher.CreateTimer();
        timerTimElpased.Interval = TimeSpan.FromSeconds(30);
        timerTimElpased.IsRepeating = false;
        timerTimElpased.Tick += async (s, e) =>
        {
            timerTimElpased.Stop();
            timerTimElpased.Interval = TimeSpan.FromSeconds(30);
            MainThread.BeginInvokeOnMainThread(async () =>
                {
                }
                );

        };
        // Both Loaded handlers run, in the order they are subscribed here.
        Loaded += TalmeRixProPage_Loaded;
        // The page's Loaded handler (TestModeCuratorPage.PageLoaded) reconnects the stored manikins.
        Loaded += ContentPage_Loaded;
    }

  

    private void TalmeRixProPage_Loaded(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(() =>
         {

         });
    }
    public int ElapsedTimeSecond { get; set; } = 0;
    public int ElapsedTimeMiliSecond { get; set; } = 0;
    public int ElapsedTimeMinute { get; set; } = 0;
    public ObservableCollection<CPRData> CPRDataList { get; set; }
    public ObservableCollection<CPRData> CPRBCDataList { get; set; }
    public bool HasCPRAttError { get; set; }
    public bool HasCPRIntervalError { get; set; }
    public List<Brush> CustomBrushes { get; set; }
    public int PointerValueCoount { get; set; } = 0;
    public int PointerValue { get; set; } = 0;
    public int CPREvalCompletePointerValue { get; set; } = 0;
    //key data
    public int CPRDeptLevel { get; set; }
    public int CPRDeptSucessCount { get; set; }
    public int CPRSpeedLevel { get; set; }
    public int CPRSpeedSucessCount { get; set; }
    public int CPRRelaxLevel { get; set; }
    public int CPRRelaSucessCount { get; set; }
    public int CPRPostureLevel { get; set; }
    public int CPRPostureSucessCount { get; set; }
    public bool IsEvalComplete { get; set; }
    void InitCPREval()
    {
        IsEvalComplete = false;
        OnPropertyChanged("IsEvalComplete");
        // The chained assignment zeroes both counters, but only PointerValue raises a change
        // notification.
        PointerValue = PointerValueCoount = 0;
        OnPropertyChanged("PointerValue");
        RelaxColor = Colors.White;

        DepthUnderflowColor = Colors.White;
        DepthOverflowColor = Colors.White;
        PostureErrorColor = Colors.White;
        IntervalErrorColor = Colors.White;
        OnPropertyChanged("RelaxColor");
        OnPropertyChanged("DepthUnderflowColor");
        OnPropertyChanged("DepthOverflowColor");
        OnPropertyChanged("PostureErrorColor");
        OnPropertyChanged("IntervalErrorColor");
        // Both bars return to full height (100) and green, and the error flags are cleared.
        CPRStatusUpHeight = CPRStatusDownHeight = 100;
        CPRStatusDownColor = CPRStatusUpColor = Colors.Green;
        HasCPRAttError = false;
        HasCPRIntervalError = false;
        OnPropertyChanged("CPRStatusUpHeight");
        OnPropertyChanged("CPRStatusDownHeight");
        OnPropertyChanged("CPRStatusDownColor");
        OnPropertyChanged("CPRStatusUpColor");
        OnPropertyChanged("HasCPRAttError");
        OnPropertyChanged("HasCPRIntervalError");
        // The brush list is created on the first call only. Each later call appends one more blue
        // brush, so after three resets the list holds three brushes.
        if (CustomBrushes == null)
        {
            CustomBrushes = new List<Brush>();
        }
        CustomBrushes.Add(new SolidColorBrush(Colors.Blue));
        OnPropertyChanged("CustomBrushes");
        // CPRDataList has no initializer, so it must be assigned before this runs. Clearing the
        // observable collection tells bound views to empty.
        CPRDataList.Clear();
    }



}
