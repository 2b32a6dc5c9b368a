/*
 * Sets up the app's single launcher activity on Android. OnCreate first calls the base, then makes
 * the window fullscreen and colors the status bar to match the app theme. On Android 12 and later
 * it asks for Bluetooth and audio permissions. On non-phone devices it opens the
 * overlay-permission screen if that permission is missing. Last, it stores the application context
 * in a static field.
 */
using System;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Net;
using Android.Provider;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace TalmeRix;

/// <summary>
/// The listed configuration changes are handled by the running activity rather than by recreating
/// it, so rotation or a light/dark switch keeps the same instance.
/// </summary>
[Activity(Theme = "@style/MyAppTheme"
    , MainLauncher = true
    , ScreenOrientation = ScreenOrientation.Portrait
    , ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize
    | ConfigChanges.UiMode
    | ConfigChanges.Density | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize
    , ResizeableActivity = true
    , LaunchMode = LaunchMode.SingleInstance)]
public class MainActivity : MauiAppCompatActivity
{
    /// <summary>
    /// Holds the application context, not the activity itself, and stays null until the first
    /// OnCreate reaches its end.
    /// </summary>
    public static Android.Content.Context Currentcontext;
    Platforms.Android.BleServer _bleServer;

    void SetWindowLayout()
    {
        if (Window is not null)
        {
            // API 30 and later hide the system bars through the insets controller; older versions
            // use the SystemUiVisibility flags instead.
            if (OperatingSystem.IsAndroidVersionAtLeast(30))
            {
                var controller = Window.InsetsController;

                Window.SetDecorFitsSystemWindows(false); // Allow content to extend edge-to-edge
                Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);

                if (controller is not null)
                {
                    controller.Hide(Android.Views.WindowInsets.Type.Ime());
                    controller.Hide(Android.Views.WindowInsets.Type.NavigationBars());
                }
            }
            else
            {
                Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(Android.Views.SystemUiFlags.ImmersiveSticky | Android.Views.SystemUiFlags.Immersive | Android.Views.SystemUiFlags.LayoutHideNavigation | Android.Views.SystemUiFlags.LayoutStable | Android.Views.SystemUiFlags.Fullscreen | Android.Views.SystemUiFlags.HideNavigation | Android.Views.SystemUiFlags.LowProfile);
            }
        }
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        SetWindowLayout();

        if (OperatingSystem.IsAndroidVersionAtLeast(30))
        {
            // SetSystemBarsAppearance takes a value and a mask: value 8 with mask 8 sets that bit
            // for the light theme, and 0 with mask 8 clears it for dark, each paired with a
            // matching status bar color.
            if (AppInfo.RequestedTheme == AppTheme.Light)
            {
                Window.InsetsController?.SetSystemBarsAppearance(8, 8);
                Window.SetStatusBarColor(Android.Graphics.Color.White);
            }
            else
            {
                Window.InsetsController?.SetSystemBarsAppearance(0, 8);
                Window.SetStatusBarColor(Android.Graphics.Color.Black);
            }
        }

        if (OperatingSystem.IsAndroidVersionAtLeast(31))
        {
            // Bluetooth scan, connect and advertise became runtime permissions in Android 12 (API
            // 31); the request is only launched here, and OnCreate does not wait for the user's
            // answer.
            AndroidX.Core.App.ActivityCompat.RequestPermissions(this, new[]
                        {
                Manifest.Permission.BluetoothScan,
                Manifest.Permission.BluetoothConnect,
                Manifest.Permission.BluetoothAdvertise,
                Manifest.Permission.RecordAudio,
                Manifest.Permission.ModifyAudioSettings
            }, 0);
        }

        if(DeviceInfo.Current.Idiom != DeviceIdiom.Phone)
        {
            if (!Settings.CanDrawOverlays(Android.App.Application.Context))
            {
                // The package URI makes the settings screen open on this app's own overlay toggle;
                // NewTask is needed because it is started from the application context.
                Intent intent = new Intent(Settings.ActionManageOverlayPermission, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
        }

        Currentcontext = this.ApplicationContext;
    }
}
