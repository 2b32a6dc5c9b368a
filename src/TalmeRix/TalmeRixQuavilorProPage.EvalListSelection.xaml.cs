/*
 * Keeps the evaluation panel list in step with device state. One path writes a status text into
 * matching list panels. The other reacts to a panel being selected: it clears the old highlight,
 * sends a timed series of Bluetooth commands behind a busy indicator, then loads the panel and
 * requests its evaluation data. `_didReservationPanel` is shared state that records whether the
 * selected panel has been loaded. `IndiciateReservationPopup` reads it so that the load path runs
 * at most once per selection.
 */
using TalmeRix.CT.UIComponents;
using DeviceService;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using static TalmeRix.CT.UIComponents.TalmeRixProduct_ListViewItem;

namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage
{
    /// <summary>
    /// For each view item of the QuavilorProActivelight product, sets the device name from the
    /// pending top message or a localized default. It then copies that name into `EvalStatus` of
    /// every `CPREvalPanel` with the same device Id.
    /// </summary>
    private void CurrentUserEval_GenerateEvalPanel(DeviceMessage m)
    {
        // The loop runs on a thread-pool task, and each matching item's UI writes are queued to
        // the main thread.
        _ = Task.Run(async () =>
        {
            try
            {
                foreach (var p in _evalPanelViewItems)
                {
                    if (p.SyncProductName.Equals(PELTAVIADeviceType.PELTAVIAProduct.QuavilorProActivelight.ToString()))
                    {
                        await Task.Delay(10);
                        Device.InvokeOnMainThreadAsync(() =>
                        {
                            // The top message is consumed: it is cleared after the first use, so
                            // any later matching item gets the localized default.
                            if (NotificationHelper.NotificationHelperManager.Instance.TopMessage is not null)
                            {
                                Console.WriteLine("Message is found.");
                                p.Device.Name = NotificationHelper.NotificationHelperManager.Instance.TopMessage;
                                NotificationHelper.NotificationHelperManager.Instance.TopMessage = null;
                            }
                            else
                            {
                                Console.WriteLine("Message is null. The default message is set.");
                                p.Device.Name = _localizationResourceHelpManager.LocalizedString("TalmeRixEvalPage_EvalSetting");
                            }
                            PELTAVIALoggerManager.Instance.AddCustomLog(string.Format("CPRCuratorV3 - Search for device in page: {0}", p.Device.Id));
                            // Matches panels by device Id, so each panel sharing that Id receives
                            // the same status text.
                            foreach (var item in CPREvalPanelItems)
                            {
                                if (((CPREvalPanel)item).Device.Id == p.Device.Id)
                                    ((CPREvalPanel)item).EvalStatus = p.Device.Name;
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures inside the loop are written to both the debug output and the custom
                // log.
                Debug.WriteLine(ex);
                PELTAVIALoggerManager.Instance.AddCustomLog(string.Format("CPRCuratorV3 - GenerateEvalPanel: {0}", ex.ToString()));
            }
        });
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Handles the list's selection event. Both branches return inside the loop, so only the first
    /// added item is handled.
    /// </summary>
    void OnSelectionChanged(object sender, Syncfusion.Maui.ListView.ItemSelectionChangedEventArgs e)
    {
        var items = e.AddedItems;
        foreach (CPREvalPanel selecteditem in items)
        {
            // Clearing the flag lets `IndiciateReservationPopup` load this selection later if it
            // is not loaded here.
            _didReservationPanel = false;
            // Removes the highlight from the previously current entry before the new selection is
            // processed.
            if (_currentKvPair?.Value is not null)
                _currentKvPair?.Value.GrantedSelectedBackgroundColor(false);

            // The busy indicator stays up through the command sequence plus 1000 ms. With the 500
            // ms gaps, that is at least 2.5 s when connected and about 1 s when not.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                busyindicator.IsVisible = true;
                selecteditem.InitView();
                try
                {
                    if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                    {
                        // Every command is addressed by passing the selected device's Id as the
                        // story number.
                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", payload: null, storyNumber: selecteditem.Device.Id.ToString());
                        await Task.Delay(500);
                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", storyNumber: selecteditem.Device.Id.ToString());
                        await Task.Delay(500);
                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", payload: null, storyNumber: selecteditem.Device.Id.ToString());
                        await Task.Delay(500);
                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", storyNumber: selecteditem.Device.Id.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                    PELTAVIALoggerManager.Instance.AddCustomLog(string.Format("CPRCuratorV3 - OnSelectionChanged: {0}", ex.ToString()));
                }
                await Task.Delay(1000);
                busyindicator.IsVisible = false;
            });
            // This check runs as soon as the main-thread work is queued, without waiting for the
            // command sequence to finish.
            if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
            {
                // Marking the panel as loaded stops `IndiciateReservationPopup` from loading it a
                // second time.
                _didReservationPanel = true;
                selecteditem.LoadView();
                // When online, the eval data fetch is started without being awaited, then the
                // panel generation is awaited. When offline, only the panel generation runs.
                _ = Task.Run(async () =>
               {
                   if (InternetConnectivity.Instance.IsConnected)
                   {
                       _ = TalmeRixSystemServices.CPREvalSystemService.CurrentUserEval.Instance.AcquireCurrentUserEval(_evalPanelViewItems, selecteditem.EvalMachineSN, true);
                       await CPREvalMessageHandler.Instance.CurrentUserEval_GenerateEvalPanel_NoState(selecteditem.EvalMachineSN);
                   }
                   else
                   {
                       await CPREvalMessageHandler.Instance.CurrentUserEval_GenerateEvalPanel_NoState(selecteditem.EvalMachineSN);
                   }
               });

                // Restores the highlight on the current entry once loading has been started.
                _currentKvPair?.Value?.GrantedSelectedBackgroundColor(true);
                return;
            }
            else
            {
                // On the disconnected path `LoadView` is not called and the flag stays false, so
                // `IndiciateReservationPopup` can load the panel later.
                CPREvalMessageHandler.Instance.CurrentUserEval_GenerateEvalPanel_NoState(selecteditem.EvalMachineSN);
                _currentKvPair?.Value?.GrantedSelectedBackgroundColor(true);
                return;
            }
        }
    }

    void IndiciateReservationPopup()
    {
        // Does nothing when the selection is already loaded or when the selected item is not a
        // `CPREvalPanel`.
        if (!_didReservationPanel)
        {
            if (evalList.SelectedItem is CPREvalPanel selecteditem)
            {
                // Sets the flag before starting the background work, so a repeated call returns
                // immediately.
                _didReservationPanel = true;
                selecteditem.LoadView();
                _ = Task.Run(async () =>
               {
                   if (InternetConnectivity.Instance.IsConnected)
                   {
                       _ = TalmeRixSystemServices.CPREvalSystemService.CurrentUserEval.Instance.AcquireCurrentUserEval(_evalPanelViewItems, selecteditem.EvalMachineSN, true);
                       await CPREvalMessageHandler.Instance.CurrentUserEval_GenerateEvalPanel_NoState(selecteditem.EvalMachineSN);
                   }
                   else
                   {
                       await CPREvalMessageHandler.Instance.CurrentUserEval_GenerateEvalPanel_NoState(selecteditem.EvalMachineSN);
                   }
               });

                _currentKvPair?.Value?.GrantedSelectedBackgroundColor(true);
                return;
            }
        }
    }
}
