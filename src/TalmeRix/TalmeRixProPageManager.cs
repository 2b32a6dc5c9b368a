/*
 * Closes, cancels or restarts a reservation-based CPR evaluation from the page's popups. Cancel
 * and complete follow the same path. They send a CPRDeviceCommand over BLE when ServiceBLEManager
 * is connected, and always through MicroPlatformPubSub to the current micro code. They then notify
 * the reserved user by email when the reservation has an ID, or by SMS when it has only a Number.
 * Last, they call CompleteReservationEval, which saves the status and clears the reservation
 * state. Restart either finishes the session on the second pass or re-arms evaluation mode and the
 * device panels. All three share the reservation entities, _cprEvalRecordList, _evalcount and
 * busyindicator, and log failures under MicroCode.
 */
namespace TalmeRix
{
    public partial class TalmeRixProPage
    {
        /// <summary>
        /// Accepting the cancel popup tells the device and remote listeners to cancel. It then
        /// notifies the user and resets through CompleteReservationEval(true), which saves the
        /// reservation as Cancel and sends CancelReservation once more.
        /// </summary>
        private async void CancelEvalPopupAccept()
        {
            busyindicator.IsVisible = true;

            cancelReservationpopup.IsOpen = false;

            try
            {
                // A missing or empty reservation name falls back to a fixed label, so the messages
                // always have a name to show.
                var namestring = string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Name) ? "평가참여자" : CurrentPELTAVIACuratorReservationDataEntity?.Name;
                
                CPRDeviceCommand command = null;
                // The command is built the same way in both branches. Only the transport differs:
                // BLE plus pub/sub when connected, pub/sub alone otherwise, so the remote side
                // always receives it.
                if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                {
                    command = new CPRDeviceCommand()
                    {
                        Command = "CancelReservation"
                    };

                    var rcdata = new DeviceService.ParserResult
                    {
                        Result = "CPRDeviceCommand",
                        Data = command
                    };

                    await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(rcdata));
                    VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(rcdata));
                }
                else
                {
                    command = new CPRDeviceCommand()
                    {
                        Command = "CancelReservation"
                    };

                    var rcdata = new DeviceService.ParserResult
                    {
                        Result = "CPRDeviceCommand",
                        Data = command
                    };

                    VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(rcdata));
                }



                // This one text is both shown as a toast and spoken, and only after the reset has
                // finished.
                var ttsMessage = namestring + "님은  현재 진행중인 심폐소생술평가를 취소하였습니다.";
                var evelsmsg =
                    $"{namestring}" + "님의" + $"{CurrentPELTAVIACuratorDataEntity.CuratorName}" + "부스위치에  " +
                    $"{CurrentPELTAVIACuratorReservationDataEntity.ReservationStartDate.ToString()}" + "날짜로 예약한 심폐소생술평가가 취소되었습니다.";

             

                
                // Email to the reservation ID takes priority. SMS goes out only when there is no
                // ID but a Number exists. If both are empty, nobody is notified.
                if (!string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.ID))
                {
                    var mailbody =
                    $"<html><body> <div>" + $"{namestring}" + "님은  " + DateTime.Now.ToString() + "시간에 예약된 심폐소생술평가를 부스현장에서 취소하였습니다. <br/> <br/> 다시예약 하기: http://www.cpr-booking.example <br/>  <img src=\"https://www.safety-portal.example/images/logosm.png\" /> </div></body></html>";
                    

                    await DravaRen.Helpers.AXIAPIController.EmailToCPRUser("DoNotReply@safety-portal.example",
                        CurrentPELTAVIACuratorReservationDataEntity?.ID, "심폐소생술(CPR)평가예약취소", mailbody);
                }
                else
                {
                    if (!string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Number))
                    {
                        // Unlike the completion SMS, the last argument is null, so this message
                        // carries no result link.
                        await DravaRen.Helpers.SMSToolKit.SendSMS("TX_1798", "심폐소생술(CPR)평가예약취소", evelsmsg,
                            CurrentPELTAVIACuratorReservationDataEntity?.Number, namestring, null);
                    }
                }

                // This runs after the notifications because it sets
                // CurrentPELTAVIACuratorReservationDataEntity to null, and the messages above read
                // its fields.
                await CompleteReservationEval(true);

                DravaRen.Helpers.SystemMessageHelper.ToastMessage(ttsMessage, CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

                
                await TextToSpeech.Default.SpeakAsync(ttsMessage);
            }
            catch (Exception e2)
            {
                // The log write is dispatched to the UI thread. Execution then falls through, so
                // busyindicator is hidden on both success and failure.
                Dispatcher.Dispatch(async () =>
                {
                    string strLogMessage = e2.Message + e2.InnerException?.Message + " " + e2.StackTrace;
                    Helpers.LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, strLogMessage);
                });
            }

            busyindicator.IsVisible = false;
        }



        /// <summary>
        /// Accepting the completion popup acts only in reservation mode. If CanCompleteEvalMode is
        /// false, it reopens the popup instead of finishing.
        /// </summary>
        private async void CompleteEvalPopupAccept()
        {
            busyindicator.IsVisible = true;

            // The popup is closed first; the not-completable branch at the end opens it again.
            cancelReservationpopup.IsOpen = false;

            try
            {
                if (IsReservationEvalMode)
                {
                    if (CanCompleteEvalMode)
                    {
                        // The best record is taken here, before CompleteReservationEval clears
                        // _cprEvalRecordList. That keeps its score and keys available for the
                        // messages and speech below. Example: records scoring 72.3 and 85.1 give
                        // foundmax 85.1, which Math.Ceiling reports as 86.
                        var foundmax = _cprEvalRecordList.MaxBy<CPREvalRecord, double>(t => t.TotalCPRLevel);


                        // Any failure while sending the notification is swallowed, so completion
                        // and the reset still run.
                        try
                        {
                            var namestring = string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Name) ? "평가참여자" : CurrentPELTAVIACuratorReservationDataEntity?.Name;

                            var ssmsg = $"{namestring}" + $"님은 {CurrentPELTAVIACuratorDataEntity.CuratorName}부스에서 " +
                                        $"{CurrentPELTAVIACuratorReservationDataEntity.ReservationStartDate.ToString()}" + "에 " + " 심폐소생술훈련및 평가에 참여하여 최종 " + $"{(Math.Ceiling(foundmax.TotalCPRLevel))}" +
                                        $"점을 획득하였습니다.";


                           
                            if (!string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.ID))
                            {
                                var mailbody =
                                    $"<html><body> <div>" + $"{namestring}" + "님은 " + $"{CurrentPELTAVIACuratorDataEntity.CuratorName}" + "부스에서 " +
                                    $"<h3>" + $"{CurrentPELTAVIACuratorReservationDataEntity.ReservationStartDate.ToString()}" + "</h3>" + "에 " + " 심폐소생술훈련및평가에 참여하여 최종평가 점수인 " + "<br> <h1> " + $"{(Math.Ceiling(foundmax.TotalCPRLevel))}" +
                                    $"점 </h1>을 획득하였습니다. <br/>  <img src=\"https://www.safety-portal.example/images/logosm.png\" /> </div></body></html>";
                        

                                await DravaRen.Helpers.AXIAPIController.EmailToCPRUser("DoNotReply@safety-portal.example",
                                    CurrentPELTAVIACuratorReservationDataEntity?.ID, "심폐소생술(CPR)평가알림", mailbody);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Number))
                                {
                                    // The SMS adds a result link built from the best record's
                                    // Data.Guid and Entity.RowKey.
                                    await DravaRen.Helpers.SMSToolKit.SendSMS("TX_1800", "심폐소생술(CPR)평가알림", ssmsg,
                                        CurrentPELTAVIACuratorReservationDataEntity?.Number, namestring, "https://www.safety-portal.example/ishareadv?guid=" + foundmax.Data.Guid + "&rowkey=" + foundmax.Entity.RowKey);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        
                        // Passing false saves the status as Complete, because CanCompleteEvalMode
                        // held. It also resets every panel to the public user.
                        await CompleteReservationEval(false);

                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("평가를 완료하였습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

                        await TextToSpeech.Default.SpeakAsync($"최고점수 {(Math.Ceiling(foundmax.TotalCPRLevel))}점으로  평가를 완료합니다.");

                        // StandBy is applied again after the reset, and a StandByMode command then
                        // goes to the device.
                        await SetCheckCPROperationMode(CPROperationState.StandBy, true);

                        // Same broadcast rule as for cancel: BLE plus pub/sub when connected,
                        // pub/sub alone otherwise.
                        if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                        {
                            var command = new CPRDeviceCommand()
                            {
                                Command = "StandByMode"
                            };

                            var rcdata = new DeviceService.ParserResult
                            {
                                Result = "CPRDeviceCommand",
                                Data = command
                            };

                            await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController
                                    .GetJSONStringFromData(rcdata));
                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(
                                DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode,
                                DravaRen.Data.JSONDataController.GetJSONStringFromData(rcdata));
                        }
                        else
                        {
                            var command = new CPRDeviceCommand()
                            {
                                Command = "StandByMode"
                            };

                            var rcdata = new DeviceService.ParserResult
                            {
                                Result = "CPRDeviceCommand",
                                Data = command
                            };

                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(
                                DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode,
                                DravaRen.Data.JSONDataController.GetJSONStringFromData(rcdata));
                        }
                    }
                    else
                    {
                        // The evaluation can't be completed yet, so the popup is shown again.
                        cancelReservationpopup.IsOpen = true;
                    }
                }
            }
            catch (Exception e2)
            {
                Dispatcher.Dispatch(async () =>
                {
                    string strLogMessage = e2.Message + e2.InnerException?.Message + " " + e2.StackTrace;
                    Helpers.LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, strLogMessage);
                });
            }

            busyindicator.IsVisible = false;
        }


        /// <summary>
        /// The whole body is dispatched to the UI thread because it changes views and the busy
        /// indicator between awaits.
        /// </summary>
        private async void RestartEvalPopupAccept()
        {
            Dispatcher.Dispatch(async () =>
            {
              try
              {
                if (IsReservationEvalMode)
                {
                    if (CanEvalOrTraining)
                    {
                        // _evalcount goes up by one at the end of each full pass. Starting from 0,
                        // the first accept re-arms the devices and sets it to 1. The next accept
                        // takes this branch and finishes the session.
                        if (_evalcount == 1)
                        {
                            DravaRen.Helpers.SystemMessageHelper.ToastMessage("두번째 평가가 완료되어, 모든 평가를 마무리합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

                            await TextToSpeech.Default.SpeakAsync("두번째 평가가 완료되어, 모든 평가를 마무리합니다.").ConfigureAwait(false);

                    
                            // Completion is queued as its own UI work item. The return skips the
                            // panel reset and the increment.
                            Dispatcher.Dispatch(async () =>
                            {
                                CompleteEvalPopupAccept();
                            });

                            return;
                        }

                        // Here, unlike cancel and complete, a connected BLE link gets the command
                        // alone. Pub/sub is used only when BLE is not connected.
                        if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                        {
                            var command = new CPRDeviceCommand()
                            {
                                Command = "EvaulationMode"
                            };

                            var rcdata = new DeviceService.ParserResult
                            {
                                Result = "CPRDeviceCommand",
                                Data = command
                            };

                            await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController
                                .GetJSONStringFromData(rcdata));
                        }
                        else
                        {
                            var command = new CPRDeviceCommand()
                            {
                                Command = "EvaulationMode"
                            };

                            var rcdata = new DeviceService.ParserResult
                            {
                                Result = "CPRDeviceCommand",
                                Data = command
                            };

                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(
                                DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode,
                                DravaRen.Data.JSONDataController.GetJSONStringFromData(rcdata));
                        }

                        // The page enters Evaulation mode only after the command has been sent.
                        await SetCheckCPROperationMode(CPROperationState.Evaulation, true);
                    }
                    else
                    {
                        // The method returns before the busy indicator is shown, so there is
                        // nothing to hide.
                        DravaRen.Helpers.SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                        return;
                    }
                }


                // Outside reservation mode, execution comes straight here and only re-arms the
                // panels.
                busyindicator.IsVisible = true;

                foreach (var item in CPREvalltems)
                {
                    item.InitView();
                }

              
                // This checks BluetoothDeviceServiceManager, which is separate from the
                // ServiceBLEManager link used above.
                if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    // SendDummy comes first, and there is a 500 ms pause before the per-panel
                    // control commands.
                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);

                    await Task.Delay(500);

                    foreach (var panel in CPREvalltems)
                    {
                        // P400 panels get Realtime and L330 panels get Eval. Panels with any other
                        // Version get no control command.
                        switch (panel.Version)
                        {
                            case "P400":

                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand",
                                    "Realtime", panel.Device.Id.ToString());
                                break;
                            case "L330":
                                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand",
                                    "Eval", panel.Device.Id.ToString());
                                break;
                        }
                    }

                    await Task.Delay(500);

                    // The flag is raised before the Status inquiry, so it is already set by the
                    // time a reply can arrive.
                    _statuscommandrequest = true;
                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand",
                        "Status", null);
                }
                

                // The count goes up even when no Bluetooth device was connected.
                _evalcount++;
                await Task.Delay(1000);

                busyindicator.IsVisible = false;
              }
              catch (Exception e2)
              {
                  // On failure, the busy indicator is hidden inside the dispatched handler,
                  // because the normal path that hides it was skipped.
                  Dispatcher.Dispatch(() =>
                  {
                      string strLogMessage = e2.Message + e2.InnerException?.Message + " " + e2.StackTrace;
                      Helpers.LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, strLogMessage);
                      busyindicator.IsVisible = false;
                  });
              }

            });
        }
    }
}
