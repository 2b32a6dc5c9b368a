/*
 * Runs a Bluetooth LE connection flow and records case submissions for the kiosk page.
 * Discover_DeviceAsync checks or requests Bluetooth permission and calls discoverCRP3, which
 * starts scanning. Each discovery handler filters devices by advertised name, adds matches to the
 * shared scannedDevices list, stops the scan and calls Connect_DeviceAsync. Connect_DeviceAsync
 * falls back to the first scanned device when selectedDevice is unset. Each step is reported in
 * status_notification, and scanning_btn is disabled during a scan. On a submit, the case count is
 * incremented, mirrored to AppConfig, and the session is added to PreviousSessionDatas.
 */
using AXICPR.Libraries.ViewModels;
using DravaRen.Data;
using Microsoft.Maui.Devices;
using System.Diagnostics;
using System.Text.Json;
using System.Linq.Expressions;
using Azure.Storage.Blobs;
using Microsoft.Maui.Controls;
using Azure.Storage.Sas;
using System.Security;
using AXICPR.BLE;

using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;
using CommunityToolkit.Maui.Alerts;
using VelleRio.CloudService.Azure.TableDataEntity;
using VelleRio.Azure.Tables;
using Microsoft.Maui.ApplicationModel;


namespace TalmeRix;

public partial class TalmeRixKioskModePage : ContentPage
{
    public TalmeRixKioskModePage()
    {

        // Builds the XAML element tree; named controls such as status_notification and
        // scanning_btn are null until this has run.
        InitializeComponent();

        // All startup work below runs only on Android; on other platforms the page is only built.
        if (Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.Android)
        {
            App.mainViewModel.DownloadAssessmentListFromCloud();

            MainPage.currentActivePage = this;

            // Copies the view model's submit count into AppConfig so the stored value matches at
            // startup.
            syncCaseSubmitCount();

            PDFGenerator.CreateTestPDFFile();
        }

    }



    private void MainViewModel_CaseVitalSignStatusNotification()
    {

    }
    /// <summary>
    /// Sets the shared flags _isplayed and _isvideorecorderenable and swaps the record icon; with
    /// no awaits inside, it runs to completion synchronously.
    /// </summary>
    private async void StopRecordingAsync()
    {
        Trace.WriteLine("StopRecordingAsync......");
        try
        {
            _isplayed = true;
            _isvideorecorderenable = false;
            recordStatus.Source = "stoprecord_64.png";

        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }
    }
    private async void SendCPRDataToUplinkGateway()
    {
        try
        {
            // When the multicase option is checked, the account profile update is skipped.
            if (MulticaseOptionCheckBox.IsChecked == true)
            {
            }
            else
            {
                AccountClientProvider.UpdateMyAccountProfile(App.mainViewModel.CurrentCase.Patient_Id.Get_Value(), App.mainViewModel.CurrentCase.Weight.Text, App.mainViewModel.CurrentCase.Height.Text);
            }

            // Read, increment, write back: a count of 4 becomes 5, and syncCaseSubmitCount then
            // stores 5 in AppConfig as well.
            var n = App.mainViewModel.GetCaseSubmitCount();

            n++;

            App.mainViewModel.SetCaseSubmitCount(n);
            syncCaseSubmitCount();

            // Appending before regenerating ensures the just-submitted session is included in the
            // notifications.
            PreviousSessionDatas.Add(dataformViewModel);
            generateSessionNotificationFromPreviousCaseSubmittedSessionData();

        }
        catch (Exception ex)
        {
            // Failures are only traced, and the steps after the failing one are skipped; a failed
            // profile update, for example, leaves the count unchanged.
            Trace.WriteLine(ex.Message);
        }

    }
    /// <summary>
    /// Keeps AppConfig's CASE_SUBMIT_COUNT equal to the view model's count; call it after every
    /// change to that count.
    /// </summary>
    private void syncCaseSubmitCount()
    {
        var n = App.mainViewModel.GetCaseSubmitCount();

        AppConfig.SetValue(AppConfig.CASE_SUBMIT_COUNT, n);
    }
    #region BLE
    /// <summary>
    /// With no selection, this uses the first scanned device; if the scan list is empty, nothing
    /// happens.
    /// </summary>
    public async Task Connect_DeviceAsync()
    {
        if (selectedDevice == null)
        {
            selectedDevice = scannedDevices.FirstOrDefault();
        }
        if (selectedDevice != null)
        {
            // These values are set just before the check, so the branch below is taken whenever a
            // device exists.
            GlobalDevelopmentMode.BLE_Device = "SAMRTCPR";
            GlobalDevelopmentMode.BLE_Device_ID = 0xA5;

            if (GlobalDevelopmentMode.BLE_Device == "SAMRTCPR")
            {
                await connect_DeviceAsync();


            }

        }
    }
    private async Task connect_DeviceAsync()
    {
        try
        {
            // On success the label turns blue, and scanning_btn stays disabled.
            await CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(selectedDevice);
            Trace.WriteLine("CONNECTED TO BLE SDEVICE");
            status_notification.Text = "CONNECTED";
            status_notification.TextColor = Colors.Blue;

        }
        catch (Exception ex)
        {
            Trace.WriteLine($"connect_DeviceAsync= {ex.Message}");
            // The failure path shows the error in red and re-enables scanning_btn through the app
            // dispatcher, so the user can scan again.
            App.Current.Dispatcher.Dispatch(() =>
            {
                status_notification.Text = $"CONNECTION FAILED: {ex.Message}";
                status_notification.TextColor = Colors.Red;
                scanning_btn.IsEnabled = true;
            });
        }

    }

