/*
 * Drives the timed part of CPR practice instruction on the main page. A state field selects the
 * spoken reminder. WaitTimer runs a per-second countdown that updates a progress value and repeats
 * that reminder at most every five seconds. InitPraticesIntruction cancels a running countdown,
 * broadcasts cancel and exit messages through WeakReferenceMessenger and returns the state to
 * StandBy. The countdown and the reset share _source, which WaitTimer creates and disposes and
 * InitPraticesIntruction cancels. Mode flags and progress values are plain properties that reach
 * bindings only through explicit OnPropertyChanged calls.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.TableDataEntity;
using Azure.Storage.Blobs;
using RestSharp;
using Azure;
using TalmeRix.Helpers;
using Newtonsoft.Json;
using Microsoft.Maui.LifecycleEvents;
using Plugin.BLE.Abstractions.Contracts;
using CommunityToolkit.Mvvm.Messaging;
using SkiaSharp;
using System.Runtime.CompilerServices;
using Uri = System.Uri;
using Syncfusion.Maui.ListView;
using Camera.MAUI;
using Syncfusion.Maui.Popup;
using Syncfusion.Pdf;
using System.Diagnostics;
using System.Security.Principal;
using System.ComponentModel.DataAnnotations;
using Color = Microsoft.Maui.Graphics.Color;
using Microsoft.Maui.Graphics.Platform;
using static TalmeRix.TalmeRixMainPage;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Microsoft.Maui.Media;
using DravaRen.Data;
using Newtonsoft.Json.Bson;

namespace TalmeRix;

public partial class TalmeRixMainPage : ContentPage
{

    /// <summary>
    /// Read by WaitTimer after each second to pick the spoken reminder; InitPraticesIntruction puts
    /// it back to StandBy.
    /// </summary>
    private CPRInstructionState _CurrentCPRInstructionState = CPRInstructionState.StandBy;

    /// <summary>
    /// Wraps an offset past the end back by one length: with length 30, offset 32 gives 2 and
    /// offset 10 gives 10. Only one length is subtracted, so offset 65 with length 30 gives 35.
    /// </summary>
    private int GetNextCount(int length, int offset)
    {
        if (offset >= length)
        {
            return offset - length;
        }
        else
        {
            return offset;
        }

    }

    /// <summary>
    /// Created by WaitTimer when its countdown starts and cleared when its loop ends;
    /// InitPraticesIntruction cancels it to stop the countdown.
    /// </summary>
    private CancellationTokenSource? _source;
    private CancellationToken _token;
    /// <summary>
    /// Cancelled by InitPraticesIntruction together with _source.
    /// </summary>
    private CancellationTokenSource? _pisource;
    private CancellationToken _pitoken;

    /// <summary>
    /// Its CurrrentTime marks when the last reminder was spoken; WaitTimer compares against it to
    /// keep reminders at least five seconds apart, and speaks nothing while this is null.
    /// </summary>
    private InstructionResult? _currentInstructionResult = null;

    private CPREvalMessagePopup? _popup;

    public bool HasWSLink { get; set; } = false;

    public int CurrentCycle { get; set; } = 0;

    public int CurrentCurrentRunCount { get; set; } = 0;  

    public PELTAVIACuratorReservationDataEntity? CurrentPELTAVIACuratorReservationDataEntity { get; set; } = null;

    public PELTAVIACuratorDataEntity? CurrentPeerPELTAVIACuratorDataEntity { get; set; } = null;

    public PELTAVIACuratorDataEntity? CurrentPELTAVIACuratorDataEntity { get; set; } = null;   

    public bool _isServiceBLEConnected = false;
   
    bool _isEvalStarted = false;

    IDispatcherTimer? timer;
    int _position;

    IDispatcherTimer? updatetimer;
    IDispatcherTimer? timerTimElpased;
    int elpasedcoount = 0;  
    

    public CPROperationState CurrentCPROperationState { get; set; } = CPROperationState.StandBy;

    public CPROperationState PreviousCPROperationState { get; set; } = CPROperationState.StandBy;

    public bool ShowStandByViewPanel { get; set; } = false;

    public bool IsReservationCheckMode { get; set; } = false;

    public bool IsVideoEducationMode { get; set; } = false;

    public bool IsSelfTrainingMode { get; set; } = false;

    public bool IsEvalMode { get; set; } = false;

    public bool IsStandByMode { get; set; } = true;

    /// <summary>
    /// Resets the four activity mode flags and raises a change notification for each, because these
    /// auto-properties do not notify on their own; IsStandByMode is left as it is.
    /// </summary>
    private void ClearIcons()
    {
        IsReservationCheckMode = false;
        IsVideoEducationMode = false;
        IsSelfTrainingMode = false;
        IsEvalMode = false;

        this.OnPropertyChanged("IsReservationCheckMode");
        this.OnPropertyChanged("IsVideoEducationMode");
        this.OnPropertyChanged("IsSelfTrainingMode");
        this.OnPropertyChanged("IsEvalMode");
    }    

    /// <summary>
    /// Seconds elapsed in the current WaitTimer countdown, from 1 up to its timer argument, and 0
    /// when no countdown is running; IsProvalueVisible is true only while the countdown runs.
    /// </summary>
    public double ProgValue { get; set; } = 0.0;

    public bool IsProvalueVisible { get; set; } = false;    

    /// <summary>
    /// Stops any practice in progress: cancelling _source makes WaitTimer leave its loop at its
    /// next check, the two messages go to WeakReferenceMessenger recipients, and the StandBy state
    /// stops reminders from being chosen. Failures are logged, not rethrown.
    /// </summary>
    private void InitPraticesIntruction()
    {
        try
        {
            _source?.Cancel();
            _pisource?.Cancel();
            WeakReferenceMessenger.Default.Send(new SystemeMessage("CancelOperation"));
            WeakReferenceMessenger.Default.Send(new SystemeMessage("ExitOperation"));

            _CurrentCPRInstructionState = CPRInstructionState.StandBy;
        }
        catch(Exception ex)
        { 
            TalmeRix.Helpers.LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
        }
    }

    /// <summary>
    /// Counts timer seconds with one Task.Delay(1000) per step; timer 3 shows ProgValue 1, 2, 3 and
    /// then resets it to 0, while timer 0 or less skips the loop and hides the bar at once.
    /// </summary>
    private async Task WaitTimer(int timer)
    {
        try
        {
            _source = new CancellationTokenSource();
            _token = _source.Token;
            ProgValue = 0.0;
            IsProvalueVisible = true;
            this.OnPropertyChanged("IsProvalueVisible");
            this.OnPropertyChanged("ProgValue");
            for (var i = 0; i < timer; i++)
            {
                // Checked only at the top of each step, and Task.Delay gets no token, so a cancel
                // takes effect within about a second, raises no exception and lets the cleanup
                // below run.
                if (_token.IsCancellationRequested)
                    break;

                ProgValue = i + 1;
                this.OnPropertyChanged("ProgValue");
                await Task.Delay(1000);

                // After each second the current state picks a reminder; each instruction case
                // speaks only if five seconds have passed since CurrrentTime and then restamps it,
                // so with the state unchanged a prompt repeats about every fifth tick.
                switch (_CurrentCPRInstructionState)
                {
                    case CPRInstructionState.IntervalInstruction:
                        if (_currentInstructionResult is not null)
                        {
                            if ((DateTime.Now - _currentInstructionResult.CurrrentTime).TotalSeconds >= 5)
                            {
                                _currentInstructionResult.CurrrentTime = DateTime.Now;
                                // Speech is started on the thread pool and not awaited, so a long
                                // utterance does not stretch the one-second step.
                                _ = Task.Run(async () =>
                                {
                                    await TextToSpeech.Default.SpeakAsync("계속 정위치를 누르세요").ConfigureAwait(true); ;
                                });
                            }
                        }
                        break;
                    // Uses the same prompt text as the interval case.
                    case CPRInstructionState.PostureInstruction:
                        if (_currentInstructionResult is not null)
                        {
                            if ((DateTime.Now - _currentInstructionResult.CurrrentTime).TotalSeconds >= 5)
                            {
                                _currentInstructionResult.CurrrentTime = DateTime.Now;
                                _ = Task.Run(async () =>
                                {
                                    await TextToSpeech.Default.SpeakAsync("계속 정위치를 누르세요").ConfigureAwait(true); ;
                                });
                            }
                        }
                        break;
                    case CPRInstructionState.RelaxInstruction:
                        if (_currentInstructionResult is not null)
                        {
                            if ((DateTime.Now - _currentInstructionResult.CurrrentTime).TotalSeconds >= 5)
                            {
                                _currentInstructionResult.CurrrentTime = DateTime.Now;
                                _ = Task.Run(async () =>
                                {
                                    await TextToSpeech.Default.SpeakAsync("계속 압박과 이완을 하세요").ConfigureAwait(true); ;
                                });
                            }
                        }
                        break;
                    case CPRInstructionState.CompressInstruction:
                        if (_currentInstructionResult is not null)
                        {
                            if ((DateTime.Now - _currentInstructionResult.CurrrentTime).TotalSeconds >= 5)
                            {
                                _currentInstructionResult.CurrrentTime = DateTime.Now;
                                _ = Task.Run(async () =>
                                {
                                    await TextToSpeech.Default.SpeakAsync("계속 압박을 하세요").ConfigureAwait(true); ;
                                });
                            }
                        }
                        break;
                    // StandBy and any other state give no prompt, so the countdown only advances
                    // the progress.
                    case CPRInstructionState.StandBy:
                        break;
                    default:
                        break;
                }

            }

            // Because the source is disposed and cleared here, a later InitPraticesIntruction
            // finds null and its cancel call does nothing.
            _source.Dispose();
            _source = null;

            ProgValue = 0.0;
            IsProvalueVisible = false;
            this.OnPropertyChanged("IsProvalueVisible");
            this.OnPropertyChanged("ProgValue");

        }
        catch (Exception ex)
        {
            // Errors are logged with the stack trace, and the progress fields keep whatever values
            // they had when the error happened.
            TalmeRix.Helpers.LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
        }
    }
}
