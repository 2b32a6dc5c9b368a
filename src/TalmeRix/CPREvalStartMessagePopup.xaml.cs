/*
 * A popup that asks the user to start or cancel a CPR evaluation and closes with a true (start) or
 * false (cancel or timeout) result. Construction wires the commands and messenger handlers through
 * InitPage and starts two one-shot dispatcher timers. After 180 seconds the popup speaks a
 * reminder; after 600 seconds it closes itself with false. Closing the popup by any path stops
 * both timers and removes the SystemeMessage registration.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using System.Diagnostics;
using System.Windows.Input;
namespace TalmeRix;

public partial class CPREvalStartMessagePopup : Popup
{
    public int CaptureReadyTime { get; set; } = 5;
#pragma warning disable CS0169
    /// <summary>
    /// Auto-close timer; it is stopped and set to null by either command before closing, so a later
    /// tick cannot close the popup a second time.
    /// </summary>
    private IDispatcherTimer _reservationTimer;
    /// <summary>
    /// One-shot voice reminder timer; only Popup_Closed stops it.
    /// </summary>
    private IDispatcherTimer _repeatTimer;
#pragma warning restore CS0169

    private CPRInstructionState _CurrentCPRInstructionState;
    public CPREvalStartMessagePopup(CPRInstructionState state)
    {

       
        this.InitializeComponent();
        _CurrentCPRInstructionState = state;
        InitPage();

        // Handlers are attached before the timers start, so a timer-driven close still runs
        // Popup_Closed cleanup.
        Closed += Popup_Closed;
        Opened += Popup_Opened;


        if (_reservationTimer == null)
        {
            _reservationTimer = Dispatcher.CreateTimer();
            // 600 seconds is ten minutes of inactivity before the popup dismisses itself.
            _reservationTimer.Interval = TimeSpan.FromSeconds(600);
            _reservationTimer.IsRepeating = false;
            _reservationTimer.Tick += async (s, e) =>
            {
                Trace.WriteLine($"_reservationTimer .......");

                // Closing must run on the UI thread, so the tick hops there before calling
                // CloseAsync.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // The token cancels CloseAsync if it has not finished within five seconds,
                        // and the catch below then logs the error.
                        CancellationTokenSource timeoutoperation = new(TimeSpan.FromSeconds(5.0));
                        await this.CloseAsync(false, timeoutoperation.Token);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                    }

                    Trace.WriteLine($"Timeout .......");
                });


            };
        }

        _reservationTimer.Start();


        if (_repeatTimer == null)
        {
            _repeatTimer = Dispatcher.CreateTimer();
            // 180 seconds matches the three minutes named in the spoken reminder; IsRepeating is
            // false, so the reminder plays once.
            _repeatTimer.Interval = TimeSpan.FromSeconds(180);
            _repeatTimer.IsRepeating = false;
            _repeatTimer.Tick += async (s, e) =>
            {
                Trace.WriteLine($"_reservationTimer .......");

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // ConfigureAwait(true) keeps the continuation on the main thread after
                        // speech ends.
                        await TextToSpeech.Default.SpeakAsync("3분 동안 평가에 참여하지 않았습니다." +
                                                          "평가하기를 터치해 주세요.").
                                                          ConfigureAwait(true);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                    }

                    Trace.WriteLine($"Timeout .......");
                });


            };
        }

        _repeatTimer.Start();
    }
    public ICommand NavigateCommand { get; set; }
    public ICommand MDXContentItemCommand { get; set; }

    public bool HasTimerCount { get; set; }

    /// <summary>
    /// Builds the bound commands, sets this popup as its own binding context and subscribes to
    /// messenger traffic; the constructor calls it before any timer starts.
    /// </summary>
    private void InitPage()
    {
        // The parameter comes from the XAML binding; only "CancelCommand" and "StartCommand" act,
        // and any other value only reaches the trace line.
        this.NavigateCommand = new Command<string>(async (string param) =>
        {
            switch (param)
            {
                // Cancel closes with false, the same result a timeout gives.
                case "CancelCommand":
                {
                        _reservationTimer?.Stop(); _reservationTimer = null;
                        CancellationTokenSource timeoutoperation = new(TimeSpan.FromSeconds(5.0));
                        await this.CloseAsync(false, timeoutoperation.Token);
                    }
                    break;
                // Start closes with true, the only path that returns a positive result to the
                // caller awaiting the popup.
                case "StartCommand":
                    {
                        _reservationTimer?.Stop();
                        _reservationTimer = null;
                        CancellationTokenSource timeoutoperation = new(TimeSpan.FromSeconds(5.0));
                        await this.CloseAsync(true, timeoutoperation.Token);
                    }
                    break;
                default:
                    break;
            }

            Trace.WriteLine($"NavigateCommand = {param}");

        }, (string arg) =>
        {
            // CanExecute always returns true, so the bound buttons stay enabled.
            bool result = true;

            switch (arg)
            {
                default:
                    break;
            }

            return result;
        });
        // Both branches of this command only trace; no case changes state.
        this.MDXContentItemCommand = new Command<object>((object param) =>
        {

            if (param is string pageName)
            {
                switch (pageName)
                {
                    case "Selected":
                    default:
                        break;
                }
            }
     

            Trace.WriteLine($"MDXContentItemCommand = {param.GetType()}");

        }, (object arg) =>
        {
            bool result = true;

            if (arg is string name)
            {
                switch (name)
                {
                    case "VoiceRecoginition":
                    default:
                        break;
                }
            }

            return result;
        });
        // Bindings in the XAML resolve against this popup's properties, such as NavigateCommand,
        // ImageSource and TitleText.
        this.BindingContext = this;





        // Registered under a token equal to the class name, so only MessageData sent on that
        // channel reaches this handler.
        WeakReferenceMessenger.Default.Register<MessageData, string>(this, GetType().Name, (r, m) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                Trace.WriteLine($"{this.GetType().Name} = {m.Command}");
                switch (m.Command)
                {
                    case "ExperienceCPR":
                        break;
                    default:
                        break;
                }
            });

        });


        try
        {
            // Receives every SystemeMessage and traces its value; Popup_Closed unregisters it.
            WeakReferenceMessenger.Default.Register<SystemeMessage>(this, (r, m) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    string _operationMessage = m.Value;
                    Trace.WriteLine(m.Value ?? "");
                    switch (m.Value)
                    {
                        // The "CancelOperation" case does nothing beyond the trace above.
                        case "CancelOperation":
                            {

                            }
                            break;
                        default:
                            break;
                    }
                });


            });
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
        }


        ((Command)NavigateCommand).ChangeCanExecute();
    }
    public string ImageSource { get; set; }
    public string TitleText { get; set; }


    private void Popup_Opened(object? sender, PopupOpenedEventArgs e)
    {
        // Queues an empty action on the dispatcher, so opening has no visible effect.
        Dispatcher.Dispatch(async () =>
        {
        });
    }
    private void Popup_Closed(object? sender, PopupClosedEventArgs e)
    {
        // Stopping both timers here covers every close path, including the 600-second timeout, so
        // the reminder cannot speak after the popup is gone.
        _repeatTimer?.Stop();
        _reservationTimer?.Stop();
        WeakReferenceMessenger.Default.Unregister<SystemeMessage>(this);
    }
}
