/*
 * Switches a CPR training page between its operating modes and tells connected devices which mode
 * to use. SetCheckCPROperationMode records the previous and new CPROperationState, restarts the
 * system timer and sets the mode flags the view reads through OnPropertyChanged. It can also speak
 * a prompt by text-to-speech. SetSeflTrainingMode and SetEvalMode run on the dispatcher and first
 * check the reservation rules. They then reset every evaluation item view and send control
 * commands over Bluetooth, a BLE service link or a pub/sub channel, before or after switching the
 * mode.
 */
using Microsoft.Maui.Dispatching;
using DeviceService;
using VelleRio.CloudService.Azure.CloudServices;
using DravaRen.Data;
using CommunityToolkit.Maui.Core.Primitives;
using static CommunityToolkit.Maui.Core.Primitives.MediaElementState;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Net.Mime;
using Microsoft.Maui.Controls;
using RestSharp;
using CommunityToolkit.Maui.Core.Platform;
using static System.Net.Mime.MediaTypeNames;
using Azure;
using TalmeRix.Helpers;
using DravaRen.Helpers;
using System.Net.Http;
using System;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Camera.MAUI;
using static Microsoft.Maui.ApplicationModel.Permissions;
using static Microsoft.Maui.ApplicationModel.Permissions.Speech;
using TalmeRix.Views;
using Microsoft.Maui.Controls.Shapes;

namespace TalmeRix;

public partial class TalmeRixProPage : ContentPage
{
    /// <summary>
    /// Set back to 0 each time evaluation mode starts.
    /// </summary>
    private int _elapsedtimecount;
    private int _evalcount;

    IDispatcherTimer timer;

    private int _position;
    IDispatcherTimer updatetimer;
    /// <summary>
    /// Evaluation timer: given a 60-second interval and restarted when evaluation starts. It is
    /// stopped when switching to reservation, self-training, video education or complete, and by
    /// StopEvalTimer or an active video recorder in self-training.
    /// </summary>
    IDispatcherTimer timerTimElpased;
    /// <summary>
    /// Restarted by ResetSysTimer at the start of every SetCheckCPROperationMode call.
    /// </summary>
    IDispatcherTimer sysTimerElpased;
    

    int elpasedcoount;

    int _maxreservationtimercount;
    int _reservationtimercount;

    DateTime? _startDate = null;
    DateTime? _endDate = null;

    IDispatcherTimer _reservationTimer;

    private const string axicprdatacontainer = "axicprdatacontainer";

    bool _stepEducationComplete = false;
    bool _videoEducationModeComplete;

    bool _IsSizeLoaded = false;
    bool _isplayed = false;
    bool _isvideorecordstarted = false;

    string _currentEvalVideoFileName = null;

    int _videoplayIndex;
    bool _IsLoaded = false;

    private const string microdocumentblobcontainer = "microdocumentcontainer";
    private const string smartkioskcontentsresources = "smartkioskcontentsresources";
    public static TalmeRixProPage Instance => instanceHolder.Value;

    public void SetParam()
    {
    }
    /// <summary>
    /// Wraps offset back into range by subtracting length once when offset reaches or passes
    /// length. For example, length 5 and offset 7 give 2, and offset 3 gives 3. Because only one
    /// subtraction is done, offset must stay below twice length for the result to land below
    /// length; a negative offset is returned unchanged.
    /// </summary>
    private int GetNextCount(int length, int offset)
    {
        if (offset >= length)
        {
            var rcount = offset - length;

            return rcount;
        }
        else
        {
            return offset;
        }
    }
    /// <summary>
    /// Written only by SetCheckCPROperationMode, which first copies the old value into
    /// PreviousCPROperationState.
    /// </summary>
    public CPROperationState CurrentCPROperationState { get; set; }
    /// <summary>
    /// Read by the Complete and StandBy branches to decide which prompts to speak and whether
    /// stand-by shows.
    /// </summary>
    public CPROperationState PreviousCPROperationState { get; set; }
    public bool ShowStandByViewPanel { get; set; }
    /// <summary>
    /// The four mode flags below are cleared together by ClearIcons, so at most one is set after a
    /// normal mode switch; StandBy is the exception and sets reservation plus stand-by.
    /// </summary>
    public bool IsReservationCheckMode { get; set; } = false;
    public bool IsVideoEducationMode { get; set; } = false;

    public bool IsSelfTrainingMode { get; set; } = false;

    public bool IsEvalMode { get; set; } = false;

