using CommunityToolkit.Maui.Core;
using System;

using System.Threading.Tasks;
using System.Windows.Input;
using Camera.MAUI;
using Azure.Storage.Blobs;
using DravaRen.Helpers;
using Microsoft.Maui.Storage;
using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Collections.Generic;
using Azure;
using System.Diagnostics;
using Syncfusion.Maui.Popup;
using Syncfusion.Maui.Buttons;
using DeviceService;

using DravaRen.Data;

using System.Drawing;
using System.Linq;
#if WINDOWS
using TalmeRix.Platforms.Windows.UI.AXIUIComponents;
#endif
namespace TalmeRix;
public partial class TalmeRixKioskPublicModePage : ContentPage
{
    public string MicroCodeLink { get; set; }
    public string EvalCompleteMsg { get; set; }
    public ICommand CancelPopupAcceptCommand { get; set; }
    public ICommand CompletePopupAcceptCommand { get; set; }
    public ICommand RestartEvalPopupAcceptCommand { get; set; }
    public Command<string> NavigateCommand { get; set; }
    public ICommand MDXContentItemCommand { get; set; }
    public PELTAVIACuratorDataEntity CurrentPELTAVIACuratorDataEntity { get; set; }
    async void CancelEvalPopupAccept()
    {
        this.cancelReservationpopup.IsOpen = false;

        try
        {
            if (DeviceService.ServiceBLEManager.Instance.IsConnected)
            {
                CPRDeviceCommand command = new CPRDeviceCommand() { Command = "CancelReservation" };
                ParserResult rcdata = new ParserResult() { Result = "CPRDeviceCommand", Data = command };
                await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(rcdata));
                MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));

            }
            else
            {
                CPRDeviceCommand command = new CPRDeviceCommand() { Command = "CancelReservation" };
                ParserResult rcdata = new ParserResult() { Result = "CPRDeviceCommand", Data = command };
                MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(rcdata));
            }



            string strName = string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Name) ? "평가참여자" : CurrentPELTAVIACuratorReservationDataEntity?.Name;

            string strContent = $"{strName}님은  " + DateTime.Now.ToString() + $"시간에 예약된 심폐소생술평가를 취소하였습니다. 다시예약 하기: http://www.cpr-booking.example";
            string strMsgTTS = $"{strName}님은  현재 진행중인 심폐소생술평가를 취소하였습니다.";
            string strTtsContent = $"{strName}님의{CurrentPELTAVIACuratorDataEntity.CuratorName}부스위치에  {CurrentPELTAVIACuratorReservationDataEntity.ReservationStartDate.ToString()}날짜로 예약한 심폐소생술평가가 취소되었습니다.";
            if (!string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.ID))
                await AXIAPIController.EmailToCPRUser("DoNotReply@cpr-notify.example", CurrentPELTAVIACuratorReservationDataEntity?.ID, "심폐소생술(CPR)평가예약취소", strContent);
            else
                await SMSToolKit.SendSMS("TX_1798", "심폐소생술(CPR)평가예약취소", strTtsContent, CurrentPELTAVIACuratorReservationDataEntity?.Number, CurrentPELTAVIACuratorReservationDataEntity?.Name, link: null);

            await CompleteReservationEval(true);
            SystemMessageHelper.ToastMessage(strMsgTTS, ToastDuration.Long);
            await TextToSpeech.Default.SpeakAsync(strMsgTTS, null);
        }
        catch (System.Exception ex)
        {
            this.Dispatcher.Dispatch(async () =>
            {
                await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
            });
        }
    }

    async void CompleteEvalPopupAccept()
    {
        busyindicator.IsVisible = true;
        this.cancelReservationpopup.IsOpen = false;

        try
        {
            if (IsReservationEvalMode)
            {
                if (CanCompleteEvalMode)
                {
                   
                    var foundmax = this._cprEvalRecordList.MaxBy(t => t.TotalCPRLevel);
                    try
                    {
                        string strName = string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.Name) ? "평가참여자" : CurrentPELTAVIACuratorReservationDataEntity?.Name;

                        string strContent = $"{strName}님은 {CurrentPELTAVIACuratorDataEntity.CuratorName}부스에서 {CurrentPELTAVIACuratorReservationDataEntity.ReservationStartDate.ToString()}에  심폐소생술훈련및 평가에 참여하여 최종 {Math.Ceiling(foundmax.TotalCPRLevel)}점을 획득하였습니다.";
                        if (!string.IsNullOrEmpty(CurrentPELTAVIACuratorReservationDataEntity?.ID))
                            await AXIAPIController.EmailToCPRUser("DoNotReply@cpr-notify.example", CurrentPELTAVIACuratorReservationDataEntity?.ID, "심폐소생술(CPR)평가알림", strContent);
                        else
                            await SMSToolKit.SendSMS("TX_1800", "심폐소생술(CPR)평가알림", strContent, CurrentPELTAVIACuratorReservationDataEntity?.Number, strName, link: $"https://www.cpr-share.example/ishareadv?guid={foundmax.Data.Guid}&rowkey={foundmax.Entity.RowKey}");
                    }
                    catch (Exception ex)
                    {

                    }


                    SystemMessageHelper.ToastMessage("평가를 완료하였습니다.", ToastDuration.Long);
                    await TextToSpeech.Default.SpeakAsync($"최고점수 {Math.Ceiling(foundmax.TotalCPRLevel)}점으로  평가를 완료합니다.", null);
                    await CompleteReservationEval(false);
                    await SetCheckCPROperationMode(CPROperationState.StandBy);

                }
                else
                {
                    this.cancelReservationpopup.IsOpen = true;
                }
            }
        }
        catch (System.Exception ex)
        {
            this.Dispatcher.Dispatch(async () =>
            {
                await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
            });
        }
        busyindicator.IsVisible = false;
    }
    async void RestartEvalPopupAccept()
    {
        this.Dispatcher.Dispatch(async () =>
        {
          try
          {
            busyindicator.IsVisible = true;
            foreach (var item in CPREvalltems)
            {
                item.InitView();
            }
            if (BluetoothDeviceServiceManager.Instance.IsConnected)
            {
                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                await Task.Delay(500);
                foreach (var item in CPREvalltems)
                {
                    switch (item.Version)
                    {
                        case "P400":
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", $"{item.Device.Id}");
                            break;
                        case "L330":
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", $"{item.Device.Id}");
                            break;
                    }
                }
                await Task.Delay(500);
                _statuscommandrequest = true;
                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
            }
            await Task.Delay(1000);
            busyindicator.IsVisible = false;
          }
          catch (System.Exception ex)
          {
            busyindicator.IsVisible = false;
            await Application.Current.MainPage.DisplayAlert("Alert", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "OK");
          }
        });
    }

    private async void CheckRegisteration()
    {
        if (!string.IsNullOrEmpty(editUserName.Text))
        {
            var entity = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByReservationCodeAsync(editUserName.Text, CurrentPELTAVIACuratorDataEntity?.RowKey);
            if (entity != null)
            {
                editUserName.Unfocus();
                switch (entity.ReservationStatus)
                {

                    case "Reserved":
                        var now = DateTime.Now;
                        if (entity.ReservationStartDate.AddMinutes(-5) <= now && entity.ReservationEndDate >= now)
                        {
                            if ((entity.ReservationEndDate - now) < TimeSpan.FromMinutes(6))
                            {
                                string strName = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;

                                SystemMessageHelper.ToastMessage($"{strName}님의 예약된 평가시간이 부족해서 평가를 완료할수 업습니다.", ToastDuration.Long);
                                await TextToSpeech.Default.SpeakAsync($"{strName}님의 예약된 평가시간이 부족해서 평가를 완료할수 업습니다.");
                            }
                            else
                            {
                                CurrentPELTAVIACuratorReservationDataEntity = entity;
                                var evaluserinfos = EvalUserltems.Where(s => s.Guid == entity.RowKey);
                                if (evaluserinfos.Any())
                                {
                                    var evaluserinfo = evaluserinfos.FirstOrDefault();
                                    var foundevaluserinfoindex = EvalUserltems.IndexOf(evaluserinfo);


                                    EvalUserltems[foundevaluserinfoindex] = new EvalUserViewModel() { Guid = entity.RowKey, EvalUserNameValue = entity.Name };
                                    string strName = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;
                                    foreach (var item in CPREvalltems)
                                    {
                                        item.EvalUserName = strName;
                                        item.EvalUserGuid = entity.RowKey;
                                        item.EvalUserKey = entity.ReservationCode;
                                        item.EvalUserID = entity.ID;
                                        item.Update();
                                        await TextToSpeech.Default.SpeakAsync($"{item.EvalUserName}님을  등록하였습니다. ");
                                        break;
                                    }

                                }
                                else
                                {
                                    EvalUserltems.Add(new EvalUserViewModel() { Guid = entity.RowKey, EvalUserNameValue = entity.Name });
                                    string strName = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;
                                    foreach (var item in CPREvalltems)
                                    {
                                        item.EvalUserName = strName;
                                        item.EvalUserGuid = entity.RowKey;
                                        item.EvalUserKey = entity.ReservationCode;
                                        item.EvalUserID = entity.ID;
                                        item.Update();
                                        await TextToSpeech.Default.SpeakAsync($"{item.EvalUserName}님을 등록하였습니다. ");
                                        break;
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

                                this.OnPropertyChanged("HasCPREvalUser");


                                UserName = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;

                                EvalUserInfo = $"{entity.ReservationStartDate.ToLocalTime().Date.ToString("MMMM d, dddd, yyyy")}에 {entity.ReservationStartDate.ToLocalTime().ToString("tt h:mm:ss")} - {entity.ReservationEndDate.ToLocalTime().ToString("tt h:mm:ss")} 시간에 평가가 예약되었습니다.";

                                this.OnPropertyChanged("EvalUserInfo");
                                this.OnPropertyChanged("UserName");

                                _videoEducationModeComplete = false;
                                SystemMessageHelper.ToastMessage($"{UserName}님의 확인의 예약이 확인되었습니다.", ToastDuration.Long);


                                await SetCheckCPROperationMode(CPROperationState.VideoEducation);



                                DravaRen.Data.DataItem reservationmessage = new DravaRen.Data.DataItem() { Guid = entity.RowKey, Name = "UserReservation", Properties = new DravaRen.Data.Properties(), Items = new List<DravaRen.Data.DataItem>() };
                                reservationmessage.Properties.Set<string>("RsvCode", $"{editUserName.Text}");
                                reservationmessage.Properties.Set<string>("IsMasterMessage", $"True");

                                ParserResult data = new ParserResult() { Result = "UserReservationRequest", Data = reservationmessage };
                                MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(data));


                                InitReservationTimer(entity.ReservationStartDate, entity.ReservationEndDate);

                                this.Dispatcher.Dispatch(async () =>
                                {
                                    _videoplayIndex = 0;
                                    SetVideoIndex();

                                    if (ServiceBLEManager.Instance.IsConnected)
                                    {
                                        CPRDeviceCommand command = new CPRDeviceCommand() { Command = "StartVideEducation" };
                                        ParserResult rcdata = new ParserResult() { Result = "CPRDeviceCommand", Data = command };
                                        await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(rcdata));
                                        SystemMessageHelper.ToastMessage($"메인화면에서 비디오가 플레이됩니다.", CommunityToolkit.Maui.Core.ToastDuration.Long);
                                    }
                                    else
                                    {
                                        string filename = _videolist[_videoplayIndex];
                                        if (System.IO.File.Exists(System.IO.Path.Combine(FileSystem.CacheDirectory, filename)))
                                        {
                                            mediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(System.IO.Path.Combine(FileSystem.CacheDirectory, filename));
                                            mediaElement.ShouldAutoPlay = true;
                                            mediaElement.Play();
                                        }
                                    }
                                });

                            }

                        }
                        else
                        {
                            string strName = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;

                            SystemMessageHelper.ToastMessage($"{strName}님의 예약된 평가시간대가 아닙니다.", ToastDuration.Long);
                            await TextToSpeech.Default.SpeakAsync($"{strName}님의 예약된 평가시간대가 아닙니다.");
                        }

                        break;
                    case "Cancel":
                        SystemMessageHelper.ToastMessage($"평가가 취소된 예약입니다.", ToastDuration.Long);
                        await TextToSpeech.Default.SpeakAsync($"평가가 취소된 예약입니다.");

                        break;
                    case "Complete":

                        SystemMessageHelper.ToastMessage($"평가가 완료된 예약입니다.", ToastDuration.Long);
                        await TextToSpeech.Default.SpeakAsync($"평가가 완료된 예약입니다.");

                        break;

                }



            }
            else
            {
                SystemMessageHelper.ToastMessage($"현재 위치의 부스에서 예약코드를 확인할수 없습니다.", ToastDuration.Long);
                await TextToSpeech.Default.SpeakAsync($"현재 위치의 부스에서 예약코드를 확인할수 없습니다.");
                await TextToSpeech.Default.SpeakAsync($"부스위치와 예약코드를 확인하세요");
            }
        }
    }
    /// <summary>
    /// Starts the education video of a confirmed check-in (OnPELTAVIASubscribeMessage), as
    /// CheckRegisteration does: on the main screen when the service link is up, otherwise here
    /// from the cache.
    /// </summary>
    async void InformationSync()
    {
        _videoplayIndex = 0;
        SetVideoIndex();

        if (ServiceBLEManager.Instance.IsConnected)
        {
            CPRDeviceCommand command = new CPRDeviceCommand() { Command = "StartVideEducation" };
            ParserResult rcdata = new ParserResult() { Result = "CPRDeviceCommand", Data = command };
            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(rcdata));
            SystemMessageHelper.ToastMessage($"메인화면에서 비디오가 플레이됩니다.", CommunityToolkit.Maui.Core.ToastDuration.Long);
        }
        else
        {
            string filename = _videolist[_videoplayIndex];
            if (System.IO.File.Exists(System.IO.Path.Combine(FileSystem.CacheDirectory, filename)))
            {
                mediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(System.IO.Path.Combine(FileSystem.CacheDirectory, filename));
                mediaElement.ShouldAutoPlay = true;
                mediaElement.Play();
            }
        }
    }

