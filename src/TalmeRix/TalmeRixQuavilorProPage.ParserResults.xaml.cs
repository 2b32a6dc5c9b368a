/*
 * Handles results that arrive from the device service parser and routes each one by its Result tag
 * into page state, panels, spoken announcements, layout changes or replies sent over the pub/sub
 * channel. User registration and reservation requests write the same participant into
 * EvalUserltems and into every evaluation panel in CPREvalltems, then raise HasCPREvalUser by
 * hand. A reservation lookup, once confirmed, sets CurrentPELTAVIACuratorReservationDataEntity,
 * which later device commands check before acting and which the dispatched layout code reads to
 * fetch the evaluation log. Layout changes run inside Dispatcher.Dispatch, and any exception from
 * a branch ends in the outer catch and is written to the log service.
 */
using TalmeRix.Helpers;
using AXIUI.Controls;
using AXIUI.Primitives;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Win32;
using Newtonsoft.Json;
using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Diagnostics;
using YoutubeExplode.Videos.Streams;
using static AXIUI.Controls.ECGSeriesImageView;
using static AXIUI.Primitives.AXIUILayoutView;


namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage
{   
    /// <summary>
    /// An async void event handler, so callers cannot await it or see its exceptions; the outer
    /// try/catch is what keeps a failure inside one branch from escaping, by logging it instead.
    /// </summary>
    private async void OnParserResultReceived(object? sender, DeviceService.ParserResult e)
	{
        // Null results are traced as an empty line, and a null Result matches no case below.
        Trace.WriteLine(e.Result ?? "");
        try
        {
            // The switch compares exact strings; a Result value with no case, or one of the empty
            // cases further down, leaves every piece of state unchanged.
            switch (e.Result)
            {
                case "CPREvalUserMssageParam":

                    // The payload is expected to be a CPREvalUserMssageParam; if the cast yields
                    // null, the next line throws and the outer catch logs it.
                    var data = e.Data as CPREvalUserMssageParam;
                    Trace.WriteLine(e.Result + " " + data.Command);
                    {
                        // Only the AddUser command is acted on; any other command is traced and
                        // ignored.
                        if (data.Command == "AddUser")
                        {
                            // Participants are matched on Guid, so sending the same Guid twice
                            // replaces the first match instead of adding a second entry.
                            var items = EvalUserltems.Where(s => s.Guid == data.Guid);

                            if (items.Any())
                            {
                                var item = items.FirstOrDefault();
                                int index = EvalUserltems.IndexOf(item);
                                // The entry is replaced by a fresh view model that carries only
                                // Guid and name, so anything else held by the old instance is
                                // dropped.
                                EvalUserltems[index] = new EvalUserViewModel()
                                {
                                    Guid = data.Guid,
                                    EvalUserNameValue = data.EvalUserNameValue
                                };

                                // Every panel receives the same participant, and each panel's
                                // announcement is awaited before the next panel is updated.
                                foreach (var evalPanel in CPREvalltems)
                                {
                                    evalPanel.EvalUserName = data.EvalUserNameValue;
                                    evalPanel.EvalUserGuid = data.Guid;
                                    evalPanel.EvalUserKey = data.EvalUserCodeValue;
                                    // Unlike the add branch below, EvalUserContact is not written
                                    // here, so a panel keeps whatever contact it held before.
                                    evalPanel.EvalUserGender = data.Gnder.ToString();
                                    evalPanel.Update();
                                    // The announcement is awaited per panel, so N panels speak N
                                    // times in sequence. The loop and the code after it resume on
                                    // the captured context.
                                    await TextToSpeech.Default.SpeakAsync(evalPanel.EvalUserName + "님을  등록하였습니다. ");
                                }
                            }
                            else
                            {
                                // New participants are appended at the end; their position later
                                // decides which skeleton panel index shows them.
                                EvalUserltems.Add(new EvalUserViewModel()
                                {
                                    Guid = data.Guid,
                                    EvalUserNameValue = data.EvalUserNameValue
                                });

                                // The same panel loop as above, this time also copying the contact
                                // value MPValue into each panel.
                                foreach (var evalPanel in CPREvalltems)
                                {
                                    evalPanel.EvalUserName = data.EvalUserNameValue;
                                    evalPanel.EvalUserGuid = data.Guid;
                                    evalPanel.EvalUserKey = data.EvalUserCodeValue;
                                    evalPanel.EvalUserContact = data.MPValue;
                                    evalPanel.EvalUserGender = data.Gnder.ToString();
                                    evalPanel.Update();
                                    await TextToSpeech.Default.SpeakAsync(evalPanel.EvalUserName + "님을 등록하였습니다. ");
                                }
                            }
                            // After either branch the collection holds at least one entry, so this
                            // sets true here; with a null collection the lifted comparison is
                            // false.
                            if (EvalUserltems?.Count > 0)
                            {
                                HasCPREvalUser = true;
                            }
                            else
                            {
                                HasCPREvalUser = false;
                            }
                            // The property is raised by hand, so bindings refresh only through
                            // this call and not through the assignment itself.
                            OnPropertyChanged(nameof(HasCPREvalUser));
                        }
                    }
                    break;                 
                case "DataItem":                   
                    var dataItem = e.Data as DataItem;
                    // Only items named Command are handled, and of those only the device-list
                    // request gets a reply.
                    if (dataItem.Name == "Command")
                    {
                        // A property that is missing or not a string comes back as null, which
                        // matches no request and sends nothing.
                        var CommandParam = dataItem.Properties.Get("CommandParam") as string;
                        if (CommandParam == "ReqeustCPRDeviceList")
                        {
                            // The reply reuses the name Command and gets a new upper-case Guid, so
                            // it can be told apart from the request it answers.
                            DataItem response = new DataItem()
                            {
                                Guid = Guid.NewGuid().ToString().ToUpper(),
                                Name = "Command",
                                Properties = new(),
                                Items = new(),
                            };

                            response.Properties.Set("CommandParam", "CPRDeviceList");

                            // One child item per panel, in CPREvalltems order; with no panels the
                            // reply still goes out with an empty Items list.
                            foreach (var evalPanel in CPREvalltems)
                            {
                                DataItem commandItem = new DataItem()
                                {
                                    Guid = Guid.NewGuid().ToString().ToUpper(),
                                    Name = "DeciceItem",
                                    Properties = new(),
                                    Items = new(),
                                };
                                // Each child carries the device id as text, the device name and
                                // the participant currently assigned to that panel.
                                commandItem.Properties.Set("DeviceID", evalPanel.Device.Id.ToString());
                                commandItem.Properties.Set("DeviceName", evalPanel.Device.Name);
                                commandItem.Properties.Set("EvalUserName", evalPanel.EvalUserName);

                                response.Items.Add(commandItem);
                            }

                            // The reply is wrapped in a ParserResult tagged DataItem, which is the
                            // same tag this switch's DataItem case matches.
                            var parsedata = new ParserResult();
                            parsedata.Result = nameof(DataItem);
                            parsedata.Data = response;

                            // The send runs on a thread-pool task after a 100 ms delay; awaiting
                            // it means the handler resumes only after SendTo has returned.
                            await Task.Run(async () =>
                            {
                                await Task.Delay(100);
                                CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parsedata));
                            });
                        }
                    }
                    break;
                case "UserReservationRequest":
                    var request = e.Data as DataItem;
                    try
                    {
                        // Messages flagged as master messages are skipped. A flag value that is
                        // not a string parsing as True or False makes bool.Parse throw, and the
                        // inner catch logs it.
                        if (request.Properties.Get("IsMasterMessage") != null && bool.Parse(request.Properties.Get("IsMasterMessage") as string))
                            break;

                        // Stop followed by Start restarts sysTimerElpased, so its count begins
                        // again from this request; the WakeUp command does the same.
                        sysTimerElpased.Stop();
                        sysTimerElpased.Start();
 
                        // An empty Guid does not look anything up and only switches the lower area
                        // to the log list, as the else branch shows.
                        if (!string.IsNullOrEmpty (request.Guid))
                        {
                            // The request Guid is used as the row key of the reservation entity; a
                            // null result leads to the toast in the else branch.
                            var reservation = await CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByRowkeyAsync(request.Guid);
                            if (reservation != null)
                            {
                                var RsvCode = request.Properties.Get("RsvCode") as string;
                                // Only ReservedCheck and Reserved load the reservation; Complete
                                // and Cancel only show a toast, and other statuses do nothing.
                                switch(reservation.ReservationStatus)
                                {
                                    case "ReservedCheck":
                                    case "Reserved":
                                        // The reservation code from the request is shown in the
                                        // entry, and the step-education flag is cleared for the
                                        // new participant.
                                        editRegCode.Text = RsvCode;
                                        CurrentPELTAVIACuratorReservationDataEntity = reservation;
                                        _stepEducationComplete = false;

                                        var items = EvalUserltems.Where(s => s.Guid == request.Guid);

                                        string evalUserName;
                                        if (items.Any())
                                        {
                                            var item = items.FirstOrDefault();
                                            int index = EvalUserltems.IndexOf(item);
                                            EvalUserltems[index] = new EvalUserViewModel()
                                            {
                                                Guid = request.Guid,
                                                EvalUserNameValue = reservation.Name
                                            };
                                            // An empty reservation name falls back to a fixed
                                            // label; the view model above still stores the raw
                                            // name, which may be empty.
                                            evalUserName = string.IsNullOrEmpty(reservation.Name) ? "평가참여자" : reservation.Name;

                                            foreach (var evalPanel in CPREvalltems)
                                            {
                                                evalPanel.EvalUserName = evalUserName;
                                                // Panel identity fields come from the reservation
                                                // entity, such as RowKey and ReservationCode, not
                                                // from the request's properties.
                                                evalPanel.EvalUserGuid = reservation.RowKey;
                                                evalPanel.EvalUserKey = reservation.ReservationCode;
                                                evalPanel.EvalUserID = reservation.ID;
                                                evalPanel.Update();
                                                await TextToSpeech.Default.SpeakAsync(evalPanel.EvalUserName + "님을  등록하였습니다. ");
                                            }
                                        }
                                        else
                                        {
                                            EvalUserltems.Add(new EvalUserViewModel()
                                            {
                                                Guid = request.Guid,
                                                EvalUserNameValue = reservation.Name
                                            });
                                            evalUserName = string.IsNullOrEmpty(reservation.Name) ? "평가참여자" : reservation.Name;

                                            foreach (var evalPanel in CPREvalltems)
                                            {
                                                evalPanel.EvalUserName = evalUserName;
                                                evalPanel.EvalUserGuid = reservation.RowKey;
                                                evalPanel.EvalUserKey = reservation.ReservationCode;
                                                evalPanel.EvalUserID = reservation.ID;
                                                evalPanel.Update();
                                                await TextToSpeech.Default.SpeakAsync(evalPanel.EvalUserName + "님을 등록하였습니다. ");
                                            }
                                        }
                                        if (EvalUserltems?.Count > 0)
                                        {
                                            HasCPREvalUser = true;
                                        }
                                        else
                                        {
                                            HasCPREvalUser = false;
                                        }
                                        OnPropertyChanged(nameof(HasCPREvalUser));

                                        // UserName uses the same empty-name fallback as the
                                        // panels.
                                        UserName = string.IsNullOrEmpty(reservation.Name) ? "평가참여자" : reservation.Name;
                                        // Both times are converted to local time. The end time
                                        // uses "htt h:mm:ss", so under an en-US culture a 14:05:00
                                        // end renders as "2PM 2:05:00", while the start's "tt
                                        // h:mm:ss" gives "PM 2:05:00".
                                        EvalUserInfo = $"{reservation.ReservationStartDate.ToLocalTime().Date.ToString("MMMM d, dddd, yyyy")}에 {reservation.ReservationStartDate.ToLocalTime().ToString("tt h:mm:ss")} - {reservation.ReservationEndDate.ToLocalTime().ToString("htt h:mm:ss")} 시간에 평가가 예약되었습니다.";
                                        // Video education is marked incomplete so that
                                        // VideoEducationComplete has to arrive again for this
                                        // reservation.
                                        _videoEducationModeComplete = false;                     
                                        OnPropertyChanged(nameof(EvalUserInfo));
                                        OnPropertyChanged(nameof(UserName));

                                        SystemMessageHelper.ToastMessage(UserName + "님의 확인의 예약이 확인되었습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long);

                                        // The reservation window is passed on as UTC-based values,
                                        // not the local-time values used for the display text
                                        // above.
                                        InitReservationTimer(reservation.ReservationStartDate, reservation.ReservationEndDate);

                                        // Layout work is dispatched to the UI thread.
                                        Dispatcher.Dispatch(async () =>
                                        {
                                            //INIT Weights
                                            weightRowSpanDefinition_0.Height = new GridLength(1, GridUnitType.Auto);
                                            // Rows 0 and 1 size to their content while rows 2 and
                                            // 3 and all four columns collapse to zero star weight;
                                            // RestartCPREval later reverses these row weights.
                                            weightRowSpanDefinition_1.Height = new GridLength(1, GridUnitType.Auto);
                                            weightRowSpanDefinition_2.Height = new GridLength(0, GridUnitType.Star);
                                            weightRowSpanDefinition_3.Height = new GridLength(0, GridUnitType.Star);

                                            weightColumnSpanDefinition_0.Width = new GridLength(0, GridUnitType.Star);
                                            weightColumnSpanDefinition_1.Width = new GridLength(0, GridUnitType.Star);
                                            weightColumnSpanDefinition_2.Width = new GridLength(0, GridUnitType.Star);
                                            weightColumnSpanDefinition_3.Width = new GridLength(0, GridUnitType.Star);


                                            // Online mode shows the toolbar and property view and
                                            // lays out one skeleton panel per participant; offline
                                            // mode shows only the self-training view.
                                            if (IsOnlineEvaluationMode)
                                            {
                                                ToolbarView.IsVisible = true;
                                                ToolbarView.ToolBarHeight = 20;

                                                CPRMainView.RowSpacing = 20;
                                                CPRPropertyView.IsVisible = true;
                                                CPRPropertyView.MainGrid.IsVisible = false;

                                                CPRSelfTraningView.IsVisible = false;
                                                CPRSelfTraningView.StackTimerView.IsVisible = true;
 
                                                CPREvalButtonBar.IsVisible = false;

                                                //SkeltonModelSets 4명으로 제한함.               
                                                for (int i = 0; i < 4; i++)
                                                {
                                                    // Index i reads both grdSkeltonDataGroup.Children
                                                    // and CPREvalltems, so both need more than i entries
                                                    // while i is below the participant count.
                                                    if (i < EvalUserltems.Count)
                                                    {
                                                        var panel = grdSkeltonDataGroup.Children[i];
                                                        panel.IsVisible = true;
                                                        var skeltonModelSets = CPREvalltems[i].SkeltonModelSets;

                                                        var personID = CPREvalltems[i].EvalUserGuid;

                                                        // The ECG series group is looked up by the panel's
                                                        // participant Guid; with no matching key the panel
                                                        // gets null.
                                                        var ECGSeriesDataGroups = (from item in CPREvalMonitorPanel.Instance.ECGSeriesBrder
                                                                                   where item.Key == personID
                                                                                   select item.Value).FirstOrDefault();
                                                        skeltonModelSets.ECGSeriesDataGroups = ECGSeriesDataGroups;

                                                        skeltonModelSets.EvalUserName = CPREvalltems[i].EvalUserName;

                                                        SKGraphDrawer.UpdateWithSkeltonJoins(skeltonModelSets);
                                                    }
                                                    else
                                                    {
                                                        // Slots at or beyond the participant count are
                                                        // hidden, so three participants leave the fourth
                                                        // slot invisible.
                                                        var panel = grdSkeltonDataGroup.Children[i];
                                                        panel.IsVisible = false;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                ToolbarView.IsVisible = false;
                                                ToolbarView.ToolBarHeight = 0;

                                                CPRMainView.RowSpacing = 0;
                                                CPRPropertyView.IsVisible = false;                                         
                                                CPRSelfTraningView.IsVisible = true;                                            
                                            }

                                            // Reads panel 0 in both modes, so CPREvalltems must
                                            // hold at least one panel when this runs.
                                            SKGraphDrawer.UpdateUserName(CPREvalltems[0].SkeltonModelSets);

                                            //Log and Graph Section
                                            EvalLogFileSaver.FileSaveCompleteAction += FileSaveComplete;

                                            // All log areas start hidden, and only the null-result
                                            // check below may show the list again.
                                            grdLowerContent.IsVisible = false;
                                            grdEvalLogView.IsVisible = false;
                                            logListView.IsVisible = false;
                                            logGraphView.IsVisible = false;

                                            // Reads the reservation field set before the dispatch,
                                            // so a later request that replaces that field before
                                            // this runs changes which log is fetched.
                                            _evalLogDataSourceGroup = await EvalLogFileSaver.GetEvalLogFileInfoByGuid(CurrentPELTAVIACuratorReservationDataEntity.ID);

                                            // The graph view receives the result even when it is
                                            // null; a null result then falls back to showing the
                                            // log list.
                                            logGraphView.Update(_evalLogDataSourceGroup);
                                            if (_evalLogDataSourceGroup == null)
                                            {
                                                grdLowerContent.IsVisible = true;
                                                logListView.IsVisible = true;
                                            }
                                        });
                                        break;
                                    // Completed and cancelled reservations change no state and are
                                    // only reported with a toast.
                                    case "Complete":
                                        SystemMessageHelper.ToastMessage("평가가 완료된 예약입니다.", CommunityToolkit.Maui.Core.ToastDuration.Long);
                                        break;
                                    case "Cancel":
                                        SystemMessageHelper.ToastMessage("평가가 취소된 예약입니다.", CommunityToolkit.Maui.Core.ToastDuration.Long);
                                        break;
                                }               
                            }
                            else
                            {
                                // Reached when no entity matches the row key, which leaves the
                                // current reservation and panels as they were.
                                SystemMessageHelper.ToastMessage("예약정보가 확인되지 않습니다. 예약번호를 다시 확인하세요!", CommunityToolkit.Maui.Core.ToastDuration.Long);
                            }
                        }
                        else
                        {
                            // With no Guid, the lower area switches to the log list and the graph
                            // state flag is cleared on the UI thread.
                            Dispatcher.Dispatch(() =>
                            {
                                grdLowerContent.IsVisible = true;
                                logListView.IsVisible = true;

                                logGraphView.IsVisible = false;
                                _logGraphViewState = false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors here are logged and the handler carries on to the break, so the
                        // outer catch does not see them; a null inner exception adds nothing to
                        // the message.
                        LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                    }

                    break;
                // These results are accepted and deliberately produce no effect here, like the two
                // empty cases at the end.
                case "ChestCompressionEvData":
                    break;
                case "CPRDeviceCommand":
                    // Device commands are dispatched on their Command string, and several of them
                    // act only while a reservation is loaded.
                    var del = e.Data as CPRDeviceCommand;
                    switch (del.Command)
                    {
                        case "VideoEducationComplete":
                            // Without a loaded reservation, completion is ignored and the page
                            // stays in video education mode.
                            if (CurrentPELTAVIACuratorReservationDataEntity == null)
                                break;

                            _videoEducationModeComplete = true;
                            IsVideoEducationMode = false;
                            OnPropertyChanged(nameof(IsVideoEducationMode));

                            // The self-training operation mode is set and awaited before
                            // SetSeflTrainingMode runs, so the mode change comes first.
                            await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);
                            SetSeflTrainingMode();
                            break;
                        case "SetVideoEducationIndex":
                            if (CurrentPELTAVIACuratorReservationDataEntity == null)
                                break;
                            if (string.IsNullOrEmpty(del.CommandParam))
                                break;

                            // A parameter that is not an integer leaves _videoplayIndex unchanged;
                            // the empty catch also swallows any exception thrown by SetVideoIndex.
                            try
                            {
                                int index = int.Parse(del.CommandParam);
                                _videoplayIndex = index;
                                SetVideoIndex();
                            }
                            catch (Exception)
                            {

                            }
                            break;
                        case "StepEducationComplete":
                            // Only sets the flag; nothing here reacts to it, and the reservation
                            // branch clears it again.
                            _stepEducationComplete = true;
                            break;
                        // Restarts the timer, awaits the switch back to reservation registration,
                        // sends the current data and then clears the entered reservation code.
                        case "WakeUp":
                            sysTimerElpased.Stop();
                            sysTimerElpased.Start();

                            await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration, false);
                            SendCurrentCPRData();
                            editRegCode.Text = null;
                            break;
                        case "ACK":
                            // Only an ACK whose parameter is FromPELTAVIACurator marks the link as
                            // present; other ACKs change nothing.
                            if (del.CommandParam == "FromPELTAVIACurator")
                            {
                                HasWSLink = true;
                                OnPropertyChanged(nameof(HasWSLink));
                            }
                            break;
                        case "GoSelfTrainingMode":
                            // The same lower-area switch as the empty-Guid reservation case: the
                            // log list is shown and the graph is hidden.
                            Dispatcher.Dispatch(() =>
                            {
                                grdLowerContent.IsVisible = true;
                                logListView.IsVisible = true;

                                logGraphView.IsVisible = false;
                                _logGraphViewState = false;
                            });
                            break;
                        case "RestartCPREval":
                            Dispatcher.Dispatch(async () =>
                            {
                                // The inverse of the reservation layout: rows 0 and 1 collapse and
                                // rows 2 and 3 size to content, while the column weights are left
                                // as they are.
                                weightRowSpanDefinition_0.Height = new GridLength(0, GridUnitType.Star);
                                weightRowSpanDefinition_1.Height = new GridLength(0, GridUnitType.Star);
                                weightRowSpanDefinition_2.Height = new GridLength(1, GridUnitType.Auto);
                                weightRowSpanDefinition_3.Height = new GridLength(1, GridUnitType.Auto);

                                CPRMainView.RowSpacing = 0;
                                CPRPropertyView.IsVisible = false;

                                CPRSelfTraningView.IsVisible = false;
                                CPREvalButtonBar.IsVisible = false;

                                // The drawer is reset before panel 0's skeleton is redrawn with
                                // the extra flag set to true.
                                SKGraphDrawer.Reset();
                                SKGraphDrawer.UpdateWithSkeltonJoins(CPREvalltems[0].SkeltonModelSets, true);


                                grdLowerContent.IsVisible = false;
                                grdEvalLogView.IsVisible = false;
                                logListView.IsVisible = false;
                                logGraphView.IsVisible = false;

                                // Reads CurrentPELTAVIACuratorReservationDataEntity.ID only when a
                                // reservation is loaded; otherwise no log is fetched and the list
                                // view is shown.
                                _evalLogDataSourceGroup = CurrentPELTAVIACuratorReservationDataEntity == null ? null : await EvalLogFileSaver.GetEvalLogFileInfoByGuid(CurrentPELTAVIACuratorReservationDataEntity.ID);

                                // As in the reservation path, a null log result, including the
                                // case with no reservation, brings back the log list.
                                logGraphView.Update(_evalLogDataSourceGroup);
                                if (_evalLogDataSourceGroup == null)
                                {
                                    grdLowerContent.IsVisible = true;
                                    logListView.IsVisible = true;
                                }
                            });
                            break;
                    }
                    break;
                case "CRPAckData":
                    // Any CRPAckData sets _hasAck to true; the IsAck value read from the payload
                    // does not change that outcome.
                    var IsAck = (e.Data as CRPAckData).IsAck;
                    _hasAck = true;
                    break;
                case "CRPEvalCompleteData":
                    break;
                case "CPRRealTimeData":
                    break;
            }
        }
        catch(Exception ex)
        {
            // Catches failures from every branch, including failed casts and awaited calls, and
            // logs the message, inner message and stack trace under MicroCode.
            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
        }
	}

}
