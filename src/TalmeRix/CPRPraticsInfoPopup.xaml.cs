/*
 * Shows a CPR practice prompt whose title and image depend on the instruction state passed to the
 * constructor. The constructor builds the commands and message handlers, then starts a five-minute
 * one-shot timer that closes the popup with result false if the user does nothing. Running
 * NavigateCommand with "StartCommand" stops that timer and closes the popup with result true, so
 * the caller can tell a start from a timeout. The title and image are filled in only after the
 * popup has opened.
 */
namespace TalmeRix;
using System.Diagnostics;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Ellipse = Microsoft.Maui.Controls.Shapes.Ellipse;
using Shapes = Microsoft.Maui.Controls.Shapes;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CPRPraticsInfoPopup : Popup
{
	/// <summary>
	/// One-shot timer that closes the popup after 300 seconds. It is set to null once the user
	/// starts.
	/// </summary>
	IDispatcherTimer _reservationTimer;
	CPRInstructionState _CurrentCPRInstructionState;
	public int CaptureReadyTime { get; set; } = 5;
	public CPRPraticsInfoPopup(CPRInstructionState state)
	{
		InitializeComponent();
		_CurrentCPRInstructionState = state;
		// InitPage sets BindingContext and the commands before the timer starts and before the
		// popup can be shown.
		InitPage();

		Closed += Popup_Closed;
		Opened += Popup_Opened;

		if (_reservationTimer == null)
		{
			_reservationTimer = Dispatcher.CreateTimer();
			_reservationTimer.Interval = TimeSpan.FromSeconds(300);
			_reservationTimer.IsRepeating = false;
			// The close is posted to the main thread with a 5-second cancellation token. Any
			// exception, including cancellation, is only logged.
			_reservationTimer.Tick += async (s, e) =>
			{
				System.Diagnostics.Trace.WriteLine("_reservationTimer .......");
				MainThread.BeginInvokeOnMainThread(async () =>
				{
                    try
                    {
                        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                        await CloseAsync(false, cts.Token);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                    }
                    System.Diagnostics.Trace.WriteLine("Timeout .......");
				});
			};
		}
		_reservationTimer.Start();
	}
	public ICommand NavigateCommand { get; set; }
	public ICommand MDXContentItemCommand { get; set; }

	public bool HasTimerCount { get; set; }
	void InitPage()
	{
		NavigateCommand = new Command<string>(async (param) =>
		{
			if (param == "StartCommand")
			{
				// Stopping and clearing the timer before closing keeps a pending tick from closing
				// the popup again with result false.
				_reservationTimer?.Stop();
				_reservationTimer = null;
                var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                await CloseAsync(true, cts.Token);
			}
			Trace.WriteLine($"NavigateCommand = {param}");
		}, (arg) =>
		   true
			   || arg == "ExitPELTAVIABook"
		       );
		MDXContentItemCommand = new Command<object>(async (param) =>
		{
			if (param is string)
			{
				var s = param as string;
				if (s == "Selected")
				{
				}
			}
			Trace.WriteLine($"MDXContentItemCommand = {param.GetType()}");
		}, (arg) =>
		   true
			   || arg as string == "VoiceRecoginition"
			   );

		// The popup is its own binding context, so XAML binds directly to these commands and to
		// TitleText and ImageSource.
		BindingContext = this;

		// Registered with the class name as token, so only MessageData sent with that token
		// reaches this popup. The handler logs the command.
		WeakReferenceMessenger.Default.Register<MessageData, string>(this, GetType().Name, (r, m) =>
			{

				MainThread.BeginInvokeOnMainThread(async () =>
				{
					System.Diagnostics.Trace.WriteLine(GetType().Name + " = " + m.Command);
					if (m.Command == "ExperienceCPR")
					{
					}
				});

			});
		try
		{
			WeakReferenceMessenger.Default.Register<SystemeMessage>(this, (r, m) =>
			{

				MainThread.BeginInvokeOnMainThread(async () =>
				{
					var curPageName = m.Value; 
					System.Diagnostics.Trace.WriteLine(m.Value??"");
					if (m.Value == "CancelOperation")
					{
					}
				});

			});
		}catch(Exception ex)
		{
			System.Diagnostics.Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
		}
		((Command)NavigateCommand).ChangeCanExecute();

	}
	public string ImageSource { get; set; }
	public string TitleText { get; set; }
	void Popup_Opened(object? sender, PopupOpenedEventArgs e)
	{
		Dispatcher.Dispatch(async () =>
		{
            try
            {
				// These are plain auto-properties with no change notice, so each case calls
				// OnPropertyChanged for both. A state not listed here leaves the title and image
				// null.
				switch (_CurrentCPRInstructionState)
				{
					case CPRInstructionState.CompleteInstruction:
						TitleText = "종합실습을 시작하세요";
						ImageSource = ("pi7.svg");
						OnPropertyChanged(nameof(ImageSource));
						OnPropertyChanged(nameof(TitleText));
						break;
					case CPRInstructionState.IntervalInstruction:
						TitleText = "압축빈도 실습하기";
						ImageSource = ("pi4.svg");
						OnPropertyChanged(nameof(ImageSource));
						OnPropertyChanged(nameof(TitleText));
						break;
					case CPRInstructionState.PostureInstruction:
						TitleText = "가슴압박자체 실습하기";
						ImageSource = ("pi1.svg");
						OnPropertyChanged(nameof(ImageSource));
						OnPropertyChanged(nameof(TitleText));
						break;
					case CPRInstructionState.RelaxInstruction:
						TitleText = "가슴이완 실습하기";
						ImageSource = ("pi3.svg");
						OnPropertyChanged(nameof(ImageSource));
						OnPropertyChanged(nameof(TitleText));
						break;
					case CPRInstructionState.CompressInstruction:
						TitleText = "가슴압박 실습하기";
						ImageSource = ("pi2.svg");
						OnPropertyChanged(nameof(ImageSource));
						OnPropertyChanged(nameof(TitleText));
						break;
				}
			}
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);

            }

		});
	}
	void Popup_Closed(object? sender, PopupClosedEventArgs e)
	{
		// Removes the SystemeMessage registration made in InitPage once the popup closes.
		WeakReferenceMessenger.Default.Unregister<SystemeMessage>(this);
	}
}
