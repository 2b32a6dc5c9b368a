/*
 * Loads and refreshes this kiosk page's device identity, licence state, evaluation parameters and
 * video rotation. OnAppearing starts the camera. On the first appearance only, it pulls CPR
 * content and parameters and then switches to self-training mode; later appearances refresh the
 * connection icons and call LoadContents. LoadContents matches the locally stored common data item
 * against the cloud curator registry. When no record matches, it registers the device with a fresh
 * eight-digit micro code, then writes the results to local storage and to bound properties,
 * raising OnPropertyChanged by name. The media handler steps through the video list and returns to
 * self-training mode after the last video.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using Azure;
using Newtonsoft.Json;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;

using banditoth.MAUI.DeviceId;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Core.Primitives;

using RGPopup.Maui.Pages;
using RGPopup.Maui.Services;


using VelleRio.CloudService.Azure.TableDataEntity;
using TalmeRix.CloudServices;
using VelleRio.CloudService.Azure.CloudServices;
using DeviceService;
using System.Net;
using System.Text.Json;

namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage : ContentPage


{
    /// <summary>
    /// Keeps a per-machine parameter file named "{machineid}.PARAM.JSON" in the app data directory
    /// and uses the same name as the blob name in axicprdatacontainer. When the local file is
    /// absent, it seeds and uploads new parameters; when it exists, it downloads over it and
    /// reloads it. Either way, it hands the resulting object to every panel in CPREvalltems.
    /// </summary>
    private async Task DownloadCPRParameterData()
    {
        // Reset before any check, so the property holds a fresh empty object if storage has no
        // item, the machine id is empty or the download fails. In those cases no panel is updated,
        // and panels keep whatever parameters they held before.
        CurrentCPREvalParamters = new CPREvalParamters();
        var _currentDataItems = DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem();
        if (_currentDataItems != null)
        {
            string machineid = _currentDataItems.Properties.Get("MachineID") as string;

            if (!string.IsNullOrEmpty(machineid))
            {
                // For a machine id "ABC", this gives "<AppDataDirectory>/ABC.PARAM.JSON", and the
                // blob name is "ABC.PARAM.JSON".
                string downloadFilepath = System.IO.Path.Combine(FileSystem.AppDataDirectory, $"{machineid}.PARAM.JSON");

                if (System.IO.File.Exists(downloadFilepath)==false)
                { 
                    // The new parameter set is stamped with the machine id and the current UTC
                    // time before it is saved, so the uploaded file carries both.
                    CurrentCPREvalParamters.Guid = machineid;
                    CurrentCPREvalParamters.Date = DateTime.UtcNow;
                    // Must be saved before the upload, because the upload reads from
                    // downloadFilepath.
                    DravaRen.Data.DataController.SaveDataObject(downloadFilepath, CurrentCPREvalParamters);
                    await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(downloadFilepath, $"{machineid}.PARAM.JSON", axicprdatacontainer);

                    foreach (var panel in CPREvalltems)
                    {
                        panel.CurrentCPREvalParamters = CurrentCPREvalParamters;
                    }
                }
                else
                {
                    // Downloads into the same local path, replacing the existing file's content
                    // when the call reports success.
                    bool result = await ElleRelCloudServiceManagerV2.Instance.DownloadFileFromContainerAsync(downloadFilepath, $"{machineid}.PARAM.JSON", axicprdatacontainer);
                    if (result == true)
                    {
                        // Loaded only after a successful download, so panels never receive an
                        // object deserialized from a file that this call did not refresh.
                        CurrentCPREvalParamters = DravaRen.Data.DataController.LoadDataObject<CPREvalParamters>(downloadFilepath);

                        foreach (var panel in CPREvalltems)
                        {
                            panel.CurrentCPREvalParamters = CurrentCPREvalParamters;
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Plain auto-property; it is filled from AppInfo on the first appearance and announced with an
    /// explicit OnPropertyChanged call.
    /// </summary>
    public string Version { get; set; }
    protected async override void OnAppearing()
    {
        base.OnAppearing();
        // Keeps the display awake for as long as the kiosk page may be shown.
        DeviceDisplay.KeepScreenOn = true;

        // The whole startup runs inside a dispatched delegate, so exceptions from it are caught
        // and traced below instead of escaping the async void override.
        Dispatcher.Dispatch(async () =>
        {
            try
            {
                // The camera is started on every appearance, but only when at least one camera is
                // detected and one is selected. The 500 ms wait precedes the start; a non-success
                // result is only traced.
                if(cameraView.NumCamerasDetected >0)
                {
                    if (cameraView.Camera != null)
                    {
                        await Task.Delay(500);
                        var cameraStatus = await cameraView.StartCameraAsync();
                        if (cameraStatus != Camera.MAUI.CameraResult.Success)
                        {
                            Trace.WriteLine($"StartCameraAsync = {cameraStatus.ToString()}");
                        }
                    }
                }

                // _IsLoaded splits the first appearance from later ones. The first pass downloads
                // content and parameters; every later pass refreshes the icons and the registry
                // data instead.
                if (_IsLoaded == false)
                {
                    // Set before the awaits, so an appearance that arrives while the downloads are
                    // still running takes the refresh branch rather than downloading again.
                    _IsLoaded = true;

                    Version = AppInfo.Current.VersionString;
                    OnPropertyChanged("Version");

                    await DownloadCPRContent();

                    // Runs after DownloadCPRContent has completed, and the 1200 ms pause follows
                    // before the mode switch is dispatched.
                    await DownloadCPRParameterData();
                    await Task.Delay(1200);

                    // Mode setup and the timer reset are queued as a separate dispatch, so they
                    // run after the current delegate returns.
                    Dispatcher.Dispatch(async () =>
                    {
                        SetSeflTrainingMode();
                        ResetSysTimer();
                    });
                    return;
                }
                else
                {

                    // A short yield before the icon and registry refresh on repeat appearances.
                    await Task.Delay(10);
                    if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                    {
                        // The icon strings are image file names; the two OnPropertyChanged calls
                        // below make the bindings reread them.
                        InternetConnectionIocon = "internet_connection.png";
                    }
                    else
                    {
                        InternetConnectionIocon = "internet_connection_x.png";
                    }
                    if (BluetoothDeviceServiceManager.Instance.IsConnected)
                    {
                        BluetoothConnectionIocon = "bluetooth_96.png";
                    }
                    else
                    {
                        BluetoothConnectionIocon = "disconnect_b_50.png";
                    }
                    OnPropertyChanged("InternetConnectionIocon");
                    OnPropertyChanged("BluetoothConnectionIocon");

                    await LoadContents();

                    // The null-conditional makes a null EvalUserltems count as no users, so
                    // HasCPREvalUser becomes false.
                    if (EvalUserltems?.Count > 0)
                    {
                        HasCPREvalUser = true;
                    }
                    else
                    {
                        HasCPREvalUser = false;
                    }
                    OnPropertyChanged("HasCPREvalUser");

                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }

        });
    }

    /// <summary>
    /// Stops the camera only when cameras were detected. This mirrors the start condition in
    /// OnAppearing, apart from the selected-camera check.
    /// </summary>
    protected async override void OnDisappearing()
    {
        base.OnDisappearing();

        if (cameraView.NumCamerasDetected > 0)
        {
            await cameraView.StopCameraAsync();
        }
    }

    /// <summary>
    /// Returns at once when already granted, and on iOS when denied. Otherwise it asks the
    /// rationale helper and then requests the permission, returning the status from the request.
    /// The three methods below follow the same steps for storage write, media and
    /// location-when-in-use.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestStorageReadPermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

        if (status == PermissionStatus.Granted)
            return status;

        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // On iOS once a permission has been denied it may not be requested again from the application
            return status;
        }

        Permissions.ShouldShowRationale<Permissions.StorageRead>();

        status = await Permissions.RequestAsync<Permissions.StorageRead>();
        return status;
    }

    /// <summary>
    /// Same check-then-request sequence as the storage read method, for the StorageWrite
    /// permission.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestStorageWritePermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

        if (status == PermissionStatus.Granted)
            return status;

        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // On iOS once a permission has been denied it may not be requested again from the application
            return status;
        }

        Permissions.ShouldShowRationale<Permissions.StorageWrite>();

        status = await Permissions.RequestAsync<Permissions.StorageWrite>();
        return status;
    }

    /// <summary>
    /// Same check-then-request sequence, for the Media permission.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestMediaPermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Media>();

        if (status == PermissionStatus.Granted)
            return status;

        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // On iOS once a permission has been denied it may not be requested again from the application
            return status;
        }

        Permissions.ShouldShowRationale<Permissions.Media>();

        status = await Permissions.RequestAsync<Permissions.Media>();

        return status;
    }

    /// <summary>
    /// Same check-then-request sequence, for LocationWhenInUse; a Granted status means access while
    /// the app is in use.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestLocationPermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

        if (status == PermissionStatus.Granted)
            return status;

        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // On iOS once a permission has been denied it may not be requested again from the application
            return status;
        }

        Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>();

        status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

        return status;
    }


    void SaveConfigData()
    {
    }
    void SaveLastPlayedContent(String guid)
    {
    }
    /// <summary>
    /// First-run setup of the local identity, followed by a load of the display values. When no
    /// MachineID is stored, it creates one and writes default name, description and curator mode
    /// before saving. It then reads the stored values into the page and calls LoadContents.
    /// </summary>
    async Task LoadContentAndConfig()
    {
        var _currentDataItems = DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem();

        var machineid = _currentDataItems?.Properties.Get("MachineID") as string;

        if (string.IsNullOrEmpty(machineid))
        {
            // The new MachineID is an upper-cased GUID string, and the Date entry is local time in
            // round-trip "o" format.
            _currentDataItems.Properties.Set<string>("MachineID", Guid.NewGuid().ToString().ToUpper());
            _currentDataItems.Properties.Set<string>("Date", DateTime.Now.ToString("o"));
            _currentDataItems.Properties.Set<string>("Name", "evvaZo AI CPR Curator");
            _currentDataItems.Properties.Set<string>("Description", "evvaZo AI CPR Curator System for CPR Educations");
            _currentDataItems.Properties.Set<string>("CuratorMode", "ProfessionalCurator");
            // Saved at once, so LoadContents, which reads the same common data item, sees the new
            // MachineID.
            DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();
            Trace.WriteLine($"{_currentDataItems.Guid}, {_currentDataItems.Name}");
        }

        DeviceName = _currentDataItems.Properties.Get("Name") as string;
        DeviceDescription = _currentDataItems.Properties.Get("Description") as string;

        MicroCode = _currentDataItems.Properties.Get("Ukey") as string;
        AdminID = _currentDataItems.Properties.Get("KioskAdminID") as string;

        // A missing Ukey falls back to "00000000", which the check below treats as the marker for
        // the default portal link.
        MicroCode = _currentDataItems.Properties.Get("Ukey") != null ? _currentDataItems.Properties.Get("Ukey") as string : "00000000";

        // This choice between the two QR links is repeated in LoadContents, so the link always
        // follows the current micro code. For example, code 12345678 gives "...&qncode=12345678",
        // while "00000000" gives the default page.
        if (string.Equals(MicroCode, "00000000"))
        {
            MicroQRCode = "https://www.kiosk-portal.example/default";
        }
        else
        {
            MicroQRCode = "https://www.kiosk-portal.example/?mpath=q&qncode=" + MicroCode;
        }
        OnPropertyChanged("MicroQRCode");

        OnPropertyChanged("DeviceName");
        OnPropertyChanged("DeviceDescription");

        await LoadContents();
    }

    public String AdminID { get; set; }

    public String DeviceName { get; set; }
    public String DeviceDescription { get; set; }
    public String MicroCode { get; set; }
    public String LicIocon { get; set; }
    public String StatusText { get; set; }
    /// <summary>
    /// Builds a random string of length digits. It repeats "0123456789" length times, shuffles the
    /// characters by sorting on fresh GUIDs, and keeps the first length characters. For length 8,
    /// the pool has 80 characters with each digit eight times, so a result can repeat digits and
    /// may start with zero. A length of 0 returns an empty string.
    /// </summary>
    public string gen_Digits(int length)
    {
        var output = new StringBuilder();
        output.Insert(0, "0123456789", length);

        var input = output.ToString().ToCharArray();

        return String.Join("", input.OrderBy(o => Guid.NewGuid()).Take(length));
    }

    /// <summary>
    /// Matches the stored identity against the cloud curator registry whenever the device is
    /// online. It looks up the record by stored MachineID first, then by platform "Android" plus
    /// the device id. When neither finds a record, it registers a new one. Offline, it changes only
    /// the internet icon and StatusText.
    /// </summary>
    async Task LoadContents()
    {
        var currentDataItems = DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem();

        var machineid = currentDataItems.Properties.Get("MachineID") as string;


        Trace.WriteLine( $"machineid = {machineid}");




        if (currentDataItems != null)
        {

            // This icon is set here but not announced; the OnAppearing refresh path raises the
            // notification for it.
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

                var deviceIdProvider = new DeviceIdProvider();
                // The hardware device id links a reinstalled app to its existing registry record
                // through the second lookup.
                var id = deviceIdProvider.GetDeviceId();

                // An empty MachineID skips the lookup by GUID and goes straight to the lookup by
                // device id.
                var entity = string.IsNullOrEmpty(machineid) ? null : await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityBuCuratorGuidAsync(machineid);
                if (entity == null)
                {
                    var checkentity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByCuratorUIDAsync("Android", id);
                    if (checkentity == null)
                    {
                        Trace.WriteLine($"_currentDataItems.Guid = {currentDataItems.Properties.Get("Name") as string}, SignInUserID = {currentDataItems.Properties.Get("Description") as string}");

                        // The new record is keyed by the stored MachineID and a fixed
                        // "AndroidSMARTKiosk" value, and it takes its name and description from
                        // local storage.
                        var newentity = new PELTAVIACuratorDataEntity(machineid, "AndroidSMARTKiosk")
                        {
                            RegisterationDate = DateTime.UtcNow,
                            CuratorName = currentDataItems.Properties.Get("Name") as string,
                            CuratorDescription = currentDataItems.Properties.Get("Description") as string,
                            Version = "1.0",
                            CuratorPlatform = "Android",
                            CuratorDeviceUID = id,
                        };

                        // Candidate micro codes are drawn until the registry reports no record
                        // using the code. Every retry waits 100 ms, and the loop stops early if
                        // internet access drops.
                        var uqide = gen_Digits(8);

                        var checkliveconnectionentity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(uqide);
                        while (checkliveconnectionentity != null)
                        {
                            uqide = gen_Digits(8);
                            checkliveconnectionentity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(uqide);
                            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                                break;
                            await Task.Delay(100);
                        }
                        // The candidate is assigned only when it was confirmed unused. After an
                        // early exit, newentity.MicroCode keeps whatever value the constructor
                        // gave it, and that value is what gets stored as Ukey.
                        if (checkliveconnectionentity == null)
                        {
                            newentity.MicroCode = uqide;
                        }
                        currentDataItems.Properties.Set<string>("Ukey", newentity.MicroCode);

                        MicroCode = newentity.MicroCode;
                        OnPropertyChanged("MicroCode");
                        if (string.Equals(MicroCode, "00000000"))
                        {
                            MicroQRCode = "https://www.kiosk-portal.example/default";
                        }
                        else
                        {
                            MicroQRCode = "https://www.kiosk-portal.example/?mpath=q&qncode=" + MicroCode;
                        }
                        OnPropertyChanged("MicroQRCode");


                        // The registry record is saved last, after the micro code has been stored
                        // locally and published to the bindings.
                        await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(newentity);
                    }
                    else
                    {
                        // The registry's key is checked as below: it is kept only when its
                        // licence is found.
                        if (string.IsNullOrEmpty(checkentity.CuratorLicenseKey) == false)
                        {
                            // The licence is looked up by the record's key and counts as valid
                            // only when the returned entity's PartitionKey equals that key. If an
                            // entity returns with a different PartitionKey, LicIocon keeps its
                            // earlier value.
                            var checklinsece = await ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(checkentity.CuratorLicenseKey);
                            if (checklinsece != null)
                            {
                                if (checklinsece.PartitionKey == checkentity.CuratorLicenseKey)
                                {
                                    LicIocon = "license.png";
                                }
                            }
                            else
                            {
                                LicIocon = "license_x.png";
                            }
                        }
                        else
                        {
                            LicIocon = "license_x.png";
                        }
                        // The registry's RowKey replaces the local MachineID, so later lookups by
                        // GUID find this record directly.
                        currentDataItems.Properties.Set<string>("MachineID", checkentity.RowKey);
                        currentDataItems.Properties.Set<string>("Name", checkentity.CuratorName);
                        currentDataItems.Properties.Set<string>("Description", checkentity.CuratorDescription);
                        currentDataItems.Properties.Set<string>("KioskAdminID", checkentity.CuratorAdminID);
                        currentDataItems.Properties.Set<string>("KioskMode", checkentity.CuratorOperationMode);
                        currentDataItems.Properties.Set<string>("Ukey", checkentity.MicroCode);
                        // Licence key and status are copied only when the icon check above ended
                        // on "license.png"; otherwise both are stored as empty strings.
                        currentDataItems.Properties.Set<string>("LicenseKey", LicIocon == "license.png" ? checkentity.CuratorLicenseKey : string.Empty);
                        currentDataItems.Properties.Set<string>("LicenseKeyStatus", LicIocon == "license.png" ? checkentity.CuratorLicenseStatus : string.Empty);
                        DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();


                        DeviceName = currentDataItems.Properties.Get("Name") as string;
                        DeviceDescription = currentDataItems.Properties.Get("Description") as string;

                        MicroCode = currentDataItems.Properties.Get("Ukey") as string;
                        AdminID = currentDataItems.Properties.Get("KioskAdminID") as string;

                        MicroCode = currentDataItems.Properties.Get("Ukey") as string;
                        OnPropertyChanged("MicroCode");
                        OnPropertyChanged("AdminID");



                        OnPropertyChanged("DeviceName");
                        OnPropertyChanged("DeviceDescription");

                        if (string.Equals(MicroCode, "00000000"))
                        {
                            MicroQRCode = "https://www.kiosk-portal.example/default";
                        }
                        else
                        {
                            MicroQRCode = "https://www.kiosk-portal.example/?mpath=q&qncode=" + MicroCode;
                        }
                        OnPropertyChanged("MicroQRCode");
                    }
                }
                else
                {
                    // Same licence lookup for a record found by MachineID. Here the key and status
                    // are stored whenever the licence entity exists, even if the PartitionKey
                    // comparison fails.
                    if (string.IsNullOrEmpty(entity.CuratorLicenseKey) == false)
                    {
                        var checklinsece = await ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(entity.CuratorLicenseKey);
                        if (checklinsece != null)
                        {
                            Trace.WriteLine($"License key match = {checklinsece.PartitionKey == entity.CuratorLicenseKey}");
                            if (checklinsece.PartitionKey == entity.CuratorLicenseKey)
                            {
                                LicIocon = "license.png";
                            }
                            currentDataItems.Properties.Set<string>("LicenseKey", entity.CuratorLicenseKey);
                            currentDataItems.Properties.Set<string>("LicenseKeyStatus", entity.CuratorLicenseStatus);
                            DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();
                        }
                        else
                        {
                            LicIocon = "license_x.png";
                            currentDataItems.Properties.Set<string>("LicenseKey", string.Empty);
                            currentDataItems.Properties.Set<string>("LicenseKeyStatus", string.Empty);
                            DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();
                        }
                    }
                    else
                    {
                        LicIocon = "license_x.png";
                        currentDataItems.Properties.Set<string>("LicenseKey", string.Empty);
                        currentDataItems.Properties.Set<string>("LicenseKeyStatus", string.Empty);
                        DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();
                    }


                    // Name, description and micro code follow the registry record on every online
                    // load, so changes made in the registry reach the kiosk.
                    currentDataItems.Properties.Set<string>("Name", entity.CuratorName);
                    currentDataItems.Properties.Set<string>("Description", entity.CuratorDescription);

                    DeviceName = entity.CuratorName;
                    DeviceDescription = entity.CuratorDescription;
                    MicroCode = entity.MicroCode;

                    OnPropertyChanged("MicroCode");
                    OnPropertyChanged("AdminID");



                    OnPropertyChanged("DeviceName");
                    OnPropertyChanged("DeviceDescription");

                    if (string.Equals(MicroCode, "00000000"))
                    {
                        MicroQRCode = "https://www.kiosk-portal.example/default";
                    }
                    else
                    {
                        MicroQRCode = "https://www.kiosk-portal.example/?mpath=q&qncode=" + MicroCode;
                    }
                    OnPropertyChanged("MicroQRCode");

                    currentDataItems.Properties.Set<string>("Ukey", entity.MicroCode);

                    // Fills in the device id and platform on a record that lacks them, and saves
                    // the record only in that case.
                    if (string.IsNullOrEmpty(entity.CuratorDeviceUID))
                    {
                        entity.CuratorDeviceUID = id;
                        entity.CuratorPlatform = "Android";
                        await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(entity);
                    }
                }


                // The Bluetooth manager receives the resolved micro code after every online load,
                // including the value from a newly registered record.
                BluetoothDeviceServiceManager.Instance.CurrentMicroCode = MicroCode;

                SaveConfigData();

                DravaRen.Helpers.LocalStorageController.Instance.SaveCommonDataItem();

                // Status strings are Korean for "connected" and "not connected".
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
    public PELTAVIABookViewModel CurrentSelectedPELTAVIABookViewModel { get; set; }


    /// <summary>
    /// Linear search of Contentltems; returns the first item whose Guid equals the argument, or
    /// null when none matches.
    /// </summary>
    PELTAVIABookViewModel GetMicroDocumentViewModel(string guid)
    {
        foreach (var item in Contentltems)
        {
            if (item.Guid == guid)
            {
                return item;
            }
        }
        return null;
    }

    async Task<bool> CheckBluetoothStatus()
    {
        return true;
    }

    /// <summary>
    /// Any exception from the Bluetooth permission request is swallowed and reported as false, so
    /// callers get true only for Granted.
    /// </summary>
    public async Task<bool> RequestBluetoothAccess()
    {
        try
        {
            var bluetoothStatus = await new BluetoothPermissions().RequestAsync();
            System.Diagnostics.Trace.WriteLine($"RequestBluetoothAccess = {bluetoothStatus}");
            return bluetoothStatus == PermissionStatus.Granted;
        }
        catch (Exception)
        {
        }
        return false;
    }

    void cprEvalKindSelection_SelectionChanged(System.Object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
    }

    void cprEvalModeKindSelection_SelectionChanged(System.Object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        { 
        });
    }

    async void deviceGroup_CheckedChanged(object sender, Syncfusion.Maui.Buttons.CheckedChangedEventArgs e)
    { 
    }

    /// <summary>
    /// Copies the tapped user's name, code, contact, age and gender into every panel whose
    /// IsSelected is true. Each of those panels is refreshed with Update and gets its own toast,
    /// which says in Korean that the user was chosen as the evaluator. If no panel is selected, the
    /// tap changes nothing.
    /// </summary>
    void evalUserItemsListView_ItemTapped(object sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
    {
        if (e.DataItem is EvalUserViewModel itemdataview)
        {
            foreach (var panel in CPREvalltems)
            {
                Trace.WriteLine($"{panel.IsSelected} {itemdataview.EvalUserNameValue}");
                if (panel.IsSelected == true)
                {
                    panel.EvalUserGuid = itemdataview.Guid;
                    panel.EvalUserName = itemdataview.EvalUserNameValue;
                    panel.EvalUserKey = itemdataview.EvalUserCodeValue;
                    panel.EvalUserContact = itemdataview.MPValue;
                    panel.EvalUserAge = itemdataview.Age.ToString();
                    panel.EvalUserGender = itemdataview.Gender.ToString();
                    panel.Update();
                    DravaRen.Helpers.SystemMessageHelper.ToastMessage($"{itemdataview.EvalUserNameValue}가 평가자로 선택되었습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                }
            }
        }
    }
    void scrollView_SizeChanged(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Plain auto-properties with no change notification of their own; SetVideoIndex sets them and
    /// raises the notifications by name.
    /// </summary>
    public bool IsVideo1Enable { get; set; }
    public bool IsVideo2Enable { get; set; }
    public bool IsVideo3Enable { get; set; }

    /// <summary>
    /// Maps _videoplayIndex to exactly one enabled flag for index 0, 1 or 2. Any other index leaves
    /// the flags as they were, but the three notifications are still raised.
    /// </summary>
    public void SetVideoIndex()
    {
        switch (_videoplayIndex)
        {
            case 0:
                IsVideo1Enable = true;
                IsVideo2Enable = false;
                IsVideo3Enable = false;
                break;
            case 1:
                IsVideo1Enable = false;
                IsVideo2Enable = true;
                IsVideo3Enable = false;
                break;
            case 2:
                IsVideo1Enable = false;
                IsVideo2Enable = false;
                IsVideo3Enable = true;
                break;
        }
        OnPropertyChanged("IsVideo1Enable");
        OnPropertyChanged("IsVideo2Enable");
        OnPropertyChanged("IsVideo3Enable");
    }

    /// <summary>
    /// Only a change to Stopped from Playing or Paused advances the playlist; other transitions,
    /// including Failed, are only traced.
    /// </summary>
    async void mediaElement_StateChanged(object sender, MediaStateChangedEventArgs e)
    {
        Trace.WriteLine($"e.NewState = {e.NewState} {e.PreviousState}");
        switch (e.NewState)
        {
            case MediaElementState.Stopped:
                switch (e.PreviousState)
                { 
                    case MediaElementState.Playing:
                    case MediaElementState.Paused:
                        {
                            Dispatcher.Dispatch(() =>
                            {
                                // The index is advanced on the dispatcher before it is compared
                                // with the list length. With three videos, finishing index 2 makes
                                // it 3, which equals _videolist.Count and ends the rotation.
                                _videoplayIndex++;

                                Trace.WriteLine($"e.NewState = {e.NewState} {_videoplayIndex} {_videolist.Count}");
                                // The end of the list resets the index to 0, switches
                                // kindMethodTab to tab 2, marks video education complete and
                                // leaves video mode. It then re-enters self-training mode and
                                // restarts the system timer.
                                if (_videoplayIndex == _videolist.Count)
                                {
                                    _videoplayIndex = 0;
                                    SetVideoIndex();
                                    kindMethodTab.SelectedIndex = 2;
                                    _videoEducationModeComplete = true;
                                    IsVideoEducationMode = false;
                                    OnPropertyChanged("IsVideoEducationMode");

                                    SetSeflTrainingMode();
                                    ResetSysTimer();
                                    return;
                                }

                                SetVideoIndex();
                                ResetSysTimer();


                                try
                                {
                                    // Entries are paths relative to the cache directory. If the
                                    // file is missing, no new playback starts, and any exception
                                    // while loading or playing is swallowed.
                                    var filepath = _videolist[_videoplayIndex]; 
                                    if (System.IO.File.Exists(System.IO.Path.Combine(FileSystem.CacheDirectory, filepath)))
                                    {
                                        mediaElement.Source = MediaSource.FromFile(System.IO.Path.Combine(FileSystem.CacheDirectory, filepath));
                                        mediaElement.ShouldAutoPlay = true; 
                                        mediaElement.Play();
                                    }
                                }
                                catch (Exception)
                                { 
                                }
                            });
                        }
                        break;
                }
                break;
            case MediaElementState.Failed:
                break;
        }
    }
    /// <summary>
    /// Runs the registration check on the dispatcher when the registration code entry is completed.
    /// </summary>
    private void editRegCode_Completed(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(() =>
        {
            CheckRegisteration();
        });
    }

    /// <summary>
    /// Plain auto-properties; setting them raises no change notification, so a binding sees a new
    /// value only after an explicit OnPropertyChanged for its name.
    /// </summary>
    public bool HasAREval { get; set; }

    public string TimestampString { get; set; }

    public string DurationString { get; set; }
    public int MaxCycleCount { get; set; }

    public int MAXARRunCount { get; set; }

    public int MAXCCRunCount { get; set; }

    public int TotalCPRLevel { get; set; }
    public int TotalCCLevel { get; set; }
    public int TotalCCCLevel { get; set; }
    public int TotalCCRLevel { get; set; }
    public int TotalCCILevel { get; set; }
    public int TotalCCPLevel { get; set; }

    public int TotalARLevel { get; set; }
    public int TotalHOTLevel { get; set; }
    public int TotalCCFLevel { get; set; }
}
