/*
 * Runs the page's load sequence. It shows a busy spinner, then reads the saved
 * "BluetoothDeviceList" entry from local storage, creating and saving an empty one if it is
 * absent. It requests location, storage and media permissions, then, if Bluetooth is usable, tries
 * to reconnect each remembered device address. Each such address first gets a placeholder row in
 * BTDeviceltems. Whether reconnectDeviceGrid is shown depends on whether the address lookup
 * returns a list. Finally the internet icon is set from current connectivity and the spinner is
 * hidden.
 */
using System.IO.Ports;
using Plugin.BLE.Abstractions.Contracts;
using Microsoft.Maui.Controls.Xaml;
using DravaRen;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using DravaRen.Helpers;
using DravaRen.Data;
using System.Diagnostics;
using DeviceService;
using CommunityToolkit.Maui.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static TalmeRix.TestModeCuratorPage;
using Plugin.BLE.Abstractions.EventArgs;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using static Microsoft.Maui.ApplicationModel.Permissions;
using VelleRio.CloudService.Azure.CloudServices;
namespace TalmeRix
{
    public partial class TestModeCuratorPage : ContentPage
    {
        /// <summary>
        /// Async void load handler. An exception inside the try block is only written to Trace, so
        /// the connectivity icon update and the spinner reset after the catch still run on failure.
        /// </summary>
        private async void ContentPage_Loaded(object sender, EventArgs e)
        {
            busyindicator.IsVisible = true;
            busyindicator.IsRunning = true;

            try
            {
                DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem();
                // Fixed two-second pause while the busy indicator is showing, before the stored
                // device list is read.
                await Task.Delay(2000);
                // The "BluetoothDeviceList" entry is looked up in the item returned here, and a
                // newly created entry is saved through SaveDORTALIODataItem, so the list is read
                // from and written to the same store.
                var common = DravaRen.Helpers.LocalStorageController.Instance.GetDORTALIODataItem();
                DravaRen.Data.DataItem contentItem = common.GetDataItemByName("BluetoothDeviceList");
                // On first run the entry is created with an uppercase GUID and empty Properties
                // and Items, so both loops below see no devices and no connection is attempted.
                if (contentItem == null)
                {
                    contentItem = new DravaRen.Data.DataItem() { Name = "BluetoothDeviceList", Guid = Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DravaRen.Data.DataItem>() };
                    common.Items.Add(contentItem);
                    DravaRen.Helpers.LocalStorageController.Instance.SaveDORTALIODataItem();

                }
                // The four permission requests run one after another and their results are not
                // checked here, so a denial does not stop the Bluetooth steps that follow.
                await CheckAndRequestLocationPermission();
                await CheckAndRequestStorageReadPermission();
                await CheckAndRequestStorageWritePermission();
                await CheckAndRequestMediaPermission();
                // When this check fails, no reconnect is tried on this load; only the access
                // request at the end of the branch runs.
                if (await CheckBluetoothStatus())
                {


                    // The two branches below differ only in powering the adapter on with a
                    // one-second wait, and in using a toast rather than a snack bar for the first
                    // notice.
                    if (!DeviceService.BluetoothDeviceServiceManager.Instance.IsOn())
                    {

                        await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);

                        await Task.Delay(1000);
                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치에  연결을 시도합니다.", ToastDuration.Long, 18);


                        List<string> filteraddress = new List<string>();
                        // Only entries with a non-empty "LastConnectedDevice" (the device Id) are used. An
                        // entry without one gets no placeholder row and is not passed to the
                        // connect call.
                        foreach (DravaRen.Data.DataItem s in contentItem.Items)
                        {

                            object istoConnect = s.Properties.Get("LastConnectedDevice");

                            string devicename = s.Properties.Get("LastConnectedDeviceName") as string;

                            string deviceaddress = s.Properties.Get("LastConnectedDevice") as string;


                            if (!String.IsNullOrEmpty(deviceaddress))
                            {
                                filteraddress.Add(deviceaddress);

                                Guid devguid = Guid.NewGuid();
                                string guid = devguid.ToString().ToUpper();

                                // Placeholder row with no device object and the disconnected icon.
                                // It is added before any connect attempt, so it appears even if
                                // the connect later fails.
                                BTDevice btdev = new BTDevice()
                                {
                                    Device = null,
                                    Name = devicename,
                                    Description = "연결중...",
                                    Icon = "internet_connection_x.png"
                                };

                                this.BTDeviceltems.Add(btdev);
                                Trace.WriteLine(deviceaddress + " is added");
                            }


                        }

                        // With no stored addresses, no connect call is made and
                        // reconnectDeviceGrid keeps whatever visibility it already had.
                        if (filteraddress.Count > 0)
                        {
                            DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + filteraddress.FirstOrDefault() + "에  연결을 시도합니다.", ToastDuration.Long, 18);
                            // Returns either null or a set of devices, and each device is then
                            // passed to ConnectKnown in turn. A false result only shows a toast
                            // naming that device, and the loop continues.
                            var devices = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectWithDeviceAddr(filteraddress);
                            if (devices != null)
                            {
                                foreach (var di in devices)
                                {
                                    Trace.WriteLine(di.Name + " is found");
                                    if (await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(di) == false)
                                    {
                                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + di.Name + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                                    }

                                }
                                // The grid is hidden whenever a list comes back, even if it is
                                // empty or every ConnectKnown call returned false.
                                reconnectDeviceGrid.IsVisible = false;
                            }
                            else
                            {
                                // A null result shows the reconnect grid. The failure toast names
                                // only the first stored address, even when several were tried.
                                reconnectDeviceGrid.IsVisible = true;
                                DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + filteraddress.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                            }
                        }

                    }
                    else
                    {

                        // Adapter already on: same placeholder and collection steps as the branch
                        // above, with no power-on call and no delay.
                        List<string> filteraddress = new List<string>();
                        foreach (DravaRen.Data.DataItem s in contentItem.Items)
                        {

                            object istoConnect = s.Properties.Get("LastConnectedDevice");

                            string devicename = s.Properties.Get("LastConnectedDeviceName") as string;

                            string deviceaddress = s.Properties.Get("LastConnectedDevice") as string;

                            if (!String.IsNullOrEmpty(deviceaddress))
                            {
                                filteraddress.Add(deviceaddress);

                                Guid devguid = Guid.NewGuid();
                                string guid = devguid.ToString().ToUpper();

                                BTDevice btdev = new BTDevice()
                                {
                                    Device = null,
                                    Name = devicename,
                                    Description = "연결중...",
                                    Icon = "internet_connection_x.png"
                                };

                                this.BTDeviceltems.Add(btdev);
                                Trace.WriteLine(deviceaddress + " is added");
                            }


                        }

                        if (filteraddress.Count > 0)
                        {
                            // Snack bar with a confirm button and a duration argument of 3, in
                            // place of the toast used in the power-on branch.
                            DravaRen.Helpers.SystemMessageHelper.MakeSnackBar("CPR 장치" + filteraddress.FirstOrDefault() + "에  연결을 시도합니다.", "확인", 3, null);
                            var devices = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectWithDeviceAddr(filteraddress);
                            if (devices != null)
                            {
                                foreach (var di in devices)
                                {
                                    Trace.WriteLine(di.Name + " is found");
                                    if (await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(di) == false)
                                    {
                                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + di.Name + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                                    }

                                }
                                reconnectDeviceGrid.IsVisible = false;
                            }
                            else
                            {
                                reconnectDeviceGrid.IsVisible = true;
                                DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + filteraddress.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                            }
                        }

                    }



                }
                else
                {

                    // Bluetooth is not usable, so access is requested and the saved devices are
                    // left untouched for this load.
                    await RequestBluetoothAccess();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            }


            // Only NetworkAccess.Internet counts as connected. Any other value, such as
            // ConstrainedInternet or Local, selects the disconnected icon.
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                this.InternetConnectionIocon = "internet_connection.png";
            }
            else
            {
                this.InternetConnectionIocon = "internet_connection_x.png";
            }
            // The change notification is raised by name after either assignment, so bindings to
            // InternetConnectionIocon refresh.
            OnPropertyChanged("InternetConnectionIocon");


            // Reached on both success and a caught exception, so the spinner is always cleared
            // once the sequence ends.
            busyindicator.IsVisible = false;
            busyindicator.IsRunning = false;
        }
    }
}
