/*
 * Shows a popup that either runs a start countdown or closes on its own. If no one acts, a
 * one-shot timer closes it with false after 120 seconds. The "StartEval" command hides the start
 * button and counts CaptureReadyTime down once per second on a background task, then closes with
 * true. "ExitPage" closes with false. The popup binds to itself and speaks a fixed message when
 * opened.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

using CommunityToolkit.Mvvm.Messaging;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using DravaRen;
using DravaRen.Helpers;
using Syncfusion.Maui.NavigationDrawer;
using Syncfusion.Maui.TabView;

namespace TalmeRix;

public partial class CPREvalStartPopup : Popup
{
    /// <summary>
    /// Created and started in the constructor, so the 120-second window runs from construction
    /// rather than from Opened.
    /// </summary>
    IDispatcherTimer   _reservationTimer;
	/// <summary>
	/// Seconds left in the countdown; with the default 5, StartEval closes about five seconds after
	/// the 100 ms pause.
	/// </summary>
	public int CaptureReadyTime { get; set; } = 5;
	
    public CPREvalStartPopup()
	{
		InitializeComponent();

		// The commands are created and BindingContext is set here, before the popup is shown.
		InitPage();
		Closed += Popup_Closed;
		Opened += Popup_Opened ;
        if(_reservationTimer == null)
        {
            _reservationTimer = Dispatcher.CreateTimer();
            _reservationTimer.Interval = TimeSpan.FromSeconds(120);
            _reservationTimer.IsRepeating = false;
            _reservationTimer.Tick += (s, e) => 
            {
                // The tick is marshalled to the main thread, and the 5-second token caps how long
                // CloseAsync may wait.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    await CloseAsync(false, cancellationTokenSource.Token);
                    Trace.WriteLine($"Timeout .......");
                });
            } ;
            
        }
        _reservationTimer.Start();
    }

    public ICommand NavigateCommand { get; set; }


    public ICommand MDXContentItemCommand { get; set; }

    /// <summary>
    /// Has no change notification of its own, so the code raises OnPropertyChanged for it by hand.
    /// </summary>
    public bool HasTimerCount
    {
        get; set;
    }


    void InitPage()
    {
        NavigateCommand = new Command<string>(async (string param) =>
        {
            switch (param)
            {
                case "StartEval":
                    startButton.IsVisible    = false;
                    HasTimerCount            = true;
                    OnPropertyChanged(nameof(HasTimerCount));
                    await Task.Delay(100);
                    // asynchronous start countdown for Timer
                    await Task.Run(async ()=> {
                        // Each pass waits one second and then decrements, so 5 gives five passes;
                        // if the value is already 0, the loop is skipped and the popup closes at
                        // once.
                        while (CaptureReadyTime > 0)
                        {
                            await Task.Delay(1000);
                            CaptureReadyTime--;
                            // The loop runs on the thread pool, so the property change is raised
                            // through the Dispatcher.
                            Dispatcher.Dispatch(()=> {
                                OnPropertyChanged(nameof(CaptureReadyTime));
                            });                        
                        }        
                    });
                    var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    // True tells the caller that the countdown finished.
                    await CloseAsync(true, cancellationTokenSource.Token);
                    break;

                case "ExitPage":
                    // The switch sections share one scope, so this reuses the variable declared
                    // under "StartEval" and gives it a fresh source.
                    cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    await CloseAsync(false, cancellationTokenSource.Token);
                    break;

                case "GoMenu":
                    break;

                default:
                    break;
            }
            Trace.WriteLine($"NavigateCommand = {param}");

        }, 
        (arg) =>
        {
            // Every argument yields true, so the command is always executable.
            var rv = true;

            switch (arg)
            {
                case "ExitPELTAVIABook":
                    break;

                default:
                    {
                    }
                    break;
            }
            return rv;
        });

        MDXContentItemCommand = new Command<object>(async (object param) =>
        {
            if (param is string)
            {
                switch (param as string)
                {
                    case "Selected":
                        break;

                    default:
                        break;
                }
            }
            Trace.WriteLine($"MDXContentItemCommand = {param.GetType()}");

        },
        (object arg) =>
        {
            var rv = true;
            switch (arg as  string)
            {
                case "VoiceRecoginition":
                    break;

            }
            return rv;
        });

        // Bindings resolve against this popup's own commands and properties.
        this.BindingContext = this;

        // The token is the type name, so only messages sent with "CPREvalStartPopup" reach this
        // handler.
        WeakReferenceMessenger.Default.Register<MessageData, string>(this, this.GetType().Name, (r, m) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                Trace.WriteLine($"{this.GetType().Name} = {m.Command}");
                switch (m.Command)
                {
                    case "ExperienceCPR":
                        break;

                }
            });

        });
        ((Command)NavigateCommand).ChangeCanExecute();
    }


    private void Popup_Opened(object sender, PopupOpenedEventArgs e)
    {
        // Exceptions from the delayed speech call are caught and traced, so a failure does not
        // escape the dispatched delegate.
        Dispatcher.Dispatch(async () =>
        {
            try
            {
                await Task.Delay(100);
                await AXIAPIController.SynthesisToSpeakerAsync("AA14D4E6-A7CD-4068-BD2B-99840C99F9B7", $"심폐소생술의 바로 체험을 시작합니다. 바로 체험은 정해지 기준을 통과해야 수료증이 출력됩니다.");

            } catch (Exception ex)
            {
                Trace.WriteLine($"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        });
    }


    void Popup_Closed(object sender, PopupClosedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
        });
    }

}
