/*
 * Routes the string commands raised by the CPR evaluation panels on this page and acts on each
 * one. Event commands restart timerTimElpased and forward a ParserResult as JSON, over Bluetooth
 * through ServiceBLEManager when it reports a connection and otherwise through MicroPlatformPubSub
 * to the current micro code. CPRComplete and Cancel stop the timer and send RealtimeStop to the
 * device of every P400 panel. CPRComplete also links the best score to the active reservation,
 * refreshes the result view and, in reservation mode, shows a pass or retry message. The remaining
 * commands find one panel in CPREvalltems by its Guid, and failures are logged rather than raised.
 */
using TalmeRix.AXIUI;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Layouts;
using DeviceService;
using DravaRen.Helpers;
using Newtonsoft.Json;
using Syncfusion.Maui.Buttons;
using System.Diagnostics;
using Syncfusion.Maui.TabView;
using VelleRio.CloudService.Azure.CloudServices;
using static System.Net.Mime.MediaTypeNames;
using DravaRen.Data;
using TalmeRix.Helpers;

namespace TalmeRix
{
    public partial class TalmeRixProPage : ContentPage
    {

        /// <summary>
        /// Runs as async void, so no caller awaits it and exceptions must be handled inside. The
        /// outer try logs them with the page's MicroCode and the stack trace.
        /// </summary>
        private async void OnCommand(object param)
        {

            try
            {
                // A param that is not a CommandParamData throws InvalidCastException here, and a
                // null param fails at the switch below. Both end in the outer catch, so such a
                // value is logged and the command is ignored.
                CommandParamData commandParam = (CommandParamData)param;
                switch (commandParam.CommandParam)
                {
                    // The event relay cases share one pattern: restart timerTimElpased, then send
                    // a ParserResult whose Result is the command name. Only one transport is used
                    // per call, Bluetooth when IsConnected is true and the cloud pub/sub
                    // otherwise, so a message never goes out on both.
                    case "CPREvalStart":
                        {
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            if (ServiceBLEManager.Instance.IsConnected)
                            {
                                // On the Bluetooth path the payload is rebuilt as
                                // CPRSequenceDataTR from a CPRSequenceData, while the cloud path
                                // sends Data unchanged. If Data is of any other type, the cast
                                // here throws and the outer catch logs it.
                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = new CPRSequenceDataTR((CPRSequenceData)commandParam.Data) };
                                await ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(message));
                            }
                            else
                            {
                                // 클라우드

                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = commandParam.Data };
                                // SendTo is not awaited, so the case reaches break without waiting
                                // for the cloud publish to finish.
                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo((DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode), DravaRen.Data.JSONDataController.GetJSONStringFromData(message));
                            }

                            break;
                        }
                  // Same relay as CPREvalStart, differing only in the Result name carried by the
                  // message.
                  case "AREventReady":
                        {
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            if (ServiceBLEManager.Instance.IsConnected)
                            {
                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = new CPRSequenceDataTR((CPRSequenceData)commandParam.Data) };
                                await ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(message));
                            }
                            else
                            {
                                // 클라우드

                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = commandParam.Data };
                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo((DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode), DravaRen.Data.JSONDataController.GetJSONStringFromData(message));
                            }

                            break;
                        }
                    // Same relay again, with CCEventReady as the Result name.
                    case "CCEventReady":
                        {
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            if (ServiceBLEManager.Instance.IsConnected)
                            {
                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = new CPRSequenceDataTR((CPRSequenceData)commandParam.Data) };
                                await ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(message));
                            }
                            else
                            {
                                // 클라우드

                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = commandParam.Data };
                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo((DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode), DravaRen.Data.JSONDataController.GetJSONStringFromData(message));
                            }

                            break;
                        }
                    case "CCEventRelaxation":
                        {
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            if (ServiceBLEManager.Instance.IsConnected)
                            {
                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = new CPRSequenceDataTR((CPRSequenceData)commandParam.Data) };
                                await ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(message));
                            }
                            else
                            {
                                // 클라우드
                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = commandParam.Data };
                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo((DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode), DravaRen.Data.JSONDataController.GetJSONStringFromData(message));

                            }

                            break;
                        }
                    // Unlike the cases above, the cloud branch here also casts Data to
                    // CPRSequenceData before sending. On both paths, a payload of another type
                    // therefore throws and reaches the outer catch.
                    case "CCEventCompression":
                        {
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            if (ServiceBLEManager.Instance.IsConnected)
                            {
                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = new CPRSequenceDataTR((CPRSequenceData)commandParam.Data) };
                                await ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(message));
                            }
                            else
                            {
                                // 클라우드
                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = (CPRSequenceData)commandParam.Data };
                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo((DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode), DravaRen.Data.JSONDataController.GetJSONStringFromData(message));

                            }

                            break;
                        }
                    // The inhale and exhale markers send Data unchanged on the Bluetooth path too,
                    // with no CPRSequenceDataTR conversion, so they accept any payload type.
                    case "AREventInH":
                        {
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            if (ServiceBLEManager.Instance.IsConnected)
                            {
                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = commandParam.Data };
                                await ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(message));
                            }
                            else
                            {
                                // 클라우드

                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = commandParam.Data };
                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo((DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode), DravaRen.Data.JSONDataController.GetJSONStringFromData(message));
                            }

                            break;
                        }
                    case "AREventExH":
                        {
                            timerTimElpased.Stop();
                            timerTimElpased.Start();
                            if (ServiceBLEManager.Instance.IsConnected)
                            {
                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = commandParam.Data };
                                await ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(message));
                            }
                            else
                            {
                                // 클라우드
                                ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = commandParam.Data };
                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo((DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode), DravaRen.Data.JSONDataController.GetJSONStringFromData(message));

                            }

                            break;
                        }
                    // This case has its own try. A failure while stopping devices or saving the
                    // reservation is logged here and skips the rest of the case, including the
                    // message relay below.
                    case "CPRComplete":
                        {

                            try
                            {
                                // The timer is only stopped here and not restarted, unlike in the
                                // event relays.
                                timerTimElpased.Stop();


                                // Only P400 panels are processed. L330 and any other Version value
                                // are skipped without stopping a device or saving anything.
                                foreach (var item in CPREvalltems)
                                {
                                    switch (item.Version)
                                    {
                                        case "P400":
                                            {
                                                // Sends RealtimeStop to this panel's device by its
                                                // Id before its score is read below.
                                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "RealtimeStop", item.Device.Id.ToString());

                                                // Progress Level 최고치 Data 저장...
                                                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                                                {
                                                    // Saving needs both internet access and an active
                                                    // reservation entity. Without either, no record is
                                                    // appended and the reservation is left unchanged,
                                                    // but the UI and result updates below still run.
                                                    if (CurrentPELTAVIACuratorReservationDataEntity != null)
                                                    {
                                                        _cprEvalRecordList.Add(new CPREvalRecord
                                                        {
                                                            TotalCPRLevel = item.CurrentCPRDataParaser.TotalCPRLevel,
                                                            Entity = item.CurrentAICPRDataItemEntity,
                                                            Data = item.Data

                                                        });

                                                        // MaxBy compares every record now in
                                                        // _cprEvalRecordList, not only the one just added.
                                                        // With levels 62 and 81 already present and 75
                                                        // added, the 81 record wins and its RowKey is
                                                        // linked. On a tie, the first such record is kept.
                                                        // The list cannot be empty here because an item was
                                                        // just added.
                                                        var maxRecord = _cprEvalRecordList.MaxBy(t=> t.TotalCPRLevel);

                                                        // The reservation points at the winning record's
                                                        // entity through its RowKey, and the whole
                                                        // reservation entity is then saved back through the
                                                        // cloud service.
                                                        CurrentPELTAVIACuratorReservationDataEntity.ContentLinkKind = "RowKey";
                                                        CurrentPELTAVIACuratorReservationDataEntity.ContentLinkGuid = maxRecord.Entity.RowKey;
                                                        await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(CurrentPELTAVIACuratorReservationDataEntity);
                                                    }


                                                }



                                                // Dispatch queues OnCPRCompleteUI on the UI thread
                                                // and returns at once. The awaited result update
                                                // below can therefore start before that UI change
                                                // has run.
                                                Dispatcher.Dispatch(OnCPRCompleteUI);



                                                // Runs once for each P400 panel, in CPREvalltems
                                                // order.
                                                await UpdateCPREvalResult(item.Data);
                                            }
                                            break;
                                        case "L330":
                                            break;
                                        default:
                                            break;
                                    }

                                }


                                // 1. Eval
                                if (ServiceBLEManager.Instance.IsConnected)
                                {
                                    // The completion is relayed only after every P400 device has
                                    // been sent RealtimeStop. It uses the same Bluetooth-or-cloud
                                    // choice as the event cases and sends Data unchanged.
                                    ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = commandParam.Data };
                                    await ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(message));
                                }
                                else
                                {
                                    // 2. Cloud
                                    ParserResult message = new ParserResult { Result = commandParam.CommandParam, Data = commandParam.Data };
                                    VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo((DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode), DravaRen.Data.JSONDataController.GetJSONStringFromData(message));

                                }


                                // Runs only in reservation evaluation mode when completion is
                                // allowed. The loop breaks after one pass, so the popup and
                                // message reflect only the first panel in CPREvalltems, and
                                // nothing opens when the collection is empty.
                                if (IsReservationEvalMode && CanCompleteEvalMode)
                                {
                                    foreach (var item in CPREvalltems)
                                    {

                                        completeReservationpopup.IsOpen = true;

                                        // The score is rounded up before the comparison. A level
                                        // of 79.2 counts as 80, which takes the pass message when
                                        // EvalPracticeLevel is 80, while 79.0 against 80 takes the
                                        // retry message.
                                        if (CurrentCPREnvData.EvalPracticeLevel <= Math.Ceiling(item.CurrentCPRDataParaser.TotalCPRLevel))
                                        {

                                            // The pass message shows the rounded score and the
                                            // passing level and offers a retry or completing the
                                            // evaluation. The other branch asks for another
                                            // attempt. OnPropertyChanged after each assignment
                                            // makes bindings pick up the new text.
                                            EvalCompleteMsg = $"평가 점수 {Math.Ceiling(item.CurrentCPRDataParaser.TotalCPRLevel)}를 획득해서, 합격 점수 {CurrentCPREnvData.EvalPracticeLevel}를 획득하였습니다. 더 높은 평가 점수를 획득하기 위해서, 다시 시도하거나 아니면 평가를 완료하세요.";

                                            OnPropertyChanged(nameof(EvalCompleteMsg));
                                        }
                                        else
                                        {
                                            EvalCompleteMsg = $"평가 점수 {Math.Ceiling(item.CurrentCPRDataParaser.TotalCPRLevel)}를 획득해서, 합격 점수 {CurrentCPREnvData.EvalPracticeLevel}이하 점수를 획득하였습니다.  더 높은 평가 점수를 획득하기 위해서, 다시 시도하여 평가를 완료하세요.";

                                            OnPropertyChanged(nameof(EvalCompleteMsg));

                                        }

                                        break;
                                    }

                                }


                            }
                            catch (Exception ex)
                            {
                                // Uses the same log format as the outer handler and then falls
                                // through to break, so a failed completion is consumed here.
                                LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                            }

                            break;
                        }
                    // Cancel stops the timer and devices but relays no message over Bluetooth or
                    // the cloud, unlike CPRComplete.
                    case "Cancel":
                        {
                            timerTimElpased.Stop();


                            foreach (var item in CPREvalltems)
                            {
                                switch (item.Version)
                                {
                                    case "P400":
                                        // OnCPRCancelUI is queued once for each P400 panel, so
                                        // with two P400 panels it is dispatched twice.
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "RealtimeStop", item.Device.Id.ToString());
                                        Dispatcher.Dispatch(OnCPRCancelUI);
                                        break;
                                    case "L330":
                                        break;
                                    default:
                                        break;
                                }

                            }
                            break;
                        }
                    case "StartEval":
                        {
                            // The panel's StartEval button starts that panel's manikin only.
                            var selectedItem = GetSelectedCPREvalPanel(commandParam.Guid);
                            // An unknown Guid leaves selectedItem null, and the command does
                            // nothing.
                            if (selectedItem != null)
                                StartEval(selectedItem);
                            break;
                        }
                    case "Reconnect":
                        {
                            var selectedItem = GetSelectedCPREvalPanel(commandParam.Guid);

                            // Reconnect needs a stored ActiveDeviceUUID. A value that is not a
                            // valid GUID makes new Guid throw, and the outer catch logs it.
                            if (selectedItem != null && !string.IsNullOrEmpty(selectedItem.ActiveDeviceUUID))
                            {
                                // The busy indicator stays visible for the whole attempt, covering
                                // both the known-device connect and the scan fallback.
                                busyindicator.IsVisible = true;

                                var knownDevice = await BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(selectedItem.ActiveDeviceUUID));

                                // A null result from ConnectKnown means the stored device was not
                                // connected. The code then falls back to a scan given the panel's
                                // Name.
                                if (knownDevice == null)
                                {
                                    var scannedDevices = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(new List<string> { selectedItem.Name });

                                    if (scannedDevices != null)
                                    {
                                        foreach (var device in scannedDevices)
                                        {
                                            // Each device returned by the scan is connected in
                                            // turn through the overload of ConnectKnown that
                                            // returns a bool. Each failure shows its own toast
                                            // naming that device.
                                            if (!await BluetoothDeviceServiceManager.Instance.ConnectKnown(device))
                                                SystemMessageHelper.ToastMessage("CPR 장치" + device.Name + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                                        }
                                    }
                                    else
                                    {
                                        // A null scan result shows one toast naming the panel,
                                        // while an empty list shows none.
                                        SystemMessageHelper.ToastMessage("CPR 장치" + selectedItem.Name + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                                    }
                                }

                                busyindicator.IsVisible = false;
                            }

                            break;
                        }
                    // Select highlights one panel and, when that panel's evaluation is complete,
                    // opens its simulator view.
                    case "Select":
                        {
                            var selectedItem = GetSelectedCPREvalPanel(commandParam.Guid);

                            if (selectedItem == null)
                                break;

                            // Only the panel with the matching Guid ends up selected and
                            // highlighted. Every other panel is cleared to white, and Update is
                            // called on each panel after its fields change.
                            foreach (var item in CPREvalltems)
                            {
                                if (selectedItem.Guid == item.Guid)
                                {
                                    item.IsSelected = true;
                                    item.SelectedColor = Color.FromRgba("#FFAB40");
                                    item.Update();
                                }
                                else
                                {
                                    item.IsSelected = false;
                                    item.SelectedColor = Colors.White;
                                    item.Update();
                                }
                            }

                            // Writes the selected panel's Device to the trace output.
                            Trace.WriteLine($"CommandParamData = {selectedItem.Device}");

                      

                            // The null check is always true here because of the earlier break.
                            // Only completed panels open the simulator.
                            if (selectedItem != null)
                                if (selectedItem.IsEvalCompleted)
                                {
                                    // Eval 화면으로 이동
                                    await Shell.Current.Navigation.PushModalAsync(new CPREvalSimulatorPage(selectedItem.Data, selectedItem.CurrentAICPRDataItemEntity)
                                    {
                                        WidthRequest = 781,
                                        HeightRequest = 1250,
                                    });
                                }

                            break;
                        }

                    // A long press only traces the device and changes no selection or other state.
                    case "LongPressed":
                        {
                            var selectedItem = GetSelectedCPREvalPanel(commandParam.Guid);

                            if (selectedItem != null)
                                Trace.WriteLine($"CommandParamData = {selectedItem.Device}");

                            break;
                        }
                    case "ViewCPRResultPanel":
                        {
                            // The result of the panel whose Result button was pressed is shown.
                            foreach (var item in CPREvalltems.Where(s => s.Guid == commandParam.Guid))
                            {
                                // Because of the Where filter and the break, only the first panel
                                // with the matching Guid is handled, and with no match nothing
                                // happens. The result update is awaited before selectevalresult
                                // runs.
                                await UpdateCPREvalResult(item.Data);
                                selectevalresult();
                                break;
                            }

                            break;
                        }

                    // Any other command string is ignored without logging.
                    default:
                        {
                            break;
                        }
                }

            }
            catch (Exception ex)
            {
                // Catches what escapes the cases, including cast failures and Reconnect errors.
                // The logged text joins the exception message, the inner exception message when
                // one exists, and the stack trace.
                LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            }


        }
    }
}
