/*
 * Brings this kiosk page's registration, content list and training-video playback up to date.
 * LoadContents reads the locally stored common item, matches or registers the booth in the curator
 * registry when online, copies licence, name, description and code into local storage and bound
 * properties, then calls ExecuteLoadItemsCommand. That method refills the cached file container
 * from the cloud posting list and keeps the Contentltems view models in step with it, working from
 * the cache alone when offline. mediaElement_StateChanged steps through _videolist, switching the
 * IsVideoNEnable flags through SetVideoIndex and reporting progress or errors over BLE when
 * connected, else through the pub/sub service.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Text;

using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.TabView;
using Syncfusion.Maui.ListView;

using RGPopup.Maui.Services;
using RGPopup.Maui.Pages;

using DravaRen.Data;
using DravaRen.Helpers;

using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.Contracts;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using DeviceService;
using CommunityToolkit.Maui.Core;

using System.IO;

namespace TalmeRix;

public partial class TalmeRixMainPage : ContentPage
{
    /// <summary>
    /// When online, finds the booth's registry entity in one of three ways: by the stored
    /// MachineID, else by platform and device identifier, else by creating a new entity with a
    /// fresh code. Each path leaves the code and licence state in the local store and the bound
    /// properties, and each ends in ExecuteLoadItemsCommand. Offline, only the status text is set
    /// before the same content load runs from the cache.
    /// </summary>
    async Task LoadContents()
    {
        // The common data item is shared with ExecuteLoadItemsCommand; keys set on it here reach
        // disk through the SaveCommonDataItem calls below.
        var _currentDataItems = LocalStorageController.Instance.GetCommonDataItem();
        string machineid = _currentDataItems.Properties.Get("MachineID") as string;

        Trace.WriteLine($"machineid = {machineid}");

        if (_currentDataItems != null)
        {
            // The connection icon is chosen once from the network state at call time; this method
            // does not update it if connectivity changes later.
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
                // The device identifier is used to find a registry entry left by an earlier
                // install on this device. It is also written into new or unbound entities so that
                // later lookups by UID succeed.
                var DeviceId = new banditoth.MAUI.DeviceId.DeviceIdProvider();
                string id = DeviceId.GetDeviceId();
                // An empty MachineID skips the lookup and is handled as if no entity were found,
                // which leads to the lookup by device UID.
                var entity = string.IsNullOrEmpty(machineid) == true ? null : await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityBuCuratorGuidAsync(machineid);
                if (entity == null)
                {
                    // Falls back to the entity registered for the "Android" platform under this
                    // device UID, so a device whose local MachineID was never stored can still
                    // find its earlier registration.
                    var checkentity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByCuratorUIDAsync("Android", id);
                    if (checkentity == null)
                    {
                        Trace.WriteLine($"_currentDataItems.Guid = {_currentDataItems.Properties.Get("Name") as string}, SignInUserID = {_currentDataItems.Properties.Get("Description") as string}");
                        // No registry entry exists for this device, so a new entity is built from
                        // the locally stored machine ID, name and description. It is saved only
                        // after a code has been chosen.
                        PELTAVIACuratorDataEntity newentity = new PELTAVIACuratorDataEntity(machineid, "AndroidSMARTKiosk") 
                        { 
                            RegisterationDate = DateTime.UtcNow, 
                            CuratorName = _currentDataItems.Properties.Get("Name") as string,
                            CuratorDescription = _currentDataItems.Properties.Get("Description") as string,
                            Version = "1.0",
                            CuratorPlatform = "Android",
                            CuratorDeviceUID = id
                        };

                        // Candidate codes are checked against the registry by MicroCode; a lookup
                        // that returns an entity means the code is taken.
                        string uqide = gen_Digits(8);
                        var checkliveconnectionentity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(uqide);
                        // Each retry draws a new candidate and waits 100 ms before the next pass.
                        // If the network drops, the loop ends after the current check, whatever
                        // its result.
                        while (checkliveconnectionentity != null)
                        {
                            uqide = gen_Digits(8);
                            checkliveconnectionentity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(uqide);
                            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                            {
                                break;
                            }
                            await Task.Delay(100);
                        }  

                        // Only a candidate confirmed free is assigned; otherwise the entity keeps
                        // whatever MicroCode it was constructed with.
                        if (checkliveconnectionentity == null)
                        {
                            newentity.MicroCode = uqide;
                        }
                        // The code goes into the store under "Ukey" here but reaches disk only
                        // through the saves after the branches.
                        _currentDataItems.Properties.Set<string>("Ukey", newentity.MicroCode);
                        MicroCode = newentity.MicroCode;
                        OnPropertyChanged("MicroCode");
                        // The code "00000000" maps to a fixed default QR address; any other code
                        // is appended as the qncode parameter, so code 12345678 gives an address
                        // ending in qncode=12345678.
                        if(string.Equals(MicroCode, "00000000"))
                        {
                            MicroQRCode = "https://www.docs-portal.example/default";
                        }
                        else
                        {
                            MicroQRCode = "https://www.docs-portal.example/?mpath=q&qncode=" + MicroCode;
                        }
                        OnPropertyChanged("MicroQRCode");

                        // The new entity is saved only after the QR properties are set.
                        // checkentity then points to it, so the assignment after this branch
                        // covers both the new and the found entity.
                        await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(newentity);
                        checkentity = newentity;
                    }
                    else
                    {
                        // The registry's licence key is checked as for a booth found by its MachineID
                        // below: without a licence row the booth shows license_x.png and keeps no key.
                        var elickey = await ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(checkentity.CuratorLicenseKey);
                        if (elickey != null)
                        {
                            if(elickey.PartitionKey == checkentity.CuratorLicenseKey)
                            {
                                LicIocon = "license.png";
                            }
                        }
                        else
                        {
                            LicIocon = "license_x.png";
                        }

                        // The entry found by device UID replaces the local identity: its RowKey
                        // becomes the MachineID, so the next LoadContents finds the booth by
                        // MachineID directly.
                        _currentDataItems.Properties.Set<string>("MachineID", checkentity.RowKey);
                        _currentDataItems.Properties.Set<string>("Name", checkentity.CuratorName);
                        _currentDataItems.Properties.Set<string>("Description", checkentity.CuratorDescription);
                        _currentDataItems.Properties.Set<string>("KioskAdminID", checkentity.CuratorAdminID);
                        _currentDataItems.Properties.Set<string>("KioskMode", checkentity.CuratorOperationMode);
                        _currentDataItems.Properties.Set<string>("Ukey", checkentity.MicroCode);
                        // The licence key and status are kept only when a licence row was
                        // returned, and cleared to empty strings otherwise. A returned row whose
                        // PartitionKey differs still stores the key while LicIocon stays as it
                        // was.
                        _currentDataItems.Properties.Set<string>("LicenseKey", elickey != null ? checkentity.CuratorLicenseKey : string.Empty);
                        _currentDataItems.Properties.Set<string>("LicenseKeyStatus", elickey != null ? checkentity.CuratorLicenseStatus : string.Empty);
                        LocalStorageController.Instance.SaveCommonDataItem();

                        // Bound properties are read back from the store just written, so the
                        // screen shows exactly the values that were persisted.
                        DeviceName = (_currentDataItems.Properties.Get("Name") as string);
                        DeviceDescription = (_currentDataItems.Properties.Get("Description") as string);
                        MicroCode = (_currentDataItems.Properties.Get("Ukey") as string);
                        AdminID = (_currentDataItems.Properties.Get("KioskAdminID") as string);
                        MicroCode = (_currentDataItems.Properties.Get("Ukey") as string);
                        OnPropertyChanged("MicroCode");
                        OnPropertyChanged("AdminID");
                        OnPropertyChanged("DeviceName");
                        OnPropertyChanged("DeviceDescription");
                        if (string.Equals(MicroCode, "00000000"))
                        {
                            MicroQRCode = "https://www.docs-portal.example/default";
                        }
                        else
                        {
                            MicroQRCode = "https://www.docs-portal.example/?mpath=q&qncode=" + MicroCode;
                        }
                        OnPropertyChanged("MicroQRCode");

                        string opmode = (_currentDataItems.Properties.Get("KioskMode") as string);
                        switch (opmode)
                        {
                            case "CurationContentMode":
                                break;

                            case "ListContentMode":
                                break;
                        }
                    }

                    CurrentPELTAVIACuratorDataEntity = checkentity;
                }
                else
                {
                    // Found by MachineID: this entity becomes current at once, before the licence
                    // lookup and the refresh of local fields.
                    CurrentPELTAVIACuratorDataEntity = entity;

                    // Three licence outcomes: a matching row sets license.png and stores key and
                    // status; no row, or an empty key, sets license_x.png and clears both stored
                    // values. Each outcome saves the store straight away.
                    if (!string.IsNullOrEmpty(entity.CuratorLicenseKey))
                    {
                        MicroPlatformLicenseKeyDataEntity result = await ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(entity.CuratorLicenseKey);
                        if (result != null)
                        {
                            Trace.WriteLine($"license key match = {result.PartitionKey == entity.CuratorLicenseKey}");
                            if (result.PartitionKey == entity.CuratorLicenseKey)
                            {
                                LicIocon = "license.png";
                            }
                            _currentDataItems.Properties.Set<string>("LicenseKey", entity.CuratorLicenseKey);
                            _currentDataItems.Properties.Set<string>("LicenseKeyStatus", entity.CuratorLicenseStatus);
                            LocalStorageController.Instance.SaveCommonDataItem();
                        }
                        else
                        {
                            LicIocon = "license_x.png";
                            _currentDataItems.Properties.Set<string>("LicenseKey", string.Empty);
                            _currentDataItems.Properties.Set<string>("LicenseKeyStatus", string.Empty);
                            LocalStorageController.Instance.SaveCommonDataItem();
                        }
                    }
                    else
                    {
                        LicIocon = "license_x.png";
                        _currentDataItems.Properties.Set<string>("LicenseKey", string.Empty);
                        _currentDataItems.Properties.Set<string>("LicenseKeyStatus", string.Empty);
                        LocalStorageController.Instance.SaveCommonDataItem();
                    }

                    // Name and description are refreshed from the registry on every launch;
                    // AdminID is notified below but not reassigned in this branch.
                    _currentDataItems.Properties.Set<string>("Name", entity.CuratorName);
                    _currentDataItems.Properties.Set<string>("Description", entity.CuratorDescription);
                    DeviceName = entity.CuratorName;
                    DeviceDescription = entity.CuratorDescription;
                    MicroCode = entity.MicroCode;
                    OnPropertyChanged("MicroCode");
                    OnPropertyChanged("AdminID");
                    OnPropertyChanged("DeviceName");
                    OnPropertyChanged("DeviceDescription");
                    if (string.Equals(MicroCode, "00000000"))
                    {
                        MicroQRCode = "https://www.docs-portal.example/default";
                    }
                    else
                    {
                        MicroQRCode = "https://www.docs-portal.example/?mpath=q&qncode=" + MicroCode;
                    }
                    OnPropertyChanged("MicroQRCode");
                    // The stored code and the QR properties both come from entity.MicroCode, so
                    // they stay in agreement.
                    _currentDataItems.Properties.Set<string>("Ukey", entity.MicroCode);

                    // An entity with no device UID is bound to this device and marked Android,
                    // then saved, so a reinstall can find it by UID through the fallback lookup.
                    if(string.IsNullOrEmpty(entity.CuratorDeviceUID))
                    {
                        entity.CuratorDeviceUID = id;
                        entity.CuratorPlatform = "Android";
                        await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(entity);
                    }
                }

                // The Bluetooth service manager receives the code chosen by whichever branch ran,
                // so this must follow all of them.
                DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode = MicroCode;

                // These saves run after every online branch and persist the keys set above,
                // including the Ukey of a newly registered booth.
                SaveConfigData();
                LocalStorageController.Instance.SaveCommonDataItem();

                StatusText = "연결됨....";

                // Content loading runs both online and offline; ExecuteLoadItemsCommand checks the
                // network itself to decide whether to query the cloud.
                await ExecuteLoadItemsCommand();
            }
            else
            {
                StatusText = "연결 안됨....";

                await ExecuteLoadItemsCommand();
            }
        }
    }

    /// <summary>
    /// Linear search of Contentltems by Guid. Returns null when nothing matches, which callers
    /// treat as "no view model yet"; the Guids compared are posting RowKeys.
    /// </summary>
    PELTAVIABookViewModel GetMicroDocumentViewModel(string guid)
    {
        foreach (var item in Contentltems)
        {
           if(item.Guid == guid)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Rebuilds the content list in three passes: refill the cached container from the posting list
    /// when online, create view models for container items that have none, then drop view models
    /// whose posting is gone. Offline, only the second pass has an effect, working from the
    /// container as last saved.
    /// </summary>
    async Task ExecuteLoadItemsCommand(bool update = false)
    {
        // A call made while another load is running returns at once without waiting. IsBusy is
        // reset in finally, so an exception does not block later calls.
        if (IsBusy)
            return; 
        IsBusy = true;
        try
        {
            var currentDataItems = LocalStorageController.Instance.GetCommonDataItem();
            var currentContentsDataItems = LocalStorageController.Instance.GetFileContainerDataItem();
            string machineid = currentDataItems.Properties.Get("MachineID") as string;

            List<string> existlist = new List<string>();
            List<string> removelist = new List<string>();
            bool postingsLoaded = false;

            // postingsLoaded stays false when offline or when the lookup returns null, and the
            // removal pass below depends on it.
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                var myKiosk = await ElleRelCloudServiceManagerV2.Instance.GetMicroSpotPostingItemEntityByMachineID(machineid);
                if (myKiosk != null)
                {
                    postingsLoaded = true;
                    // The cached container is cleared and refilled from the posting list. Items
                    // already shown are written back from their view models.
                    currentContentsDataItems.Items.Clear();
                    // Postings with a SortIndex come first, ordered numerically and then by
                    // registration time; those without one keep their returned order and follow.
                    // For SortIndex values "10", "2" and empty the order is 2, 10, then the empty
                    // one. A SortIndex int.Parse cannot read throws, and the catch below ends this
                    // load.
                    var listWithSortIndex = myKiosk.Where(x => !string.IsNullOrEmpty(x.SortIndex)).OrderBy(x => int.Parse(x.SortIndex)).ThenBy(x => x.RegisterTimeStamp).ToList();
                    var listWithoutSortIndex = myKiosk.Where(x => string.IsNullOrEmpty(x.SortIndex)).ToList();
                    List<MicroSpotPostingItemEntity> sortedList = new List<MicroSpotPostingItemEntity>();
                    if (listWithSortIndex != null)
                    {
                        sortedList.AddRange(listWithSortIndex);
                    }
                    if (listWithoutSortIndex != null)
                    {
                        sortedList.AddRange(listWithoutSortIndex);
                    }

                    if (sortedList != null)
                    {
                        foreach (var item in sortedList)
                        {
                            // Each RowKey is recorded before the document lookup, so a posting
                            // whose document is missing or whose kind is not MSpot still shields
                            // an existing view model from removal.
                            existlist.Add(item.RowKey);
                            // A view model already on screen supplies its own DataItem, which
                            // avoids a second document lookup for it.
                            var vm = GetMicroDocumentViewModel(item.RowKey);
                            if (vm == null)
                            {
                                // Only new postings fetch their document; a null result leaves the
                                // posting out of the container.
                                var contentitem = await ElleRelCloudServiceManagerV2.Instance.GetMicroDocumentItemDataEntityByMicroDocumentGuid(item.MicroDocumentGuid);
                                if (contentitem != null)
                                {
                                    // Only postings of kind "MSpot" are stored; other kinds are
                                    // skipped here and also ignored by the view-model pass.
                                    if (item.SpotKind == "MSpot")
                                    {
                                        DataItem data = new DataItem
                                        {
                                            Guid = Guid.NewGuid().ToString().ToUpper(),
                                            Name = "PELTAVIABook",
                                            Properties = new Properties(),
                                            Items = new List<DataItem>()
                                        };

                                        // The random Guid is replaced by the posting's RowKey, the
                                        // key that GetMicroDocumentViewModel and the removal pass
                                        // match on.
                                        var _data = data;
                                        _data.Guid = item.RowKey;
                                        _data.Properties.Set<string>("MicroDocumentGuid", contentitem.MicroDocumentGuid);
                                        _data.Properties.Set<string>("SpotKind", item.SpotKind);
                                        _data.Properties.Set<string>("CoverImage", contentitem.CoverImage);
                                        _data.Properties.Set<string>("TitleText", contentitem.TitleText);
                                        _data.Properties.Set<string>("AbstractText", contentitem.AbstractText);
                                        // The "O" round-trip format keeps the full timestamp with
                                        // its offset, so DateTime.Parse in the view-model pass can
                                        // read it back.
                                        _data.Properties.Set<string>("TimeStamp", contentitem.DocumentCreationTimeStamp.ToString("O"));
                                        _data.Properties.Set<string>("MicroCode", contentitem.Ukey);
                                        // The "PELTAVIABookKKind" key is read back with the same
                                        // spelling when the view model is built.
                                        _data.Properties.Set<string>("PELTAVIABookKKind", contentitem.MDXKind);
                                        _data.Properties.Set<string>("UserID", contentitem.PartitionKey);
                                        currentContentsDataItems.Items.Add(_data);
                                    }
                                }
                            }
                            else
                            {
                                currentContentsDataItems.Items.Add(vm.Data);
                            }
                        }

                        // The container is saved only after a successful posting fetch, so the
                        // cache on disk holds the last list read online.
                        LocalStorageController.Instance.SaveFileContainerDataItem();
                    }
                }
            }

            // Runs online and offline: any MSpot item in the container without a view model gets
            // one, so a cached list still fills the screen with no network.
            foreach (var contentdata in currentContentsDataItems.Items)
            {
                string spotkind = contentdata.Properties.Get("SpotKind") as string;
                Trace.WriteLine("spotkind=" + spotkind);
                if (spotkind == "MSpot")
                {
                    var vm = GetMicroDocumentViewModel(contentdata.Guid);
                    if (vm == null)
                    {
                        // Cover images load one at a time from microdocumentblobcontainer. The
                        // stored round-trip TimeStamp is shown as a local long date, and the QR
                        // address is built from the item's code the same way as the booth's.
                        PELTAVIABookViewModel _contentitem = new PELTAVIABookViewModel
                        {
                            Guid = contentdata.Guid,
                            Data = contentdata,
                            MDXContentItemCommand = MDXContentItemCommand,
                            PELTAVIABookGuid = contentdata.Properties.Get("MicroDocumentGuid") as string,
                            TitleText = contentdata.Properties.Get("TitleText") as string,
                            AbstractText = contentdata.Properties.Get("AbstractText") as string,
                            TimeStamp = DateTime.Parse(contentdata.Properties.Get("TimeStamp") as string).ToLocalTime().ToLongDateString(),
                            MicroCode = contentdata.Properties.Get("MicroCode") as string,
                            PELTAVIABookKind = contentdata.Properties.Get("PELTAVIABookKKind") as string,
                            User = contentdata.Properties.Get("UserID") as string,
                            CoverImage = await SCUtility.Instance.GetImageFileAsync(microdocumentblobcontainer, contentdata.Properties.Get("CoverImage") as string, false),
                            MicroQRCode = "https://www.docs-portal.example/?mpath=q&qncode=" + (contentdata.Properties.Get("MicroCode") as string)
                        };
                        Contentltems.Add(_contentitem);
                    }
                }
            }

            // View models whose key is no longer in the current posting list are collected first
            // and removed afterwards, because removing them while enumerating the collection would
            // throw. When offline, or when the posting lookup returns nothing, nothing is removed.
            List<PELTAVIABookViewModel> core = new List<PELTAVIABookViewModel>();
            foreach(var contentitem in Contentltems)
            {
                // An item is removed only when postings were loaded and its Guid is absent from
                // existlist; Find returns null for a string not in the list.
                if (postingsLoaded && existlist.Find(delegate (string s)
                {
                    return s == contentitem.Guid;
                }) == null)
                {
                    core.Add(contentitem);
                }
            }

            foreach (var item in core)
            {
                Contentltems.Remove(item);
            }

            Trace.WriteLine($"OK ={Contentltems.Count}: {existlist.Count} {removelist.Count}");
        }
        catch (Exception ex)
        {
            // Errors are only traced; Contentltems keeps whatever was added before the failure.
            Trace.WriteLine($"Error ={ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }
        finally
        {
            // IsBusy is cleared so a following call can run, and a full garbage collection is
            // forced at the end of every load, failed ones included.
            IsBusy = false;
            GC.Collect();
        }
    }

    /// <summary>
    /// Reads the current Bluetooth permission state without prompting; only Granted gives true, and
    /// any other status or an exception from the check gives false.
    /// </summary>
    async Task<bool> CheckBluetoothStatus()
    {
        try
        {
            var status = await new BluetoothPermissions().CheckStatusAsync();
            Trace.WriteLine($"CheckBluetoothStatus = {status}");
            if(status == PermissionStatus.Granted)
            {
               return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            return false;
        }
    }


    /// <summary>
    /// Prompts for Bluetooth permission and returns true only for Granted; denial, any other status
    /// or an exception all give false, so callers cannot tell a refusal from a failure.
    /// </summary>
    public async Task<bool> RequestBluetoothAccess()
    {
        try
        {
            var status = await new BluetoothPermissions().RequestAsync();
            Trace.WriteLine($"RequestBluetoothAccess = {status}");

            if (status == PermissionStatus.Granted)
            {
                return true;
            }
            else
            { 
                return false;
            }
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
        MainThread.BeginInvokeOnMainThread(async () =>
        {
        });
    }

    private async void deviceGroup_CheckedChanged(object sender, Syncfusion.Maui.Buttons.CheckedChangedEventArgs e)
    {
    }
    private void kindMethodTab_SelectionChanged(object sender, TabSelectionChangedEventArgs e)
    {
        
    }
    private void segmentedControl_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {

    }

    private void videoSegmentedControl_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
    }

    /// <summary>
    /// After SetVideoIndex handles an index from 0 to 2, exactly one of these flags is true; the
    /// page starts with the first video enabled.
    /// </summary>
    public bool IsVideo1Enable { get; set; } = true;
    public bool IsVideo2Enable { get; set; } = false;
    public bool IsVideo3Enable { get; set; } = false;

    /// <summary>
    /// Maps _videoplayIndex to the three flags, so index 1 sets only IsVideo2Enable. An index
    /// outside 0 to 2 leaves the flags as they were, yet all three notifications are still raised.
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
        // The flags are plain auto-properties, so bindings see a change only through these
        // explicit notifications.
        OnPropertyChanged("IsVideo1Enable");
        OnPropertyChanged("IsVideo2Enable");
        OnPropertyChanged("IsVideo3Enable");
    }

    /// <summary>
    /// Drives the video-education sequence from MediaElement state changes: Failed reports an
    /// error, Playing switches the operation mode, and Stopped either advances through _videolist
    /// or reports an unexpected stop. Each report is a CPRDeviceCommand wrapped in a ParserResult
    /// and sent as JSON, over the BLE server when _isServiceBLEConnected is true, otherwise through
    /// the pub/sub service to CuratorShareMicroCode.
    /// </summary>
    private async void mediaElement_StateChanged(object sender, CommunityToolkit.Maui.Core.Primitives.MediaStateChangedEventArgs e)
    {
        Trace.WriteLine($"e.NewState = {e.NewState}");
        // The work is queued on the dispatcher because it sets the media source, tab selection and
        // bound properties; e is captured, so each queued run sees its own states.
        Dispatcher.Dispatch(async () =>
        {
            switch (e.NewState)
            {
                // A playback failure is reported with the UnknownFail parameter and a long toast;
                // the index and source are left unchanged.
                case CommunityToolkit.Maui.Core.Primitives.MediaElementState.Failed:
                    {
                        var cmd = new CPRDeviceCommand() { Command = "HasErrorVideoEducation", CommandParam = "UnknownFail" };
                        var pr = new ParserResult() { Result = "CPRDeviceCommand", Data = cmd };
                        // The BLE path sends the JSON as bytes from Encoding.Default; the pub/sub
                        // path sends the string itself.
                        if (_isServiceBLEConnected == true)
                        {
                            Microsoft.Maui.Controls.DependencyService.Get<IBLEServerService>().Send(Encoding.Default.GetBytes(JSONDataController.GetJSONStringFromData(pr)));
                        }
                        else
                        {
                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(pr));
                        }
                        SystemMessageHelper.ToastMessage("동영상 재생에 문제가 발생했습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long);
                    }
                    break;
                // The mode check keeps repeated Playing events, one per video, from calling
                // SetCheckCPROperationMode again.
                case CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing:
                    if (CurrentCPROperationState != CPROperationState.VideoEducation)
                    {
                        await SetCheckCPROperationMode(CPROperationState.VideoEducation);
                    }
                    break;
                case CommunityToolkit.Maui.Core.Primitives.MediaElementState.Stopped:
                    {
                        // Only a stop that follows Playing counts as a video ending; a stop from
                        // any other state is reported as UnknownStop.
                        if (e.PreviousState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing)
                        {
                            if (_videoeducationcomplete == false)
                            {
                                // Advancing before the comparison lets the last video end the
                                // sequence: with three videos, the stop of index 2 raises it to 3,
                                // equal to Count, so playback resets to 0 and the education is
                                // marked complete.
                                _videoplayIndex++;
                                Trace.WriteLine($"e.NewState = {e.NewState} {_videoplayIndex} {_videolist.Count}");
                                if (_videoplayIndex == _videolist.Count)
                                {
                                    _videoplayIndex = 0;
                                    // Clearing the source before SetVideoIndex with index 0 leaves
                                    // the first video enabled but not playing. The complete flag
                                    // then turns later stops after Playing into a rewind instead
                                    // of an advance.
                                    mediaElement.Source = null;
                                    SetVideoIndex();
                                    _videoeducationcomplete = true;
                                    // The page moves to the SelfTranining mode and the second tab,
                                    // and the peer is told with VideoEducationComplete.
                                    await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);
                                    kindMethodTab.SelectedIndex = 1;

                                    var cmd = new CPRDeviceCommand() { Command = "VideoEducationComplete" };
                                    var pr = new ParserResult() { Result = "CPRDeviceCommand", Data = cmd };
                                    if (_isServiceBLEConnected == true)
                                    {
                                        Microsoft.Maui.Controls.DependencyService.Get<IBLEServerService>().Send(Encoding.Default.GetBytes(JSONDataController.GetJSONStringFromData(pr)));
                                    }
                                    else
                                    {
                                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(pr));
                                    }
                                }
                                else
                                {
                                    // Flags switch before the next file loads. The file is looked
                                    // up in the app data directory; if it is absent nothing plays,
                                    // but the new index is still sent to the peer.
                                    SetVideoIndex();
                                    string file = _videolist[_videoplayIndex];
                                    if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, file)))
                                    {
                                        // The source is set a second after the stop and Play is
                                        // called 100 ms later; that video's own end raises another
                                        // Stopped that repeats this step.
                                        await Task.Delay(1000);
                                        mediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(Path.Combine(FileSystem.AppDataDirectory, file));
                                        await Task.Delay(100);
                                        mediaElement.Play();
                                        Trace.WriteLine($"{file} = {mediaElement.CurrentState}");
                                    }

                                    // A failed send is swallowed so the handler still finishes,
                                    // though the peer then does not receive the new index.
                                    try
                                    {
                                        var _cmd = new CPRDeviceCommand() { Command = "SetVideoEducationIndex", CommandParam = $"{_videoplayIndex}" };
                                        var _pr = new ParserResult() { Result = "CPRDeviceCommand", Data = _cmd };
                                        if (_isServiceBLEConnected == true)
                                        {
                                            Microsoft.Maui.Controls.DependencyService.Get<IBLEServerService>().Send(Encoding.Default.GetBytes(JSONDataController.GetJSONStringFromData(_pr)));
                                        }
                                        else
                                        {
                                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(_pr));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                            else
                            {
                                // After completion, a stop following Playing only rewinds to the
                                // first video and clears the source; no command is sent.
                                _videoplayIndex = 0;
                                mediaElement.Source = null;
                                SetVideoIndex();
                            }
                        }
                        else
                        {
                            // An unexpected stop is reported with UnknownStop; send errors are
                            // ignored so the toast below is still shown.
                            try
                            {
                                var cmd = new CPRDeviceCommand() { Command = "HasErrorVideoEducation", CommandParam = "UnknownStop"};
                                var pr = new ParserResult() { Result = "CPRDeviceCommand", Data = cmd };
                                if (_isServiceBLEConnected == true)
                                {
                                    Microsoft.Maui.Controls.DependencyService.Get<IBLEServerService>().Send(Encoding.Default.GetBytes(JSONDataController.GetJSONStringFromData(pr)));
                                }
                                else
                                {
                                    VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(pr));
                                }
                            }
                            catch (Exception ex)
                            {
                            }

                            SystemMessageHelper.ToastMessage("동영상 재생이 중지되었습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long);
                        }
                    }
                    break;
            }
        });
    }

    private void editRegCode_Completed(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(() =>
        {

        });
    }
}
