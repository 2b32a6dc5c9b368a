/*
 * Routes command events raised by CPR evaluation panels and manikin devices through one async
 * handler that branches on the event's CommandParam string. Streaming events such as AREventReady,
 * the CC events, the AR breath events and CPREvalStart restart the elapsed timer. Each of them
 * then wraps its payload in a ParserResult and serialises it as JSON. That JSON goes to the BLE
 * service when it is connected, and otherwise is published to the current micro code. CPRComplete
 * stops the timer and, for P400 panels, may save the best record to the reservation entity and
 * update the result view before forwarding the event. In reservation eval mode it then waits
 * before deciding pass or fail. The remaining commands cancel streaming, reconnect a device,
 * change the selected panel, or open results, all working on the shared CPREvalltems collection,
 * timerTimElpased, _cprEvalRecordList and the current operation state.
 */
using System.Diagnostics;
using TalmeRix.AdminApp.Controls;
using TalmeRix.AXIUI.ContentViews;
using TalmeRix.AXIUI.ContentViews.Charts;
using TalmeRix.AXIUI.Pages.Components;
using TalmeRix.Helpers;
using TalmeRix.AXIUI.Converters;
using TalmeRix.AXIUI.Pages.Components;
using CommunityToolkit.Maui.Core;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.VisualBasic;
using Plugin.BLE.Abstractions.Contracts;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.Core.Azure.CloudServices;
using System.Linq;
using System.Threading.Tasks;
using TalmeRix.AXIUI.ViewModel;
using DravaRen.DravaRenCore;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.UI.Xaml.Media;
using RGPopup.Maui.Services;
using static Microsoft.Maui.ApplicationModel.Permissions;


namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage
{
    /// <summary>
    /// Being async void, callers cannot await this handler, so a new event can start running while
    /// an earlier one is paused at an await. Exceptions must be caught here, because none can reach
    /// the caller.
    /// </summary>
    private async void CPREventCallBack(object sender, EventItemArgs e)
    {
        try
        {
            // Matching is by exact string; any CommandParam not listed falls into default and does
            // nothing.
            switch (e.CommandParam)
            {
                case "AREventReady":
                    {
                        // Stopping before starting makes the timer run again from this event
                        // instead of from an earlier one, so a steady stream of events keeps
                        // pushing its next tick back.
                        timerTimElpased.Stop();
                        timerTimElpased.Start();
                        // Over BLE the payload is cast to CPRSequenceData and wrapped in
                        // CPRSequenceDataTR, so a payload of any other type throws here and ends
                        // in the outer catch. The pub/sub branch sends e.Data as it is.
                        if (ServiceBLEManager.Instance.IsConnected == true)
                        {
                            var data = new ParserResult { Result = "AREventReady", Data = new CPRSequenceDataTR((CPRSequenceData)e.Data) };
                            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(data));
                        }
                        else
                        {
                            var data = new ParserResult { Result = "AREventReady", Data = e.Data };
                            // SendTo is not awaited, so this case finishes without waiting for the
                            // publish, and the target is whatever micro code the Bluetooth manager
                            // holds at this moment.
                            MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(data));
                        }
                    }
                    break;
                // Handled the same way as AREventReady, only with a different Result tag, so a
                // receiver tells the two apart by that tag alone.
                case "CCEventReady":
                    {
                        timerTimElpased.Stop();
                        timerTimElpased.Start();
                        if (ServiceBLEManager.Instance.IsConnected == true)
                        {
                            var data = new ParserResult { Result = "CCEventReady", Data = new CPRSequenceDataTR((CPRSequenceData)e.Data) };
                            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(data));
                        }
                        else
                        {
                            var data = new ParserResult { Result = "CCEventReady", Data = e.Data };
                            MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(data));
                        }
                        break;
                    }
                case "CCEventRelaxation":
                    {
                        timerTimElpased.Stop();
                        timerTimElpased.Start();
                        // Relaxation events are forwarded only in the Evaulation or SelfTranining
                        // states. In any other state the event still restarts the timer but
                        // nothing is sent.
                        if ((CurrentCPROperationState == CPROperationState.Evaulation || CurrentCPROperationState == CPROperationState.SelfTranining))
                        {
                            // This inner catch is empty, so a bad cast or a failed send here ends
                            // this case silently and never reaches the outer handler.
                            try
                            {
                                if (ServiceBLEManager.Instance.IsConnected == true)
                                {
                                    var data = new ParserResult { Result = "CCEventRelaxation", Data = new CPRSequenceDataTR((CPRSequenceData)e.Data) };
                                    await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(data));
                                }
                                else
                                {
                                    var data = new ParserResult { Result = "CCEventRelaxation", Data = e.Data };
                                    MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(data));
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        break;
                    }
                case "CCEventCompression":
                    {
                        timerTimElpased.Stop();
                        timerTimElpased.Start();
                        // Compression events are forwarded like relaxation events.
                        if ((CurrentCPROperationState == CPROperationState.Evaulation || CurrentCPROperationState == CPROperationState.SelfTranining))
                        {
                            try
                            {
                                if (ServiceBLEManager.Instance.IsConnected == true)
                                {
                                    var data = new ParserResult { Result = "CCEventCompression", Data = new CPRSequenceDataTR((CPRSequenceData)e.Data) };
                                    await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(data));
                                }
                                else
                                {
                                    // Unlike the pub/sub branches of the other cases, this one
                                    // also casts the payload. A payload that is not
                                    // CPRSequenceData throws, the inner catch absorbs it, and
                                    // nothing is published.
                                    var data = new ParserResult { Result = "CCEventCompression", Data = (CPRSequenceData)e.Data };
                                    MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(data));
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        break;
                    }
                // Breath events carry e.Data unwrapped on both paths, so unlike the Ready events
                // no cast is done and any payload type is forwarded. There is also no
                // operation-state check.
                case "AREventInH":
                    {
                        timerTimElpased.Stop();
                        timerTimElpased.Start();
                        if (ServiceBLEManager.Instance.IsConnected == true)
                        {
                            var data = new ParserResult { Result = "AREventInH", Data = e.Data };
                            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(data));
                        }
                        else
                        {
                            var data = new ParserResult { Result = "AREventInH", Data = e.Data };
                            MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(data));
                        }
                        break;
                    }
                case "AREventExH":
                    {
                        timerTimElpased.Stop();
                        timerTimElpased.Start();
                        if (ServiceBLEManager.Instance.IsConnected == true)
                        {
                            var data = new ParserResult { Result = "AREventExH", Data = e.Data };
                            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(data));
                        }
                        else
                        {
                            var data = new ParserResult { Result = "AREventExH", Data = e.Data };
                            MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(data));
                        }
                        break;
                    }
                case "CPRComplete":
                    {
                        try
                        {
                            // The timer is only stopped here, not restarted, so no further ticks
                            // follow a completed session until a streaming event or CPREvalStart
                            // starts it again.
                            timerTimElpased.Stop();
                            if ((CurrentCPROperationState == CPROperationState.Evaulation || CurrentCPROperationState == CPROperationState.SelfTranining))
                            {
                                foreach (CPREvalPanel item in CPREvalltems)
                                {
                                    // Only P400 panels do any work here; L330 panels and any other
                                    // Version string are passed over.
                                    switch (item.Version)
                                    {
                                        case "P400":
                                            {
                                                // A record is added only when there is internet
                                                // access and a reservation entity exists. Otherwise
                                                // nothing is added or saved, but the completion
                                                // action and result update below still run.
                                                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet && CurrentPELTAVIACuratorReservationDataEntity != null)
                                                {

                                                    _cprEvalRecordList.Add(new CPREvalRecord { TotalCPRLevel = item.CurrentCPRDataParaser.TotalCPRLevel, Entity = item.CurrentAICPRDataItemEntity, Data = item.Data });
                                                    // The list keeps every record added so far, so the
                                                    // highest TotalCPRLevel across runs wins. For
                                                    // example, with earlier levels 72.5 and 80 and a new
                                                    // 76, the record at 80 supplies the RowKey. MaxBy
                                                    // cannot get an empty list here because a record was
                                                    // just added.
                                                    var evalRecord = _cprEvalRecordList.MaxBy(t => t.TotalCPRLevel);
                                                    CurrentPELTAVIACuratorReservationDataEntity.ContentLinkKind = "RowKey";
                                                    // The reservation is linked to the best record by
                                                    // its RowKey rather than to the session that just
                                                    // ended, and that link is then saved to the service.
                                                    CurrentPELTAVIACuratorReservationDataEntity.ContentLinkGuid = evalRecord.Entity.RowKey;
                                                    await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(this.CurrentPELTAVIACuratorReservationDataEntity);
                                                }
                                                // EvalCompleteAction is queued on the UI thread
                                                // without being awaited, so it may run before or
                                                // after UpdateCPREvalResult below finishes with this
                                                // panel's data.
                                                this.Dispatcher.Dispatch(EvalCompleteAction);

                                                await UpdateCPREvalResult(item.Data);
                                            }
                                            break;
                                        case "L330":
                                            {

                                            }
                                            break;
                                    }
                                }
                                // Forwarding happens only after every panel has been processed, so
                                // a listener learns of completion after any save and result update
                                // have finished.
                                if (ServiceBLEManager.Instance.IsConnected == true)
                                {
                                    var data = new ParserResult { Result = "CPRComplete", Data = e.Data };
                                    await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(data));
                                }
                                else
                                {
                                    var data = new ParserResult { Result = "CPRComplete", Data = e.Data };
                                    MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(data));
                                }
                                if (this.IsReservationEvalMode == true && this.CanCompleteEvalMode == true)
                                {
                                    // This handler pauses for 20 seconds before deciding pass or
                                    // fail. During that time, other events can run through this
                                    // handler and the user interface stays responsive.
                                    await Task.Delay(20000);
                                    foreach (CPREvalPanel item in CPREvalltems)
                                    {
                                        // A panel passes when the required EvalPracticeLevel is at
                                        // most its TotalCPRLevel rounded up. With a threshold of
                                        // 80, a level of 79.2 rounds to 80 and passes, while 78.9
                                        // rounds to 79 and fails.
                                        if (this.CurrentCPREnvData.EvalPracticeLevel <= Math.Ceiling(item.CurrentCPRDataParaser.TotalCPRLevel))
                                        {
                                            // Every branch in this loop ends with break, so only
                                            // the first panel in CPREvalltems decides pass or
                                            // fail, and an empty collection decides nothing.
                                            this.Dispatcher.Dispatch(EvalCompleteActionCall);

                                            break;
                                        }
                                        else
                                        {
                                            // When _evalcount is 1 the fail message is spoken and
                                            // reevalAction is queued. Any other count opens the
                                            // reservation popup and speaks a different message
                                            // without queuing an action. _evalcount is not changed
                                            // in this handler.
                                            if (_evalcount == 1)
                                            {
                                                EvalCompleteMsg = "warning_96.png";
                                                EvalCompleteMsg = $"안타깝게도 불합격하셨습니다. 사업부 씨피알 담당자에게 녹스 메일로 재도전 기회를 문의하여 주십시오. 이상으로 참여자님의 심폐소생술 실습 교육을 종료합니다. 수고하셨습니다.";
                                                // Both property names are raised so bindings to the
                                                // message and to the completion icon refresh before
                                                // the text is spoken.
                                                OnPropertyChanged(nameof(EvalCompleteMsg));
                                                OnPropertyChanged(nameof(CompleteIcon));
                                                // ConfigureAwait(true) resumes on the captured
                                                // context, which is needed for reevalAction to be
                                                // queued from the same context as the properties
                                                // were raised on.
                                                await TextToSpeech.Default.SpeakAsync(EvalCompleteMsg).ConfigureAwait(true);
                                                this.Dispatcher.Dispatch(reevalAction);
                                                break;
                                            }
                                            else
                                            {
                                                // The popup is opened before the message properties
                                                // change, so it may first appear with the previous
                                                // text until the change notifications are handled.
                                                completeReservationpopup.IsOpen = true;
                                                EvalCompleteMsg = "warning_96.png";
                                                EvalCompleteMsg = $"불합격하셨습니다. 부족한 부분을 확인해 주세요. 재도전이 가능합니다. 충분히 휴식을 취해 주시고 평가하기를 터치해주세요. ";
                                                OnPropertyChanged(nameof(EvalCompleteMsg));
                                                OnPropertyChanged(nameof(CompleteIcon));
                                                await TextToSpeech.Default.SpeakAsync(EvalCompleteMsg).ConfigureAwait(true);
                                                break;
                                            }

                                        }
                                    }

                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // Failures in CPRComplete are logged with the micro code, this type's
                            // full name, the outer and inner messages and the stack trace.
                            // Whatever ran before the failure, such as a save, is not rolled back.
                            LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                        }
                    }
                    break;

                case "Cancel":
                    {
                        // Cancel stops the timer without restarting it, so elapsed-time ticks end
                        // until a later streaming event starts it again.
                        timerTimElpased.Stop();
                        foreach (CPREvalPanel item in CPREvalltems)
                        {

                            switch (item.Version)
                            {
                                case "P400":
                                    {
                                        // Each P400 panel gets its own RealtimeStop command
                                        // addressed by its device id. ActionCall is queued once
                                        // per P400 panel, not once per cancel.
                                        await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "RealtimeStop", item.Device.Id.ToString());
                                        this.Dispatcher.Dispatch(ActionCall);
                                    }
                                    break;
                                case "L330":
                                    {

                                    }
                                    break;
                            }

                        }

                    }
                    break;
                case "Reconnect":
                    {
                        // Reconnect needs the panel found by e.Guid to have a stored device UUID.
                        // A stored value that is not a valid GUID makes the Guid constructor throw
                        // into the outer catch.
                        var panel = GetSelectedCPREvalPanel(e.Guid);
                        if (panel != null && !string.IsNullOrEmpty(panel.ActiveDeviceUUID))
                        {
                            busyindicator.IsVisible = true;
                            var selectetiem = await BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(panel.ActiveDeviceUUID));
                            // When connecting by the known UUID gives null, the code scans for
                            // devices by the panel's name and then tries each one found. A toast
                            // is shown for each device that fails, or once for the panel when the
                            // scan finds nothing.
                            if (selectetiem == null)
                            {
                                List<string> namelist = new List<string>();
                                namelist.Add(panel.Name);

                                var items = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(namelist);
                                if (items != null)
                                {
                                    foreach (var item in items)
                                    {
                                        var result = await BluetoothDeviceServiceManager.Instance.ConnectKnown(item);
                                        if (result == false)
                                        {
                                            SystemMessageHelper.ToastMessage($"CPR 장치{item.Name}에  연결할수 없습니다.", ToastDuration.Long, 18);
                                        }
                                    }
                                }
                                else
                                {
                                    SystemMessageHelper.ToastMessage($"CPR 장치{panel.Name}에  연결할수 없습니다.", ToastDuration.Long, 18);
                                }
                            }
                            // The busy indicator is hidden only on this path, so it is shown only
                            // for the length of the connection attempts.
                            busyindicator.IsVisible = false;
                        }
                    }
                    break;
                case "StartEval":
                    {
                        var selecteditem = GetSelectedCPREvalPanel(e.Guid);
                        if (selecteditem != null)
                        {

                            this.Dispatcher.Dispatch(() =>
                            {
                            });
                        }
                    }
                    break;
                case "ViewCPRResultPanel":
                    {
                        // Break after the first item means only the first panel's data is shown,
                        // and an empty collection leaves the result view untouched.
                        foreach (CPREvalPanel item in CPREvalltems)
                        {
                            {
                                await UpdateCPREvalResult(item.Data);
                                break;
                            }
                        }
                    }
                    break;
                case "Select":
                    {
                        var selecteditem = GetSelectedCPREvalPanel(e.Guid);
                        if (selecteditem == null) return;
                        // Exactly one panel, the one whose Guid matches, is marked selected in
                        // orange, and every other panel is reset to white. Update is called on
                        // each panel so its look follows the new values.
                        foreach (var item in CPREvalltems)
                        {
                            if (selecteditem.Guid == item.Guid)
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


                        Trace.WriteLine($"CommandParamData = {selecteditem.Device}");
                        if (selecteditem != null)
                        {
                            // Only panels whose evaluation has finished open the simulator page,
                            // which is pushed modally with that panel's data and entity at a fixed
                            // 781 by 1250 size.
                            if (selecteditem.IsEvalCompleted == true)
                            {
                                await Microsoft.Maui.Controls.Shell.Current.Navigation.PushModalAsync(new CPREvalSimulatorPage(selecteditem.Data, selecteditem.CurrentAICPRDataItemEntity) { WidthRequest = 781, HeightRequest = 1250 });
                            }
                        }
                    }
                    break;
                case "LongPressed":
                    {
                        // A long press only writes the matching panel's device to the trace
                        // output; it changes no state.
                        var selecteditem = GetSelectedCPREvalPanel(e.Guid);
                        if (selecteditem != null)
                        {
                            Trace.WriteLine($"CommandParamData = {selecteditem.Device}");

                        }
                    }
                    break;
                case "CPREvalStart":
                    {
                        // CPREvalStart restarts the timer and forwards a start marker on the same
                        // BLE or pub/sub route as the Ready events, with the same cast on the BLE
                        // path.
                        timerTimElpased.Stop();
                        timerTimElpased.Start();
                        if (ServiceBLEManager.Instance.IsConnected == true)
                        {
                            var data = new ParserResult { Result = "CPREvalStart", Data = new CPRSequenceDataTR((CPRSequenceData)e.Data) };
                            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(data));
                        }
                        else
                        {
                            var data = new ParserResult { Result = "CPREvalStart", Data = e.Data };
                            MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(data));
                        }
                    }
                    break;
                default:
                    break;
            }


        }
        catch (Exception ex)
        {
            // Exceptions not handled inside a case end here, where no log entry is written and
            // nothing is rethrown. Because of this, a bad cast or failed call simply ends the
            // current event.
            this.Dispatcher.Dispatch(() =>
            {
            });
        }

    }
}