    /// <summary>
    /// Not touched by ClearIcons; each mode branch sets it explicitly.
    /// </summary>
    public bool IsStandByMode { get; set; } = false;
    /// <summary>
    /// Raises a change notification for each flag so bound icons refresh; IsStandByMode is left as
    /// it was.
    /// </summary>
    private void ClearIcons()
    {
        IsReservationCheckMode = false;
        IsVideoEducationMode = false;
        IsSelfTrainingMode = false;
        IsEvalMode = false;
        OnPropertyChanged(nameof(IsReservationCheckMode));
        OnPropertyChanged(nameof(IsVideoEducationMode));
        OnPropertyChanged(nameof(IsSelfTrainingMode));
        OnPropertyChanged(nameof(IsEvalMode));
    }
    /// <summary>
    /// Runs in three phases: a UI block that shows the busy indicator and closes any evaluation
    /// video, a state switch that updates timers and flags and may speak a prompt when playtts is
    /// true, and a final UI block that hides the busy indicator and the keyboard.
    /// </summary>
    private async Task SetCheckCPROperationMode(CPROperationState mode, bool playtts = true)
    {

        // Failures here are only logged, so the mode switch below still runs even if the timer
        // reset or video close throws.
        await MainThread.InvokeOnMainThreadAsync(() => {
        
          busyindicator.IsVisible = true;
            try
            {
                ResetSysTimer();
                ClosePlayCPREvalVideo();
            }
            catch (Exception ex)
            {
                Dispatcher.Dispatch(async () =>
                {
                    LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);

                });
            }
        });