#if ANDROID
public async Task<string> ResizeAsTumbnail(string file,float longsise)
    {
        string newfile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file), $"t_" + System.IO.Path.GetFileName(file));

        using (Stream stream = File.OpenRead(file))
        {
            var displayImage = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(stream);

            var image = displayImage;
            if (image != null)
            {
                Trace.WriteLine($"ResizeAsTumbnail {newfile} = {image.Width} {image.Height}");

              

                    var image2 = image.Resize(longsise, longsise);
                    using (Stream outStream = File.OpenWrite(newfile))
                    {
                        await  image2.SaveAsync(outStream);
                    }
                    return newfile;
              
               

            }

        }
        return null;
    }
#else
       public async Task<string> ResizeAsTumbnail(string file, float longsise)
    {
        string newfile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file), $"t_" + System.IO.Path.GetFileName(file));

        using (Stream stream = File.OpenRead(file))
        {
            var displayImage = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(stream);

            var image = displayImage;
            if (image != null)
            {
                Trace.WriteLine($"ResizeAsTumbnail {newfile} = {image.Width} {image.Height}");

                

                    var image2 = image.Resize(longsise, longsise);
                    using (Stream outStream = File.OpenWrite(newfile))
                    {
                        await  image2.SaveAsync(outStream);
                    }
                    return newfile;
               
               

            }

        }
        return null;
    }
#endif

    public AnswerPanel CurrentAnswerPanel { get; set; }

}
