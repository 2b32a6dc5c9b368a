using System.Diagnostics;

using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace TalmeRix;

public partial class App : Application
{
    // The channel the mode selector sends the chosen mode on; only this app listens on it.
    private readonly string _modeToken = Guid.NewGuid().ToString();

    public App()
    {
        InitializeComponent();

        // Each mode opens its page in place of EmptyPage, inside a Shell as the pages expect
        // (Shell.Current); any other command keeps EmptyPage.
        WeakReferenceMessenger.Default.Register<MessageData, string>(this, _modeToken, (r, m) =>
        {
            Trace.WriteLine($"{GetType().Name} = {m.Command}");
            ContentPage? page = m.Command switch
            {
                // The page each mode opens.
                "SelectPublicMode" => new TalmeRixMainPage(),
                "SelectProfessionalMode" => new TalmeRixProPage(),
                "SelectDeviceTestMode" => new TestModeCuratorPage(),
                _ => null,
            };
            if (page != null)
            {
                Windows[0].Page = new Shell { Items = { page } };
            }
        });
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        Window window = new Window(new EmptyPage());
        // The mode selector opens over EmptyPage once the window is up.
        window.Created += async (s, e) => await window.Page!.ShowPopupAsync(new CuratorModeSelectorPopup(_modeToken));
        return window;
    }
}
