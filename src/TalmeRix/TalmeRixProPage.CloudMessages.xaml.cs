/*
 * Handles each message that arrives over the web-socket link for the CPR evaluation page. The
 * sender passes a ParserResult: its Result string picks a branch, and that branch casts Data to
 * the matching type. The branches register evaluation users into EvalUserltems and copy that user
 * onto every CPREvalltems entry, answer a device-list request by publishing a DataItem tree
 * through MicroPlatformPubSub, and look up reservations to set up the page and its reservation
 * timer. They also route device commands into operation-mode and video changes, and record link
 * and acknowledgement flags. The work runs inside one lambda queued on the page Dispatcher, and
 * exceptions raised inside the try are logged through LogServiceHelper rather than rethrown.
 */
using TalmeRix.Helpers;

using CommunityToolkit.Maui.Core.Primitives;

using DeviceService;

using DravaRen.Helpers;
using DravaRen.Data;

using VelleRio.CloudService.Azure.CloudServices;

using Syncfusion.Maui.Core;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using static Microsoft.Maui.ApplicationModel.Permissions;


namespace TalmeRix
{
    public partial class TalmeRixProPage : ContentPage
    {
        /// <summary>
        /// Event handler for incoming link messages. The method itself awaits nothing: it queues an
        /// async lambda on the Dispatcher and returns at once, so the lambda's work and its awaits
        /// finish later.
        /// </summary>
        async void OnWSReceived(object sender, object e)
        {
            // All message handling runs through the page's Dispatcher, so the lists and bound
            // properties are changed from that dispatcher.
            Dispatcher.Dispatch(async () =>
            {
                // The `as` cast gives a ParserResult whose Result string chooses the branch below
                // and whose Data holds the payload for that branch.
                var parsedata = e as ParserResult;
                Trace.WriteLine(parsedata.Result ?? "");

                try
                {

                    // Result values not listed here fall through with no effect. The last three
                    // listed values are recognised on purpose and also do nothing.
                    switch (parsedata.Result)
                    {
                        // Within this branch, only the "AddUser" command changes state. Any other
                        // Command value is traced and then ignored.
                        case "CPREvalUserMssageParam":
                            var data = parsedata.Data as CPREvalUserMssageParam;                             
                            Trace.WriteLine($"{parsedata.Result} {data.Command}");
                            if (data.Command == "AddUser")
                            {
                                // Users are matched by Guid. A match is replaced at the same index
                                // rather than removed and re-added. For example, with the list [A,
                                // B] and a message for B, index 1 is overwritten and B keeps its
                                // position.
                                var evalEntities = this.EvalUserltems.Where(s => s.Guid == data.Guid);
                                if (evalEntities.Any())
                                {
                                    var evalEntity = evalEntities.FirstOrDefault();
                                    var index = this.EvalUserltems.IndexOf(evalEntity);

                                    // The replacement view model carries only Guid and name, so
                                    // any other values on the old entry are not kept.
                                    this.EvalUserltems[index] = new EvalUserViewModel
                                    {
                                        Guid = data.Guid,
                                        EvalUserNameValue = data.EvalUserNameValue,
                                    };


                                    // Every CPR evaluation item is assigned the same user and
                                    // refreshed with Update. Each spoken announcement is awaited
                                    // before the next item is handled, so with two devices the
                                    // registration is announced twice in a row. This branch does
                                    // not set EvalUserContact, unlike the new-user branch.
                                    foreach (var item in CPREvalltems)
                                    {
                                        item.EvalUserName = data.EvalUserNameValue;
                                        item.EvalUserGuid = data.Guid;
                                        item.EvalUserKey = data.EvalUserCodeValue;
                                        // The gender enum is stored as its integer value in
                                        // decimal text. For example, an enum member with value 1
                                        // becomes "1".
                                        item.EvalUserGender = ((int)data.Gnder).ToString();
                                        item.Update();

                                        await TextToSpeech.Default.SpeakAsync($"{item.EvalUserName}님을  등록하였습니다. ", null, cancelToken: CancellationToken.None);
                                    }
                                }
                                else //new User
                                {
                                    // A Guid that is not in the list yet is appended as a new
                                    // user, and the same fields plus the contact from MPValue are
                                    // then copied to every evaluation item.
                                    this.EvalUserltems.Add(new EvalUserViewModel
                                    {
                                        Guid = data.Guid,
                                        EvalUserNameValue = data.EvalUserNameValue,
                                    });
                                    foreach (var item in CPREvalltems)
                                    {
                                        item.EvalUserName = data.EvalUserNameValue;
                                        item.EvalUserGuid = data.Guid;
                                        item.EvalUserKey = data.EvalUserCodeValue;
                                        item.EvalUserContact = data.MPValue;
                                        item.EvalUserGender = ((int)data.Gnder).ToString();
                                        item.Update();

                                        await TextToSpeech.Default.SpeakAsync($"{item.EvalUserName}님을 등록하였습니다. ", null, cancelToken: CancellationToken.None);

                                    }
                                }



                                // After either the replace or the add, the list holds at least one
                                // entry, so this branch always leaves HasCPREvalUser true. The
                                // change notification is raised explicitly so bindings re-read the
                                // value.
                                if (this.EvalUserltems?.Count > 0)
                                {
                                    HasCPREvalUser = true;
                                }
                                else
                                {
                                    HasCPREvalUser = false;
                                }
                                OnPropertyChanged("HasCPREvalUser");

                            }

                            break;

                        // A DataItem gets a reply only when its Name is "Command" and its
                        // CommandParam property is the string "ReqeustCPRDeviceList". If the
                        // property is missing or is not a string, the `as` cast yields null and
                        // nothing is sent.
                        case "DataItem":
                            var IotMsgData1 = parsedata.Data as DravaRen.Data.DataItem;
                            if (IotMsgData1.Name == "Command" && IotMsgData1.Properties.Get("CommandParam") as string == "ReqeustCPRDeviceList")
                            {

                                // The reply root gets a fresh upper-case Guid and its own
                                // CommandParam of "CPRDeviceList". Each device is added as a child
                                // under it.
                                var reqsetCPRDeviceListIoTItem = new DravaRen.Data.DataItem()
                                {
                                    Guid = Guid.NewGuid().ToString().ToUpper(),
                                    Name = "Command",
                                    Properties = new Properties(),
                                    Items = new List<DataItem>()
                                };

                                reqsetCPRDeviceListIoTItem.Properties.Set<string>("CommandParam", "CPRDeviceList");

                                // One child is added per CPR evaluation item. Each child carries
                                // the device id as text, the device name and the assigned user
                                // name. With three items, the reply has three children.
                                foreach (var device in CPREvalltems)
                                {
                                    var device_dataItem = new DravaRen.Data.DataItem()
                                    {
                                        Guid = Guid.NewGuid().ToString().ToUpper(),
                                        Name = "DeciceItem",
                                        Properties = new Properties(),
                                        Items = new List<DataItem>()
                                    };

                                    device_dataItem.Properties.Set("DeviceID", device.Device.Id.ToString());
                                    device_dataItem.Properties.Set("DeviceName", device.Device.Name);
                                    device_dataItem.Properties.Set<string>("EvalUserName", device.EvalUserName);

                                    reqsetCPRDeviceListIoTItem.Items.Add(device_dataItem);
                                }

                                // The reply is wrapped in a ParserResult with Result "DataItem",
                                // the same shape this handler accepts, and is then serialised to
                                // JSON for sending.
                                var parsedata1 = new ParserResult();
                                parsedata1.Result = "DataItem";
                                parsedata1.Data = reqsetCPRDeviceListIoTItem;
                                // The send runs on a thread-pool task after a 100 ms delay. The
                                // dispatched lambda awaits that task, so the break below runs only
                                // after the message has been handed to MicroPlatformPubSub for the
                                // current micro code.
                                await Task.Run(async () =>
                                {
                                    await Task.Delay(100);
                                    MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parsedata1));
                                });




                            }


                            break;

                        case "UserReservationRequest":
                            // The reservation request carries the reservation row key in Guid and
                            // the reservation code in the RsvCode property. Failures inside this
                            // case are logged by the inner catch, and message handling then
                            // continues.
                            var data1 = (parsedata.Data as DravaRen.Data.DataItem);
                            try
                            {
                                // IsMasterMessage is read as a string and given to bool.Parse,
                                // which accepts "True" or "false" in any letter case. Any other
                                // text throws a FormatException, which goes to the inner catch. A
                                // missing property counts as false. Master messages leave this
                                // case at once.
                                var isMasterMessage = data1.Properties.Get("IsMasterMessage") != null ? bool.Parse(data1.Properties.Get("IsMasterMessage") as string) : false;
                                if (isMasterMessage) break;

                                // Stop followed by Start restarts sysTimerElpased for every
                                // reservation request that is not a master message.
                                this.sysTimerElpased.Stop();
                                this.sysTimerElpased.Start();

                                // When the BLE service is not connected, it scans and connects
                                // first. DiscoveryDisable on the Bluetooth manager is set for the
                                // length of that awaited call and cleared after it.
                                if (!ServiceBLEManager.Instance.IsConnected)
                                {
                                    BluetoothDeviceServiceManager.Instance.DiscoveryDisable = true;
                                    await ServiceBLEManager.Instance.StartScanningAndConnect();
                                    BluetoothDeviceServiceManager.Instance.DiscoveryDisable = false;
                                }

                                // With an empty Guid there is nothing to look up, so the else
                                // branch only hides the EevalStatus element.
                                if (!string.IsNullOrEmpty(data1.Guid))
                                {
                                    // The reservation is fetched by row key. A null result leads
                                    // to a toast asking the user to check the reservation number.
                                    var reservationEntity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByRowkeyAsync(data1.Guid);
                                    if (reservationEntity != null)
                                    {
                                        string valUserName;
                                        // Only "Reserved" sets up an evaluation. "Complete" and
                                        // "Cancel" only show a toast, and any other status does
                                        // nothing.
                                        switch (reservationEntity.ReservationStatus)
                                        {
                                            case "Reserved":
                                                // The reservation code is shown in editRegCode and
                                                // then cleared by the Dispatch further down. That
                                                // Dispatch is queued behind the work already in
                                                // progress.
                                                this.editRegCode.Text = data1.Properties.Get("RsvCode") as string;
                                                this.CurrentPELTAVIACuratorReservationDataEntity = reservationEntity;
                                                // This follows the same replace-or-append rule as
                                                // AddUser, but the name comes from the fetched
                                                // reservation, and the data copied to each device is
                                                // its row key, code and ID.
                                                var evalEntities = this.EvalUserltems
                                                    .Where(s => s.Guid == data1.Guid);

                                                if (evalEntities.Any())
                                                {
                                                    var evalEntity = evalEntities.FirstOrDefault();
                                                    var index = this.EvalUserltems.IndexOf(evalEntity);

                                                    this.EvalUserltems[index] = new EvalUserViewModel
                                                    {
                                                        Guid = data1.Guid,
                                                        EvalUserNameValue = reservationEntity.Name,
                                                    };

                                                    // An empty reservation name falls back to a fixed
                                                    // Korean participant label. The spoken text, the
                                                    // devices and UserName all use this fallback, while
                                                    // the list entry keeps the raw name.
                                                    valUserName = string.IsNullOrEmpty(reservationEntity.Name) ? "평가참여자" : reservationEntity.Name;

                                                    foreach (var item in CPREvalltems)
                                                    {
                                                        item.EvalUserName = valUserName;
                                                        item.EvalUserGuid = reservationEntity.RowKey;
                                                        item.EvalUserKey = reservationEntity.ReservationCode;
                                                        item.EvalUserID = reservationEntity.ID;
                                                        item.Update();

                                                        await TextToSpeech.Default.SpeakAsync($"{item.EvalUserName}님을  등록하였습니다. ", null, cancelToken: CancellationToken.None);
                                                    }




                                                }
                                                else //new User
                                                {
                                                    this.EvalUserltems.Add(new EvalUserViewModel
                                                    {
                                                        Guid = data1.Guid,
                                                        EvalUserNameValue = reservationEntity.Name,
                                                    });

                                                    valUserName = string.IsNullOrEmpty(reservationEntity.Name) ? "평가참여자" : reservationEntity.Name;

                                                    foreach (var item in CPREvalltems)
                                                    {
                                                        item.EvalUserName = valUserName;
                                                        item.EvalUserGuid = reservationEntity.RowKey;
                                                        item.EvalUserKey = reservationEntity.ReservationCode;
                                                        item.EvalUserID = reservationEntity.ID;
                                                        item.Update();

                                                        await TextToSpeech.Default.SpeakAsync($"{item.EvalUserName}님을 등록하였습니다. ", null, cancelToken: CancellationToken.None);

                                                    }
                                                }

                                                // As in AddUser, the list is never empty at this
                                                // point, so HasCPREvalUser ends up true.
                                                if (this.EvalUserltems?.Count > 0)
                                                {
                                                    HasCPREvalUser = true;
                                                }
                                                else
                                                {
                                                    HasCPREvalUser = false;
                                                }
                                                OnPropertyChanged("HasCPREvalUser");

                                                this.UserName = valUserName;
                                                // The booking summary is built from the start date
                                                // and the start and end times, each converted to
                                                // local time. The "MMMM", "dddd" and "tt" parts
                                                // follow the current culture.
                                                this.EvalUserInfo = $"{reservationEntity.ReservationStartDate.ToLocalTime().Date.ToString("MMMM d, dddd, yyyy")}에 {reservationEntity.ReservationStartDate.ToLocalTime().ToString("tt h:mm:ss")} - {reservationEntity.ReservationEndDate.ToLocalTime().ToString("tt h:mm:ss")} 시간에 평가가 예약되었습니다.";
                                                // The video-education flag is reset for the new
                                                // reservation. The "VideoEducationComplete" command
                                                // below sets it back to true.
                                                this._videoEducationModeComplete = false;
                                                OnPropertyChanged("EvalUserInfo");
                                                OnPropertyChanged("UserName");

                                                SystemMessageHelper.ToastMessage($"{this.UserName}님의 확인의 예약이 확인되었습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                                // The reservation's start and end are handed to
                                                // InitReservationTimer after the user and summary
                                                // have been set.
                                                this.InitReservationTimer(reservationEntity.ReservationStartDate, reservationEntity.ReservationEndDate);

                                                this.Dispatcher.Dispatch(() =>
                                                {
                                                    this.editRegCode.Text = null;
                                                });

                                                break;
                                            case "Complete":
                                                SystemMessageHelper.ToastMessage("평가가 완료된 예약입니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                                break;
                                            case "Cancel":
                                                SystemMessageHelper.ToastMessage("평가가 취소된 예약입니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                                break;


                                        }

                                    }
                                    else
                                    {
                                        SystemMessageHelper.ToastMessage("예약정보가 확인되지 않습니다. 예약번호를 다시 확인하세요!", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                    }
                                }
                                else
                                {
                                    this.Dispatcher.Dispatch(() =>
                                    {
                                        this.EevalStatus.IsVisible = false;
                                    });


                                }
                            }
                            catch (Exception ex)
                            {
                                // The inner catch logs the message, the inner exception message
                                // and the stack trace under MicroCode, and the case then ends
                                // normally.
                                LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                            }

                            break;

                        case "CPRDeviceCommand":
                            var cprDeivceCommand = parsedata.Data as CPRDeviceCommand;
                            switch (cprDeivceCommand.Command)
                            {
                                // WakeUp restarts the idle timer, returns the device to
                                // reservation registration mode, sends the current CPR data and
                                // clears the typed registration code, in that order.
                                case "WakeUp":
                                    this.sysTimerElpased.Stop();
                                    this.sysTimerElpased.Start();

                                    await this.SetCheckCPROperationMode(CPROperationState.ReservationRegisteration, false);
                                    this.SendCurrentCPRData();
                                    this.editRegCode.Text = null;

                                    break;

                                // Only an ACK whose CommandParam is "FromPELTAVIACurator" marks
                                // the link as up. Any other ACK leaves HasWSLink unchanged.
                                case "ACK":
                                    // Only an ACK whose CommandParam is "FromPELTAVIACurator"
                                    // marks the link as up. Any other ACK leaves HasWSLink
                                    // unchanged.
                                    if (cprDeivceCommand.CommandParam == "FromPELTAVIACurator")
                                    {
                                        this.HasWSLink = true;
                                        OnPropertyChanged("HasWSLink");
                                    }
                                    break;

                                case "GoSelfTrainingMode":

                                    // Dispatching runs it on the UI thread after this handler.
                                    this.Dispatcher.Dispatch(() => { StartTrain(); });
                                    break;

                                case "RestartCPREval":

                                    // Like the self-training switch, the restart is queued on the
                                    // dispatcher and runs after this handler's current pass.
                                    this.Dispatcher.Dispatch(() => { Restart(); });
                                    break;

                                case "VideoEducationComplete":
                                    // `return` leaves the whole dispatched lambda, not just the
                                    // switch. Without a current reservation, this command is
                                    // dropped.
                                    if (this.CurrentPELTAVIACuratorReservationDataEntity == null) return;

                                    this._videoEducationModeComplete = true;
                                    this.IsVideoEducationMode = false;
                                    OnPropertyChanged("IsVideoEducationMode");

                                    // Once video education is marked done, the mode switches to
                                    // self training with the second argument set to true, and the
                                    // self-training view is then set up.
                                    await this.SetCheckCPROperationMode(CPROperationState.SelfTranining, true);
                                    this.SetSeflTrainingMode();

                                    break;

                                case "SetVideoEducationIndex":
                                    // The command is ignored when there is no current reservation
                                    // or when the index text is missing.
                                    if (this.CurrentPELTAVIACuratorReservationDataEntity == null || string.IsNullOrEmpty(cprDeivceCommand.CommandParam)) return;

                                    try
                                    {
                                        // The index must be decimal text. For example, "3" sets
                                        // _videoplayIndex to 3 before SetVideoIndex runs. Text
                                        // that is not a number throws, and the empty catch leaves
                                        // the previous index in place.
                                        var index = int.Parse(cprDeivceCommand.CommandParam);
                                        this._videoplayIndex = index;

                                        this.SetVideoIndex();
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    break;
                            }

                            break;

                        case "CRPAckData":
                            // `_hasAck` is set whenever Data is a CRPAckData, whatever IsAck
                            // holds. The IsAck value is read into a local variable but does not
                            // decide anything here.
                            var ackdata = (parsedata.Data as CRPAckData);
                            var ack = ackdata.IsAck;

                            if (parsedata.Data is CRPAckData)
                            {
                                this._hasAck = true;
                            }
                            break;

                        // These three result types arrive on this link but need no handling on
                        // this page.
                        case "ChestCompressionEvData":
                        case "CRPEvalCompleteData":
                        case "CPRRealTimeData":
                            break;
                    }




                }
                catch (Exception ex)
                {
                    // The outer catch logs failures from any branch in the same format and keeps
                    // the handler from throwing out of the dispatched lambda.
                    LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                }
            });

        }


    }
}