    /// <summary>
    /// Disables scanning first; any permission status other than Denied, such as Granted or
    /// Restricted, goes on to the scan.
    /// </summary>
    public async Task Discover_DeviceAsync()
    {
        App.Current.Dispatcher.Dispatch(() =>
        {
            scanning_btn.IsEnabled = false;

        });
        var permissionStatus = await CheckAndRequestBlePermissionAsync();
        if (permissionStatus != PermissionStatus.Denied)
        {
            status_notification.Text = $"PERMISSION {permissionStatus.ToString()}   =>  STEP 2 DISCOVER BLUETOOTH CPR DEVICE...";
            discoverCRP3();
        }
        else
        {
            App.Current.Dispatcher.Dispatch(() =>
            {
                status_notification.Text = $"PERMISSION {permissionStatus.ToString()}";
                scanning_btn.IsEnabled = true;

            });
        }
    }

    /// <summary>
    /// Shows the progress indicator, hooks both name filters to DeviceDiscovered, clears earlier
    /// results and starts scanning. Exceptions are caught here because the method is async void.
    /// </summary>
    private async void discoverCRP3()
    {
        App.Current.Dispatcher.Dispatch(() =>
        {
            scanning_btn.IsEnabled = false;
            progress.IsVisible = true;
        });

        try
        {
            var b = CrossBluetoothLE.Current;
            if (b.State == BluetoothState.Off)
            {
                Trace.WriteLine("HERE IS A PROBLEM - YOU ARE CRAZY");
            }
            var a = CrossBluetoothLE.Current.Adapter;
            a.DeviceDiscovered += CPR3_DeviceDiscovered;
            a.DeviceDiscovered += CPR3s_DeviceDiscovered;
            // Clearing before scanning means Connect_DeviceAsync's fallback picks only from this
            // scan's results.
            scannedDevices.Clear();
            await a.StartScanningForDevicesAsync();
        }
        catch (VibeExceptions ex)
        {
            Trace.WriteLine(ex.Message);
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.Message);
        }
    }

    private void CPR3_DeviceDiscovered(object sender, DeviceEventArgs e)
    {

        var device = e.Device;
        // Advertisements without a name are ignored by both filters.
        if (device.Name == null) return;
        if (device.Name.Contains("SAMRTCPR") || device.Name.Contains("SAM-RTCPR"))
        {
            var BLE = device.Name + "  " + String.Format("RSSI: {0} dBm | ID: {1}", device.Rssi, device.Id.ToString());



            // A match stops the scan without awaiting it and starts Connect_DeviceAsync without
            // awaiting it, so the handler returns at once.
            scannedDevices.Add(e.Device);
            status_notification.Text = $" BLE-CRP DEVICE FOUND =>  STEP 3 CONNECT TO BLE-CPR DEVICE...";

            CrossBluetoothLE.Current.Adapter.StopScanningForDevicesAsync();

            Connect_DeviceAsync();

        }

    }
    async Task<bool> AreBluetoothPermissionsGrantedAsync()
    {
        // True only for Granted; every other status gives false.
        var status = await Permissions.CheckStatusAsync<Permissions.Bluetooth>();
        return status == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;
    }
    async Task<Microsoft.Maui.ApplicationModel.PermissionStatus> CheckAndRequestBlePermissionAsync()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Bluetooth>();
        // The user is prompted only when the current status isn't Granted, and whatever the
        // request yields is returned.
        if (status != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
        {
            status = await Permissions.RequestAsync<Permissions.Bluetooth>();
        }

        return status;
    }
    private void CPR3s_DeviceDiscovered(object? sender, DeviceEventArgs e)
    {
        var device = e.Device;
        if (device.Name == null) return;
        // Trailing null characters are removed before matching. Besides the PICO match, this
        // filter only adds tracing of the adapter state and the connected-device count.
        var trimmedDeviceName = device.Name.TrimEnd('\0');
        if (trimmedDeviceName.Contains("PICO"))
        {
            scannedDevices.Add(e.Device);
            var RSSI = device.Rssi;
            if (RSSI <= 0) { RSSI *= -1; }
            var b = CrossBluetoothLE.Current;
            var a = CrossBluetoothLE.Current.Adapter;
            var devices = new List<IDevice>(a.ConnectedDevices);
            var isP = b.State == BluetoothState.On;
            Trace.WriteLine($"isp = {isP}   ");
            Trace.WriteLine($"connected # = {devices.Count}");
            var BLE = device.Name + "  " + String.Format("RSSI: {0} dBm | ID: {1}", device.Rssi, device.Id.ToString());
            Trace.WriteLine($"isp = {BLE}   ");
            CrossBluetoothLE.Current.Adapter.StopScanningForDevicesAsync();
            Connect_DeviceAsync();


        }

    }
    #endregion

    /// <summary>
    /// Flips isListExpanded and the list view's AlwaysExpanded together, then returns the new
    /// state: true means the list is now expanded.
    /// </summary>
    public bool enableSessionReplayListView()
    {
        if (isListExpanded)
        {
            isListExpanded = false;
            SessionReportListView.AlwaysExpanded = false;
            return isListExpanded;
        }
        else
        {
            isListExpanded = true;
            SessionReportListView.AlwaysExpanded = true;
            return isListExpanded;
        }


    }
    protected async override void OnAppearing()
    {
        base.OnAppearing();

    }
   
   
   
    private void popupRecordingVideo(object sender, EventArgs e)
    {
        // Speech is stopped before playback begins. If loading the file fails, the error is traced
        // and _playbox keeps its current visibility.
        stopSpeeching();
        try
        {
            GetPlaybackMedialElement(filename);
            _playbox.IsVisible = true;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }

    }
}
