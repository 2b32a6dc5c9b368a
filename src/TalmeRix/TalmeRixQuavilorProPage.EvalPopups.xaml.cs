/*
 * Handlers for the accept actions of the evaluation popups on a CPR practice page: cancelling a
 * reservation evaluation, completing it, and restarting an evaluation round. Each handler shows
 * the busy indicator, sends a CPRDeviceCommand to the device, then notifies the participant and
 * changes the page's operation mode. The command goes over BLE when ServiceBLEManager is connected
 * and through the cloud pub/sub channel in either case. Cancel and complete both notify the
 * participant by email when the reservation has an ID, by SMS when it only has a number, and not
 * at all otherwise. A second restart completes the evaluation instead of starting another round.
 */
using Syncfusion.Maui.Popup;
using TalmeRix.Services;
using CommunityToolkit.Maui.Views;
using DeviceService;
using DravaRen.Data;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage
{
    /// <summary>
    /// Cancels the running evaluation, notifies the participant, and ends the reservation through
    /// CompleteReservationEval(true). Any exception is logged rather than rethrown, so the busy
    /// indicator is still hidden at the end.
    /// </summary>
    private async void CancelEvalPopupAccept()
    {
        busyindicator.IsVisible = true;
        cancelReservationpopup.IsOpen = false;
        try
        {
            // The BLE branch sends the same JSON payload over both BLE and pub/sub, while the else
            // branch uses pub/sub alone, so the device gets the command on either path.
            if (ServiceBLEManager.Instance.IsConnected)
            {
                CPRDeviceCommand commandCPR = new CPRDeviceCommand();
                commandCPR.Command = "CancelReservation";
                ParserResult rcdata = new ParserResult() { Result = "CPRDeviceCommand", Data = commandCPR };
                await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(rcdata));
                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));
            }
            else
            {
                CPRDeviceCommand commandCPR = new CPRDeviceCommand();
                commandCPR.Command = "CancelReservation";
                ParserResult rcdata = new ParserResult() { Result = "CPRDeviceCommand", Data = commandCPR };
                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));
            }
            
            // An empty or missing reservation name falls back to a fixed generic participant
            // label, so the spoken and texted messages never contain a blank name.
            var name = string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Name) ? "평가참여자" : CurrentPELTAVIACuratorReservationDataEntity?.Name;
            var msgtts = $"{name}님은  현재 진행중인 심폐소생술평가를 취소하였습니다.";
            var smspartner = $"{name}님의{CurrentPELTAVIACuratorDataEntity.CuratorName}부스위치에  {CurrentPELTAVIACuratorReservationDataEntity.ReservationStartDate.ToString()}날짜로 예약한 심폐소생술평가가 취소되었습니다.";
            // The email to the reservation ID takes priority; SMS is only tried when there is no
            // ID but a phone number exists.
            if (!string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.ID))
            {
                var emailhtml = $"<html><body> <div>{name}님은  {DateTime.Now.ToString()}시간에 예약된 심폐소생술평가를 부스현장에서 취소하였습니다. <br/> <br/> 다시예약 하기: http://www.cpr-booking.example <br/>  <img src=\"https://www.safety-portal.example/images/logosm.png\" /> </div></body></html>";
                await DravaRen.Helpers.AXIAPIController.EmailToCPRUser("DoNotReply@safety-portal.example", CurrentPELTAVIACuratorReservationDataEntity?.ID, "심폐소생술(CPR)평가예약취소", emailhtml);
            }
            else if (!string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Number))
            {
                await DravaRen.Helpers.SMSToolKit.SendSMS("TX_1798", "심폐소생술(CPR)평가예약취소", smspartner, CurrentPELTAVIACuratorReservationDataEntity?.Number, name, null);
            }
            // The reservation is closed before the toast and speech, so the participant hears the
            // notice only after the cancellation has been recorded.
            await this.CompleteReservationEval(true);
            
            DravaRen.Helpers.SystemMessageHelper.ToastMessage(msgtts, CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
            await TextToSpeech.Default.SpeakAsync(msgtts).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // Logging is dispatched to the UI dispatcher and its result is discarded; the handler
            // does not wait for it.
            this.Dispatcher.Dispatch(async () =>
            {
                var log = TalmeRix.Helpers.LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName,
                    ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            });
        }
        busyindicator.IsVisible = false;
    }
    /// <summary>
    /// Finishes a reservation evaluation using the best of the recorded attempts, notifies the
    /// participant, announces the outcome, and after a pause returns the page and device to
    /// standby. Nothing happens outside reservation mode, and when completion is not yet allowed
    /// the popup is reopened.
    /// </summary>
    private async void CompleteEvalPopupAccept()
    {
        busyindicator.IsVisible = true;
        cancelReservationpopup.IsOpen = false;
        try
        {
            if (IsReservationEvalMode)
            {
                if (CanCompleteEvalMode)
                {
                    // Picks the attempt with the highest TotalCPRLevel. If the record list is
                    // empty there is no record to read, and the failure ends in the outer catch
                    // and is logged.
                    var foundmax = _cprEvalRecordList.MaxBy(t => t.TotalCPRLevel);
                    try
                    {
                        // These values are captured before CompleteReservationEval runs, so the
                        // messages that follow use the reservation data as it stood before that
                        // call.
                        var name = CurrentPELTAVIACuratorReservationDataEntity?.Name;
                        var id = CurrentPELTAVIACuratorReservationDataEntity?.ID;
                        var curatorname = CurrentPELTAVIACuratorDataEntity.CuratorName;
                        var number = CurrentPELTAVIACuratorReservationDataEntity?.Number;
                        var reservstart = CurrentPELTAVIACuratorReservationDataEntity.ReservationStartDate;
                        await this.CompleteReservationEval(false);
                        var showname = string.IsNullOrEmpty(name) ? "평가참여자" : name;
                        // The score is rounded up with Math.Ceiling, so for example a
                        // TotalCPRLevel of 79.2 is reported as 80.
                        var sms = $"{showname}님은 {curatorname}부스에서 {reservstart.ToString()}에  심폐소생술훈련및 평가에 참여하여 최종 {Math.Ceiling(foundmax.TotalCPRLevel)}점을 획득하였습니다.";

                        if (!string.IsNullOrEmpty(id))
                        {
                            var emailhtml = $"<html><body> <div> 안녕하세요,<br/> 고객사 CPR 실습부스 최종평가 점수 안내입니다. <br/><br/>  " +
                                            $"*예약일자: <h3>{reservstart.ToString()}</h3> <br/> " +
                                            $"*예약장소: {name} <br/> " +
                                            $"*KNOX ID:{id} <br/> " +
                                            $"최종평가점수: <h1> {Math.Ceiling(foundmax.TotalCPRLevel)}점 </h1> <br/> <br/>" +
                                            $"교육 받으시느라 고생하셨습니다. <br/>" +
                                            $"심폐소생술 훈련 및 평가 점수가 80점 이상이면 자동 수료처리 됩니다. <br/>" +
                                            $"(매주 월요일 수료율 업데이트) 그러나 최종평가점수가 80점 미만이신 분들은 미수료 됩니다. <br/> 미수료 분들은 별도의 특별차수에 재 입과하셔야 합니다. <br/><br/>" +
                                            $"또한 Dscovery 온라인교육 미수료 하신 경우 최종 수료처리 되지 않습니다 <br/><br/>" +
                                            $"예약하기 <a href=\"http://www.cpr-booking.example\">CPR Practice Reservation</a> <br/><br/> 감사합니다. <br/>" +
                                            $"<img src=\"https://www.safety-portal.example/images/logosm.png\" /> </div></body></html>";
                            await DravaRen.Helpers.AXIAPIController.EmailToCPRUser("DoNotReply@safety-portal.example", id,
                                "심폐소생술(CPR)평가알림", emailhtml);
                        }
                        else if (!string.IsNullOrEmpty(number))
                        {
                            // The SMS carries a link built from the best record's data Guid and
                            // entity RowKey, so it points at that specific attempt.
                            await DravaRen.Helpers.SMSToolKit.SendSMS("TX_1800", "심폐소생술(CPR)평가알림",
                                sms, number, showname, $"https://www.safety-portal.example/ishareadv?guid={foundmax.Data.Guid}&rowkey={foundmax.Entity.RowKey}");
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    DravaRen.Helpers.SystemMessageHelper.ToastMessage("평가가 완료되었습니다.",
                        CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                    await TextToSpeech.Default.SpeakAsync("평가가 완료되었습니다.").ConfigureAwait(true);
                    // The comparison uses the same rounded-up score as the messages, so 79.2
                    // becomes 80 and selects the first spoken message, while 79.0 selects the
                    // second.
                    if (Math.Ceiling(foundmax.TotalCPRLevel) >= 80)
                    {
                        await TextToSpeech.Default.SpeakAsync("축하합니다. 합격하셨습니다. 주변을 정리 후 퇴실하여 주십시오.").ConfigureAwait(true);
                    }
                    else
                    {
                        await TextToSpeech.Default.SpeakAsync("안타깝게도 불합격하셨습니다. 사업부 CPR 담당자에게 KNOX 메일로 재도전 기회를 문의하여 주십시오.").ConfigureAwait(true);
                    }

                    // The 20-second wait gives the spoken result time to be heard before standby.
                    // The busy indicator stays visible throughout, because it is only hidden after
                    // the outer try block.
                    await Task.Delay(20000);
                    // The page is switched to StandBy before the StandByMode command is sent to
                    // the device.
                    await this.SetCheckCPROperationMode(CPROperationState.StandBy, true);
                    if (ServiceBLEManager.Instance.IsConnected)
                    {
                        CPRDeviceCommand commandCPR = new CPRDeviceCommand();
                        commandCPR.Command = "StandByMode";
                        ParserResult rcdata = new ParserResult() { Result = "CPRDeviceCommand", Data = commandCPR };
                        await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(rcdata));
                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));
                    }
                    else
                    {
                        CPRDeviceCommand commandCPR = new CPRDeviceCommand();
                        commandCPR.Command = "StandByMode";
                        ParserResult rcdata = new ParserResult() { Result = "CPRDeviceCommand", Data = commandCPR };
                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));
                    }
                }
                else
                {
                    // Reopens the same popup that was closed at the start, so the user can choose
                    // again.
                    cancelReservationpopup.IsOpen = true;
                }
            }
        }
        catch (Exception ex)
        {
            this.Dispatcher.Dispatch(async () =>
            {
                var log = TalmeRix.Helpers.LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName,
                    ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
            });
        }
        busyindicator.IsVisible = false;
      
    }
    /// <summary>
    /// Starts another evaluation round. The whole body is dispatched to the UI thread, so the
    /// method returns before any of the work runs.
    /// </summary>
    private async void RestartEvalPopupAccept()
    {
        this.Dispatcher.Dispatch(async () =>
        {
            if (IsReservationEvalMode)
            {
                if (CanEvalOrTraining)
                {
                    // _evalcount is only incremented after a round is set up. So the first restart
                    // runs normally, and a later restart with the count at 1 completes the
                    // evaluation instead of starting a third round.
                    if (_evalcount == 1)
                    {
                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("두번째 평가가 완료되어, 모든 평가를 마무리합니다.",
                            CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                        // After ConfigureAwait(false) the code may resume off the UI thread, which
                        // is why CompleteEvalPopupAccept is dispatched back through the dispatcher
                        // rather than called directly.
                        await TextToSpeech.Default.SpeakAsync("두번째 평가가 완료되어, 모든 평가를 마무리합니다.").ConfigureAwait(false);
                        this.Dispatcher.Dispatch(async () => { CompleteEvalPopupAccept(); });
                        return;
                    }

                    if (ServiceBLEManager.Instance.IsConnected)
                    {
                        CPRDeviceCommand commandCPR = new CPRDeviceCommand();
                        // "EvaulationMode" is sent exactly as written; the device side matches on
                        // this string.
                        commandCPR.Command = "EvaulationMode";
                        ParserResult rcdata = new ParserResult() { Result = "CPRDeviceCommand", Data = commandCPR };
                        await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(rcdata));
                    }
                    else
                    {
                        CPRDeviceCommand commandCPR = new CPRDeviceCommand();
                        commandCPR.Command = "EvaulationMode";
                        ParserResult rcdata = new ParserResult() { Result = "CPRDeviceCommand", Data = commandCPR };
                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));
                    }
                    // Unlike the cancel and standby paths, BLE delivery here does not also send
                    // through pub/sub.
                    await this.SetCheckCPROperationMode(CPROperationState.Evaulation, true);
                }
                else
                {
                    DravaRen.Helpers.SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.",
                        CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                    return;
                }
            }

            // Outside reservation mode, control reaches this point directly, without the count
            // check or the mode command.
            busyindicator.IsVisible = true;
            // Every evaluation item resets its view before any device is reconfigured.
            foreach(var item in CPREvalltems)
            {
                item.InitView();
            }

            if (BluetoothDeviceServiceManager.Instance.IsConnected)
            {
                // A dummy request goes first, then a 500 ms pause, before the per-device control
                // commands are sent.
                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                await Task.Delay(500);
                foreach (var item in CPREvalltems)
                {
                    // The device version chooses the control command: P400 gets "Realtime" and
                    // L330 gets "Eval". Any other version is sent no command.
                    switch(item.Version)
                    {
                        case "P400":
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", item.Device.Id.ToString());
                            break;
                        case "L330":
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", item.Device.Id.ToString());
                            break;
                    }
                }
                await Task.Delay(500);
                // The flag is set immediately before the status inquiry is sent.
                _statuscommandrequest = true;
                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
            }

            _evalcount++;
            await Task.Delay(1000);

            busyindicator.IsVisible = false;
        });

    
    }
    /// <summary>
    /// Returns true only if every character is an ASCII digit from 0 to 9. An empty string returns
    /// true because the loop never runs, and a null string throws when the foreach starts.
    /// </summary>
    bool IsNumberOnly(string str)
    {
        foreach (char c in str)
        {
            if (c < '0' || c > '9')
                return false;
        }

        return true;
    }
}
