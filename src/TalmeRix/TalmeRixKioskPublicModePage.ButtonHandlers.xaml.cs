/*
 * Handles taps and clicks on the kiosk public-mode page. Menu-mapping entries open a picker, one
 * button connects to a Bluetooth device found by name and sends it a command, curator data is
 * loaded into a form, and a toggle stops recording and plays back the recorded file. Each handler
 * catches every exception and writes it to Trace rather than rethrowing, so after a failure the
 * page keeps running with whatever state was set before the throw.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using Azure.Messaging.WebPubSub.Clients;
using DravaRen.Data;
using VelleRio.CloudService.Azure.TableDataEntity;
using TalmeRix.test_function;
using TalmeRix.azuretablestorage;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using System.Runtime.InteropServices;
using Windows.UI.Notifications;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using CommunityToolkit.Maui.Views;
using System;
using System.IO;

namespace TalmeRix;

using View = Microsoft.Maui.Controls.View;
using UIFramework = Microsoft.UI.Xaml;
using Debug = System.Diagnostics.Debug;

public partial class TalmeRixKioskPublicModePage : ContentPage
{
    private void menuMappingInfo_Clicked(object sender, EventArgs e)
    {
        try
        {
            openPickerMenuMappingInfo();
        }
        catch (Exception ex)
        {
            // The logged line joins the page type name, the message, any inner message with no
            // separator, and the stack trace; the other handlers use the same format.
            Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }
    }

    private void menuMappingInfoTap_Tapped(object sender, EventArgs e)
    {
        try
        {
            // The tap and the click both go through here, so the picker opens the same way from
            // either input.
            openPickerMenuMappingInfo();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }
    }

    private async void Button_Clicked(object sender, EventArgs e)
    {
        try
        {
            Trace.WriteLine("Connectdjahjahdjah......");
            var devices = await TalmeRixBluetoothAdapter.scanForDevicesAsync();
            // Only the first scanned device with this exact name is used; if none matches,
            // foundDevice is null and is passed on unchanged.
            var foundDevice = devices.FirstOrDefault(_ => _.Name == "PELTAVIA-CPR-CURATOR");
            var result = await TalmeRixBluetoothAdapter.connectToKnownDeviceAsync(foundDevice);

            var openResult = await TalmeRixBluetoothAdapter.openConnection(result);

            // A failed open is retried once only, and the code stops before sending commands
            // if the second attempt also fails.
            if (!openResult)
            {
                openResult = await TalmeRixBluetoothAdapter.openConnection(result);

            }
            if (!openResult)
            {
                Trace.WriteLine($"{GetType().Name}= openConnection failed");
                return;
            }

            var sendResult = await TalmeRixBluetoothAdapter.sendCharacteristics(result);

            await TalmeRixBluetoothAdapter.sendDataToDataCharictReadAndWrite(result, "AXSSCR");
            // The title comes from a second search of the scanned list, and DeviceConnectionId is
            // stored only after the command write, so a throw earlier leaves it unchanged.
            ConnectionStatuMood.Title = devices.FirstOrDefault(_ => _.Name == "PELTAVIA-CPR-CURATOR").Name;
            ConnectionStatuMood.Subtitle = "Device:" + "Connected";
            DeviceConnectionId = result;

        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }
    }

    private async Task viewCuratorDataAsync()
    {
        try
        {

            PELTAVIACuratorDataEntity peltaviaCuratorDataEntity = await getPELTAVIACuratorDataEntityAttributeAsync(_curatorSecretKey);   // get key

            // A null entity leaves the partition key, row key and form as they were.
            if (peltaviaCuratorDataEntity != null)
            {
                _partitionKey = peltaviaCuratorDataEntity.PartitionKey;
                // Each successful load takes a fresh GUID as row key, so every view gets a
                // distinct row key under the loaded partition.
                _rowKey = Guid.NewGuid().ToString();
                dataForm.DataObject = peltaviaCuratorDataEntity;
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }
    }


    private async void StopRecordingAsync()
    {
        try
        {
            Trace.WriteLine("StopRecordingAsync......");
            // Nothing here is awaited, so the method runs to completion before its caller's next
            // line.
            _isplayed = true;
            _isvideorecorderenable = false;
            recordStatus.Source = "stoprecord_64.png";
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }
    }
    private void ToggleButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            _isvideorecorderenable = true;
            // This call resets _isvideorecorderenable to false right after it was set to true, so
            // the flag ends false.
            StopRecordingAsync();
            Trace.WriteLine(hook.Filename);
            // The file name is joined to the app data directory; for example, a name of clip.mp4
            // resolves to AppDataDirectory/clip.mp4.
            var filePath = Path.Combine(FileSystem.AppDataDirectory, hook.Filename);
            mediaElement.Source = MediaSource.FromFile(filePath);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }

    }
}
