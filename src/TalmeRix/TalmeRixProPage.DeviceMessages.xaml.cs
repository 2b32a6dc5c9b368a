/*
 * Reacts to device messages and drives the start sequence for each evaluation panel in
 * evalpanelstack, matching panels to devices through their Device property. Incoming "inquiry"
 * messages move an idle panel into the PleaseInsert phase with spoken prompts, and "DummyResult"
 * fills in fixed check statuses. The start button sends a timed series of commands to each panel's
 * device over the Bluetooth manager.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using QUATENIA.Core;
using QUATENIA.Network;
using QUATENIA.UI;
using QUATENIA.UI.Services;
using VelleRio.BLEClient;
using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.TableDataEntity;
namespace TalmeRix
{
    public partial class TalmeRixProPage : ContentPage
    {
        async void msgarrived(DeviceMessage m)
        {
            // Each child is cast to CPREvalPanel, so any other kind of child throws
            // InvalidCastException.
            foreach (CPREvalPanel item in this.evalpanelstack.Children)
            {
                if (item.Device != m.from)
                    continue;
                if (m.Command == "inquiry")
                {
                    if (item.Mode == "clear")
                        App.PlayTTSMessage("theresnocartridge", "theresnocartridge");
                    if (item.Mode == "eval"||item.Mode=="READY")
                    {
                        // Only a panel still in EvalPhase.None advances, so repeated inquiries do
                        // not replay the prompts.
                        if (item.Phase == EvalPhase.None)
                        {
                            item.SetPhase(EvalPhase.PleaseInsert);
                            App.PlayTTSMessage("pleaseinserttestpiece");
                            // Separates the two spoken prompts by one second.
                            await Task.Delay(1000);
                            App.PlayTTSMessage("pleasearrangeYourhand");
                        }
                    }

                }
                if (m.Command == "DummyResult")
                {
                    // Sets four fixed statuses at indices 0 to 3, whatever the message carries.
                    item.SetCheckItemStatus(0, CheckValues.CPR_LOW_SPEED);
                    item.SetCheckItemStatus(1, CheckValues.CPR_LOW_DEPTH);
                    item.SetCheckItemStatus(2, CheckValues.CPR_LOW_PERIOD);
                    item.SetCheckItemStatus(3, CheckValues.FULL_LOCK);
                }
            }
        }
        void DelegateTest()
        {
            foreach (CPREvalPanel item in this.evalpanelstack.Children)
            {
                item.Mode = "eval";
                item.InitView();
                item.SetPhase(EvalPhase.PleaseInsert);
            }
        }
        async void startbutton_Clicked(object sender, EventArgs e)
        {
            // Panels are handled one after another; a connected panel takes at least 2.5 s (three
            // 500 ms gaps plus the final 1000 ms), an unconnected one 1 s.
            foreach (CPREvalPanel item in this.evalpanelstack.Children)
            {
                // The indicator is shown and hidden again for each panel in turn.
                busyindicator.IsVisible = true;
                item.InitView();
                if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected == true)
                {
                    await VelleRio.BLEClient.DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, item.Device.Id.ToString());
                    await Task.Delay(500);
                    // The 500 ms delays space out the commands sent to the same device.
                    await VelleRio.BLEClient.DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", item.Device.Id.ToString()); ; // "Eval"
                    await Task.Delay(500);
                    await VelleRio.BLEClient.DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", null, item.Device.Id.ToString()); ;
                    await Task.Delay(500);
                    await VelleRio.BLEClient.DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", item.Device.Id.ToString()); ; // Status
                }
                await Task.Delay(1000);
                busyindicator.IsVisible = false;
            }
        }
    }
}
