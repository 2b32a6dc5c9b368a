/*
 * Runs a popup page as one shared, lazily created instance that binds to itself. Its navigation
 * command closes the popup on "ExitPage". While the page is shown it keeps the screen on, and it
 * sends "SendControlTraining" to the Bluetooth device if that device is connected.
 */
using System.Diagnostics;
using System.Windows.Input;
using DeviceService;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using RGPopup.Maui.Extensions;
using RGPopup.Maui.Pages;

namespace TalmeRix;

public partial class CPRExperienceModePage : PopupPage
{
    /// <summary>
    /// Lazy&lt;T&gt; defaults to thread-safe creation, so the first access to Instance builds the
    /// only page.
    /// </summary>
    private static readonly Lazy<CPRExperienceModePage> instanceHolder = new(() => new CPRExperienceModePage());
    public static CPRExperienceModePage Instance => instanceHolder.Value;
    private bool _isremote = true;
    /// <summary>
    /// Calling this with no argument sets the flag to false, unlike the field's initial true.
    /// </summary>
    public void SetParam(bool isremote = false) => _isremote = isremote;
    public CPRExperienceModePage()
    {
        InitializeComponent();
        InitPage();
    }

    public ICommand NavigateCommand { get; set; }
    public ICommand MDXContentItemCommand { get; set; }

    private void InitPage()
    {
        NavigateCommand = new Command<string>(async (param) =>
        {
            // Any other parameter is only traced.
            if (param == "ExitPage")
            {
                await Navigation.PopPopupAsync();
            }
            Trace.WriteLine($"NavigateCommand = {param}");
        },
        (arg) =>
        {
            // The command can always execute.
            var ismoutable = true;
            return ismoutable;
        });

        // Binding to the page itself lets the XAML reach the command properties.
        BindingContext = this;
        ((Command)NavigateCommand).ChangeCanExecute();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        DeviceDisplay.Current.KeepScreenOn = true;

        Dispatcher.Dispatch(async () =>
        {
            if (BluetoothDeviceServiceManager.Instance.IsConnected)
            {
                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendControlTraining");
            }
        });
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        // Turns off the keep-screen-on setting made in OnAppearing.
        DeviceDisplay.Current.KeepScreenOn = false;
    }
}
