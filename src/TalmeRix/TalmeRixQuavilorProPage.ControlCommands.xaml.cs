/*
 * Handles the commands raised by the page's CPR evaluation panels, choosing the action from the
 * CommandParamData's CommandParam string. The AR and CC events, CPREvalStart and CPRComplete
 * restart or stop timerTimElpased. They are then forwarded as a DeviceService.ParserResult
 * serialized to JSON: over ServiceBLEManager when it is connected, otherwise published through
 * MicroPlatformPubSub to BluetoothDeviceServiceManager's CurrentMicroCode. CPRComplete and Cancel
 * also stop realtime streaming on P400 panels. Completion may save the best-scoring record to the
 * curator reservation and run the pass or fail flow of reservation evaluation mode. Select,
 * Reconnect, LongPressed and StartEval act only on the panel that GetSelectedCPREvalPanel finds
 * for the command's Guid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using DravaRen;
using DravaRen.Data;

using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.CloudServices.Databases;
using VelleRio.CloudService.Azure.CloudServices.DatabaseTables;
using VelleRio.CloudService.Azure.CloudServices.Controllers;

using QuizMaker.Data.Controller;
using QuizMaker.Interface;
using QuizMaker.Models;
using Syncfusion.Maui.TabView;
using Newtonsoft.Json;
using Azure.Storage.Blobs;


using RGPopup.Maui.Services;

using QuizMaker.Controls;
using DravaRen.Dialogs;
using TalmeRix.Helpers;
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Maui.TabView.Internals;
using TalmeRix.CPR;

using static Syncfusion.Maui.TabView.Internals.Utility;
using static DravaRen.Data.JSONDataController;

namespace TalmeRix;
public partial class TalmeRixQuavilorProPage : ContentPage
{
    /// <summary>
    /// Entry point for panel commands. Because it is async void, no caller can observe its
    /// exceptions, so the outer try catches and logs failures from the whole switch.
    /// </summary>
    public async void OnControllCommanded(object param)
    {
        try
        {
            // The direct cast throws InvalidCastException when param is not a CommandParamData.
            // The outer catch logs it, and no command runs.
            var data = (CommandParamData)param;

            string cmdFunc = data.CommandParam;
            // A command string that matches no case falls through the switch and does nothing.
            switch (cmdFunc)
            {
                case "AREventReady":
                    // Stop followed by Start restarts timerTimElpased, so each forwarded event
                    // begins its interval afresh. The same pair precedes every forwarding case
                    // except CPRComplete, which only stops it.
                    timerTimElpased.Stop();
                    timerTimElpased.Start();

                    // On the BLE path the payload is wrapped in CPRSequenceDataTR, which needs
                    // data.Data to be a CPRSequenceData. Any other payload throws at the cast and
                    // lands in the outer catch before anything is sent.
                    if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "AREventReady",
                            Data = new CPRSequenceDataTR((CPRSequenceData)data.Data)
                        };
                        await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(parserResult1));
                    }
                    else
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "AREventReady",
                            Data = data.Data
                        };
                        // Without a BLE link the unwrapped payload is published to the current
                        // micro code. SendTo is not awaited, so the switch breaks at once.
                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parserResult1));
                    }

                    break;
                case "CCEventReady":
                    timerTimElpased.Stop();
                    timerTimElpased.Start();
                    if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "CCEventReady",
                            Data = new CPRSequenceDataTR((CPRSequenceData)data.Data)
                        };
                        await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(parserResult1));
                    }
                    else
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "CCEventReady",
                            Data = data.Data
                        };
                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parserResult1));
                    }
                    break;

                case "CCEventRelaxation":
                    timerTimElpased.Stop();
                    timerTimElpased.Start();
                    if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "CCEventRelaxation",
                            Data = new CPRSequenceDataTR((CPRSequenceData)data.Data)
                        };
                        await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(parserResult1));
                    }
                    else
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "CCEventRelaxation",
                            Data = data.Data
                        };
                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parserResult1));
                    }
                    break;

                // Unlike the other fallbacks, this one casts data.Data to CPRSequenceData before
                // publishing. A payload of another type therefore throws even when there is no BLE
                // link.
                case "CCEventCompression":
                    timerTimElpased.Stop();
                    timerTimElpased.Start();
                    if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "CCEventCompression",
                            Data = new CPRSequenceDataTR((CPRSequenceData)data.Data)
                        };
                        await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(parserResult1));
                    }
                    else
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "CCEventCompression",
                            Data = (CPRSequenceData)data.Data
                        };
                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parserResult1));
                    }
                    break;

                // Only the first panel is refreshed, because the inner break leaves the loop after
                // one call. An empty CPREvalltems refreshes nothing.
                case "ViewCPRResultPanel":
                    foreach (var t in CPREvalltems)
                    {
                        await UpdateCPREvalResult(t.Data);
                        break;
                    }

                    break;

                // AREventInH and AREventExH send data.Data as it is on both paths, with no
                // CPRSequenceDataTR wrapping.
                case "AREventInH":
                    timerTimElpased.Stop();
                    timerTimElpased.Start();
                    if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "AREventInH",
                            Data = data.Data
                        };
                        await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(parserResult1));
                    }
                    else
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "AREventInH",
                            Data = data.Data
                        };
                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parserResult1));
                    }
                    break;

                case "AREventExH":
                    timerTimElpased.Stop();
                    timerTimElpased.Start();
                    if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "AREventExH",
                            Data = data.Data
                        };
                        await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(parserResult1));
                    }
                    else
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "AREventExH",
                            Data = data.Data
                        };
                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parserResult1));
                    }
                    break;

                case "CPRComplete":
                    // This inner try catches failures in the completion flow and logs them the
                    // same way as the outer catch. The switch then breaks, so the steps after the
                    // failing one are skipped.
                    try
                    {
                        // The timer is only stopped here and not restarted, since this command
                        // ends the session.
                        timerTimElpased.Stop();

                        // Each panel is handled according to its Version. Only P400 panels do any
                        // work; L330 and unknown versions are passed over.
                        foreach (var t in CPREvalltems)
                        {
                            string version = t.Version;
                            switch (version)
                            {
                                case "P400":
                                    // Asks the device behind this panel to stop realtime streaming
                                    // before its results are saved and shown.
                                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "RealtimeStop", t.Device.Id.ToString());
                                    // The record is kept and the reservation saved only when there
                                    // is internet access and a reservation entity is loaded.
                                    // Otherwise this panel's score is not added to
                                    // _cprEvalRecordList.
                                    if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                                    {
                                        if (CurrentPELTAVIACuratorReservationDataEntity != null)
                                        {
                                            _cprEvalRecordList.Add(new CPREvalRecord { TotalCPRLevel = t.CurrentCPRDataParaser.TotalCPRLevel, Entity = t.CurrentAICPRDataItemEntity, Data = t.Data });

                                            // MaxBy picks the highest TotalCPRLevel among all
                                            // records in _cprEvalRecordList, including ones added
                                            // before this call. For kept levels 72 and 85, the 85
                                            // record wins and its entity's RowKey becomes the
                                            // reservation's content link.
                                            var select = this._cprEvalRecordList.MaxBy(t => t.TotalCPRLevel);

                                            // ContentLinkKind marks ContentLinkGuid as holding a
                                            // table RowKey, so both are set together before the
                                            // save.
                                            CurrentPELTAVIACuratorReservationDataEntity.ContentLinkKind = "RowKey";
                                            CurrentPELTAVIACuratorReservationDataEntity.ContentLinkGuid = select.Entity.RowKey;

                                            await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(CurrentPELTAVIACuratorReservationDataEntity);

                                        }
                                    }
                                    // UI changes go through Dispatcher because this method can
                                    // resume off the UI thread after the awaits above.
                                    Dispatcher.Dispatch(() => { btnPlayStopAll.IsVisible = true; });

                                    await UpdateCPREvalResult(t.Data);

                                    break;

                                case "L330":
                                    break;
                            }
                        }
                        // The completion notice is forwarded after all panels are processed, using
                        // the raw payload on both paths.
                        if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                        {
                            DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                            {
                                Result = "CPRComplete",
                                Data = data.Data
                            };
                            await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(parserResult1));
                        }
                        else
                        {
                            DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                            {
                                Result = "CPRComplete",
                                Data = data.Data
                            };
                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parserResult1));
                        }

                        // The pass or fail flow runs only in reservation evaluation mode, and only
                        // when CanCompleteEvalMode allows it.
                        if (this.IsReservationEvalMode && CanCompleteEvalMode)
                        {

                            foreach (var selecteditem in CPREvalltems)
                            {

                                // Scores are rounded up before the check, so 79.2 becomes 80 and
                                // passes a pass level of 80. The loop stops at the first panel it
                                // checks, whether that panel passes or fails.
                                if (this.CurrentCPREnvData.EvalPracticeLevel <= Math.Ceiling(selecteditem.CurrentCPRDataParaser.TotalCPRLevel))
                                {
                                    Dispatcher.Dispatch(() => { btnEvalStart.Text = "평가 다시하기"; });
                                    break;
                                }
                                else
                                {
                                    // On a fail, the message with the rounded score and the pass
                                    // level is stored, and OnPropertyChanged is raised so bindings
                                    // on EvalCompleteMsg refresh.
                                    EvalCompleteMsg = $"평가 점수 {Math.Ceiling(selecteditem.CurrentCPRDataParaser.TotalCPRLevel)}를 획득해서, 합격 점수 {this.CurrentCPREnvData.EvalPracticeLevel}이하 점수를 획득하였습니다.  더 높은 평가 점수를 획득하기 위해서, 다시 시도하여 평가를 완료하세요.";
                                    OnPropertyChanged("EvalCompleteMsg");
                                    // When _evalcount is 1, the toast and speech announce that the
                                    // second evaluation is done and that all evaluations end. Both
                                    // branches then open completeReservationpopup.
                                    if (this._evalcount == 1)
                                    {
                                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("두번째 평가가 완료되어, 모든 평가를 마무리합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18.0d);
                                        // ConfigureAwait(false) lets the continuation run off the
                                        // captured context, so the popup is opened through
                                        // Dispatcher right after.
                                        await TextToSpeech.Default.SpeakAsync("두번째 평가가 완료되어, 모든 평가를 마무리합니다.").ConfigureAwait(false);
                                        Dispatcher.Dispatch(() => { this.completeReservationpopup.IsOpen = true; });
                                    }
                                    else
                                    {
                                        // ConfigureAwait(true) resumes on the captured context,
                                        // and here the popup is opened directly.
                                        await TextToSpeech.Default.SpeakAsync("불합격하셨습니다. 부족한 부분을 확인해 주세요. 재도전이 가능합니다. 충분히 휴식을 취해 주시고 평가하기를 터치해주세요.").ConfigureAwait(true);
                                        completeReservationpopup.IsOpen = true;
                                    }

                                    
                                    break;

                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                    }
                    break;
                // Cancel stops the timer without restarting it and stops realtime streaming on
                // P400 panels. It sends no notice over BLE or pub/sub.
                case "Cancel":
                    timerTimElpased.Stop();

                    foreach (var t in CPREvalltems)
                    {
                        string version = t.Version;
                        switch (version)
                        {
                            case "P400":
                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "RealtimeStop", t.Device.Id.ToString());
                                // Shows the play/stop-all button again, which StartEval hides.
                                Dispatcher.Dispatch(() => { this.btnPlayStopAll.IsVisible = true; });
                                break;

                            case "L330":
                                break;
                        }
                    }

                    break;

                case "LongPressed":

                    // LongPressed only traces the matching panel's Device. A Guid with no matching
                    // panel does nothing.
                    var selectContentLongPressed = GetSelectedCPREvalPanel(data.Guid);
                    if (selectContentLongPressed != null)
                    {
                        Trace.WriteLine($"CommandParamData = {selectContentLongPressed.Device}");
                    }
                    break;

                case "Select":
                    var selectContentSelect = GetSelectedCPREvalPanel(data.Guid);

                    if (selectContentSelect != null)
                    {
                        // The panel with the selected Guid gets the orange colour and IsSelected,
                        // and every other panel is reset to white. Update is called on each panel
                        // so it redraws.
                        foreach (var t in CPREvalltems)
                        {
                            if (selectContentSelect.Guid == t.Guid)
                            {
                                t.IsSelected = true;
                                t.SelectedColor = Microsoft.Maui.Graphics.Color.FromRgba("#FFAB40");
                                t.Update();

                            }
                            else
                            {
                                t.IsSelected = false;
                                t.SelectedColor = Microsoft.Maui.Graphics.Colors.White;
                                t.Update();
                            }
                        }

                        Trace.WriteLine($"CommandParamData = {selectContentSelect.Device}");
                        // Only a panel whose evaluation is finished opens the simulator page. The
                        // page is seeded with the panel's data and AI CPR entity and shown as a
                        // modal of fixed 781 by 1250 size.
                        if (selectContentSelect != null && selectContentSelect.IsEvalCompleted)
                        {
                            await Shell.Current.Navigation.PushModalAsync(new CPREvalSimulatorPage(selectContentSelect.Data, selectContentSelect.CurrentAICPRDataItemEntity) { WidthRequest = 781, HeightRequest = 1250 });
                        }
                    }

                    break;

                case "Reconnect":
                    var selectContentReconnect = GetSelectedCPREvalPanel(data.Guid);
                    if (selectContentReconnect != null)
                    {
                        // Reconnection needs a stored device UUID; a panel without one is left as
                        // it is. new Guid throws FormatException on a malformed string, and the
                        // outer catch handles it.
                        if (!string.IsNullOrEmpty(selectContentReconnect.ActiveDeviceUUID))
                        {
                            busyindicator.IsVisible = true;
                            // First tries the known device id directly. A non-null result means it
                            // connected, and nothing more is done.
                            var device = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(selectContentReconnect.ActiveDeviceUUID));
                            if (device != null)
                            {
                            }
                            else
                            {
                                // If that fails, it scans for devices by the panel's Name and
                                // tries to connect to each match. It shows a toast for every match
                                // that fails, or a single toast when the scan returns null.
                                List<string> devices = new List<string>();
                                devices.Add(selectContentReconnect.Name);
                                var list = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectWithScan(devices);
                                if (list != null)
                                {

                                    foreach (var p in list)
                                    {
                                        bool isConnected = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(p);
                                        if (isConnected == false)
                                        {
                                            DravaRen.Helpers.SystemMessageHelper.ToastMessage($"CPR 장치{p.Name}에  연결할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18.0d);
                                        }
                                    }
                                }
                                else
                                {
                                    DravaRen.Helpers.SystemMessageHelper.ToastMessage($"CPR 장치{selectContentReconnect.Name}에  연결할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18.0d);
                                }
                            }

                            // Hidden again once either connection path has completed.
                            busyindicator.IsVisible = false;

                        }
                    }

                    break;

                case "StartEval":
                    // StartEval only hides the play/stop-all button, and only when the Guid
                    // matches a panel. Cancel and CPRComplete show the button again.
                    var selecteditemstart = GetSelectedCPREvalPanel(data.Guid);
                    if (selecteditemstart != null)
                    {
                        Dispatcher.Dispatch(() => { this.btnPlayStopAll.IsVisible = false; });
                    }
                    break;

                // Announces the evaluation start to the receiver the same way the AR and CC events
                // do, with CPRSequenceDataTR wrapping on the BLE path.
                case "CPREvalStart":
                    timerTimElpased.Stop();
                    timerTimElpased.Start();

                    if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "CPREvalStart",
                            Data = new CPRSequenceDataTR((CPRSequenceData)data.Data)
                        };
                        await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(parserResult1));
                    }
                    else
                    {
                        DeviceService.ParserResult parserResult1 = new DeviceService.ParserResult
                        {
                            Result = "CPREvalStart",
                            Data = data.Data
                        };
                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parserResult1));
                    }

                    break;
            }
        }
        catch (Exception ex)
        {
            // Logs the message, inner message and stack trace under MicroCode and this type's full
            // name. The command is dropped without any message to the user.
            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
        }
    }
}
