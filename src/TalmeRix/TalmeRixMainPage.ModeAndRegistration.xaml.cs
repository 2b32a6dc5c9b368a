using DravaRen.Data;
using VelleRio.CloudService.Azure.CloudServices;
using System.Diagnostics;
using Microsoft.Maui.Media;
using VelleRio.CloudService.Azure.TableDataEntity;
using Microsoft.Maui.ApplicationModel.Communication;
using Syncfusion.Maui.TabView;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Core.Platform;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Newtonsoft.Json;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.TabView;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.JavaScript;
using System.Threading;
using System.Threading.Tasks;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Security.Cryptography;
using System;


#if ANDROID
using Android.Media;
#endif

namespace TalmeRix;

public partial class TalmeRixMainPage : ContentPage
{
    private async Task SetCheckCPROperationMode(CPROperationState mode,bool playtts = true)
    {
        try
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                busyindicator.IsVisible = true;
            });

            this.PreviousCPROperationState = this.CurrentCPROperationState;
            this.CurrentCPROperationState = mode;

            switch (PreviousCPROperationState)
            {
                case CPROperationState.StandBy:
                    break;
                case CPROperationState.ReservationRegisteration:
                    
                    
                    break;
                case CPROperationState.VideoEducation:
                    
                    break;
                case CPROperationState.SelfTranining:
                    break;
                case CPROperationState.Evaulation:
                    break;
            }


            switch (CurrentCPROperationState)
            {
                case CPROperationState.Evaulation:
                {
                    InitPraticesIntruction();
                    
                    ClearIcons();
                    IsEvalMode = true;
                    OnPropertyChanged(nameof(IsEvalMode));
                    IsStandByMode = false;
                    OnPropertyChanged(nameof(IsStandByMode));

                    if (playtts)
                    {
                        await TextToSpeech.Default.SpeakAsync("여기까지 오시느라 고생 많으셨습니다.").ConfigureAwait(true);
                        await TextToSpeech.Default.SpeakAsync("마지막 단계로 CPR 평가입니다.").ConfigureAwait(true);
                    }
                    
                    await MainThread.InvokeOnMainThreadAsync(
                        async () =>
                        {
                            busyindicator.IsVisible = false;
                            if (editRegCode.IsSoftKeyboardShowing())
                                await editRegCode.HideKeyboardAsync(CancellationToken.None);
                        });
                    break;
                }
                case CPROperationState.ReservationRegisteration:
                {
                    IsStandByMode = false;
                    OnPropertyChanged(nameof(IsStandByMode));
                    
                    switch (PreviousCPROperationState)
                    {
                        case CPROperationState.StandBy:
                            break;
                        case CPROperationState.ReservationRegisteration:
                            break;
                        case CPROperationState.VideoEducation:
                            break;
                        case CPROperationState.SelfTranining:
                            break;
                        case CPROperationState.Evaulation:
                            break;
                    }
                    
                    
                    ClearIcons();
                    IsReservationCheckMode = true;
                    OnPropertyChanged(nameof(IsReservationCheckMode));
                    if (kindMethodTab.SelectedIndex != 0)
                        kindMethodTab.SelectedIndex = 0;

                    if (playtts)
                        await TextToSpeech.Default.SpeakAsync(
                            $"예약시 등록한 이메일의 녹스아이디를 입력하시면, 교육, 훈련 및 평가를 진행합니다.").ConfigureAwait(false);

                    break;
                }
                case CPROperationState.SelfTranining:
                {
                    ClearIcons();
                    IsSelfTrainingMode = true;
                    OnPropertyChanged(nameof(IsSelfTrainingMode));
                    IsStandByMode = false;
                    OnPropertyChanged(nameof(IsStandByMode));

                    switch (PreviousCPROperationState)
                    {
                        case CPROperationState.StandBy:
                            break;
                        case CPROperationState.ReservationRegisteration:
                            break;
                        case CPROperationState.VideoEducation:
                            break;
                        case CPROperationState.SelfTranining:
                            break;
                        case CPROperationState.Evaulation:
                            break;
                    }
                    
                    await MainThread.InvokeOnMainThreadAsync(
                        async () =>
                        {
                            busyindicator.IsVisible = false;
                            if (editRegCode.IsSoftKeyboardShowing())
                                await editRegCode.HideKeyboardAsync(CancellationToken.None);
                        });
                    break;
                }
                case CPROperationState.VideoEducation:
                {
                    ClearIcons();
                    IsVideoEducationMode = true;
                    OnPropertyChanged(nameof(IsVideoEducationMode));
                    IsStandByMode = false;
                    OnPropertyChanged(nameof(IsStandByMode));
                    if (kindMethodTab.SelectedIndex != 0)
                        kindMethodTab.SelectedIndex = 0;
                    
                    await MainThread.InvokeOnMainThreadAsync(
                        async () =>
                        {
                            busyindicator.IsVisible = false;
                            if (editRegCode.IsSoftKeyboardShowing())
                                await editRegCode.HideKeyboardAsync(CancellationToken.None);
                        });
                    break;
                }

                case CPROperationState.Complete:
                {
                    switch (PreviousCPROperationState)
                    {
                        case CPROperationState.StandBy:
                            IsStandByMode = true;
                            OnPropertyChanged(nameof(IsStandByMode));
                            break;
                        case CPROperationState.ReservationRegisteration:
                            break;
                        case CPROperationState.VideoEducation:
                            break;
                        case CPROperationState.SelfTranining:
                            break;
                        case CPROperationState.Evaulation:
                            IsStandByMode = true;
                            OnPropertyChanged(nameof(IsStandByMode));
                            break;
                    }
                    
                    InitPraticesIntruction();
                    break;
                }
                case CPROperationState.StandBy:
                {
                    switch (PreviousCPROperationState)
                    {
                        case CPROperationState.StandBy:
                            IsStandByMode = true;
                            OnPropertyChanged(nameof(IsStandByMode));
                            break;
                        case CPROperationState.ReservationRegisteration:
                            break;
                        case CPROperationState.VideoEducation:
                            break;
                        case CPROperationState.SelfTranining:
                            break;
                        case CPROperationState.Evaulation:
                            break;
                    }
                    
                    InitPraticesIntruction();
                    IsStandByMode = true;
                    OnPropertyChanged(nameof(IsStandByMode));
                    _videoeducationcomplete = false;
            
                    editRegCode.Text = null;
                    await MainThread.InvokeOnMainThreadAsync(
                        async () =>
                        {
                            busyindicator.IsVisible = false;
                            if (editRegCode.IsSoftKeyboardShowing())
                                await editRegCode.HideKeyboardAsync(CancellationToken.None);
                        });
                    break;
                }
            }
        }
        catch (Exception exception)
        {
            Dispatcher.Dispatch(async () =>
            {
                TalmeRix.Helpers.LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName,
                    exception.Message + exception.InnerException?.Message + " " + exception.StackTrace);
            });
        }

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            busyindicator.IsVisible = false;
        });
        
    }
    
    
    private bool IsNumberOnly(string str)
    {
        foreach (char c in str)
        {
            if (c < '0' || c > '9')
                return false;
        }

        return true;
    }
    
    private async void CheckRegisteration()
    {
        if (string.IsNullOrEmpty(editRegCode.Text))
            return;

        try
        {
            if (busyindicator.IsVisible == true)
            {
                return;
            }

            busyindicator.IsVisible = true;
            
            Trace.WriteLine("RowKey = " + CurrentPeerPELTAVIACuratorDataEntity?.RowKey);
            SystemMessageHelper.ToastMessage($"예약을 확인중입니다. 잠시 기다리세요.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

            await TextToSpeech.Default.SpeakAsync(
                $"예약을 확인중입니다. 잠시 기다리세요.").ConfigureAwait(true);

            PELTAVIACuratorReservationDataEntity entity;
            if (string.Equals(editRegCode.Text, "00000000"))
            {
                entity = await PELTAVIACuratorServiceManagerV2.Instance
                    .GetPELTAVIACuratorReservationDataEntityByReservationCodeAsync(editRegCode.Text);
                entity.ReservationStartDate = DateTime.SpecifyKind(DateTime.Now,DateTimeKind.Utc);
                entity.ReservationEndDate = entity.ReservationStartDate.AddMinutes(30);
                entity.ReservationStatus = "Reserved";

                await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(entity);
                await Task.Delay(500);
            }
            else if (IsNumberOnly(editRegCode.Text))
            {
                entity = await PELTAVIACuratorServiceManagerV2.Instance
                    .GetPELTAVIACuratorReservationDataEntityByReservationCodeAsync(editRegCode.Text,CurrentPeerPELTAVIACuratorDataEntity?.RowKey);
            }
            else
            {
                var email = editRegCode.Text + "@corp.example";
                if (editRegCode.Text.Contains("@"))
                {
                    email = editRegCode.Text;
                }
                entity = await PELTAVIACuratorServiceManagerV2.Instance
                    .GetPELTAVIACuratorReservationDataEntityByReservationIDAsync(email,CurrentPeerPELTAVIACuratorDataEntity?.RowKey);
            }
                
            if (entity != null)
            {
                switch (entity.ReservationStatus)
                {
                    case "Reserved":
                    {
                        Trace.WriteLine($"start = {entity.ReservationStartDate} end = {entity.ReservationEndDate} Now= {DateTime.Now}");
                        if (entity.ReservationCode == "00000000")
                        {
                            this.CurrentPELTAVIACuratorReservationDataEntity = entity;
                        }
                        else
                        {
                            DateTime today = DateTime.Now;
                            if (entity.ReservationStartDate.AddMinutes(-10) <= today &&
                                entity.ReservationEndDate >= today)
                            {
                                this.CurrentPELTAVIACuratorReservationDataEntity = entity;
                                entity.NotifyState = "ReservedCheck";
                                await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(entity);

                                if ((entity.ReservationEndDate - today) < TimeSpan.FromMinutes(13))
                                {
                                    var name = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;
                                    SystemMessageHelper.ToastMessage($"{name}님의 등록 시간이 경과되었습니다. 다시 예약하시고 늦지 않게 방문해 주세요. ", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

                                    await TextToSpeech.Default.SpeakAsync(
                                        $"{name}님의 등록 시간이 경과되었습니다. 다시 예약하시고 늦지 않게 방문해 주세요. ").ConfigureAwait(true);
                                    busyindicator.IsVisible = false;
                                    return;
                                }
                            }
                            else
                            {
                                var name = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;
                                SystemMessageHelper.ToastMessage($"등록하신 {name}님이 확인되지 않습니다. 예약하신 녹스 메일과 시간을 확인해 주세요.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

                                await TextToSpeech.Default.SpeakAsync(
                                    $"등록하신 {name}님이 확인되지 않습니다. 예약하신 녹스 메일과 시간을 확인해 주세요.").ConfigureAwait(true);
                                busyindicator.IsVisible = false;
                                return;
                            }
                        }

                        InitPraticesIntruction();
                        this.CurrentPELTAVIACuratorReservationDataEntity = entity;
                        _videoeducationcomplete = false;
                        
                        UserName = string.IsNullOrEmpty(entity.Name) ? "평가참여자" : entity.Name;

                        if (string.Equals(editRegCode.Text, "00000000"))
                        {
                            EvalUserInfo =
                                $"{entity.ReservationStartDate.Date.ToString("MMMM d, dddd, yyyy")}에 {entity.ReservationStartDate.ToString("tt h:mm:ss")} - {entity.ReservationEndDate.ToString("tt h:mm:ss")} 시간에 평가가 예약되었습니다.";
                        }
                        else
                        {
                            EvalUserInfo =
                                $"{entity.ReservationStartDate.Date.ToString("MMMM d, dddd, yyyy")}에 {entity.ReservationStartDate.ToString("tt h:mm:ss")} - {entity.ReservationEndDate.ToString("tt h:mm:ss")} 시간에 평가가 예약되었습니다.";
                        }

                        
                        OnPropertyChanged(nameof(EvalUserInfo));
                        OnPropertyChanged(nameof(UserName));
                        SystemMessageHelper.ToastMessage($"{UserName}님의 확인의 예약이 확인되었습니다.",CommunityToolkit.Maui.Core.ToastDuration.Long, 18);


                        var requestData = new DravaRen.Data.DataItem()
                        {
                            Guid = entity.RowKey,
                            Name = "UserReservation",
                            Properties = new DravaRen.Data.Properties(),
                            Items = new List<DravaRen.Data.DataItem>()
                        };

                        requestData.Properties.Set<string>("RsvCode", editRegCode.Text);
                        requestData.Properties.Set<string>("IsSlaveMessage", "True");
                        requestData.Properties.Set<string>("From", "PELTAVIACurator");
                        var requestResult = new DeviceService.ParserResult
                        {
                            Result = "UserReservationRequest",
                            Data = requestData
                        };
                        VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(
                            this.CuratorShareMicroCode,
                            DravaRen.Data.JSONDataController.GetJSONStringFromData(
                                requestResult));

                        this.InitReservationTimer(entity.ReservationStartDate, entity.ReservationEndDate);
                        break;
                    }
                    case "Cancel":
                    {
                        this.CurrentPELTAVIACuratorReservationDataEntity = null;

                        SystemMessageHelper.ToastMessage($"평가가 취소된 예약입니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                        await TextToSpeech.Default.SpeakAsync("평가가 취소된 예약입니다.").ConfigureAwait(true);
                        break;
                    }
                    case "Complete":
                    {
                        this.CurrentPELTAVIACuratorReservationDataEntity = null;

                        SystemMessageHelper.ToastMessage($"평가가 완료된 예약입니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                        await TextToSpeech.Default.SpeakAsync("평가가 완료된 예약입니다.").ConfigureAwait(true);
                        break;
                    }
                }
            }
            else
            {
                this.CurrentPELTAVIACuratorReservationDataEntity = null;
                SystemMessageHelper.ToastMessage($"현재 위치의 부스에서 예약코드를 확인할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                await TextToSpeech.Default.SpeakAsync("현재 위치의 부스에서 예약코드를 확인할수 없습니다.")
                    .ConfigureAwait(true);
                await TextToSpeech.Default.SpeakAsync("부스위치와 예약코드를 확인하세요").ConfigureAwait(true);
            }
        }
        catch (Exception exception)
        {
            Trace.WriteLine(exception.Message + exception.InnerException?.Message + " " + exception.StackTrace);
            TalmeRix.Helpers.LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName,
                exception.Message + exception.InnerException?.Message + " " + exception.StackTrace);
        }

        busyindicator.IsVisible = false;
    }
}
