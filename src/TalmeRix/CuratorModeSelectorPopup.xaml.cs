/*
 * A popup offers three mode choices and passes the chosen one to the rest of the app through the
 * default weak-reference messenger. Each choice is sent on the channel given by the token from the
 * constructor, and then the popup closes with a result of true. The menu command only writes trace
 * output. The two message classes at the end carry a device parser result or a plain string
 * through the same messenger.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Views;
using System.Diagnostics;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Plugin.BLE.Abstractions.Contracts;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Maui.Hosting;

namespace TalmeRix;

public partial class CuratorModeSelectorPopup : Popup
{
    /// <summary>
    /// Used as the messenger channel, so only recipients registered under this same token receive
    /// the mode choice.
    /// </summary>
    private string _token;
    public CuratorModeSelectorPopup(string token)
    {
        InitializeComponent();
        _token = token;
        InitPage();
    }

    public ICommand NavigateCommand { get; set; }
    public ICommand MenuCommand { get; set; }

    void InitPage()
    {
        NavigateCommand = new Command<string>
        (
          async (string param) =>
          {
              // Any other parameter sends nothing and leaves the popup open; only the trace line
              // below runs.
              switch (param)
              {
                  case "SelectProfessionalMode":
                      WeakReferenceMessenger.Default.Send(new MessageData() { Command = param }, _token);
                      // Closing gets a five-second limit through this token's cancellation.
                      CancellationTokenSource tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                      await CloseAsync(true, tokenSource.Token);
                      break;
                  case "SelectPublicMode":
                      WeakReferenceMessenger.Default.Send(new MessageData() { Command = param }, _token);
                      tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                      await CloseAsync(true, tokenSource.Token);
                      break;
                  case "SelectDeviceTestMode":
                      WeakReferenceMessenger.Default.Send(new MessageData() { Command = param }, _token);
                      tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                      await CloseAsync(true, tokenSource.Token);
                      break;
              }
              Trace.WriteLine(string.Format("NavigateCommand = {0}", param));
          },
          (string arg) =>
          {
              // Always true, so controls bound to this command are never disabled.
              bool result = true;
              return result;
          }
        );

        MenuCommand = new Command<object>
        (
          async (object param) =>
          {
              // The pattern check means other parameter types skip the detail line and are only
              // traced below.
              if (param is CommandParamData)
              {
                  CommandParamData data = param as CommandParamData;
                  Trace.WriteLine("data = " + data.Guid + ", " + data.CommandParam);
              }
              Trace.WriteLine(string.Format("MenuCommand = {0}", param));
          },
          (object arg) =>
          {
              bool result = true;
              return result;
          }
        );


        // The commands are plain properties without change notification, so they must be assigned
        // before this line for the bindings to pick them up.
        BindingContext = this;
    }
}

public class DeviceMessage : ValueChangedMessage<DeviceService.ParserResult>
{
    public DeviceMessage(DeviceService.ParserResult value) : base(value) { }
    // The manikin the reading came from (the kiosk links its visitor to that device's panel);
    // no sender here knows one, so it stays null.
    public IDevice Device { get; set; }
}

public class SystemeMessage : ValueChangedMessage<string>
{
    public SystemeMessage(string value) : base(value) { }
}
