using banditoth.MAUI.DeviceId;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using DravaRen.Helpers;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.Extensions;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.TabView;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using TalmeRix.AXIUI.AXIUIComponents;
using VelleRio.CloudService.Azure.TableDataEntity;
using Camera.MAUI;
using static TalmeRix.DeviceService.BluetoothDeviceServiceManager;
using static Camera.MAUI.CameraView;
using TalmeRix.DeviceService;
using SimBLE = TalmeRix.DeviceService.SimBLE;
using TalmeRix.AXIUI.AXIUIComponentViews;
using DravaRen.Data;
using TalmeRixModeBase;
using TalmeRixModeBase.CPRPrintPDFClasses;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using TalmeRix.CloudServices;
using static TalmeRix.CloudServices.AICPRCloudServiceManagerV2;
using Media = Microsoft.Maui.Media;
using Syncfusion.Pdf.Parsing;
using SkiaSharp;
#if ANDROID
using Syncfusion.Maui.Core.Carousel;
using Microsoft.Maui.Platform;
#elif IOS
using UIKit;
#endif

namespace TalmeRix;

public partial class TalmeRixKioskModePage : ContentPage, INotifyPropertyChanged
{
    #region cprtest

    async Task DownloadCPRParameterData()
    {
        CurrentCPREvalParamters = new CPREvalParamters();
        var currentDataItem = LocalStorageController.Instance.GetCommonDataItem();
        if (currentDataItem != null)
        {
            var machineid = currentDataItem.Properties.Get("MachineID") as string;
            if (!string.IsNullOrEmpty(machineid))
            {
                var cprParameterDataFilePath =
                          Path.Combine(FileSystem.AppDataDirectory, machineid + ".PARAM.JSON");
                if (!File.Exists(cprParameterDataFilePath))
                {
                    CurrentCPREvalParamters.Guid = machineid;
                    CurrentCPREvalParamters.Date = DateTime.UtcNow;
                    DataController.SaveDataObject(cprParameterDataFilePath, CurrentCPREvalParamters);
                    await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(
                        cprParameterDataFilePath, machineid + ".PARAM.JSON", axicprdatacontainer);

                    foreach (var item in CPREvalltems)
                    {
                        item.CurrentCPREvalParamters = CurrentCPREvalParamters;
                    }
                }
                else
                {
                    var downloadSucceeded = await VelleRio.CloudService.Azure.CloudServices.ElleRelCloudServiceManagerV2.Instance.DownloadFileFromContainerAsync(
                         cprParameterDataFilePath,
                         machineid + ".PARAM.JSON",
                         axicprdatacontainer);
                    if (downloadSucceeded)
                    {
                        CurrentCPREvalParamters = DataController.LoadDataObject<CPREvalParamters>(cprParameterDataFilePath);

                        foreach (var item in CPREvalltems)
                        {
                            item.CurrentCPREvalParamters = CurrentCPREvalParamters;
                        }
                    }
                }

            }
        }
    }
    #endregion
    public string Version { get; set; }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        DeviceDisplay.KeepScreenOn = true;
        this.Dispatcher.Dispatch(async () =>
        {
            try
            {
                if (cameraView.NumCamerasDetected > 0)
                {
                    if (cameraView.Camera != null)
                    {
                        await Task.Delay(500);
                        var number = await cameraView.StartCameraAsync(new Microsoft.Maui.Graphics.Size());
                        if (number != CameraResult.Success)
                        {
                            System.Diagnostics.Trace.WriteLine("StartCameraAsync = " + number);
                        }

                    }
                }
                if (!_IsLoaded)
                {
                    _IsLoaded = true;
                    Version = AppInfo.Current.VersionString;
                    OnPropertyChanged("Version");

                    await DownloadCPRContent();
                    await DownloadCPRParameterData();
                    await Task.Delay(1200);

                    this.Dispatcher.Dispatch(async () =>
                    {
                    });
                    return;
                }

                await Task.Delay(10);

                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    InternetConnectionIocon = "internet_connection.png";
                }
                else
                {
                    InternetConnectionIocon = "internet_connection_x.png";
                }

                if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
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
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            }

        });
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        if (cameraView.NumCamerasDetected > 0)
        {
            var number = await cameraView.StopCameraAsync();
        }
    }

    #region permission

    public async Task<PermissionStatus> CheckAndRequestStorageReadPermission()
    {
        PermissionStatus status_StorageRead = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
        if (status_StorageRead == PermissionStatus.Granted)
            return status_StorageRead;

        if (status_StorageRead == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            // On iOS once a permission has been denied it may not be requested again from the application
            return status_StorageRead;

        if (Permissions.ShouldShowRationale<Permissions.StorageRead>())
        {
        }

        status_StorageRead = await Permissions.RequestAsync<Permissions.StorageRead>();

        return status_StorageRead;
    }


    public async Task<PermissionStatus> CheckAndRequestStorageWritePermission()
    {
        PermissionStatus status_StorageWrite = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
        if (status_StorageWrite == PermissionStatus.Granted)
            return status_StorageWrite;

        if (status_StorageWrite == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            // On iOS once a permission has been denied it may not be requested again from the application
            return status_StorageWrite;

        if (Permissions.ShouldShowRationale<Permissions.StorageWrite>())
        {
        }

        status_StorageWrite = await Permissions.RequestAsync<Permissions.StorageWrite>();

        return status_StorageWrite;
    }

    public async Task<PermissionStatus> CheckAndRequestMediaPermission()
    {
        PermissionStatus status_Media = await Permissions.CheckStatusAsync<Permissions.Media>();
        if (status_Media == PermissionStatus.Granted)
            return status_Media;

        if (status_Media == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            // On iOS once a permission has been denied it may not be requested again from the application
            return status_Media;

        if (Permissions.ShouldShowRationale<Permissions.Media>())
        {
        }

        status_Media = await Permissions.RequestAsync<Permissions.Media>();

        return status_Media;
    }

    public async Task<PermissionStatus> CheckAndRequestLocationPermission()
    {
        PermissionStatus status_Location = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        if (status_Location == PermissionStatus.Granted)
            return status_Location;

        if (status_Location == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            // On iOS once a permission has been denied it may not be requested again from the application
            return status_Location;

        if (Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>())
        {
        }

        status_Location = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

        return status_Location;
    }


    #endregion

    #region Data Process

    void SaveConfigData()
    {

    }

    void SaveLastPlayedContent(string guid)
    {
    }

    async Task LoadContentAndConfig()
    {

        var currentDataItems = LocalStorageController.Instance.GetCommonDataItem();
        var machineid = currentDataItems?.Properties.Get("MachineID") as string;

        if (string.IsNullOrEmpty(machineid))
        {
            currentDataItems.Properties.Set<string>("MachineID", Guid.NewGuid().ToString().ToUpper());
            currentDataItems.Properties.Set<string>("Date", DateTime.Now.ToString("o"));
            currentDataItems.Properties.Set<string>("Name", "evvaZo AI CPR Curator");
            currentDataItems.Properties.Set<string>("Description", "evvaZo AI CPR Curator System for CPR Educations");
            currentDataItems.Properties.Set<string>("CuratorMode", "ProfessionalCurator");
            LocalStorageController.Instance.SaveCommonDataItem();
            System.Diagnostics.Trace.WriteLine(string.Format("{0}, {1}", currentDataItems.Guid, currentDataItems.Name));

        }

        DeviceName = currentDataItems.Properties.Get("Name") as string;
        DeviceDescription = currentDataItems.Properties.Get("Description") as string;
        MicroCode = currentDataItems.Properties.Get("Ukey") as string;
        AdminID = currentDataItems.Properties.Get("KioskAdminID") as string;
        var kioskmode = currentDataItems.Properties.Get("KioskMode") as string;
        MicroCode = currentDataItems.Properties.Get("Ukey") != null ? currentDataItems.Properties.Get("Ukey") as string : "00000000";
        if (String.Equals(this.MicroCode, "00000000"))
        {
            MicroQRCode = @"https://www.kioskcode.example/default";
        }
        else
        {
            MicroQRCode = @"https://www.kioskcode.example/?mpath=q&qncode=" + this.MicroCode;
        }
        OnPropertyChanged("MicroQRCode");
        OnPropertyChanged("DeviceName");
        OnPropertyChanged("DeviceDescription");
        switch (kioskmode)
        {
            case "CurationContentMode":
                break;
            case "ListContentMode":
                break;
            default:
                break;
        }

        await LoadContents();
    }

    public string AdminID { get; set; }
    public string DeviceName { get; set; }
    public string DeviceDescription { get; set; }
    public string MicroCode { get; set; }
    #endregion
    public string LicIocon { get; set; }
    public string StatusText { get; set; }

    public string gen_Digits(int length)
    {
        var pool = new StringBuilder().Insert(0, "0123456789", length).ToString().ToCharArray();
        return string.Join("", pool.OrderBy(o => Guid.NewGuid()).Take(length));
    }
    async Task LoadContents()
    {
        var currentDataItems = LocalStorageController.Instance.GetCommonDataItem();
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
                var deviceId = new DeviceIdProvider().GetDeviceId();

                PELTAVIACuratorDataEntity entity = null;

                if (!string.IsNullOrEmpty(machineid))
                {
                    entity = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityBuCuratorGuidAsync(machineid);
                }
                if (entity == null)
                {
                    var checkentity = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByCuratorUIDAsync("Android", deviceId);

                    if (checkentity == null)
                    {

                        System.Diagnostics.Trace.WriteLine(string.Format("_currentDataItems.Guid = {0}, SignInUserID = {1}", currentDataItems.Properties.Get("Name") as string, currentDataItems.Properties.Get("Description") as string));
                        var newentity = new VelleRio.CloudService.Azure.TableDataEntity.PELTAVIACuratorDataEntity(machineid, "AndroidSMARTKiosk")
                        {
                            RegisterationDate = DateTime.UtcNow,
                            CuratorName = currentDataItems.Properties.Get("Name") as string,
                            CuratorDescription = currentDataItems.Properties.Get("Description") as string,
                            Version = "1.0",
                            CuratorPlatform = "Android",
                            CuratorDeviceUID = deviceId
                        };
                        var uqide = gen_Digits(8);
                        entity = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(uqide);
                        var checkliveconnectionentity = entity;
                        while (checkliveconnectionentity != null)
                        {
                            uqide = gen_Digits(8);
                            entity = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(uqide);
                            checkliveconnectionentity = entity;
                            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                            {
                                break;
                            }
                            await Task.Delay(100);
                        }
                        if (checkliveconnectionentity == null)
                        {
                            newentity.MicroCode = uqide;
                        }
                        currentDataItems.Properties.Set<string>("Ukey", newentity.MicroCode);
                        MicroCode = newentity.MicroCode;
                        OnPropertyChanged("MicroCode");

                        if (String.Equals(this.MicroCode, "00000000"))
                        {
                            MicroQRCode = @"https://www.kioskcode.example/default";
                        }
                        else
                        {
                            MicroQRCode = @"https://www.kioskcode.example/?mpath=q&qncode=" + this.MicroCode;

                        }
                        OnPropertyChanged("MicroQRCode");


                        await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(newentity);
                    }
                    else
                    {
                        if (entity != null)
                        {
                            var lKsentity = await VelleRio.CloudService.Azure.CloudServices.ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(entity.CuratorLicenseKey);
                            if (lKsentity != null)
                            {
                                if (lKsentity.PartitionKey == entity.CuratorLicenseKey)
                                {
                                    LicIocon = "license.png";
                                }
                            }
                            else
                            {
                                LicIocon = "license_x.png";
                            }
                        }
                        currentDataItems.Properties.Set<string>("MachineID", checkentity.RowKey);
                        currentDataItems.Properties.Set<string>("Name", checkentity.CuratorName);
                        currentDataItems.Properties.Set<string>("Description", checkentity.CuratorDescription);
                        currentDataItems.Properties.Set<string>("KioskAdminID", checkentity.CuratorAdminID);
                        currentDataItems.Properties.Set<string>("KioskMode", checkentity.CuratorOperationMode);
                        currentDataItems.Properties.Set<string>("Ukey", checkentity.MicroCode);
                        currentDataItems.Properties.Set<string>("LicenseKey", checkentity.CuratorLicenseKey);
                        currentDataItems.Properties.Set<string>("LicenseKeyStatus", checkentity.CuratorLicenseStatus);
                        LocalStorageController.Instance.SaveCommonDataItem();
                        DeviceName = currentDataItems.Properties.Get("Name") as string;
                        DeviceDescription = currentDataItems.Properties.Get("Description") as string;
                        MicroCode = currentDataItems.Properties.Get("Ukey") as string;
                        AdminID = currentDataItems.Properties.Get("KioskAdminID") as string;
                        MicroCode = currentDataItems.Properties.Get("Ukey") as string;
                        OnPropertyChanged("MicroCode");
                        OnPropertyChanged("AdminID");
                        OnPropertyChanged("DeviceName");
                        OnPropertyChanged("DeviceDescription");
                        if (String.Equals(this.MicroCode, "00000000"))
                        {
                            MicroQRCode = @"https://www.kioskcode.example/default";
                        }
                        else
                        {
                            MicroQRCode = @"https://www.kioskcode.example/?mpath=q&qncode=" + this.MicroCode;
                        }
                        OnPropertyChanged("MicroQRCode");

                        var kioskmode = currentDataItems.Properties.Get("KioskMode") as string;
                        switch (kioskmode)
                        {
                            case "CurationContentMode":
                                break;
                            case "ListContentMode":
                                break;
                            default:
                                break;

                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(entity.CuratorLicenseKey))
                    {
                        var lKsentity = await VelleRio.CloudService.Azure.CloudServices.ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(entity.CuratorLicenseKey);
                        if (lKsentity != null)
                        {
                            System.Diagnostics.Trace.WriteLine($"LicenseKey match = {lKsentity.PartitionKey == entity.CuratorLicenseKey}");
                            if (lKsentity.PartitionKey == entity.CuratorLicenseKey)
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

                    currentDataItems.Properties.Set<string>("Name", entity.CuratorName);
                    currentDataItems.Properties.Set<string>("Description", entity.CuratorDescription);
                    currentDataItems.Properties.Set<string>("Ukey", entity.MicroCode);
                    DeviceName = entity.CuratorName;
                    DeviceDescription = entity.CuratorDescription;
                    MicroCode = entity.MicroCode;

                    OnPropertyChanged("MicroCode");
                    OnPropertyChanged("AdminID");
                    OnPropertyChanged("DeviceName");
                    OnPropertyChanged("DeviceDescription");

                    if (String.Equals(this.MicroCode, "00000000"))
                    {
                        MicroQRCode = @"https://www.kioskcode.example/default";
                    }
                    else
                    {
                        MicroQRCode = @"https://www.kioskcode.example/?mpath=q&qncode=" + this.MicroCode;
                    }
                    OnPropertyChanged("MicroQRCode");
                    currentDataItems.Properties.Set<string>("Ukey", entity.MicroCode);
                    if (string.IsNullOrEmpty(entity.CuratorDeviceUID))
                    {

                        entity.CuratorDeviceUID = deviceId;
                        entity.CuratorPlatform = "Android";
                        await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(entity);
                    }
                }

                DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode = this.MicroCode;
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

    #region Mode Edit View

    #endregion

    #region Kiosk Mode Methods
    public ObservableCollection<PELTAVIABookViewModel> Contentltems { get; set; }
    public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { get; set; }
    public PELTAVIABookViewModel CurrentSelectedPELTAVIABookViewModel { get; set; }

    PELTAVIABookViewModel GetMicroDocumentViewModel(string guid)
    {
        foreach (PELTAVIABookViewModel item in Contentltems)
        {
            if (item.Guid == guid)
            {
                return item;
            }
        }
        return null;
    }
    #endregion
    #region System Handling Methods

    async Task<bool> CheckBluetoothStatus()
    {
        return true;
    }

    public async Task<bool> RequestBluetoothAccess()
    {
        try
        {

            var status = await new BluetoothPermissions().RequestAsync();
            System.Diagnostics.Trace.WriteLine($"RequestBluetoothAccess = {status}");
            return status == PermissionStatus.Granted;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    private void cprEvalKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
    }

    private void cprEvalModeKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
        {
        });

    }

    private async void deviceGroup_CheckedChanged(object sender, Syncfusion.Maui.Buttons.CheckedChangedEventArgs e)
    {
        await DeviceService.BluetoothDeviceServiceManager.Instance.BleConnect(e.NewValue);
    }

    private void evalUserItemsListView_ItemTapped(object sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
    {
        var item = e.DataItem as EvalUserViewModel;
        if (item != null)
        {
            foreach (var evalPanel in CPREvalltems)
            {
                System.Diagnostics.Trace.WriteLine($"{evalPanel.IsSelected} {item.EvalUserNameValue}");
                if (evalPanel.IsSelected)
                {
                    evalPanel.EvalUserGuid = item.Guid;
                    evalPanel.EvalUserName = item.EvalUserNameValue;
                    evalPanel.EvalUserKey = item.EvalUserCodeValue;
                    evalPanel.EvalUserContact = item.MPValue;
                    evalPanel.EvalUserAge = item.Age.ToString();
                    evalPanel.EvalUserGender = item.Gender.ToString();

                    evalPanel.Update();
                    SystemMessageHelper.ToastMessage($"{item.EvalUserNameValue}가 평가자로 선택되었습니다.", ToastDuration.Long, 18);
                }
            }
        }
    }

    private void scrollView_SizeChanged(object sender, EventArgs e)
    {

    }

    public bool IsVideo1Enable { get; set; }
    public bool IsVideo2Enable { get; set; }
    public bool IsVideo3Enable { get; set; }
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

            default:
                break;
        }
        OnPropertyChanged("IsVideo1Enable");
        OnPropertyChanged("IsVideo2Enable");
        OnPropertyChanged("IsVideo3Enable");
    }

    private async void mediaElement_StateChanged(object sender, CommunityToolkit.Maui.Core.Primitives.MediaStateChangedEventArgs e)
    {
        System.Diagnostics.Trace.WriteLine($"e.NewState = {e.NewState} {e.PreviousState}");
        switch (e.NewState)
        {
            case CommunityToolkit.Maui.Core.Primitives.MediaElementState.Stopped:


                switch (e.PreviousState)
                {
                    case CommunityToolkit.Maui.Core.Primitives.MediaElementState.Paused:
                    case CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing:
                        this.Dispatcher.Dispatch(() =>
                        {
                            _videoplayIndex++;

                            System.Diagnostics.Trace.WriteLine($"e.NewState = {e.NewState} {_videoplayIndex} {_videolist.Count}");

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
                                var filename = _videolist[_videoplayIndex];
                                if (File.Exists(Path.Combine(FileSystem.CacheDirectory, filename)))
                                {
                                    mediaElement.Source = MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, filename));
                                    mediaElement.ShouldAutoPlay = true;
                                    mediaElement.Play();
                                }
                            }
                            catch (Exception ex)
                            {
                                return;
                            }


                        });

                        break;
                    default:
                        break;
                }
                break;

            case CommunityToolkit.Maui.Core.Primitives.MediaElementState.Failed:
                break;
            default:
                break;
        }
    }

    private void editRegCode_Completed(object sender, EventArgs e)
    {
        this.Dispatcher.Dispatch(() =>
        {
        });
    }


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
#endregion
