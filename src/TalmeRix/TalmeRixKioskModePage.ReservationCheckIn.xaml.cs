/*
 * Handles the kiosk's reservation check-in and the end of a reservation-based CPR evaluation.
 * CheckRegisteration looks up the code typed into editUserName for the current curator booth and
 * checks the time window. It then stores the reservation in
 * CurrentPELTAVIACuratorReservationDataEntity, binds the user to the evaluation views, and starts
 * video education, the reservation timer and a pub/sub broadcast. CancelEvalPopupAccept and
 * CompleteEvalPopupAccept later read that stored reservation and notify the participant: by email
 * when it has an ID, otherwise by SMS to its number. Both then close the session through
 * CompleteReservationEval. RestartEvalPopupAccept resets the evaluation views and resends device
 * mode commands, and ResizeAsTumbnail writes a shrunken copy of an image file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using VelleRio.CloudService.Azure;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;

namespace TalmeRix;

public partial class TalmeRixKioskModePage : ContentPage
{
    public System.Windows.Input.ICommand NavigateCommand { get; set; }
    public ICommand MDXContentItemCommand { get; set; }
    /// <summary>
    /// Booth record whose RowKey scopes the reservation lookup and whose CuratorName goes into the
    /// notification texts.
    /// </summary>
    public PELTAVIACuratorDataEntity CurrentPELTAVIACuratorDataEntity { get; set; }

    /// <summary>
    /// Cancels the running reservation evaluation. The popup is closed first so it is gone even if
    /// a later step throws; every failure lands in the catch and is shown as an alert, because an
    /// async void method cannot report errors to a caller.
    /// </summary>
    async void CancelEvalPopupAccept()
    {
        cancelReservationpopup.IsOpen = false;
        try
        {
            // With a BLE link the cancel command goes both to the BLE device and over pub/sub;
            // without one only the pub/sub copy is sent to the current micro code.
            if (DeviceService.ServiceBLEManager.Instance.IsConnected)
            {
                var data = new CPRDeviceCommand { Command = "CancelReservation" };
                var rcdata = new DeviceService.ParserResult() { Result = "CPRDeviceCommand", Data = data };
                await DeviceService.ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(rcdata));

                CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));

            }
            else
            {
                var data = new CPRDeviceCommand { Command = "CancelReservation" };
                var rcdata = new DeviceService.ParserResult() { Result = "CPRDeviceCommand", Data = data };
                CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));
            }

           // Falls back to a generic participant label when the reservation has no name or no
           // reservation is set.
           var usrname = string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Name) ? "평가참여자" : CurrentPELTAVIACuratorReservationDataEntity?.Name;
            var msg = usrname + "님은  " + DateTime.Now.ToString() + "시간에 예약된 심폐소생술평가를 취소하였습니다. 다시예약 하기: http://www.cpr-booking.example";


            string msgtts = $"{usrname}님은  현재 진행중인 심폐소생술평가를 취소하였습니다.";
            // Unlike the line above, this dereferences the curator and reservation entities
            // directly, so both must be set before cancelling or the catch block reports the
            // exception.
            var smsmsg = $"{usrname}님의{CurrentPELTAVIACuratorDataEntity.CuratorName}부스위치에  {CurrentPELTAVIACuratorReservationDataEntity.ReservationStartDate.ToString()}날짜로 예약한 심폐소생술평가가 취소되었습니다.";


            // A non-empty ID selects an email notification; otherwise the SMS goes to the
            // reservation's phone number.
            if (string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.ID) == false)
            {
                    await AXIAPIController.EmailToCPRUser("DoNotReply@mail.example", CurrentPELTAVIACuratorReservationDataEntity?.ID, "심폐소생술(CPR)평가예약취소", msg);
            }
            else {
                await SMSToolKit.SendSMS("TX_1798", "심폐소생술(CPR)평가예약취소", smsmsg, CurrentPELTAVIACuratorReservationDataEntity?.Number, CurrentPELTAVIACuratorReservationDataEntity?.Name);
            }

            // Passes true for the cancel path; the normal completion path in
            // CompleteEvalPopupAccept passes false.
            await CompleteReservationEval(true);
            SystemMessageHelper.ToastMessage(msgtts, ToastDuration.Long, 18);
            // ConfigureAwait(false) may resume off the UI thread, which is harmless here only
            // because nothing follows it.
            await TextToSpeech.Default.SpeakAsync(msgtts).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The alert is dispatched because the failing step may have run after an await that
            // left the UI thread.
            Dispatcher.Dispatch(async () =>
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Alert", this.GetType().Name + "= " + ex.Message + ex.InnerException?.Message + " " + ex.StackTrace, "OK");
            });
        }
    }

    /// <summary>
    /// Finishes a reservation evaluation with the best recorded score. The busy indicator is raised
    /// first and cleared at the end on both the normal and the caught-error path.
    /// </summary>
    async void CompleteEvalPopupAccept()
    {
        busyindicator.IsVisible = true;
        cancelReservationpopup.IsOpen = false;
        try
        {
            // Outside reservation mode nothing happens beyond closing the popup and toggling the
            // busy indicator.
            if (IsReservationEvalMode)
            {
                if (CanCompleteEvalMode)
                {
                    // Takes the record with the highest TotalCPRLevel among all attempts; this
                    // record supplies the score and the share link below.
                    var foundmax = _cprEvalRecordList.MaxBy(t => t.TotalCPRLevel);
                        try
                        {
                            string usrname = string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Name) ? "평가참여자" : CurrentPELTAVIACuratorReservationDataEntity?.Name;
                            // The score is rounded up, e.g. a TotalCPRLevel of 87.2 is reported as
                            // 88.
                            var msg = $"{usrname}님은 {CurrentPELTAVIACuratorDataEntity.CuratorName}부스에서 {CurrentPELTAVIACuratorReservationDataEntity.ReservationStartDate.ToString()}에  심폐소생술훈련및 평가에 참여하여 최종 {(Math.Ceiling(foundmax.TotalCPRLevel))}점을 획득하였습니다.";

                            if (string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.ID) == false)
                            {

                            await AXIAPIController.EmailToCPRUser("DoNotReply@mail.example", CurrentPELTAVIACuratorReservationDataEntity?.ID, "심폐소생술(CPR)평가알림", msg);

                            }
                            else
                            {
                                // The SMS carries a link built from the best record's data Guid
                                // and entity RowKey so the recipient can open that specific
                                // result.
                                await SMSToolKit.SendSMS("TX_1800", "심폐소생술(CPR)평가알림", msg, CurrentPELTAVIACuratorReservationDataEntity?.Number, usrname, $"https://www.safety-portal.example/ishareadv?guid={foundmax.Data.Guid}&rowkey={foundmax.Entity.RowKey}");
                            }

                        }
                        catch (Exception) { }

                    SystemMessageHelper.ToastMessage("평가를 완료하였습니다.", ToastDuration.Long, 18);
                    await TextToSpeech.Default.SpeakAsync($"최고점수 {(Math.Ceiling(foundmax.TotalCPRLevel))}점으로  평가를 완료합니다.");
                    await CompleteReservationEval(false);
                    // Runs after the reservation is closed, putting the kiosk back into StandBy
                    // for the next participant.
                    await SetCheckCPROperationMode(CPROperationState.StandBy, true);
                }
                else
                {
                    // When completion is not yet allowed, the popup is reopened so the operator
                    // can choose again.
                    cancelReservationpopup.IsOpen = true;
                }
            }
        }
        catch (Exception ex)
        {
            Dispatcher.Dispatch(async () =>
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Alert", this.GetType().Name + "= " + ex.Message + ex.InnerException?.Message + " " + ex.StackTrace, "OK");
            });
        }
        busyindicator.IsVisible = false;
    }
    /// <summary>
    /// Restarts the evaluation on the UI thread. Views are reset first, then the connected devices
    /// are told which mode to run in.
    /// </summary>
    async void RestartEvalPopupAccept()
    {
        Dispatcher.Dispatch(async () =>
        {
            busyindicator.IsVisible = true;

            foreach (var item in CPREvalltems)
            {
                item.InitView();
            }

            if (BluetoothDeviceServiceManager.Instance.IsConnected)
            {
                // A dummy request is sent and given 500 ms before the per-device mode commands
                // follow.
                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                await Task.Delay(500);
                foreach (var item in CPREvalltems)
                {
                    // P400 devices are put into Realtime mode and L330 devices into Eval mode; any
                    // other version gets no command.
                    switch (item.Version)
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
                // The flag is raised before the status inquiry goes out, so it is already set when
                // a reply can arrive.
                _statuscommandrequest = true;
                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
            }
            // The busy indicator stays up for at least one second, even when no device is
            // connected.
            await Task.Delay(1000);
            busyindicator.IsVisible = false;
        });
    }

    /// <summary>
    /// Validates a typed reservation code and, if it is usable now, registers the participant and
    /// starts video education. An empty entry does nothing.
    /// </summary>
    async void CheckRegisteration()
    {
        if (string.IsNullOrEmpty(editUserName.Text) == false)
        {
            // The lookup is limited to the current booth's RowKey, so a valid code booked for
            // another booth comes back as not found.
            var curatorReservationDataEntity = await CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByReservationCodeAsync(editUserName.Text, CurrentPELTAVIACuratorDataEntity?.RowKey);
            if (curatorReservationDataEntity != null)
            {
                editUserName.Unfocus();
                switch (curatorReservationDataEntity.ReservationStatus)
                {
                    case "Reserved":
                        var now = DateTime.Now;
                        var startTime = curatorReservationDataEntity.ReservationStartDate;
                        var endTime = curatorReservationDataEntity.ReservationEndDate;

                        // Check-in opens five minutes before the start and stays open through the
                        // end time inclusive; for a 10:00–10:30 booking, 9:55 is accepted and 9:54
                        // is rejected.
                        if (startTime.AddMinutes(-5) <= now && curatorReservationDataEntity.ReservationEndDate >= now)
                        {
                            // Rejects a check-in with under six minutes left: at 10:25 only 5
                            // minutes remain and it is refused, while at exactly 10:24 it is
                            // allowed because 6 is not less than 6.
                            if (curatorReservationDataEntity.ReservationEndDate - now < TimeSpan.FromMinutes(6))
                            {
                                var usrname = string.IsNullOrEmpty(curatorReservationDataEntity.Name) ? "평가참여자" : curatorReservationDataEntity.Name;
                                SystemMessageHelper.ToastMessage(usrname + "님의 예약된 평가시간이 부족해서 평가를 완료할수 업습니다.", ToastDuration.Long, 18);
                                await TextToSpeech.Default.SpeakAsync(usrname + "님의 예약된 평가시간이 부족해서 평가를 완료할수 업습니다.").ConfigureAwait(false);
                                return;
                            }
                            // The reservation is stored only after both time checks pass; the
                            // cancel and complete handlers read it later.
                            CurrentPELTAVIACuratorReservationDataEntity = curatorReservationDataEntity;

                            // A user already listed under this reservation's RowKey is replaced in
                            // place by a fresh view model instead of being added twice.
                            var foundUser = EvalUserltems.Where(s => s.Guid == curatorReservationDataEntity.RowKey);
                            if (foundUser.Any() == true)
                            {
                                var usr = foundUser.FirstOrDefault();
                                var idx = EvalUserltems.IndexOf(usr);
                                EvalUserltems[idx] = new EvalUserViewModel()
                                {
                                    Guid = curatorReservationDataEntity.RowKey,
                                    EvalUserNameValue = curatorReservationDataEntity.Name
                                };

                                var usrname = string.IsNullOrEmpty(curatorReservationDataEntity.Name) ? "평가참여자" : curatorReservationDataEntity.Name;
                                // The break means only the first evaluation item receives the user
                                // and the spoken confirmation; with no items nothing is bound or
                                // spoken.
                                foreach (var item in CPREvalltems)
                                {
                                    item.EvalUserName = usrname;
                                    item.EvalUserGuid = curatorReservationDataEntity.RowKey;
                                    item.EvalUserKey = curatorReservationDataEntity.ReservationCode;
                                    item.EvalUserID = curatorReservationDataEntity.ID;
                                    item.Update();
                                    await TextToSpeech.Default.SpeakAsync(item.EvalUserName + "님을  등록하였습니다. ");
                                    break;
                                }
                            }
                            else
                            {
                                EvalUserltems.Add(new EvalUserViewModel() { Guid = curatorReservationDataEntity.RowKey, EvalUserNameValue = curatorReservationDataEntity.Name });

                                var usrname = string.IsNullOrEmpty(curatorReservationDataEntity.Name) ? "평가참여자" : curatorReservationDataEntity.Name;
                                foreach (var item in CPREvalltems)
                                {
                                       item.EvalUserName = usrname;
                                    item.EvalUserGuid = curatorReservationDataEntity.RowKey;
                                    item.EvalUserKey = curatorReservationDataEntity.ReservationCode;
                                    item.EvalUserID = curatorReservationDataEntity.ID;
                                    item.Update();
                                    await TextToSpeech.Default.SpeakAsync(item.EvalUserName + "님을 등록하였습니다. ");
                                    break;
                                }
                            }
                            if (EvalUserltems?.Count > 0)
                            {
                                HasCPREvalUser = true;
                            }
                            else
                                HasCPREvalUser = false;
                            this.OnPropertyChanged(nameof(HasCPREvalUser));

                            UserName = string.IsNullOrEmpty(curatorReservationDataEntity.Name) ? "평가참여자" : curatorReservationDataEntity.Name;
                            // Times are converted to local time; the "tt" specifier prints the
                            // culture's AM/PM designator.
                            EvalUserInfo = $"{curatorReservationDataEntity.ReservationStartDate.ToLocalTime().Date.ToString("MMMM d, dddd, yyyy")}에 {curatorReservationDataEntity.ReservationStartDate.ToLocalTime().ToString("tt h:mm:ss")} - {curatorReservationDataEntity.ReservationEndDate.ToLocalTime().ToString("tt h:mm:ss")} 시간에 평가가 예약되었습니다.";
                            this.OnPropertyChanged(nameof(EvalUserInfo));
                            this.OnPropertyChanged(nameof(UserName));
                            // Cleared before entering VideoEducation so the new participant starts
                            // the education step from scratch.
                            _videoEducationModeComplete = false;
                            SystemMessageHelper.ToastMessage(UserName + "님의 확인의 예약이 확인되었습니다.", ToastDuration.Long, 18);
                            await SetCheckCPROperationMode(CPROperationState.VideoEducation, true);


                            // Builds the reservation notice published to the current micro code,
                            // carrying the typed code and a master-message marker.
                            var data = new DataItem { Guid = curatorReservationDataEntity.RowKey, Name = "UserReservation", Properties = new Properties(), Items = new List<DataItem>() };
                            data.Properties.Set("RsvCode", editUserName.Text);
                            data.Properties.Set("IsMasterMessage", "True");

                            var rcdata = new DeviceService.ParserResult() { Result = "UserReservationRequest", Data = data };

                            CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));


                            // Starts the timer from the reservation's own start and end times.
                            InitReservationTimer(curatorReservationDataEntity.ReservationStartDate, curatorReservationDataEntity.ReservationEndDate);

                            Dispatcher.Dispatch(async () =>
                            {

                                // Video playback always restarts from the first entry of the list.
                                _videoplayIndex = 0;
                                SetVideoIndex();

                                // With a BLE link the device is told to play the education video;
                                // otherwise it plays locally from the cache directory.
                                if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                                {
                                    var data = new CPRDeviceCommand { Command = "StartVideEducation" };
                                    var rcdata = new DeviceService.ParserResult() { Result = "CPRDeviceCommand", Data = data };
                                    await DeviceService.ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(rcdata));
                                    SystemMessageHelper.ToastMessage("메인화면에서 비디오가 플레이됩니다.", ToastDuration.Long, 18);

                                }
                                else
                                {
                                    var file = _videolist[_videoplayIndex];
                                    // If the cached file is missing, nothing plays and no message
                                    // is shown.
                                    if (File.Exists(System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, file)) == true)
                                    {
                                        mediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, file));
                                        mediaElement.ShouldAutoPlay = true;
                                        mediaElement.Play();
                                    }
                                }



                            });

                        }
                        else
                        {
                            var usrname = string.IsNullOrEmpty(curatorReservationDataEntity.Name) ? "평가참여자" : curatorReservationDataEntity.Name;
                            SystemMessageHelper.ToastMessage(usrname + "님의 예약된 평가시간대가 아닙니다.", ToastDuration.Long, 18);
                            await TextToSpeech.Default.SpeakAsync(usrname + "님의 예약된 평가시간대가 아닙니다.").ConfigureAwait(false);
                        }
                        break;
                    // Cancelled and completed reservations are only announced; the kiosk state
                    // does not change.
                    case "Cancel":
                        SystemMessageHelper.ToastMessage("평가가 취소된 예약입니다.", ToastDuration.Long, 18);
                        await TextToSpeech.Default.SpeakAsync("평가가 취소된 예약입니다.").ConfigureAwait(false);
                        break;
                    case "Complete":
                        SystemMessageHelper.ToastMessage("평가가 완료된 예약입니다.", ToastDuration.Long, 18);
                        await TextToSpeech.Default.SpeakAsync("평가가 완료된 예약입니다.").ConfigureAwait(false);
                        break;
                    // Any other status is ignored silently.
                    default:
                        break;
                }
            }
            else
            {
                // Reached when no reservation with this code exists for the current booth.
                SystemMessageHelper.ToastMessage("현재 위치의 부스에서 예약코드를 확인할수 없습니다.", ToastDuration.Long, 18);
                await TextToSpeech.Default.SpeakAsync("현재 위치의 부스에서 예약코드를 확인할수 없습니다.").ConfigureAwait(false);
                await TextToSpeech.Default.SpeakAsync("부스위치와 예약코드를 확인하세요").ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Writes a copy prefixed with "t_" next to the source, e.g. /cache/a.png becomes
    /// /cache/t_a.png, overwriting any earlier copy. The image is fitted into a longsise square, so
    /// 1200x800 with longsise 300 gives 300x200. Returns null when the stream cannot be decoded.
    /// </summary>
    public async Task<string> ResizeAsTumbnail(string file, float longsise)
    {
        string newfile = Path.Combine(Path.GetDirectoryName(file), "t_" + Path.GetFileName(file));
        using Stream stream = System.IO.File.OpenRead(file);
        var mfimage = PlatformImage.FromStream(stream);
        if (mfimage != null)
        {
            Trace.WriteLine($"ResizeAsTumbnail {newfile} = {mfimage.Width} {mfimage.Height}");
            var image = mfimage.Resize(longsise, longsise, ResizeMode.Fit, true);
            using var outStream = System.IO.File.Create(newfile);
            await image.SaveAsync(outStream);
            return newfile;
        }
        return null;
    }
    public AnswerPanel CurrentAnswerPanel { get; set; }
}