        try
        {

            // Saving the old state before overwriting lets the Complete and StandBy branches react
            // to the mode being left.
            PreviousCPROperationState = CurrentCPROperationState;
            CurrentCPROperationState = mode;

            switch (CurrentCPROperationState)
            {
                case CPROperationState.Evaulation:
                    _elapsedtimecount = 0;

                    // Stop before changing the interval so the full 60 seconds count from this
                    // moment rather than from an earlier start.
                    timerTimElpased.Stop();
                    timerTimElpased.Interval = TimeSpan.FromSeconds(60);
                    timerTimElpased.Start();


                    // Clear every flag before setting one so only the evaluation icon stays lit.
                    ClearIcons();
                    IsEvalMode = true;

                    OnPropertyChanged(nameof(IsEvalMode));

                    IsStandByMode = false;

                    OnPropertyChanged(nameof(IsStandByMode));


                    // The prompt interpolates CCCount and CycleCount from CurrentCPREnvData.
                    // ConfigureAwait(false) lets the code after it resume off the UI thread, so
                    // later UI work goes through MainThread.InvokeOnMainThreadAsync.
                    if (playtts)
                    {
                        await TextToSpeech.Default.SpeakAsync($"심페소생술 평가는 {CurrentCPREnvData.CCCount}회를  사이클 기준 {CurrentCPREnvData.CycleCount}회를 연속으로 반복합니다. 평가는 2번의 기회가 주어지고 평가 시간은 2분입니다. 준비를 해주시고 평가를 시작하세요.").ConfigureAwait(false);
                    }
                    break;
                case CPROperationState.ReservationRegisteration:
                    this.timerTimElpased.Stop();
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
                        default:
                            break;
                    }
                    ClearIcons();
                    IsReservationCheckMode = true;

                    OnPropertyChanged(nameof(IsReservationCheckMode));

                    IsStandByMode = false;
                    
                    OnPropertyChanged(nameof(IsStandByMode));

                    // Spoken only when playtts is true and HasWSLink is false.
                    if (playtts && HasWSLink == false)
                    {
                        await TextToSpeech.Default.SpeakAsync("예약하신 녹스아이디를 입하세요.").ConfigureAwait(false);
                    }
                    break;
                case CPROperationState.SelfTranining:
                    this.timerTimElpased.Stop();

                    ClearIcons();
                    IsSelfTrainingMode = true;

                    OnPropertyChanged(nameof(IsSelfTrainingMode));

                    IsStandByMode = false;

                    OnPropertyChanged(nameof(IsStandByMode));

                    // Entering self-training clears previous evaluation results through
                    // InitEvalResult.
                    InitEvalResult();
                    if (playtts && HasWSLink == false)
                    {
                        await TextToSpeech.Default.SpeakAsync("충분히 심폐소생술연습을 해보시고, 최종평가를 위해, 4번 심페소생술 평가하기 버튼을 눌러 평가를  진행해주세요").ConfigureAwait(false);

                    }
                    break;
                case CPROperationState.VideoEducation:
                    this.timerTimElpased.Stop();
                    ClearIcons();
                    IsVideoEducationMode = true;

                    OnPropertyChanged(nameof(IsVideoEducationMode));

                    IsStandByMode = false;
                    OnPropertyChanged(nameof(IsStandByMode));



                    // Like the reservation and self-training prompts, this is skipped when
                    // HasWSLink is true.
                    if (playtts && HasWSLink == false)
                    {
                        await TextToSpeech.Default.SpeakAsync("심폐소생술 기본교육을 시작합니다. 본 과정은 실습에 앞서 이론 교육에서 배운 내용은 복습하고 실습을 준비하도록 합니다. 동영상을 보시고 따라해 주세요.").ConfigureAwait(false);
                    }

                    break;
                // Stand-by is shown only when the previous state was Evaulation or StandBy.
                // Leaving Evaulation with playtts speaks the completion line only if
                // IsEvalComplete, then always asks the user to tidy up.
                case CPROperationState.Complete:
                    this.timerTimElpased.Stop();
                    switch (PreviousCPROperationState)
                    {

                        case CPROperationState.ReservationRegisteration:
                            break;
                        case CPROperationState.VideoEducation:
                            break;
                        case CPROperationState.SelfTranining:
                            break;
                        case CPROperationState.Evaulation:
                            IsStandByMode = true;
                            OnPropertyChanged(nameof(IsStandByMode));

                            if (playtts)
                            {
                                if (IsEvalComplete)
                                {
                                    await TextToSpeech.Default.SpeakAsync($"최종평가를 완료되어, 평가 정보를  이메일로 전달합니다.").ConfigureAwait(false);
                                }
                                await TextToSpeech.Default.SpeakAsync($"다음 평가를 위해 주변을 정리해 주세요").ConfigureAwait(false);
                            }

                            break;
                        case CPROperationState.StandBy:
                            IsStandByMode = true;
                            OnPropertyChanged(nameof(IsStandByMode));

                            break;
                        default:
                            break;
                    }

                    break;
                // Prompts are spoken only when the previous state was Evaulation. Unlike the other
                // modes, timerTimElpased is not stopped here.
                case CPROperationState.StandBy:
                    if (playtts)
                    {
                        switch (PreviousCPROperationState)
                        {
                            case CPROperationState.Evaulation:
                                if (IsEvalComplete)
                                {
                                    await TextToSpeech.Default.SpeakAsync($"최종평가를 완료하면, 평가 정보를 휴대전화 또는 이메일로 전달합니다.").ConfigureAwait(false);
                                }
                                await TextToSpeech.Default.SpeakAsync($"다음 평가를 위해 주변을 정리해 주세요").ConfigureAwait(false);

                                break;
                            case CPROperationState.StandBy:
                                break;
                            case CPROperationState.ReservationRegisteration:
                                break;
                            case CPROperationState.VideoEducation:
                                break;
                            case CPROperationState.SelfTranining:
                                break;
                            default:
                                break;
                        }
                    }
                    // Flag changes and the results reset run on the main thread, because the
                    // spoken prompts above may have resumed elsewhere. Both reservation and
                    // stand-by flags end up true.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        ClearIcons();
                        IsReservationCheckMode = true;
                        OnPropertyChanged(nameof(IsReservationCheckMode));
                        IsStandByMode = true;
                        OnPropertyChanged(nameof(IsStandByMode));

                        InitEvalResult();
                    });
                    break;
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            // Errors in the switch are logged through the dispatcher, and the final UI block below
            // still runs.
            this.Dispatcher.Dispatch(async () =>
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);

            });
        }

        // Always runs after the switch: it refreshes IsReservationEvalMode and hides the busy
        // indicator. It also dismisses the soft keyboard of editRegCode if it is showing.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {

            OnPropertyChanged(nameof(IsReservationEvalMode));
            try
            {
              busyindicator.IsVisible = false;
                if (editRegCode.IsSoftKeyboardShowing())
                {
                    await editRegCode.HideKeyboardAsync(CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.Dispatch(async () =>
                {
                    LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);

                });
            }
        });
    }

    /// <summary>
    /// Stop then Start restarts the interval from zero instead of letting a partly elapsed tick
    /// fire.
    /// </summary>
    private void ResetSysTimer()
    {
        sysTimerElpased.Stop();
        sysTimerElpased.Start();
    }

    /// <summary>
    /// Stops the evaluation timer only if it is running; otherwise nothing happens.
    /// </summary>
    private void StopEvalTimer()
    {
        if (timerTimElpased.IsRunning == true)
        {
            timerTimElpased.Stop();
        }
    }

    /// <summary>
    /// Queued on the dispatcher and not awaited, so callers return before the switch or any device
    /// command completes.
    /// </summary>
    private void SetSeflTrainingMode()
    {

        Dispatcher.Dispatch(async () =>
        {
            try
            {
                // In reservation mode a disallowed request ends with a toast and nothing else. An
                // allowed request switches mode only at the end, after the device command; outside
                // reservation mode the switch happens first.
                if (IsReservationEvalMode == true)
                {
                    if (CanEvalOrTraining == false)
                    {
                        SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                        return;
                    }
                }
                else
                {
                   await SetCheckCPROperationMode(CPROperationState.SelfTranining, false);
                }
                busyindicator.IsVisible = true;
                StopEvalTimer();
                // An active video recording is ended: the evaluation timer stops, the recording is
                // marked as played, the recorder flag is cleared and the stop icon is shown.
                if (_isvideorecorderenable == true)
                {
                    timerTimElpased.Stop();
                    _isplayed = true;
                    _isvideorecorderenable = false;
                    recordStatus.Source = "stoprecord_64.png";
                }

                // Every evaluation item view is reset before new readings arrive.
                foreach (var evalitem in CPREvalltems)
                {
                    evalitem.InitView();
                }

                // Fixed order with 500 ms gaps: a dummy command, then the Training control
                // command, then _statuscommandrequest is set before the status inquiry is sent.
                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");

                    await Task.Delay(500);
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");
                    await Task.Delay(500);
                    _statuscommandrequest = true;

                    await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                }

                busyindicator.IsVisible = false;
                // The same JSON payload, a ParserResult wrapping a CPRDeviceCommand, goes over
                // ServiceBLEManager when it is connected. Otherwise it is published to the current
                // micro code through MicroPlatformPubSub.
                if(IsReservationEvalMode == true && CanEvalOrTraining == true)
                {
                    if (ServiceBLEManager.Instance.IsConnected)
                    {
                        var jobj = new CPRDeviceCommand { Command = "CPRSelfTrainingMode" };

                        var result = new DeviceService.ParserResult
                        {
                            Result = "CPRDeviceCommand",
                            Data = jobj

                        };

                        await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));

                    }
                    else
                    {
                        var jobj = new CPRDeviceCommand { Command = "CPRSelfTrainingMode" };

                        var result = new DeviceService.ParserResult
                        {
                            Result = "CPRDeviceCommand",
                            Data = jobj

                        };

                        MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result));
                    }
                    // Passes playtts false, so no prompt is spoken; the reservation check above
                    // has already passed.
                    await SetCheckCPROperationMode(CPROperationState.SelfTranining, false);

                }
            }
            catch (Exception ex)
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);

            }

        });
    }
    /// <summary>
    /// Mirrors SetSeflTrainingMode, but in reservation mode the device command and the switch to
    /// Evaulation both happen before the Bluetooth commands. A disallowed reservation request
    /// returns with a toast before any view reset.
    /// </summary>
    private void SetEvalMode()
    {
        Dispatcher.Dispatch(async () =>
        {
            try
            {

                if (IsReservationEvalMode == true)
                {
                    if (CanEvalOrTraining == true)
                    {
                        if (ServiceBLEManager.Instance.IsConnected)
                        {
                            var jobj = new CPRDeviceCommand { Command = "EvaulationMode" };

                            var result = new DeviceService.ParserResult
                            {
                                Result = "CPRDeviceCommand",
                                Data = jobj

                            };

                            await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));
                        }
                        else
                        {
                            var jobj = new CPRDeviceCommand { Command = "EvaulationMode" };

                            var result = new DeviceService.ParserResult
                            {
                                Result = "CPRDeviceCommand",
                                Data = jobj

                            };

                            MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result));
                        }

                        await SetCheckCPROperationMode(CPROperationState.Evaulation, false);
                    }
                    else
                    {
                        SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                        
                        return;

                    }
                }
                else
                {
                    await SetCheckCPROperationMode(CPROperationState.Evaulation, false);
                }
                busyindicator.IsVisible = true;

                foreach (var evalitem in CPREvalltems)
                {
                    evalitem.InitView();
                }


                if (BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");

                    await Task.Delay(500);
                    foreach (var eitem in CPREvalltems)
                    {

                        // Each item gets a command for its own device id: P400 gets Realtime and
                        // L330 gets Eval. Items with any other version get no control command, but
                        // the status inquiry is still sent afterwards.
                        switch (eitem.Version)
                        {
                            case "P400":
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", eitem.Device.Id.ToString());
                                break;
                            case "L330":
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", eitem.Device.Id.ToString());
                                break;

                        }
                    }
                    await Task.Delay(500);
                    _statuscommandrequest = true;
                    await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                }
                // This 1-second wait runs even when Bluetooth is not connected, so the busy
                // indicator always stays visible at least that long.
                await Task.Delay(1000);
                busyindicator.IsVisible = false;
            }
            catch (Exception ex)
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);

            }

        });
    }
}
