/*
 * Loads the page's curator identity and syncs it with cloud storage. LoadContentAndConfig seeds
 * the shared local DataItem on first run and copies its name, description, micro code and admin ID
 * into bindable properties. It then awaits LoadContents. When the device has internet access,
 * LoadContents finds the cloud curator entity by machine ID, or else by platform and device ID, or
 * registers a new one with a freshly generated eight-digit micro code. It then writes the cloud
 * values and licence state back to the same DataItem, saves it, and hands the micro code to the
 * Bluetooth service manager. The two Bluetooth permission helpers turn the permission result into
 * a bool, and any exception becomes false.
 */
using banditoth.MAUI.DeviceId;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using DravaRen.Data;
using DravaRen.Helpers;



using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using Syncfusion.Maui.Buttons;
using System.Diagnostics;
using System.Text;





namespace TalmeRix;



public partial class TestModeCuratorPage : ContentPage
{
    /// <summary>
    /// Reads local settings, raises change notifications for the bound fields, then awaits the
    /// cloud sync, so the page first shows local values and later shows cloud ones.
    /// </summary>
    private async Task LoadContentAndConfig()
    {
        
        DataItem _currentDataItems = LocalStorageController.Instance.GetCommonDataItem();

        // A missing or empty MachineID marks a first run. The item is then given a new upper-case
        // GUID, the current time in round-trip format, default name and description texts, and the
        // ProfessionalCurator mode, and it is saved at once.
        if (string.IsNullOrEmpty(_currentDataItems?.Properties.Get("MachineID") as string))
        {
            _currentDataItems.Properties.Set<string>("MachineID", Guid.NewGuid().ToString().ToUpper());
            _currentDataItems.Properties.Set<string>("Date", DateTime.Now.ToString("o"));
            _currentDataItems.Properties.Set<string>("Name", "Rescuer AI CPR Curator");
            _currentDataItems.Properties.Set<string>("Description", "Rescuer AI CPR Curator System for CPR Educations");
            
            _currentDataItems.Properties.Set<string>("CuratorMode", "ProfessionalCurator");
           

            // Saving here means the next launch skips this block and the cloud lookup has a
            // machine ID to search by.
            LocalStorageController.Instance.SaveCommonDataItem();

            System.Diagnostics.Trace.WriteLine($"{_currentDataItems.Guid}, {_currentDataItems.Name}");
        }



        DeviceName = _currentDataItems.Properties.Get("Name") as string;
        DeviceDescription = _currentDataItems.Properties.Get("Description") as string;
        MicroCode = _currentDataItems.Properties.Get("Ukey") as string;
        AdminID = _currentDataItems.Properties.Get("KioskAdminID") as string;
        

        // This overrides the earlier Ukey read: when no Ukey is stored, MicroCode becomes eight
        // zeros instead of null, and the QR choice below relies on that.
        MicroCode = _currentDataItems.Properties.Get("Ukey") != null ? _currentDataItems.Properties.Get("Ukey") as String : "00000000";

        // Eight zeros selects the portal's default link. Any other code is appended as the qncode
        // query value; for example, 48213907 gives a link ending in qncode=48213907.
        if(string.Equals(MicroCode, "00000000"))
        {
            MicroQRCode = "https://www.curator-portal.example/default";

        }
        else
        {
            this.MicroQRCode = "https://www.curator-portal.example/?mpath=q&qncode=" + MicroCode;

        }


        // The properties are plain auto-properties with no change notification, so the page names
        // them here after every one has been set.
        this.OnPropertyChanged("MicroQRCode");
        this.OnPropertyChanged("DeviceName");
        this.OnPropertyChanged("DeviceDescription");


        await LoadContents();

    }

    /// <summary>
    /// AdminID, DeviceName, DeviceDescription, MicroCode, LicIocon and StatusText do not notify on
    /// their own; code that sets them must call OnPropertyChanged with the property name for
    /// bindings to refresh.
    /// </summary>
    public string AdminID
    {
        get; set;
    }

