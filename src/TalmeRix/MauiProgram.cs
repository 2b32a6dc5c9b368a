using System.Threading.Tasks;

using banditoth.MAUI.DeviceId;
using Camera.MAUI;
using CommunityToolkit.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using RGPopup.Maui;

namespace TalmeRix;

public static class MauiProgram
{
    #region Methods
    public static MauiApp CreateMauiApp()
    {
        MauiAppBuilder builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiCommunityToolkitMediaElement()
            .UseMauiRGPopup()
            .UseMauiCameraView()
            .ConfigureDeviceIdProvider()
            .ConfigureEssentials(essentials => essentials.OnAppAction(HandleAppActions));
#if WINDOWS
        builder.ConfigureLifecycleEvents(events => events.AddWindows(windows => windows.OnLaunched((application, args) => HandleAppActions(args.Arguments))));
#endif
        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.Start();
        return builder.Build();
    }

    /// <summary>
    /// Launch arguments are reduced to an action id so both entry points share one handler.
    /// </summary>
    private static void HandleAppActions(string? arguments)
    {
        HandleAppAction(AppActionsHelper.GetAppActionId(arguments));
    }

    private static void HandleAppActions(AppAction appAction)
    {
        HandleAppAction(appAction.Id);
    }

    private static void HandleAppAction(string appActionId)
    {
        // When no App instance exists there are no windows to reach, so nothing happens.
        App? app = Application.Current as App;
        if (app is null)
        {
            return;
        }

        foreach (Window window in app.Windows)
        {
            Page? page = window.Page;
            if (page is not null)
            {
                // For a Shell, its current page is used so the work targets the page being shown.
                if (page is Shell shell)
                {
                    page = shell.CurrentPage;
                }

                // Each window can have its own UI thread, so work goes through that page's
                // dispatcher.
                page.Dispatcher.DispatchAsync(async () =>
                {
                    await Task.CompletedTask;
                });
            }
        }
    }
    #endregion
}
