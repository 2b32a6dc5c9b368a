/*
 * Drives the page's start-up and its return visits. The first appearance reads stored curator
 * settings, syncs identity and license with the cloud curator registry, joins pub/sub channels,
 * asks for runtime permissions and reconnects saved Bluetooth CPR devices. Later appearances
 * refresh icons, registry data and the camera. LoadContentAndConfig seeds a local identity record
 * when none exists, then calls LoadContents, which finds the registry entity by stored machine ID,
 * then by device ID, or else registers a new one with a fresh 8-digit code. That code feeds
 * MicroCode, the QR link, pub/sub and the Bluetooth manager, so loading must finish first.
 */
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Syncfusion.Maui.Buttons;
using Newtonsoft.Json;
using DravaRen;
using DravaRen.Data;
using DravaRen.Helpers;
using VelleRio.CloudService.Azure.TableDataEntity;
using DeviceService;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Media;

namespace TalmeRix;

/// <summary>
/// AXICPRPersonalMainPage  Page
/// </summary>
/// 
public partial class AXICPRPersonalMainPage : ContentPage
{
    public ObservableCollection<EvalUserViewModel> EvalUserltems { get; set; }

    public bool IsEnablePELTAVIABook { get; set; } = false;
    public bool IsEnableCPREval { get; set; } = false;
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
    }
    /// <summary>
    /// Runs every time the page appears. The screen is kept awake while the page is shown and
    /// released again in OnDisappearing. All other work is queued through the dispatcher, so the
    /// override returns at once. The _IsLoaded flag separates the full first start-up from the
    /// lighter refresh done on later visits.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        DeviceDisplay.KeepScreenOn = true;
        Dispatcher.Dispatch(async () =>
        {

            // Catches failures of this queued block only. The nested dispatch at first start-up
            // runs as a separate callback and carries its own try, so its exceptions are not
            // caught here.
            try
            {
                if (!_IsLoaded)
                {
                    // The flag is set before any awaited work. A second appearance during the
                    // first start-up's delays therefore takes the refresh branch instead of
                    // starting the full sequence again.
                    _IsLoaded = true;
                    // Defers the full start-up by 1.2 seconds after the page appears. The work
                    // then runs in a second dispatched callback that shows the busy indicator for
                    // its whole length.
                    await Task.Delay(1200);
                    Dispatcher.Dispatch(async () =>
                    {
                        busyindicator.IsVisible = true;
                        busyindicator.IsRunning = true;
                        try
                        {
                            DataItem coomonrootdata = LocalStorageController.Instance.GetCommonDataItem();
                            // CuratorMode chooses which mode toggle starts checked and whether the
                            // back button shows. Any other value, including null, leaves both
                            // controls as they are.
                            var currentmode = coomonrootdata.Properties.Get("CuratorMode") as string;
                            switch (currentmode)
                            {
                                case "PublicCurator":
                                    aicprpublicmode.IsChecked = true;
                                    backButton.IsVisible = true;
                                    break;
                                case "ProfessionalCurator":
                                    aicprpromode.IsChecked = true;
                                    backButton.IsVisible = false;
                                    break;
                            }
 
                            // Must finish before the pub/sub connection below, because it fills
                            // MicroCode from local storage and the cloud registry.
                            await LoadContentAndConfig();

                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.Connect(this.MicroCode);

                            // A stored share code joins a second channel 500 ms after the page's
                            // own channel and is echoed into the message editor. Blank or
                            // whitespace-only codes are skipped.
                            var shareocde = coomonrootdata.Properties.Get("CuratorShareMicroCode") as string;
                            if (!string.IsNullOrWhiteSpace(shareocde))
                            {
                                await Task.Delay(500);
                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.Connect(shareocde);
                                editMessage.Text = shareocde;
                            }
                            // After a two-second pause, the AXICPR data item is checked for a
                            // BluetoothDeviceList child. When it is absent, an empty one with an
                            // upper-case GUID is added and saved at once, so the reconnect code
                            // below can enumerate it.
                            await Task.Delay(2000);
                            DataItem subitems = LocalStorageController.Instance.GetAXICPRDataItem();
                            DataItem bluetoothdeviceslist = subitems.GetDataItemByName("BluetoothDeviceList");
                            if (bluetoothdeviceslist == null)
                            {
                                bluetoothdeviceslist = new DataItem() { Name = "BluetoothDeviceList", Guid = Guid.NewGuid().ToString().ToUpper(), Properties = new DravaRen.Data.Properties() { }, Items = new List<DataItem>() { } };
                                subitems.Items.Add(bluetoothdeviceslist);
                                LocalStorageController.Instance.SaveAXICPRDataItem();
                            }


                            // Runtime permissions are asked one after another in this order:
                            // location, storage read, storage write, media. None of the returned
                            // statuses is used here, so a refusal does not stop the start-up.
                            await CheckAndRequestLocationPermission();

                            await CheckAndRequestStorageReadPermission();
                            await CheckAndRequestStorageWritePermission();
                            await CheckAndRequestMediaPermission();

                            // Bluetooth permission is only checked here, without a prompt. When it
                            // is not granted, the else branch at the end of this block asks for
                            // it, and no device connection is tried in this pass.
                            bool hasblucetooth = await CheckBluetoothStatus();
                            if (hasblucetooth)
                            {
                                // With the adapter off, it is switched on and given one second
                                // before reconnecting. When it is already on, the else branch runs
                                // the same reconnect steps without that wait or the first toast.
                                if (!DeviceService.BluetoothDeviceServiceManager.Instance.IsOn())
                                {
                                    await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                    await Task.Delay(1000);

                                    SystemMessageHelper.ToastMessage("CPR 장치에  연결을 시도합니다.", ToastDuration.Long);
                                    // The connect-device panel shows only when no device has ever
                                    // been saved in the list.
                                    if (bluetoothdeviceslist.Items.Count == 0)
                                    {
                                        connectDeviceGrid.IsVisible = true;
                                    }
                                    else
                                    {
                                        connectDeviceGrid.IsVisible = false;
                                    }

                                    // Only saved entries with a non-empty LastConnectedDeviceName
                                    // are collected, and the scan uses these names. For example,
                                    // two saved entries of which one lacks a name give a one-item
                                    // list. The toasts always quote the first name only.
                                    List<string> conecteddevices = new List<string>();
                                    foreach (var item in bluetoothdeviceslist.Items)
                                    {
                                        var candidate = item.Properties.Get("LastConnectedDevice") as string;
                                        var candidatestr = item.Properties.Get("LastConnectedDeviceName") as string;
                                        if (!string.IsNullOrEmpty(candidatestr))
                                            conecteddevices.Add(candidatestr);
                                    }
                                    if (conecteddevices.Count > 0)
                                    {
                                        SystemMessageHelper.ToastMessage("CPR 장치" + conecteddevices.FirstOrDefault() + "에  연결을 시도합니다.", ToastDuration.Long);
                                        // The scan returns the found devices or null. Each found
                                        // device is then connected by its Id, with a toast for
                                        // every one that fails. The reconnect panel is hidden when
                                        // the scan returned a list and shown when it returned
                                        // null.
                                        var founddevices = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(conecteddevices);
                                        if (founddevices != null)
                                        {
                                            foreach (var item in founddevices)
                                            {
                                                var devicelink = await BluetoothDeviceServiceManager.Instance.ConnectKnown(item.Id);
                                                if (devicelink == null)
                                                {
                                                    SystemMessageHelper.ToastMessage("CPR 장치" + conecteddevices.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long);
                                                }
                                            }
                                            reconnectDeviceGrid.IsVisible = false;
                                        }
                                        else
                                        {
                                            reconnectDeviceGrid.IsVisible = true;
                                            SystemMessageHelper.ToastMessage("CPR 장치" + conecteddevices.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long);
                                        }
                                    }
                                }
                                else
                                {
                                    // Same panel and reconnect steps as above, for an adapter that
                                    // was already on.
                                    if (bluetoothdeviceslist.Items.Count == 0)
                                    {
                                        connectDeviceGrid.IsVisible = true;
                                    }
                                    else
                                    {
                                        connectDeviceGrid.IsVisible = false;
                                    }

                                    List<string> conecteddevices = new List<string>();
                                    foreach (var item in bluetoothdeviceslist.Items)
                                    {
                                        var candidate = item.Properties.Get("LastConnectedDevice") as string;
                                        var candidatestr = item.Properties.Get("LastConnectedDeviceName") as string;
                                        if (!string.IsNullOrEmpty(candidatestr))
                                            conecteddevices.Add(candidatestr);
                                    }
                                    if (conecteddevices.Count > 0)
                                    {
                                        SystemMessageHelper.ToastMessage("CPR 장치" + conecteddevices.FirstOrDefault() + "에  연결을 시도합니다.", ToastDuration.Long);
                                        var founddevices = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(conecteddevices);
                                        if (founddevices != null)
                                        {
                                            foreach (var item in founddevices)
                                            {
                                                var devicelink = await BluetoothDeviceServiceManager.Instance.ConnectKnown(item.Id);
                                                if (devicelink == null)
                                                {
                                                    SystemMessageHelper.ToastMessage("CPR 장치" + conecteddevices.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long);
                                                }
                                            }
                                            reconnectDeviceGrid.IsVisible = false;
                                        }
                                        else
                                        {
                                            reconnectDeviceGrid.IsVisible = true;
                                            SystemMessageHelper.ToastMessage("CPR 장치" + conecteddevices.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Prompts for Bluetooth access. The outcome is not used, so
                                // reconnection is not attempted again during this start-up.
                                await RequestBluetoothAccess();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure in the steps above is only traced. The camera, network
                            // icon and busy indicator steps below still run.
                            Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                        }
                        // The camera starts only when at least one camera was detected.
                        if (cameraView.NumCamerasDetected > 0)
                        {
                            await cameraView.StartCameraAsync();
                        }
                        // The network icon reflects connectivity at this moment only. It is set
                        // again on each later visit and inside LoadContents.
                        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                        {
                            InternetConnectionIocon = "internet_connection.png";
                        }
                        else
                        {
                            InternetConnectionIocon = "internet_connection_x.png";
                        }

                        this.OnPropertyChanged("InternetConnectionIocon");

                        busyindicator.IsVisible = false;
                        busyindicator.IsRunning = false;
                    });

                }
                else
                {
                    
                    // Return visits: after a 10 ms yield, status is refreshed from stored data and
                    // current device state, without the permission and reconnect steps.
                    await Task.Delay(10);
                    DataItem axicprdataItem = LocalStorageController.Instance.GetAXICPRDataItem();
                    DataItem bluetoothdeviceslist = axicprdataItem.GetDataItemByName("BluetoothDeviceList");
                    // When the BluetoothDeviceList child is missing, the null-conditional makes
                    // this comparison false, so the connect panel is hidden. The panel shows only
                    // for a list that exists and is empty.
                    if (bluetoothdeviceslist?.Items.Count == 0)
                    {
                        connectDeviceGrid.IsVisible = true;
                    }
                    else
                    {
                        connectDeviceGrid.IsVisible = false;
                    }

                    if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                    {
                        InternetConnectionIocon = "internet_connection.png";
                    }
                    else
                    {
                        InternetConnectionIocon = "internet_connection_x.png";
                    }

                    // The Bluetooth icon follows the manager's IsConnected flag, which the first
                    // start-up's reconnect may have set.
                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                    {
                        BluetoothConnectionIocon = "bluetooth_96.png";
                    }
                    else
                    {
                        BluetoothConnectionIocon = "disconnect_b_50.png";
                    }

                    this.OnPropertyChanged("InternetConnectionIocon");
                    this.OnPropertyChanged("BluetoothConnectionIocon");
                    // Registry data is reloaded on every visit, which can also update MicroCode
                    // and the license state before the camera restarts.
                    await LoadContents();
                    await cameraView.StartCameraAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            }
        });
    }
    /// <summary>
    /// Releases the screen wake lock and stops the camera when one exists, mirroring the start
    /// steps in OnAppearing.
    /// </summary>
    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        DeviceDisplay.KeepScreenOn = false;
        if (cameraView.NumCamerasDetected > 0)
        {
            await cameraView.StopCameraAsync();
        }
    }

    /// <summary>
    /// Returns the storage-read status and requests it only when it is not already granted. On iOS
    /// a denied status is returned as is, because the app cannot ask there again. In every other
    /// case the result of the system prompt is returned.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestStorageReadPermission()
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
        if (status == PermissionStatus.Granted)
        {
            return status;
        }
        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // On iOS once a permission has been denied it may not be requested again from the application
            return status;
        }
        if (Permissions.ShouldShowRationale<Permissions.StorageRead>())
        {
        }
        status = await Permissions.RequestAsync<Permissions.StorageRead>();
        return status;
    }
    /// <summary>
    /// Same check-then-request pattern for storage write. Granted returns at once, an iOS denial
    /// returns without a prompt, and anything else prompts and returns the answer.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestStorageWritePermission()
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
        if (status == PermissionStatus.Granted)
        {
            return status;
        }
        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // On iOS once a permission has been denied it may not be requested again from the application
            return status;
        }
        if (Permissions.ShouldShowRationale<Permissions.StorageWrite>())
        {
        }
        status = await Permissions.RequestAsync<Permissions.StorageWrite>();
        return status;
    }
    /// <summary>
    /// Same pattern for media access. The returned status is the final answer after any prompt.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestMediaPermission()
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Media>();
        if (status == PermissionStatus.Granted)
        {
            return status;
        }
        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // On iOS once a permission has been denied it may not be requested again from the application
            return status;
        }
        if (Permissions.ShouldShowRationale<Permissions.Media>())
        {
        }
        status = await Permissions.RequestAsync<Permissions.Media>();
        return status;
    }

    /// <summary>
    /// Same pattern for location while in use. The start-up sequence asks for this one first.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestLocationPermission()
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        if (status == PermissionStatus.Granted)
        {
            return status;
        }
        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // On iOS once a permission has been denied it may not be requested again from the application
            return status;
        }
        if (Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>())
        {
        }
        status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        return status;
    }
    private void SaveConfigData()
    {
    }
    private void SaveLastPlayedContent(string guid)
    {
    }
    /// <summary>
    /// Prepares the local identity, then loads registry data. When no MachineID is stored, it
    /// creates an upper-case GUID as MachineID, records the creation time in round-trip format,
    /// sets a default name and description, and starts in ProfessionalCurator mode. It saves these
    /// before reading any values back.
    /// </summary>
    private async Task LoadContentAndConfig()
    {
        DataItem coomonrootdata = LocalStorageController.Instance.GetCommonDataItem();
        if (string.IsNullOrEmpty(coomonrootdata?.Properties.Get("MachineID") as string))
        {
            coomonrootdata.Properties.Set<string>("MachineID", Guid.NewGuid().ToString().ToUpper());
            coomonrootdata.Properties.Set<string>("Date", DateTime.Now.ToString("o"));
            coomonrootdata.Properties.Set<string>("Name", "evvaZo AI CPR Curator");
            coomonrootdata.Properties.Set<string>("Description", "evvaZo AI CPR Curator System for CPR Educations");
            coomonrootdata.Properties.Set<string>("CuratorMode", "ProfessionalCurator");
            LocalStorageController.Instance.SaveCommonDataItem();
            System.Diagnostics.Trace.WriteLine(string.Format("{0}, {1}", coomonrootdata.Guid, coomonrootdata.Name));
        }

        DeviceName = coomonrootdata.Properties.Get("Name") as string;
        DeviceDescription = coomonrootdata.Properties.Get("Description") as string;
        MicroCode = coomonrootdata.Properties.Get("Ukey") as string;
        AdminID = coomonrootdata.Properties.Get("KioskAdminID") as string;
        string currenttargetmode = coomonrootdata.Properties.Get("KioskMode") as string;

        // A missing Ukey becomes "00000000", which selects the default QR link. Any other code is
        // appended as qncode; for example, code 12345678 gives a link ending in qncode=12345678.
        MicroCode = coomonrootdata.Properties.Get("Ukey") != null ? coomonrootdata.Properties.Get("Ukey") as string : "00000000";
        if (string.Equals(MicroCode, "00000000"))
        {
            MicroQRCode = "https://www.curator-link.example/default";
        }
        else
        {
            string uqide = MicroCode;
            MicroQRCode = "https://www.curator-link.example/?mpath=q&qncode=" + uqide;
        }
        this.OnPropertyChanged(nameof(MicroQRCode));
        // Loads registry data last, so values set here can still be replaced from the cloud.
        await LoadContents();
    }
    /// <summary>
    /// These are plain auto-properties without change notification. Each update that the UI must
    /// show is followed by an explicit OnPropertyChanged call.
    /// </summary>
    public string AdminID { get; set; }
    public string DeviceName { get; set; }
    public string DeviceDescription { get; set; }
    public string MicroCode { get; set; }
    public string LicIocon { get; set; }
    public string StatusText { get; set; }
    /// <summary>
    /// Returns length random decimal digits. The builder holds "0123456789" repeated length times,
    /// so each digit can appear up to length times. The characters are shuffled by sorting on fresh
    /// GUIDs, and the first length are taken. For length 8 the pool has 80 characters, and a result
    /// such as 07735190 is possible, with repeats and a leading zero. Length 0 gives an empty
    /// string.
    /// </summary>
    public string gen_Digits(int length)
    {
        char[] _numchars = new StringBuilder().Insert(0, "0123456789", length).ToString().ToCharArray();
        return String.Join("", _numchars.OrderBy(o => Guid.NewGuid()).Take(length));
    }
    /// <summary>
    /// Syncs this curator with the cloud registry and refreshes identity, code and license state.
    /// Without internet it only sets the offline icon and status text. Online, it looks the entity
    /// up by stored MachineID, then by platform and device ID. When both fail it registers a new
    /// entity; when found by device ID it copies the registry's fields into local storage; when
    /// found by MachineID it refreshes license, name, description and code. It ends by handing
    /// MicroCode to the Bluetooth manager and saving the common data item.
    /// </summary>
    private async Task LoadContents()
    {
        DataItem currentDataItems = LocalStorageController.Instance.GetCommonDataItem();
        var machineid = currentDataItems.Properties.Get("MachineID") as string;
        System.Diagnostics.Trace.WriteLine(string.Format("machineid = {0}", machineid));
        if (currentDataItems != null)
        {
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                InternetConnectionIocon = "internet_connection.png";
            }
            else
            {
                InternetConnectionIocon = "internet_connection_x.png";
            }
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                // The device ID from banditoth's provider identifies this handset, both for the
                // fallback lookup and for binding an entity to the device.
                var deviceIdProvider = new banditoth.MAUI.DeviceId.DeviceIdProvider();
                var deviceId = deviceIdProvider.GetDeviceId();
                // An empty MachineID skips the first lookup and goes straight to the device-ID
                // lookup.
                PELTAVIACuratorDataEntity? entity = string.IsNullOrEmpty(machineid) ? null : await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityBuCuratorGuidAsync(machineid);
                if (entity == null)
                {
                    entity = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByCuratorUIDAsync("Android", deviceId);
                    var checkentity = entity;
                    if (checkentity == null)
                    {

                        System.Diagnostics.Trace.WriteLine(string.Format("_currentDataItems.Guid = {0}, SignInUserID = {1}", currentDataItems.Properties.Get("Name") as string, currentDataItems.Properties.Get("Description") as string));
                        // The new entity is keyed by the stored MachineID and filled with the
                        // local name and description, this handset's device ID and a UTC
                        // registration time.
                        PELTAVIACuratorDataEntity newentity = new PELTAVIACuratorDataEntity(machineid, "AndroidSMARTKiosk")
                        {
                            RegisterationDate = DateTime.UtcNow,
                            CuratorName = currentDataItems.Properties.Get("Name") as string,
                            CuratorDescription = currentDataItems.Properties.Get("Description") as string,
                            Version = "1.0",
                            CuratorPlatform = "Android",
                            CuratorDeviceUID = deviceId,
                        };


                        // Draws an 8-digit code and draws again while the registry already has an
                        // entity with that code, pausing 100 ms between tries. Losing internet
                        // ends the loop. For example, if 48213307 is taken and 90126745 is free,
                        // the second draw is kept.
                        string uqide = gen_Digits(8);
                        entity = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(uqide);
                        var checkliveconnectionentity = entity;
                        while (checkliveconnectionentity != null)
                        {
                            uqide = gen_Digits(8);
                            entity = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(uqide);
                            checkliveconnectionentity = entity;
                            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                                break;
                            await Task.Delay(100);
                        }
                        // The code is assigned only when the last draw was free. When the loop
                        // ended on lost connectivity with a taken code, the entity's MicroCode is
                        // left as constructed.
                        if (checkliveconnectionentity == null)
                            newentity.MicroCode = uqide;

                        // The code goes into Ukey in local storage, which the save at the end of
                        // the online branch persists. It also drives the QR link before the new
                        // entity is saved to the registry.
                        currentDataItems.Properties.Set<string>("Ukey", newentity.MicroCode);
                        MicroCode = newentity.MicroCode;
                        this.OnPropertyChanged(nameof(MicroCode));

                        if (string.Equals(MicroCode, "00000000"))
                        {
                            MicroQRCode = "https://www.curator-link.example/default";
                        }
                        else
                        {
                            MicroQRCode = "https://www.curator-link.example/?mpath=q&qncode=" + MicroCode;
                        }
                        this.OnPropertyChanged(nameof(MicroQRCode));

                        await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(newentity);
                    }
                    else
                    {
                        // Found by device ID: the entity's license key is looked up. The license
                        // icon is set when the returned key matches, set to the crossed icon when
                        // no license is found, and left unchanged when a license comes back with a
                        // different key.
                        if (entity != null)
                        {
                            VelleRio.CloudService.Azure.TableDataEntity.MicroPlatformLicenseKeyDataEntity licensentity = await VelleRio.CloudService.Azure.CloudServices.ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(entity.CuratorLicenseKey);
                            if (licensentity != null)
                            {
                                if (licensentity.PartitionKey == entity.CuratorLicenseKey)
                                {
                                    LicIocon = "license.png";
                                }
                            }
                            else
                            {
                                LicIocon = "license_x.png";
                            }
                        }
                        // The registry's values replace the local ones, including MachineID, so
                        // later loads find the entity on the first lookup.
                        currentDataItems.Properties.Set<string>("MachineID", checkentity.RowKey);
                        currentDataItems.Properties.Set<string>("Name", checkentity.CuratorName);
                        currentDataItems.Properties.Set<string>("Description", checkentity.CuratorDescription);
                        currentDataItems.Properties.Set<string>("KioskAdminID", checkentity.CuratorAdminID);
                        currentDataItems.Properties.Set<string>("KioskMode", checkentity.CuratorOperationMode);
                        currentDataItems.Properties.Set<string>("Ukey", checkentity.MicroCode);
                        currentDataItems.Properties.Set<string>("LicenseKey", checkentity.CuratorLicenseKey);
                        currentDataItems.Properties.Set<string>("LicenseKeyStatus", checkentity.CuratorLicenseStatus);
                        LocalStorageController.Instance.SaveCommonDataItem();


                        // The properties are then read back from storage, so the page shows
                        // exactly what was saved.
                        DeviceName = currentDataItems.Properties.Get("Name") as string;
                        DeviceDescription = currentDataItems.Properties.Get("Description") as string;
                        MicroCode = currentDataItems.Properties.Get("Ukey") as string;
                        AdminID = currentDataItems.Properties.Get("KioskAdminID") as string;

                        MicroCode = currentDataItems.Properties.Get("Ukey") as string;
                        this.OnPropertyChanged(nameof(MicroCode));
                        this.OnPropertyChanged(nameof(AdminID));
                        this.OnPropertyChanged(nameof(DeviceName));
                        this.OnPropertyChanged(nameof(DeviceDescription));
                        if (string.Equals(MicroCode, "00000000"))
                        {
                            MicroQRCode = "https://www.curator-link.example/default";
                        }
                        else
                        {
                            string uqide = MicroCode;
                            MicroQRCode = "https://www.curator-link.example/?mpath=q&qncode="+ uqide;
                        }
                        this.OnPropertyChanged(nameof(MicroQRCode));
                        var currenttargetmode = currentDataItems.Properties.Get("KioskMode") as string;
                    }
                }
                else
                {
                    // Found by MachineID: a license key that resolves stores the key and its
                    // status locally. An empty or unresolved key clears both to empty strings and
                    // shows the crossed license icon. Each case saves at once.
                    if (!string.IsNullOrEmpty(entity.CuratorLicenseKey))
                    {
                        VelleRio.CloudService.Azure.TableDataEntity.MicroPlatformLicenseKeyDataEntity licensentity = await VelleRio.CloudService.Azure.CloudServices.ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(entity.CuratorLicenseKey);
                        if (licensentity != null)
                        {
                            System.Diagnostics.Trace.WriteLine(licensentity.PartitionKey + " - " + entity.CuratorLicenseKey);
                            if (licensentity.PartitionKey == entity.CuratorLicenseKey)
                            {
                                LicIocon = "license.png";
                            }
                            currentDataItems.Properties.Set<string>("LicenseKey", entity.CuratorLicenseKey);
                            currentDataItems.Properties.Set<string>("LicenseKeyStatus", entity.CuratorLicenseStatus);
                            LocalStorageController.Instance.SaveCommonDataItem();
                        }
                        else
                        {
                            LicIocon = "license_x.png";
                            currentDataItems.Properties.Set<string>("LicenseKey", string.Empty);
                            currentDataItems.Properties.Set<string>("LicenseKeyStatus", string.Empty);
                            LocalStorageController.Instance.SaveCommonDataItem();
                        }
                    }
                    else
                    {
                        LicIocon = "license_x.png";
                        currentDataItems.Properties.Set<string>("LicenseKey", string.Empty);
                        currentDataItems.Properties.Set<string>("LicenseKeyStatus", string.Empty);
                        LocalStorageController.Instance.SaveCommonDataItem();
                    }

                    // Name, description and code come from the registry entity and overwrite the
                    // local copies.
                    currentDataItems.Properties.Set<string>("Name", entity.CuratorName);
                    currentDataItems.Properties.Set<string>("Description", entity.CuratorDescription);
                    this.DeviceName = entity.CuratorName;
                    this.DeviceDescription = entity.CuratorDescription;
                    this.MicroCode = entity.MicroCode;
                    this.OnPropertyChanged(nameof(MicroCode));
                    this.OnPropertyChanged(nameof(AdminID));
                    this.OnPropertyChanged(nameof(DeviceName));
                    this.OnPropertyChanged(nameof(DeviceDescription));
                    // MicroCode and the QR link take the registry's code.
                    if (string.Equals(MicroCode, "00000000"))
                    {
                        MicroQRCode = "https://www.curator-link.example/default";
                    }
                    else
                    {
                        string uqide = MicroCode;
                        MicroQRCode = "https://www.curator-link.example/?mpath=q&qncode=" + uqide;
                    }
                    this.OnPropertyChanged(nameof(MicroQRCode));

                    currentDataItems.Properties.Set<string>("Ukey", entity.MicroCode);
                    // An entity not yet bound to a device takes this handset's ID and the Android
                    // platform and is saved back. An entity that is already bound is left as is.
                    if (string.IsNullOrEmpty(entity.CuratorDeviceUID))
                    {
                        entity.CuratorDeviceUID = deviceId;
                        entity.CuratorPlatform = "Android";
                        await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(entity);
                    }
                }
                // The Bluetooth manager receives the resolved code after every online load.
                DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode = MicroCode;

                SaveConfigData();
                LocalStorageController.Instance.SaveCommonDataItem();
                StatusText = "연결됨....";
            }
            else
            {
                StatusText = "연결 안됨....";
            }
        }
    }
    
    public ObservableCollection<PELTAVIABookViewModel> Contentltems { get; set; }

    public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { get; set; }

    public PELTAVIABookViewModel CurrentSelectedPELTAVIABookViewModel
    {
        get; set;
    }

    /// <summary>
    /// Returns the first item in Contentltems whose Guid equals the argument, or null when none
    /// matches.
    /// </summary>
    private PELTAVIABookViewModel? GetMicroDocumentViewModel(string guid)
    {
        foreach (PELTAVIABookViewModel model in this.Contentltems)
        {
            if (model.Guid == guid) return model;
        }
        return null;
    }


    /// <summary>
    /// Reports whether Bluetooth permission is already granted, without prompting. Any other
    /// status, or an exception from the check, gives false.
    /// </summary>
    private async Task<bool> CheckBluetoothStatus()
    {
        try
        {
            var service = new BluetoothPermissions();
            var result = await service.CheckStatusAsync();
            Trace.WriteLine($"CheckBluetoothStatus = {result}");
            if (result == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }


    }
    /// <summary>
    /// Shows the Bluetooth permission prompt and returns true only for a granted answer. A denial
    /// or any exception gives false, and the status is traced.
    /// </summary>
    public async Task<bool> RequestBluetoothAccess()
    {
        try
        {
            var service = new BluetoothPermissions();
            var result = await service.RequestAsync();
            Trace.WriteLine($"RequestBluetoothAccess = {result}");
            if (result == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void cprEvalKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
    }

    private void cprEvalModeKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {

        });
    }
}

#pragma warning restore CS1591
