/*
 * Loads the kiosk identity shared through LocalStorageController's common data item, keeps it in
 * step with the cloud table service, and exposes the name, description, admin ID, code and QR link
 * as page properties. LoadContentAndConfig seeds a machine ID on first run, reads the stored
 * values and then awaits LoadContents. When online, LoadContents looks up the cloud kiosk record
 * by machine ID, then by device UID, and registers a new record with a fresh unique 8-digit code
 * if neither is found. Each path writes the results back to the local item and hands the code to
 * the Bluetooth device service manager; SaveContents sends edited values back the other way.
 * Permission helpers and a tap handler that assigns a user to the selected evaluation items
 * complete the page.
 */
#define AXIODEBUG
#define AXIODEBUG_PF
#define AXIODEBUG_IM
#define AXIODEBUG_PN
#define AXIODEBUG_PN_USE_AZURECLOUD

using System;
using DravaRen.Data;
using DravaRen.Helpers;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Text;

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Syncfusion.Maui.Charts;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;
using Syncfusion.Maui.DataForm;
using System.Collections.Concurrent;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Core;
using banditoth.MAUI.DeviceId;

using System.Numerics;
using Microsoft.Maui.Controls;
namespace TalmeRix
{
    public partial class TalmeRixMultiUserPage : ContentPage
    {
        /// <summary>
        /// Returns at once when already granted; on iOS a denied status is returned without asking
        /// again, since iOS shows the system prompt only once. Any other status leads to a request
        /// whose result is returned.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestStorageWritePermission()
        {
            var _status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

            if (_status == PermissionStatus.Granted)
                return _status;
            if (_status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                return _status;

            Permissions.ShouldShowRationale<Permissions.StorageWrite>();

            _status = await Permissions.RequestAsync<Permissions.StorageWrite>();
            return _status;
        }

        /// <summary>
        /// Follows the same check-then-request steps as the storage helper, for the Media
        /// permission.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestMediaPermission()
        {
            var _status = await Permissions.CheckStatusAsync<Permissions.Media>();

            if (_status == PermissionStatus.Granted)
                return _status;
            if (_status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                return _status;

            Permissions.ShouldShowRationale<Permissions.Media>();

            _status = await Permissions.RequestAsync<Permissions.Media>();
            return _status;
        }

        /// <summary>
        /// Follows the same check-then-request steps for when-in-use location; an iOS denial is
        /// returned as is.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            if (status == PermissionStatus.Granted)
                return status;
            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                return status;

            Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>();

            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            return status;
        }

        #region Save/Load Configuration
        void SaveConfigData()
        {
        }

        void SaveLastPlayedContent(string guid)
        {
        }

        /// <summary>
        /// Must complete before LoadContents relies on a MachineID, because the seed block below is
        /// the only place here that creates one when none is stored.
        /// </summary>
        async Task LoadContentAndConfig()
        {
            DravaRen.Data.DataItem _currentDataItems = DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem();
            // Runs only when MachineID is missing or empty, normally the first launch; defaults
            // are written and saved so later calls find them.
            if (string.IsNullOrEmpty(_currentDataItems?.Properties.Get("MachineID") as string))
            {
                // Machine ID is an upper-cased GUID, e.g. "3F2504E0-4F89-11D3-9A0C-0305E82C3301".
                _currentDataItems.Properties.Set("MachineID", Guid.NewGuid().ToString().ToUpper());
                // The "o" format is the round-trip ISO 8601 form, so the stored timestamp parses
                // back without loss.
                _currentDataItems.Properties.Set("Date", DateTime.Now.ToString("o"));
                _currentDataItems.Properties.Set("Name", "ProRescue AI CPR Curator");
                _currentDataItems.Properties.Set("Description", "ProRescue AI CPR Curator System for CPR Educations");
                _currentDataItems.Properties.Set("CuratorMode", "ProfessionalCurator");
                LocalStorageController.Instance.SaveCommonDataItem();
                Trace.WriteLine(string.Format("{0}, {1}", _currentDataItems.Guid, _currentDataItems.Name));
            }

            DeviceName = _currentDataItems.Properties.Get("Name") as string;
            DeviceDescription = _currentDataItems.Properties.Get("Description") as string;
            MicroCode = _currentDataItems.Properties.Get("Ukey") as string;
            AdminID = _currentDataItems.Properties.Get("KioskAdminID") as string;
            // With no stored Ukey the code falls back to "00000000", which selects the fixed link
            // below instead of a per-code link.
            MicroCode = _currentDataItems.Properties.Get("Ukey") != null ? _currentDataItems.Properties.Get("Ukey") as string : "00000000";
            // Any other code is appended as the qncode query value, e.g. code 48213907 gives
            // "...&qncode=48213907".
            if(string.Equals(MicroCode, "00000000"))
            {
                MicroQRCode = "https://www.curator-portal.example/default";

            }
            else
            { 
                MicroQRCode = "https://www.curator-portal.example/?mpath=q&qncode=" + MicroCode;
            }
            // Only MicroQRCode is announced here; DeviceName, DeviceDescription, MicroCode and
            // AdminID are plain auto-properties, so bound views see their new values only when a
            // notification is raised later.
            OnPropertyChanged("MicroQRCode");

            // LoadContents reads the same common data item and, when online, may replace every
            // value set above with the cloud record's values.
            await LoadContents();
        }
        #endregion ///
        #region Properites

        public string AdminID { get; set; }
        public string DeviceName { get; set; }    
        public string DeviceDescription { get; set; }
        public string MicroCode { get; set; }

        public string LicIocon { get; set; }

        #endregion ///
        public string StatusText { get; set; }

        /// <summary>
        /// Repeats "0123456789" length times, shuffles the characters by sorting on random GUID
        /// keys and keeps the first length. For length 8 that is 80 characters with each digit 8
        /// times, so a digit may repeat; length 0 gives an empty string and a negative length makes
        /// StringBuilder.Insert throw.
        /// </summary>
        public string gen_Digits(int length)
        {
            char[] chars = new StringBuilder().Insert(0, "0123456789", length).ToString().ToCharArray();
            return string.Join("", chars.OrderBy(o => Guid.NewGuid()).Take(length));
        }


        /// <summary>
        /// When online, resolves the kiosk record through one of three paths (found by machine ID,
        /// found by device UID, newly registered), updates the page and local values, then saves
        /// once more after the branch.
        /// </summary>
        async Task LoadContents()
        {
            DravaRen.Data.DataItem _currentDataItems = DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem();
            string machineid = _currentDataItems.Properties.Get("MachineID") as string;
            Trace.WriteLine(string.Format("machineid = {0}", machineid));

            if (_currentDataItems != null)
            {
                // The connection icon reflects connectivity at this moment; it is not refreshed
                // when the network state changes later.
                if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    InternetConnectionIocon = "internet_connection.png";
                }
                else
                {
                    InternetConnectionIocon = "internet_connection_x.png";
                }
                // check internet
                if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    // The device ID from DeviceIdProvider becomes the record's DeviceUID, which
                    // allows the record to be found again even when the local machine ID differs.
                    var devideIdProvider = new DeviceIdProvider();
                    var id = devideIdProvider.GetDeviceId();
                    // An empty machine ID skips the cloud call and is treated the same as a record
                    // that was not found.
                    var entity = (string.IsNullOrEmpty(machineid)) ? null :
                        await ElleRelCloudServiceManagerV2.Instance.GetSMARTKioskItemEntityByMachineID(machineid);

                   
                    if (entity == null)
                    {
                        // Second lookup by platform "Android" and device ID finds a record this
                        // device registered earlier under another machine ID.
                        var checkentity = await ElleRelCloudServiceManagerV2.Instance.GetSMARTKioskItemEntityByDeviceUID("Android", id);
                        if (checkentity == null)
                        {
                            Trace.WriteLine(string.Format("_currentDataItems.Guid = {0}, SignInUserID = {1}",
                                _currentDataItems.Properties.Get("Name") as string, _currentDataItems.Properties.Get("Description") as string));
                            // New record is built from the local machine ID and the seeded name
                            // and description, tagged with platform "Android" and this device's
                            // ID.
                            SMARTKioskItemEntity newEntity = new SMARTKioskItemEntity(machineid, "AndroidSMARTKiosk")
                            {
                                RegisterationDate = DateTime.UtcNow,
                                KioskName = _currentDataItems.Properties.Get("Name") as string,
                                KioskDescription = _currentDataItems.Properties.Get("Description") as string,
                                Version = "1.0",
                                MachinePlatform = "Android",
                                DeviceUID = id
                            };
                            // Draws an 8-digit code and redraws while the service already holds a
                            // record with that code, so the assigned code is not yet in use by any
                            // record the lookup can see.
                            string uqide = gen_Digits(8);
                            var uqentity = await ElleRelCloudServiceManagerV2.Instance.GetSMARTKioskItemEntityByUKey(uqide);
                            while (uqentity != null)
                            {
                                uqide = gen_Digits(8);
                                uqentity = await ElleRelCloudServiceManagerV2.Instance.GetSMARTKioskItemEntityByUKey(uqide);
                                // Losing connectivity stops the redraw loop early, with uqentity
                                // still non-null.
                                if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                                {
                                    break;
                                }
                            }

                            // The code is assigned only when a free one was found; after an early
                            // exit UKey keeps whatever value the new entity already had.
                            if (uqentity == null)
                            {
                                newEntity.UKey = uqide;
                            }

                            // Stored locally now but written to disk only by the
                            // SaveCommonDataItem call after the branch.
                            _currentDataItems.Properties.Set("Ukey", newEntity.UKey);
                            MicroCode = newEntity.UKey;
                            OnPropertyChanged("MicroCode");
                            if (string.Equals(MicroCode, "00000000"))
                            {
                                MicroQRCode = "https://www.curator-portal.example/default";

                            }
                            else
                            {
                                MicroQRCode = "https://www.curator-portal.example/?mpath=q&qncode=" + MicroCode;
                            }
                            OnPropertyChanged("MicroQRCode");
                            // The cloud record is saved only after the page values have been
                            // updated, so a failed save leaves the page showing the new code.
                            await ElleRelCloudServiceManagerV2.Instance.SaveSMARTKioskItemEntity(newEntity);           
                        }
                        else
                        {
                            if (entity != null)
                            {
                               
                                MicroPlatformLicenseKeyDataEntity memberKeyEntity = await ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(entity.LicenseKey);
                                if (memberKeyEntity != null)
                                {
                                    if (memberKeyEntity.PartitionKey == entity.LicenseKey)
                                    {
                                        LicIocon = "license.png";
                                    }
                                }
                                else
                                {
                                    LicIocon = "license_x.png";
                                }
                            }

                            // Adopts the found record's identity: the local MachineID becomes its
                            // RowKey, so the next run's lookup by machine ID succeeds directly.
                            _currentDataItems.Properties.Set("MachineID", checkentity.RowKey);
                            _currentDataItems.Properties.Set("Name", checkentity.KioskName);
                            _currentDataItems.Properties.Set("Description", checkentity.KioskDescription);
                            _currentDataItems.Properties.Set("KioskAdminID", checkentity.KioskAdminID);
                            _currentDataItems.Properties.Set("KioskMode", checkentity.KioskOperationMode);
                            _currentDataItems.Properties.Set("Ukey", checkentity.UKey);

                            _currentDataItems.Properties.Set("LicenseKey", checkentity.LicenseKey);
                            _currentDataItems.Properties.Set("LicenseKeyStatus", checkentity.LicenseKeyStatus);

                            // Saves immediately so the adopted identity survives even if a later
                            // step throws.
                            LocalStorageController.Instance.SaveCommonDataItem();

                            DeviceName = _currentDataItems.Properties.Get("Name") as string;
                            DeviceDescription = _currentDataItems.Properties.Get("Description") as string;
                            MicroCode = _currentDataItems.Properties.Get("Ukey") as string;
                            AdminID = _currentDataItems.Properties.Get("KioskAdminID") as string;

                            MicroCode = _currentDataItems.Properties.Get("Ukey") as string;
                            // Raises notifications for the auto-properties set just above so bound
                            // views refresh.
                            OnPropertyChanged("MicroCode");
                            OnPropertyChanged("AdminID");
                            OnPropertyChanged("DeviceName");
                            OnPropertyChanged("DeviceDescription");
                            if (string.Equals(MicroCode, "00000000"))
                            {
                                MicroQRCode = "https://www.curator-portal.example/default";

                            }
                            else
                            {
                                MicroQRCode = "https://www.curator-portal.example/?mpath=q&qncode=" + MicroCode;
                            }
                            OnPropertyChanged("MicroQRCode");
                        }
                    }
                    else
                    {
                        // License check: the record's key is looked up and the license icon is set
                        // only when the returned entity's PartitionKey equals it. The key and
                        // status are copied to local storage when found and cleared when missing
                        // or empty.
                        if (!string.IsNullOrEmpty(entity.LicenseKey))
                        {
                            MicroPlatformLicenseKeyDataEntity memberKeyEntity = await ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity((string.IsNullOrEmpty(entity.LicenseKey)) ? null : entity.LicenseKey);
                            if (memberKeyEntity != null)
                            {
                                Trace.WriteLine(memberKeyEntity.PartitionKey + " - " + entity.LicenseKey);
                                if (memberKeyEntity.PartitionKey == entity.LicenseKey)
                                {
                                    LicIocon = "license.png";
                                }
                                _currentDataItems.Properties.Set("LicenseKey", entity.LicenseKey);
                                _currentDataItems.Properties.Set("LicenseKeyStatus", entity.LicenseKeyStatus);
                                LocalStorageController.Instance.SaveCommonDataItem();
                            }
                            else
                            {
                                LicIocon = "license_x.png";
                                _currentDataItems.Properties.Set("LicenseKey", string.Empty);
                                _currentDataItems.Properties.Set("LicenseKeyStatus", string.Empty);
                                LocalStorageController.Instance.SaveCommonDataItem();
                            }
                        }
                        else
                        {
                            LicIocon = "license_x.png";
                            _currentDataItems.Properties.Set("LicenseKey", string.Empty);
                            _currentDataItems.Properties.Set("LicenseKeyStatus", string.Empty);
                            LocalStorageController.Instance.SaveCommonDataItem();
                        }
                        // On load the cloud record wins: the local name and description are
                        // overwritten with its values.
                        _currentDataItems.Properties.Set("Name",            entity.KioskName);
                        _currentDataItems.Properties.Set("Description",     entity.KioskDescription);
                        MicroCode = entity.UKey;
                        DeviceName = entity.KioskName;
                        DeviceDescription = entity.KioskDescription;

                        OnPropertyChanged("MicroCode");
                        OnPropertyChanged("AdminID");
                        OnPropertyChanged("DeviceName");
                        OnPropertyChanged("DeviceDescription");
                        if (string.Equals(MicroCode, "00000000"))
                        {
                            MicroQRCode = "https://www.curator-portal.example/default";

                        }
                        else
                        {
                            MicroQRCode = "https://www.curator-portal.example/?mpath=q&qncode=" + MicroCode;
                        }
                        OnPropertyChanged("MicroQRCode");
                        // The code is stored locally here and written to disk by the save after
                        // the branch.
                        _currentDataItems.Properties.Set("Ukey", entity.UKey);
                        // Fills in DeviceUID on records that lack one, so later lookups by device
                        // UID also find this record.
                        if (string.IsNullOrEmpty(entity.DeviceUID))
                        {
                            entity.DeviceUID = id;
                            entity.MachinePlatform = "Android";
                            await ElleRelCloudServiceManagerV2.Instance.SaveSMARTKioskItemEntity(entity);
                        }
                    }
                    // Passes the resolved code to the Bluetooth device service manager for use
                    // there.
                    DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode = MicroCode;

                    SaveConfigData();
                    // This save covers values such as Ukey that some branches set without saving
                    // themselves.
                    LocalStorageController.Instance.SaveCommonDataItem();
                    StatusText = "연결됨....";
                }
                else
                {
                    // Offline, no cloud call is made and the values read by LoadContentAndConfig
                    // stay in place.
                    StatusText = "연결 안됨....";
                }
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or catch its exceptions. It writes edits
        /// only when a cloud record for the stored machine ID exists: first locally, then to the
        /// cloud record.
        /// </summary>
        async void SaveContents()
        {

            DravaRen.Data.DataItem _currentDataItems = DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem();

            if (_currentDataItems != null)
            {
                string machineid = _currentDataItems.Properties.Get("MachineID") as string;
                var entity = await ElleRelCloudServiceManagerV2.Instance.GetSMARTKioskItemEntityByMachineID(machineid);

                if (entity != null)
                {
                    _currentDataItems.Properties.Set("Name", DeviceName);
                    _currentDataItems.Properties.Set("Description", DeviceDescription);
                    _currentDataItems.Properties.Set("KioskAdminID", AdminID);
                    LocalStorageController.Instance.SaveCommonDataItem();

                    entity.KioskAdminID = AdminID;
                    entity.KioskName = DeviceName;
                    entity.KioskDescription = DeviceDescription;

                    if (await ElleRelCloudServiceManagerV2.Instance.SaveSMARTKioskItemEntity(entity))
                    {
                        // Cast to Page to reach DisplayAlert; the confirmation appears only when
                        // the cloud save reports success.
                        await ((Page)this).DisplayAlert("확인", "정상적으로 저장되었습니다.", "확인");
                    }
                }
            }
        }

        #region AI CPR CURATOR Properties
        public ObservableCollection<PELTAVIABookViewModel> Contentltems { get; set; }

        public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { get; set; }

        public PELTAVIABookViewModel CurrentSelectedPELTAVIABookViewModel { get; set; }
        #endregion

        /// <summary>
        /// Linear search of Contentltems that returns the first item with a matching Guid, or null
        /// when none matches.
        /// </summary>
        PELTAVIABookViewModel GetMicroDocumentViewModel(string guid)
        {
            foreach (var doc in Contentltems)
            {
                if (doc.Guid == guid)
                    return doc;
            }

            return null;
        }

        #region Bluetooth controll

      
        /// <summary>
        /// Reports only whether Bluetooth access is granted; any exception gives false, so callers
        /// cannot tell an error from a denial.
        /// </summary>
        async Task<bool> CheckBluetoothStatus()
        {

            try
            {
                var status = await new BluetoothPermissions().CheckStatusAsync();
                Trace.WriteLine($"CheckBluetoothStatus = {status}");
                return status == PermissionStatus.Granted;
            }
            catch(Exception e)
            {
                return false;
            }
        }


        /// <summary>
        /// Asks for Bluetooth access and maps the result to a bool; exceptions give false, the same
        /// as a refusal.
        /// </summary>
        public async Task<bool> RequestBluetoothAccess()
        {

            try
            {
                var status = await new BluetoothPermissions().RequestAsync();
                Trace.WriteLine($"RequestBluetoothAccess = {status}");
                return status == PermissionStatus.Granted;
            }
            catch(Exception e)
            {
                return false;
            }
        }

        #endregion


        #region 
        private void cprEvalKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
        {
        }

        private void cprEvalModeKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
            });
        }


        /// <summary>
        /// Acts only when the tapped item is an EvalUserViewModel. The user's details are copied
        /// into every evaluation item marked selected, each item is updated and a toast is shown
        /// for each, so three selected items show three toasts.
        /// </summary>
        private void evalUserItemsListView_ItemTapped(object sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
        {
            if (e.DataItem is EvalUserViewModel userModel)
            {
                foreach (var eval in CPREvalltems)
                {
                    Trace.WriteLine($"{eval.IsSelected} {userModel.EvalUserNameValue}");
                    if (eval.IsSelected)
                    {
                        eval.EvalUserGuid = userModel.Guid;
                        eval.EvalUserName = userModel.EvalUserNameValue;
                        eval.EvalUserKey = userModel.EvalUserCodeValue;
                        eval.EvalUserContact = userModel.MPValue;
                        // Age and gender are stored on the evaluation item as text through
                        // ToString.
                        eval.EvalUserAge = userModel.Age.ToString();
                        eval.EvalUserGender = userModel.Gender.ToString();
                        eval.Update();

                        SystemMessageHelper.ToastMessage(userModel.EvalUserNameValue + "가 평가자로 선택되었습니다.", ToastDuration.Long, 18);

                    }
                }
            }
        }
        #endregion ///
    }
}
