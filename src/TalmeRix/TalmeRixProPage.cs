using System.Collections.ObjectModel;
using System.Windows.Input;
using DeviceService;
using DravaRen.Data;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using Syncfusion.Maui.DataForm;

namespace TalmeRix;

public partial class TalmeRixProPage : ContentPage
{


    #region Reservation Check
    /// <summary>
    /// Accepts only ASCII '0' to '9', so full-width digits count as non-numeric. An empty string
    /// returns true, and null would throw.
    /// </summary>
    private bool IsNumberOnly(string str)
    {
        foreach (char c in str)
        {
            if (c < '0' || c > '9')
                return false;
        }

        return true;
    }
    #endregion

    // Trainee and view state the page's pieces bind and set; the same members as the kiosk page's.
    public bool HasReconnectView { get; set; }
    public ObservableCollection<EvalUserViewModel> EvalUserltems { get; set; }
    public bool IsEnablePELTAVIABook { get; set; }
    public bool IsEnableCPREval { get; set; }
    public string EvalUserInfo { get; set; }
    public string UserName { get; set; }
    public bool HasCPREvalUser { get; set; }
    public CPREvalParamters CurrentCPREvalParamters { get; set; }

    // Empty as in the sibling pages: its one caller (LoadContents) saves the common data item,
    // where the page keeps its settings, right after it.
    void SaveConfigData()
    {
    }

    // ReconnectBLE's check when the radio is off: Bluetooth may be used (asked for if not) and is
    // switched on.
    async Task<bool> CheckBLEAvailable()
    {
        if (!await CheckBluetoothStatus() && !await RequestBluetoothAccess()) return false;
        await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
        return BluetoothDeviceServiceManager.Instance.IsOn();
    }

    // A finished P400 run or a cancel brings back the play/stop button (as the Quavilor relay does).
    void OnCPRCompleteUI() => btnPlayStopAll.IsVisible = true;
    void OnCPRCancelUI() => btnPlayStopAll.IsVisible = true;

    /// <summary>
    /// Does nothing when no reservation is set. Otherwise it saves the final status to the
    /// cloud, notifies the device, sets the operation mode and clears all session state.
    /// </summary>
    public async Task CompleteReservationEval(bool canceleveal = false)
    {
        if (CurrentPELTAVIACuratorReservationDataEntity == null)
            return;
        // A normal close is stored as Complete only when CanCompleteEvalMode holds, else as Cancel.
        CurrentPELTAVIACuratorReservationDataEntity.ReservationStatus = !canceleveal && CanCompleteEvalMode ? "Complete" : "Cancel";
        await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(CurrentPELTAVIACuratorReservationDataEntity);
        ParserResult result = new ParserResult()
        {
            Result = "CPRDeviceCommand",
            Data = new CPRDeviceCommand() { Command = canceleveal ? "CancelReservation" : "CompleteReservationEval" }
        };
        if (ServiceBLEManager.Instance.IsConnected)
        {
            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));
        }
        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance
            .SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result));
        // Without the BLE link a cancel always goes to StandBy.
        bool complete = CanCompleteEvalMode && (!canceleveal || ServiceBLEManager.Instance.IsConnected);
        await this.SetCheckCPROperationMode(complete ? CPROperationState.Complete : CPROperationState.StandBy, true);

        // Every panel returns to the "Public" user with no guid or contact.
        foreach (CPREvalPanel panel in CPREvalltems)
        {
            panel.EvalUserName = "Public";
            panel.EvalUserGuid = null;
            panel.EvalUserContact = null;
            panel.InitView();
        }
        InitEvalResult();
        HasReservationTimer = false;
        this.OnPropertyChanged("HasReservationTimer");
        StopReservationTimer();
        EvalUserltems.Clear();
        // Cleared only after CanCompleteEvalMode has been read above.
        _cprEvalRecordList.Clear();
        _videoEducationModeComplete = false;
        CurrentPELTAVIACuratorReservationDataEntity = null;
        editRegCode.Text = null;
        UserName = null;
        EvalUserInfo = null;
        this.OnPropertyChanged("UserName");
        this.OnPropertyChanged("EvalUserInfo");
    }

    /// <summary>
    /// Downloads the education videos into the cache folder; files already there are kept unless
    /// a download is forced.
    /// </summary>
    private async Task DownloadCPRContent(bool forcedownload = false)
    {
        busyindicator.IsVisible = true;
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            foreach (var item in _videolist)
            {
                string savepath = System.IO.Path.Combine(FileSystem.CacheDirectory, item);
                if (forcedownload || !File.Exists(savepath))
                {
                    await VelleRio.CloudService.Azure.CloudServices.ElleRelCloudServiceManagerV2.Instance.DownloadFileFromContainerAsync(savepath, item, "cprcontents");
                }
            }
        }
        busyindicator.IsVisible = false;
    }

    public async Task<PermissionStatus> CheckAndRequestStorageReadPermission() => await CheckAndRequest<Permissions.StorageRead>();
    public async Task<PermissionStatus> CheckAndRequestStorageWritePermission() => await CheckAndRequest<Permissions.StorageWrite>();
    public async Task<PermissionStatus> CheckAndRequestMediaPermission() => await CheckAndRequest<Permissions.Media>();
    public async Task<PermissionStatus> CheckAndRequestLocationPermission() => await CheckAndRequest<Permissions.LocationWhenInUse>();

    /// <summary>
    /// Returns at once when the permission is already granted. Otherwise it asks the user and
    /// returns the new status (on iOS a denied permission is not asked again).
    /// </summary>
    async Task<PermissionStatus> CheckAndRequest<T>() where T : Permissions.BasePermission, new()
    {
        var status = await Permissions.CheckStatusAsync<T>();
        if (status == PermissionStatus.Granted || (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS))
            return status;
        return await Permissions.RequestAsync<T>();
    }
}
