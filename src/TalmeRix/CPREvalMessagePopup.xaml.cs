/*
 * A popup that closes itself with a false result after a one-shot 300-second dispatcher timer. It
 * closes earlier when its bound command gets "StartCommand" (true) or "CancelCommand" (false), or
 * when an "ExitOperation" system message arrives (false). The constructor builds the commands and
 * messenger registrations through InitPage, then starts the timer. Each close call gets a
 * five-second cancellation token, and closing removes the SystemeMessage registration.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;

using Microsoft.Maui.Controls;

using CommunityToolkit.Mvvm.Messaging;

using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;

namespace TalmeRix;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CPREvalMessagePopup : Popup
{
    public int CaptureReadyTime { get; set; } = 5;
    /// <summary>
    /// Set to null by every command or message that closes the popup, so the null-conditional Stop
    /// calls do nothing once it has been cleared.
    /// </summary>
    IDispatcherTimer _reservationTimer;
    CPRInstructionState _CurrentCPRInstructionState;
    public CPREvalMessagePopup(CPRInstructionState state)
    {
        this.InitializeComponent();

        _CurrentCPRInstructionState = state;

        InitPage();

        this.Closed += Popup_Closed;
        this.Opened += Popup_Opened;

        // In a new instance the field is still null here, so the timer is always created and then
        // started below.
        if (_reservationTimer == null)
        {
            _reservationTimer = Dispatcher.CreateTimer();
            _reservationTimer.Interval = TimeSpan.FromSeconds(300);
            _reservationTimer.IsRepeating = false;
            // Since IsRepeating is false this fires at most once, and it marshals the close onto
            // the main thread. Any exception from CloseAsync, including cancellation after five
            // seconds, is only traced.
            _reservationTimer.Tick += async (s, e) =>
            {
                Trace.WriteLine($"_reservationTimer .......");
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        CancellationTokenSource source = new CancellationTokenSource(TimeSpan.FromSeconds(5));

                        await CloseAsync(false, source.Token);
                    }
                    catch (System.Exception ex)
                    {
                        Trace.WriteLine($"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                    }

                    Trace.WriteLine($"Timeout .......");
                });
            };
        }

        _reservationTimer.Start();
    }

    public ICommand NavigateCommand { get; set; }
    public ICommand MDXContentItemCommand { get; set; }
    public bool HasTimerCount { get; set; } = false;

    void InitPage()
    {
        NavigateCommand =
            new Command<string>(
                async (param) =>
                {
                    // Only these two values close the popup, and the result tells the caller
                    // whether to start (true) or not (false). Any other value falls through to the
                    // trace below.
                    switch (param)
                    {
                        case "CancelCommand":
                            _reservationTimer?.Stop();
                            _reservationTimer = null;

                            CancellationTokenSource source = new CancellationTokenSource(TimeSpan.FromSeconds(5));

                            await CloseAsync(false, source.Token);

                            break;

                        case "StartCommand":
                            _reservationTimer?.Stop();
                            _reservationTimer = null;

                            CancellationTokenSource sourceClose = new CancellationTokenSource(TimeSpan.FromSeconds(5));

                            await CloseAsync(true, sourceClose.Token);

                            break;
                    }


                    Trace.WriteLine($"NavigateCommand = {param}");
                },
                (arg) => { return arg == "ExitPELTAVIABook" ? true : true; }
            );

        // Its action only traces the parameter's runtime type, and its can-execute check returns
        // true for every argument.
        MDXContentItemCommand =
            new Command<object>(
                async (param) =>
                {
                    Trace.WriteLine($"MDXContentItemCommand = {param?.GetType()}");
                },
                (arg) => { return ((arg is string str && str == "VoiceRecoginition") ? true : true); }
            );

        // These properties raise no change notifications, so the commands must already be assigned
        // when the binding context is set, or the XAML bindings would read null.
        this.BindingContext = this;

        // The token is the class name, so only MessageData sent with that token reaches this
        // handler, which only traces the command.
        WeakReferenceMessenger.Default.Register<MessageData, string>(this, GetType().Name,
            (r, m) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    Trace.WriteLine($"{GetType().Name} = {m.Command}");
                });
            });

        try
        {
            WeakReferenceMessenger.Default.Register<SystemeMessage>(this,
                (r, m) =>
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {

                        Trace.WriteLine($"{m.Value}");

                        // "CancelOperation" is deliberately ignored, and only "ExitOperation"
                        // stops the timer and closes with false.
                        switch (m.Value)
                        {
                            case "CancelOperation":
                                break;

                            case "ExitOperation":
                                _reservationTimer?.Stop();
                                _reservationTimer = null;

                                CancellationTokenSource sourceClose = new CancellationTokenSource(TimeSpan.FromSeconds(5));

                                await CloseAsync(false, sourceClose.Token);


                                break;
                        }
                    });
                });
        }
        catch (System.Exception ex)
        {
            Trace.WriteLine($"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }

        (NavigateCommand as Command).ChangeCanExecute();
    }

    public string ImageSource { get; set; }
    public string TitleText { get; set; }

    void Popup_Opened(object sender, PopupOpenedEventArgs e)
    {
        // Dispatches an empty action, so opening the popup starts no work.
        Dispatcher.Dispatch(
            async () =>
            {
            }
        );
    }

    void Popup_Closed(object sender, PopupClosedEventArgs e)
    {
        // Once the popup is closed, later "ExitOperation" messages no longer reach it.
        WeakReferenceMessenger.Default.Unregister<SystemeMessage>(this);
    }
}
