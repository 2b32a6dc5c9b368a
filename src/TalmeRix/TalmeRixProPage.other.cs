/*
 * Checks the admin password and validates a typed reservation before a CPR evaluation starts.
 * CheckRegisteration picks a lookup in PELTAVIACuratorServiceManagerV2 from the shape of the
 * input, then branches on the returned entity's ReservationStatus. An accepted "Reserved" entity
 * becomes CurrentPELTAVIACuratorReservationDataEntity and is written into EvalUserltems and the
 * first CPREvalltems panel, and the bound properties are refreshed. It then switches to
 * video-education mode, announces the reservation to the device through MicroPlatformPubSub,
 * starts the reservation timer and starts video playback. Every rejection is reported twice, as a
 * toast and through text-to-speech, and busyindicator stays visible while the check runs.
 */
using System.Windows.Input;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using Syncfusion.Maui.DataForm;

namespace TalmeRix;

public partial class TalmeRixProPage : ContentPage
{


    /// <summary>
    /// Chooses where video education plays after a reservation is accepted: true sends a
    /// StartVideEducation command to the device, false plays the first cached video in mediaElement
    /// on this page.
    /// </summary>
    public bool HasWSLink { get; set; } = false;

    
    public ICommand EnterAdminPopupAcceptCommand { get; set; }

    /// <summary>
    /// Admin password text; EnterAdminPopupAccept reads it and clears it after a successful match.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Opens navigationDrawer only when Password exactly equals the fixed string. String.Equals is
    /// ordinal and case-sensitive, and a null Password never matches. A wrong password does nothing
    /// and shows no message.
    /// </summary>
    private async void EnterAdminPopupAccept()
    {
        if (String.Equals(Password,"<ADMIN_PASSWORD>"))
        {
            navigationDrawer.IsOpen = true;

            // Cleared after success, so opening the drawer again means typing the password again.
            Password = null;
        }
    }