    public string DeviceName
    {
        get; set;
    }

    public string DeviceDescription
    {
        get; set;
    }

    public string MicroCode
    {
        get; set;
    }

    public string LicIocon
    {
        get; set;
    }

    
	public string StatusText  {
        set;
        get;
    }

    /// <summary>
    /// StringBuilder.Insert with a count repeats the ten digits length times, so each digit appears
    /// length times in the pool. Ordering by fresh GUIDs shuffles the pool, and the first length
    /// characters are taken. For length 8 that is a pool of 80 characters and a result such as
    /// 30517742, where a digit may repeat and the first digit may be 0.
    /// </summary>
    public string gen_Digits(int length)
    {
        var ints = new StringBuilder().Insert(0, "0123456789", length).ToString().ToCharArray();
        return string.Join("", ints.OrderBy(o => Guid.NewGuid()).Take(length));
    }

    /// <summary>
    /// Every update in this method needs internet access; offline, only the status text changes and
    /// the local item is left as it was.
    /// </summary>
    private async Task LoadContents()
    {

        DataItem _currentDataItems = LocalStorageController.Instance.GetCommonDataItem();

        string machineid = _currentDataItems.Properties.Get("MachineID") as string;

        System.Diagnostics.Trace.WriteLine($"machineid = {machineid}");

        
        if (_currentDataItems != null)
        {
            // The icon reflects connectivity at this moment; connectivity is checked again before
            // the cloud work starts.
            if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                this.InternetConnectionIocon = "internet_connection.png";
            }
            else
            {
                this.InternetConnectionIocon = "internet_connection_x.png";
            }

            if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {

				
			var deviceIdProvider = new DeviceIdProvider();
				string deviceId = deviceIdProvider.GetDeviceId();
				
				PELTAVIACuratorDataEntity entity;
				// An empty machine ID skips the Guid lookup and goes straight to the device-ID
				// lookup below.
				if ( string.IsNullOrEmpty( machineid )) { entity = null; }
				else
				{
					entity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityBuCuratorGuidAsync(machineid);	
				}
				
                if (entity == null)
                {

                    // The fallback looks for an entity registered under the Android platform with
                    // this device's ID, which can find the registration again after local data has
                    // been lost.
                    entity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByCuratorUIDAsync("Android", deviceId);

                    PELTAVIACuratorDataEntity checkentity = entity;

                    // No entity matches either way, so a new one is built from the local machine
                    // ID, name and description, and tagged with this device's ID.
                    if (checkentity == null)
                    {
                        // Create Kiosk 
                        System.Diagnostics.Trace.WriteLine($"_currentDataItems.Guid = {_currentDataItems.Properties.Get("Name") as string}, SignInUserID = {_currentDataItems.Properties.Get("Description") as string}");
                        PELTAVIACuratorDataEntity newentity = new PELTAVIACuratorDataEntity(

                                  machineid,
                                  "AndroidSMARTKiosk"
                              )
                        {
                            RegisterationDate = DateTime.UtcNow,
                            CuratorName = _currentDataItems.Properties.Get("Name") as string,
                            CuratorDescription = _currentDataItems.Properties.Get("Description") as string,
                            Version = "1.0",
                            CuratorPlatform = "Android",
                            CuratorDeviceUID = deviceId
                        };

                        // An eight-digit code is drawn, and the cloud is asked whether any entity
                        // already uses it.
                        string uqide = gen_Digits(8);
                        entity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(uqide);                        

                        PELTAVIACuratorDataEntity checkliveconnectionentity = entity;

                        // The loop redraws codes, waiting 100 ms between tries, until a lookup
                        // finds no owner. It stops early if internet access is lost, and in that
                        // case the last lookup may still have found an owner.
                        while (checkliveconnectionentity != null)
                        {
                            uqide = gen_Digits(8);
                            entity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(uqide);                            

                            checkliveconnectionentity = entity;

                            if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
                            {
                                break;
                            }


                            await Task.Delay(100); 
                            
                           
                        }

                        // The generated code goes to the new entity only when the last lookup
                        // found no entity using it.
                        if (checkliveconnectionentity == null)
                        {
                            newentity.MicroCode = uqide;
                        }

                        // The code is stored locally under Ukey and also shown on the page, so the
                        // next LoadContentAndConfig reads the same code.
                        _currentDataItems.Properties.Set<string>("Ukey", newentity.MicroCode);
                        this.MicroCode = newentity.MicroCode;

                        this.OnPropertyChanged("MicroCode");

                        if (string.Equals(this.MicroCode, "00000000"))
                        {
                            this.MicroQRCode = "https://www.curator-portal.example/default";

                        }
                        else
                        {
                            this.MicroQRCode = "https://www.curator-portal.example/?mpath=q&qncode=" + this.MicroCode;

                        }
                        this.OnPropertyChanged("MicroQRCode");


                        // The entity is saved only after its micro code has been chosen, so the
                        // stored row already carries it.
                        await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(newentity);




                    }
                    else
                    {
                        // Without a licence row for its key the booth keeps no key (as below).
                        MicroPlatformLicenseKeyDataEntity licinfo = null;
                        if (entity != null)
                        {
                            // The licence row is fetched by the entity's licence key; the licence
                            // icon is set only when the row's PartitionKey equals that key.
                            licinfo = await ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(entity.CuratorLicenseKey);

                            if (licinfo != null)
                            {
                                if (licinfo.PartitionKey == entity.CuratorLicenseKey)
                                {
                                    LicIocon = "license.png";
                                }
                            }
                            else
                            {
                                LicIocon = "license_x.png";
                            }

                        }

                        // The local MachineID is replaced with the found entity's RowKey, so the
                        // next load's lookup by curator Guid can find it directly.
                        _currentDataItems.Properties.Set<string>("MachineID", checkentity.RowKey);
                        _currentDataItems.Properties.Set<string>("Name", checkentity.CuratorName);
                        _currentDataItems.Properties.Set<string>("Description", checkentity.CuratorDescription);
                        _currentDataItems.Properties.Set<string>("KioskAdminID", checkentity.CuratorAdminID);
                        
                        _currentDataItems.Properties.Set<string>("KioskMode", checkentity.CuratorOperationMode);
                        _currentDataItems.Properties.Set<string>("Ukey", checkentity.MicroCode);
                        // The licence key and its status are kept only when a licence row was
                        // found; otherwise empty strings are stored.
                        _currentDataItems.Properties.Set<string>("LicenseKey", licinfo != null ? checkentity.CuratorLicenseKey : string.Empty);

                        _currentDataItems.Properties.Set<string>("LicenseKeyStatus", licinfo != null ? checkentity.CuratorLicenseStatus : string.Empty);


                        // All copied cloud fields are saved together before the page properties
                        // are refreshed from the item.
                        LocalStorageController.Instance.SaveCommonDataItem();

                        DeviceName = _currentDataItems.Properties.Get("Name") as string;
                        DeviceDescription = _currentDataItems.Properties.Get("Description") as string;
                        MicroCode = _currentDataItems.Properties.Get("Ukey") as string;
                        AdminID = _currentDataItems.Properties.Get("KioskAdminID") as string;


                        MicroCode = _currentDataItems.Properties.Get("Ukey") as string;

                        this.OnPropertyChanged("MicroCode");


                        this.OnPropertyChanged("AdminID");
                        this.OnPropertyChanged("DeviceName");
                        this.OnPropertyChanged("DeviceDescription");


                        if (string.Equals(MicroCode, "00000000"))
                        {
                            MicroQRCode = "https://www.curator-portal.example/default";
                        }
                        else
                        {
                            MicroQRCode = "https://www.curator-portal.example/?mpath=q&qncode=" + MicroCode;
                        }
                        this.OnPropertyChanged("MicroQRCode");



                    }
                }
                else
                {
                    // The entity was found by machine ID. A non-empty licence key leads to a cloud
                    // lookup; a missing key or a missing licence row clears both licence fields
                    // locally.
                    if (!string.IsNullOrEmpty(entity.CuratorLicenseKey))
                    {
                        MicroPlatformLicenseKeyDataEntity licinfo = await ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(entity.CuratorLicenseKey);

                        if (licinfo != null)
                        {
                            System.Diagnostics.Trace.WriteLine(licinfo.PartitionKey + " - " +  entity.CuratorLicenseKey);
                            if (licinfo.PartitionKey == entity.CuratorLicenseKey)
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

                    // Name and description come from the cloud entity. The local item then stores
                    // the same values, and the page shows them.
                    _currentDataItems.Properties.Set<string>("Name", entity.CuratorName);
                    _currentDataItems.Properties.Set<string>("Description", entity.CuratorDescription);
                    DeviceName = entity.CuratorName;
                    DeviceDescription = entity.CuratorDescription;
                    MicroCode = entity.MicroCode;

                    



                    this.OnPropertyChanged("MicroCode");


                    this.OnPropertyChanged("AdminID");
                    this.OnPropertyChanged("DeviceName");
                    this.OnPropertyChanged("DeviceDescription");


                    if(string.Equals(MicroCode, "00000000"))
                    {
                        MicroQRCode = "https://www.curator-portal.example/default";
                    }
                    else
                    {
                        MicroQRCode = "https://www.curator-portal.example/?mpath=q&qncode=" + MicroCode;
                    }
                    this.OnPropertyChanged("MicroQRCode");

                    // The cloud micro code overwrites the local Ukey, so the cloud copy wins
                    // whenever it differs.
                    _currentDataItems.Properties.Set<string>("Ukey", entity.MicroCode);



                    // An entity with no device ID is tied to this device, its platform is set to
                    // Android, and it is saved back, so later device-ID lookups can match it.
                    if (String.IsNullOrEmpty(entity.CuratorDeviceUID))
                    {
                        entity.CuratorDeviceUID = deviceId;
                        entity.CuratorPlatform = "Android";


                        await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorDataEntityAsync(entity);

                    }
                }

                // The Bluetooth service manager receives the micro code chosen by whichever branch
                // ran.
                DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode = this.MicroCode;

                SaveConfigData();

                // The item is saved once more at the end so that the Ukey and name set in the
                // found-entity branch are persisted too.
                LocalStorageController.Instance.SaveCommonDataItem();

                StatusText = $"연결됨....";
            }
            else
            {
                StatusText = $"연결 안됨....";
            }
        }
    }

    public ImageSource ConnectUserTImage
	{
        set;
        get;
    }


    public string ConnectuserNmae
    {
        set;
        get;
    }


    /// <summary>
    /// Only checks the current Bluetooth permission without prompting the user; true only for
    /// Granted, and any exception returns false.
    /// </summary>
    async Task<bool> CheckBluetoothStatus()
    {
        try
        {
            var status = await new BluetoothPermissions().CheckStatusAsync();
            System.Diagnostics.Trace.WriteLine($"CheckBluetoothStatus = {status}");
            return (status == PermissionStatus.Granted);
        }
        catch (Exception ex)
        {
            return (false);
        }
    }

    /// <summary>
    /// Prompts for Bluetooth permission; Denied, Restricted or any other non-Granted result, as
    /// well as any exception, returns false.
    /// </summary>
    public async Task<bool> RequestBluetoothAccess()
    {
        try
        {
            var status = await new BluetoothPermissions().RequestAsync();
            System.Diagnostics.Trace.WriteLine($"RequestBluetoothAccess = {status}");
            return (status == PermissionStatus.Granted);

        }
        catch (Exception ex)
        {
            return (false);
        }
    }


    private void cprEvalKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
    }

    private void cprEvalModeKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            return;
        });
    }

    private async void deviceGroup_CheckedChanged(object sender, Syncfusion.Maui.Buttons.CheckedChangedEventArgs e)
    {
    }

    private void scrollView_SizeChanged(object sender, EventArgs e)
    {
    }
}