    #region Reservation Check
    /// <summary>
    /// Does nothing on empty input. Input equal to the literal "00000000" is looked up by code with
    /// no curator filter. Any other all-digit input is looked up as a reservation code. Anything
    /// else is looked up as a reservation ID. A found entity is handled by its ReservationStatus,
    /// and a null entity gives the "not found at this booth" message.
    /// </summary>
    private async void CheckRegisteration()
    {
        if (!string.IsNullOrEmpty(editRegCode.Text))
        {
            try
            {
                // Hidden again at the end of the method, and separately before each early return
                // in the Reserved branch.
                busyindicator.IsVisible = true;

                PELTAVIACuratorReservationDataEntity entity = null;

                // The literal code skips the curator filter. When it is found, its window is
                // rewritten to start now and last 30 minutes, marked Reserved and saved, so it
                // reaches the Reserved case below. The 500 ms delay is a pause after the save
                // before the entity is used.
                if (string.Equals(editRegCode.Text, "00000000"))
                {
                    entity =
                        await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByReservationCodeAsync(
                            editRegCode.Text);
                    if (entity != null)
                    {
                        entity.ReservationStartDate = DateTime.SpecifyKind(DateTime.Now,DateTimeKind.Utc);
                        entity.ReservationEndDate = entity.ReservationStartDate.AddMinutes(30); 
                        entity.ReservationStatus = "Reserved";

                        await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(entity);
                        await Task.Delay(500);
                    }
                }
                else
                {
                    // All-digit input counts as a reservation code and is scoped to the current
                    // curator's RowKey. If CurrentPELTAVIACuratorDataEntity is null, null is
                    // passed as the scope.
                    if (IsNumberOnly(editRegCode.Text))
                    {
                        entity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByReservationCodeAsync(editRegCode.Text, CurrentPELTAVIACuratorDataEntity?.RowKey);
                    }
                    else
                    {
                        // Non-numeric input is treated as an ID in e-mail form. Text that already
                        // contains "@" is used unchanged; otherwise a fixed domain suffix is
                        // appended to the typed name.
                        var emailstr = editRegCode.Text + "@company.example";

                        if (editRegCode.Text.Contains("@"))
                        {
                            emailstr = editRegCode.Text;
                        }
                        
                        entity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByReservationIDAsync(emailstr, CurrentPELTAVIACuratorDataEntity?.RowKey);
                    }
                }


                if (entity != null)
                {
                    editRegCode.Unfocus();
                    // Only "Reserved", "Cancel" and "Complete" are handled. Any other status
                    // leaves the current reservation unchanged and gives the user no feedback.
                    switch (entity.ReservationStatus)
                    {
                        case "Reserved":
                            // The literal code bypasses the time-window check entirely.
                            if (entity.ReservationCode == "00000000")
                            {
                                CurrentPELTAVIACuratorReservationDataEntity = entity;
                            }
                            else
                            {
                                var nowtime = DateTime.Now;

                                // The accepted window runs from 5 minutes before
                                // ReservationStartDate through ReservationEndDate. Inside it,
                                // entry is refused when fewer than 24 minutes remain before the
                                // end. Example: start 10:00, end 10:30. At 10:05 there are 25
                                // minutes left, so entry is allowed. At 10:07 there are 23 minutes
                                // left, so the user is rejected as late. At 09:50 the time is
                                // outside the window and the wrong-time message is shown.
                                if (entity.ReservationStartDate.AddMinutes(-5) <= nowtime &&  entity.ReservationEndDate >= nowtime)
                                {
                                   if ((entity.ReservationEndDate - nowtime) < TimeSpan.FromMinutes(24))
                                   {
                                       DravaRen.Helpers.SystemMessageHelper.ToastMessage("예약된 시간이 5분이상 경과해서 교육에 참여할 수없습니다. 다시 예약하시고 예약시간에 늦지 않도록 주의하세요.",
                                           CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                   
                                       await TextToSpeech.Default.SpeakAsync("예약된 시간이 5분이상 경과해서 교육에 참여할 수없습니다. 다시 예약하시고 예약시간에 늦지 않도록 주의하세요.").ConfigureAwait(true);

                                   
                                       busyindicator.IsVisible = false;
                                       return;
                                   }

                                }
                                else
                                {
                                    // Falls back to a generic participant label when the
                                    // reservation has no Name; the same fallback is used below.
                                    var evelusercur = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;
                                    
                                    DravaRen.Helpers.SystemMessageHelper.ToastMessage(evelusercur + "님의 예약된 평가시간대가 아닙니다.",
                                        CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                   
                                   await TextToSpeech.Default.SpeakAsync(evelusercur + "님의 예약된 평가시간대가 아닙니다.").ConfigureAwait(true);

                                   
                                    busyindicator.IsVisible = false;
                                    return;
                                }
                            }
                            // Counter reset to 0 before the new user's evaluation begins.
                            _evalcount= 0;
                            CurrentPELTAVIACuratorReservationDataEntity = entity;

                            // Entries are matched by Guid against the entity's RowKey. A match is
                            // replaced with a new view model at the same index, so checking the
                            // same reservation again does not add a duplicate.
                            var dtosenumcur = EvalUserltems.Where(s => s.Guid == entity.RowKey);
                            if (dtosenumcur.Any())
                            {
                                var targetfind = dtosenumcur.FirstOrDefault();

                                var ind = EvalUserltems.IndexOf(targetfind);

                                var evelusercur = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;

                                EvalUserltems[ind] = new EvalUserViewModel()
                                {
                                    Guid = entity.RowKey,
                                    EvalUserNameValue = evelusercur
                                };

                                // The break means only the first panel receives the user and the
                                // spoken confirmation. If CPREvalltems is empty, no panel is
                                // updated and nothing is spoken.
                                foreach (var panel in CPREvalltems)
                                {
                                    panel.EvalUserName = evelusercur;
                                    panel.EvalUserGuid = entity.RowKey;
                                    panel.EvalUserKey = entity.ReservationCode;
                                    panel.EvalUserID = entity.ID;

                                    panel.Update();

                                    await TextToSpeech.Default.SpeakAsync(panel.EvalUserName + "님을  등록하였습니다. ").ConfigureAwait(true);
                                    break;
                                }
                            }
                            else
                            {
                                var evelusercur = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;
                                
                                // First check of this reservation, so a new entry is appended.
                                EvalUserltems.Add(new EvalUserViewModel()
                                {
                                    Guid = entity.RowKey,
                                    EvalUserNameValue = evelusercur
                                    
                                });

                                foreach (var panel in CPREvalltems)
                                {
                                    panel.EvalUserName = evelusercur;
                                    panel.EvalUserGuid = entity.RowKey;
                                    panel.EvalUserKey = entity.ReservationCode;
                                    panel.EvalUserID = entity.ID;

                                    panel.Update();
                                    await TextToSpeech.Default.SpeakAsync(panel.EvalUserName + "님을 등록하였습니다. ").ConfigureAwait(true);
                                    break;
                                }
                            }

                            // The list was just added to or updated, so Count is at least 1 here
                            // and HasCPREvalUser ends up true. The property is raised by hand
                            // because it is set directly.
                            if (EvalUserltems?.Count > 0)
                            {
                                this.HasCPREvalUser = true;
                            }
                            else
                            {
                                this.HasCPREvalUser = false;
                            }
                            this.OnPropertyChanged("HasCPREvalUser");

                            this.UserName = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;

                            // Combines the local-time start date ("MMMM dddd, yyyy") with the
                            // start and end times ("tt h:mm:ss"), formatted in the current
                            // culture.
                            this.EvalUserInfo = $"{entity.ReservationStartDate.ToLocalTime().Date.ToString("MMMM dddd, yyyy")}" + "에 " + $"{entity.ReservationStartDate.ToLocalTime().ToString("tt h:mm:ss")}" + " - " + $"{entity.ReservationEndDate.ToLocalTime().ToString("tt h:mm:ss")}" + " 시간에 평가가 예약되었습니다.";

                            this.OnPropertyChanged("EvalUserInfo");
                            this.OnPropertyChanged("UserName");

                            // Cleared before entering VideoEducation mode so education starts over
                            // for this user.
                            _videoEducationModeComplete = false;

                            DravaRen.Helpers.SystemMessageHelper.ToastMessage(this.UserName + "님의 확인의 예약이 확인되었습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

                            await SetCheckCPROperationMode(CPROperationState.VideoEducation, true);


                            // The reservation announcement carries the RowKey as Guid, the raw
                            // typed text as RsvCode and IsMasterMessage "True". It is wrapped as a
                            // "UserReservationRequest" ParserResult, serialized to JSON and
                            // published to the device identified by CurrentMicroCode.
                            var dataentity = new DravaRen.Data.DataItem()
                            {
                                Guid = entity.RowKey,
                                Name = "UserReservation",
                                Properties = new DravaRen.Data.Properties(),
                                Items = new List<DravaRen.Data.DataItem>()
                            };

                            dataentity.Properties.Set("RsvCode", editRegCode.Text);
                            dataentity.Properties.Set("IsMasterMessage", "True");

                            var jsrcdata = new DeviceService.ParserResult
                            {
                                Result = "UserReservationRequest",
                                Data = dataentity
                            };

                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(
                                DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode,
                                DravaRen.Data.JSONDataController.GetJSONStringFromData(jsrcdata));

                            // The timer is given the entity's window, which for the literal code
                            // is the 30-minute window written above.
                            InitReservationTimer(entity.ReservationStartDate, entity.ReservationEndDate);

                            await Task.Delay(100);

                            this.SendCurrentCPRData();

                            // Playback setup is queued on the UI dispatcher after the timer
                            // starts. The index is reset to 0 so playback always begins with the
                            // first video.
                            Dispatcher.Dispatch(async () =>
                            {
                                _videoplayIndex = 0;
                                SetVideoIndex();

                                if (this.HasWSLink)
                                {
                                    var command = new CPRDeviceCommand()
                                    {
                                        Command = "StartVideEducation"
                                    };

                                    var rcdata = new DeviceService.ParserResult
                                    {
                                        Result = "CPRDeviceCommand",
                                        Data = command
                                    };

                                    // Over BLE when connected. Pub/sub is used instead when BLE is
                                    // disconnected or SendData returns false.
                                    if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                                    {
                                        if (!await DeviceService.ServiceBLEManager.Instance.SendData(DravaRen.Data.JSONDataController.GetJSONStringFromData(rcdata)))
                                        {
                                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(rcdata));
                                        }
                                    }
                                    else
                                    {
                                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(rcdata));
                                    }

                                    DravaRen.Helpers.SystemMessageHelper.ToastMessage("메인화면에서 비디오가 플레이됩니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                    videoMessageGrid.IsVisible = true;
                                }
                                else
                                {


                                    // Uses _videolist[0], since the index was just reset. Playback
                                    // starts only if that file exists in the cache directory; if
                                    // it is missing nothing plays, but the message grid is still
                                    // hidden.
                                    var videoname = _videolist[_videoplayIndex];

                                    if (File.Exists(Path.Combine(FileSystem.CacheDirectory, videoname)))
                                    {
                                        mediaElement.Source =
                                            CommunityToolkit.Maui.Views.MediaSource.FromFile(Path.Combine(
                                                 FileSystem.CacheDirectory , videoname));
                                        mediaElement.ShouldAutoPlay = true;
                                        mediaElement.Play();
                                    }

                                    videoMessageGrid.IsVisible = false;
                                }

                               
                            });

                            break;
                        case "Cancel":
                            // A cancelled or completed reservation clears the current reservation
                            // so a later evaluation cannot reuse it.
                            CurrentPELTAVIACuratorReservationDataEntity = null;
                            DravaRen.Helpers.SystemMessageHelper.ToastMessage("평가가 취소된 예약입니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                await TextToSpeech.Default.SpeakAsync("평가가 취소된 예약입니다.").ConfigureAwait(true);
                       
                            break;
                        case "Complete":
                            CurrentPELTAVIACuratorReservationDataEntity = null;
                            DravaRen.Helpers.SystemMessageHelper.ToastMessage("평가가 완료된 예약입니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                await TextToSpeech.Default.SpeakAsync("평가가 완료된 예약입니다.").ConfigureAwait(true);
                       
                            break;
                    }
                }
                else
                {
                    // Lookup returned null. The two spoken messages play one after the other
                    // because each is awaited.
                    CurrentPELTAVIACuratorReservationDataEntity = null;
                    DravaRen.Helpers.SystemMessageHelper.ToastMessage("현재 위치의 부스에서 예약코드를 확인할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                        await TextToSpeech.Default.SpeakAsync("현재 위치의 부스에서 예약코드를 확인할수 없습니다.").ConfigureAwait(true);
                        await TextToSpeech.Default.SpeakAsync("부스위치와 예약코드를 확인하세요").ConfigureAwait(true);
                }
            }
            catch(Exception e )
            {
                Helpers.LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName,
                    e.Message + e.InnerException?.Message + " " + e.StackTrace);
            }
           
            // Reached both after normal completion and after a caught exception, so the indicator
            // never stays on.
            busyindicator.IsVisible = false;
        }
    }
    #endregion
}
