/*
 * Partial page logic for the CPR training screen. It checks and requests Bluetooth permission,
 * plays a fixed list of education videos one after another, assigns a tapped evaluator to the
 * selected evaluation items, resets the evaluation result display, and plays back a recorded
 * evaluation video from the cache folder. The video sequence is driven by
 * `mediaElement_StateChanged`, which shares `_videoplayIndex` and `_videolist` with
 * `SetVideoIndex`. Most bound properties are plain auto-properties, so the UI updates only when
 * `OnPropertyChanged` is raised for them explicitly.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.ViewExtensions;
using CommunityToolkit.Maui.Views;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.Extensions;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.ListView;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using TalmeRix.Controls;
using TalmeRix.Modes;
using TalmeRix.Support;
using DravaRen.BLE;
using DravaRen.Data;
using TalmeRix.SDK.AI;
using static DravaRen.Support.HttpService;
using Path = System.IO.Path;
using Syncfusion.Maui.DataSource;
using TalmeRix.Controls.Dialog;
using Syncfusion.Maui.Buttons;
using VelleRio.CloudService.Azure.TableDataEntity;
using TalmeRix.Views;
namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage
{
    /// <summary>
    /// Reports whether Bluetooth permission is already granted, without prompting the user; any
    /// status other than `Granted`, or any exception, gives false.
    /// </summary>
    private async Task<bool> CheckBluetoothStatus()
    {
        try
        {
            BluetoothPermissions bluetoothPermissions = new BluetoothPermissions();
            var status = await bluetoothPermissions.CheckStatusAsync();
            Trace.WriteLine($"CheckBluetoothStatus = {status}");
            return status == PermissionStatus.Granted;
        }
        catch (Exception e)
        {
            return false;
        }
    }
    /// <summary>
    /// Prompts the user for Bluetooth permission and returns true only when the resulting status is
    /// `Granted`; an exception during the request gives false instead of propagating.
    /// </summary>
    public async Task<bool> RequestBluetoothAccess()
    {
        try
        {
            BluetoothPermissions bluetoothPermissions = new BluetoothPermissions();
            var status = await bluetoothPermissions.RequestAsync();
            Trace.WriteLine($"RequestBluetoothAccess = {status}");
            return status == PermissionStatus.Granted;
        }
        catch (Exception e)
        {
            return false;
        }
    }

    private void cprEvalKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
       
    }

    private void cprEvalModeKindSelection_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(
          async () =>
          {
          });
    }

    /// <summary>
    /// Copies the tapped evaluator's details onto every item in `CPREvalltems` whose `IsSelected`
    /// is true. A tapped item that is not an `EvalUserViewModel` is ignored, because the `as` cast
    /// gives null.
    /// </summary>
    private void evalUserItemsListView_ItemTapped(object sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
    {
        var dataItem = (e.DataItem as EvalUserViewModel);

        if (dataItem != null)
        {
            var data = dataItem;
            foreach (var evalitem in this.CPREvalltems)
            {
                Trace.WriteLine($"{evalitem.IsSelected} {data.EvalUserNameValue}");
                // Each matching item gets its own `Update` call and its own toast, so with three
                // selected items the toast is shown three times; with none selected nothing
                // changes.
                if (evalitem.IsSelected)
                {
                    evalitem.EvalUserGuid = data.Guid;
                    evalitem.EvalUserName = data.EvalUserNameValue;
                    evalitem.EvalUserKey = data.EvalUserCodeValue;
                    evalitem.EvalUserContact = data.MPValue;
                    // Age and gender are stored on the evaluation item as strings, via `ToString`,
                    // not as their original types.
                    evalitem.EvalUserAge = data.Age.ToString();
                    evalitem.EvalUserGender = data.Gender.ToString();
                    evalitem.Update();
                    DravaRen.Helpers.SystemMessageHelper.ToastMessage(data.EvalUserNameValue + "가 평가자로 선택되었습니다.", ToastDuration.Long, 18);
                }
            }
        }
    }

    private void scrollView_SizeChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// At most one of these three flags is set at a time, and only by `SetVideoIndex`, which also
    /// raises their change notifications.
    /// </summary>
    public bool IsVideo1Enable { get; set; }

    public bool IsVideo2Enable { get; set; }

    public bool IsVideo3Enable { get; set; }

    /// <summary>
    /// Maps `_videoplayIndex` 0, 1 or 2 to exactly one enabled flag. Any other value, such as 3
    /// after the last of three videos, leaves the flags as they were but still raises all three
    /// notifications.
    /// </summary>
    public void SetVideoIndex()
    {
        switch (_videoplayIndex)
        {
            case 0:
                IsVideo1Enable = true;
                IsVideo2Enable = false;
                IsVideo3Enable = false;
                break;
            case 1:
                IsVideo1Enable = false;
                IsVideo2Enable = true;
                IsVideo3Enable = false;
                break;
            case 2:
                IsVideo1Enable = false;
                IsVideo2Enable = false;
                IsVideo3Enable = true;
                break;
        }

        OnPropertyChanged(nameof(IsVideo1Enable));
        OnPropertyChanged(nameof(IsVideo2Enable));
        OnPropertyChanged(nameof(IsVideo3Enable)); 
    }

    /// <summary>
    /// Advances the education video sequence. Only a transition from `Playing` to `Stopped` moves
    /// it forward; other transitions, including `Failed`, change nothing.
    /// </summary>
    private async void mediaElement_StateChanged(object sender, CommunityToolkit.Maui.Core.Primitives.MediaStateChangedEventArgs e)
    {
        Trace.WriteLine($"e.NewState = {e.NewState}");
       
        switch (e.NewState)
        {
            case CommunityToolkit.Maui.Core.Primitives.MediaElementState.Stopped:
                if (e.PreviousState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing)
                {
                    // The index is incremented before the end check, so it counts finished videos.
                    // With three videos, the stop after the third makes the index 3, which equals
                    // `Count`.
                    _videoplayIndex++;
                    Trace.WriteLine($"e.NewState = {e.NewState} {_videoplayIndex} {_videolist.Count}");
                    if (_videoplayIndex == _videolist.Count)
                    {
                        SetVideoIndex();
                        // The completion steps run only when a reservation entity is set; without
                        // one, the sequence ends silently after the last video.
                        if(CurrentPELTAVIACuratorReservationDataEntity != null)
                        {
                            _videoEducationModeComplete = true;
                            IsVideoEducationMode = false;
                            OnPropertyChanged(nameof(IsVideoEducationMode));
                            // The education flag is cleared and notified before the mode switch is
                            // awaited; only after that is self-training mode set and the spoken
                            // prompt started.
                            await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);
                           
                            SetSeflTrainingMode();
                            await Microsoft.Maui.Media.TextToSpeech.Default.SpeakAsync("영상 시청을 완료햬습니다. 평가전에 훈련을 진행해주세요.").ConfigureAwait(false);
                        }
                       
                    }
                    else
                    {
                        SetVideoIndex();
                        // The file name is resolved against `AppDataDirectory`. If that file does
                        // not exist, nothing is played, and this handler starts no further video.
                        var file = _videolist[_videoplayIndex];
                        if (System.IO.File.Exists(Path.Combine(FileSystem.AppDataDirectory, file)))
                        {
                            mediaElement.Source = MediaSource.FromFile(Path.Combine(FileSystem.AppDataDirectory, file));
                            mediaElement.Play();
                        }
                     }

                }
                break;
            case CommunityToolkit.Maui.Core.Primitives.MediaElementState.Failed:
                break;
            
        }
    }

    private void editRegCode_Completed(object sender, EventArgs e)
    {
        this.Dispatcher.Dispatch(() =>
        {
        });
    }

    /// <summary>
    /// `HasAREval` and the totals below are plain auto-properties; bound views refresh only when
    /// `OnPropertyChanged` is raised, as `InitEvalResult` does.
    /// </summary>
    public bool HasAREval
    {
        get;set;
    }
    public String TimestampString { get; set; }
    public String DurationString { get; set; }    
    public int MaxCycleCount { get; set; }
    public int MAXARRunCount { get; set; }
    public int MAXCCRunCount { get; set; }
    public int TotalCPRLevel { get; set; }
    public int TotalCCLevel { get; set; }
    public int TotalCCCLevel { get; set; }
    public int TotalCCRLevel { get; set; }
    public int TotalCCILevel { get; set; }
    public int TotalCCPLevel { get; set; }

    public int TotalARLevel { get; set; }
    public int TotalHOTLevel { get; set; }
    public int TotalCCFLevel { get; set; }

    /// <summary>
    /// Returns the result view to its empty state: it clears the timestamp and duration, zeroes
    /// every total, sets every level colour to green, raises change notifications, clears the chart
    /// panels, resets the report panel, and refills the score list.
    /// </summary>
    private void InitEvalResult()
    {
        TimestampString = null;
        DurationString = null;
        TotalCPRLevel = 0;
        TotalCCLevel = 0;
        TotalCCCLevel = 0;
        TotalCCRLevel = 0;
        TotalCCILevel = 0;
        TotalCCPLevel = 0;
        TotalARLevel = 0;
        TotalHOTLevel = 0;
        TotalCCFLevel = 0;
        TotalCPRLevelColor = Colors.Green;
        TotalCCLevelColor = Colors.Green;
        TotalCCCLevelColor = Colors.Green;
        TotalCCRLevelColor = Colors.Green;
        TotalCCILevelColor = Colors.Green;
        TotalCCPLevelColor = Colors.Green;
        TotalARLevelColor = Colors.Green;
        TotalHOTLevelColor = Colors.Green;
        TotalCCFLevelColor = Colors.Green;

        OnPropertyChanged(nameof(TotalCPRLevelColor));
        OnPropertyChanged(nameof(TotalCCLevelColor));
        OnPropertyChanged(nameof(TotalCCCLevelColor));
        OnPropertyChanged(nameof(TotalCCRLevelColor));
        OnPropertyChanged(nameof(TotalCCILevelColor));
        OnPropertyChanged(nameof(TotalCCPLevelColor));
        OnPropertyChanged(nameof(TotalARLevelColor));
        OnPropertyChanged(nameof(TotalHOTLevelColor));
        OnPropertyChanged(nameof(TotalCCFLevelColor));

        OnPropertyChanged(nameof(this.TimestampString));
        OnPropertyChanged(nameof(this.DurationString));
        OnPropertyChanged(nameof(this.TotalCPRLevel));
        OnPropertyChanged(nameof(this.TotalCCCLevel));
        OnPropertyChanged(nameof(this.TotalCCRLevel));
        OnPropertyChanged(nameof(this.TotalCCILevel));
        OnPropertyChanged(nameof(this.TotalCCPLevel));
        OnPropertyChanged(nameof(this.TotalARLevel));
        OnPropertyChanged(nameof(this.TotalHOTLevel));
        OnPropertyChanged(nameof(this.TotalCCFLevel));
        
        // `TimeChartPanelList` is null-guarded here, but `CPResultDataList` is used directly
        // below, so it must be assigned before this method runs.
        TimeChartPanelList?.Clear();

        this.cprEvalReportViewPanel.Init();
        this.cprEvalReportViewPanel.IsVisible = false;
        
        // The list is refilled with four score rows at level 0, so the result list keeps its four
        // entries rather than showing as empty after a reset.
        var resectionItems = CPResultDataList;
        resectionItems.Clear();
        resectionItems.Add(new CPRResultData() { Kind = "압박점수", Level = 0 });
        resectionItems.Add(new CPRResultData() { Kind = "이완점수", Level = 0 });
        resectionItems.Add(new CPRResultData() { Kind = "속도점수", Level = 0 });
        resectionItems.Add(new CPRResultData() { Kind = "자세점수", Level = 0 });

        // Stopping the player and hiding the player and result panels is queued on the UI thread.
        // Any exception there is swallowed, so the reset above is never undone by a failure here.
        this.Dispatcher.Dispatch(() =>
        {
            try
            {
                this.cprevalMediaElement.Stop();
                this.IsCPREvalVideoPlayer = false;
                OnPropertyChanged(nameof(IsCPREvalVideoPlayer));
                this.IsCPREvalResultShow = false;
                OnPropertyChanged(nameof(IsCPREvalResultShow));
            }
            catch
            {

            }
        });

    }
    public ObservableCollection<TimeChartPanel> TimeChartPanelList { get; set; }

    public ObservableCollection<CPRResultData> CPResultDataList { get; set; }


    public bool IsCPREvalResultShow { get; set; }
    public bool IsCPREvalVideoPlayer { get; set; }
    /// <summary>
    /// Acts only while the evaluation video player is shown: it stops the elapsed-time timer, shows
    /// the run button instead of the stop button, then hides the player and notifies the binding.
    /// </summary>
    private void ClosePlayCPREvalVideo()
    {
        if (IsCPREvalVideoPlayer)
        {
            timerTimElpased.Stop();
            RunCPRPlay.IsVisible = true;
            StopCPRPlay.IsVisible = false;
            if (IsCPREvalVideoPlayer)
            {
                IsCPREvalVideoPlayer = false;
                OnPropertyChanged(nameof(IsCPREvalVideoPlayer));
            }
            IsCPREvalVideoPlayer = false;
            OnPropertyChanged(nameof(IsCPREvalVideoPlayer));
        }

    }
    /// <summary>
    /// Plays a recorded evaluation video whose file name is read from the item's `EvalVideoFile`
    /// property and resolved against `CacheDirectory`, after a 100 ms delay.
    /// </summary>
    private async void LoadAndPlayCPREvalVideo(DataItem data)
    {

        await Task.Delay(100);
        var file = data.Properties.Get("EvalVideoFile") as string;
        Trace.WriteLine("file = " + file);
        // When the name is empty or the file is missing, nothing is played and the buttons stay as
        // they were, but the player panel is still shown below.
        if (!string.IsNullOrEmpty(file) && System.IO.File.Exists(Path.Combine(FileSystem.CacheDirectory, file)))
        {
            cprevalMediaElement.Source = MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, file));
            cprevalMediaElement.Play();

            RunCPRPlay.IsVisible = false;
            StopCPRPlay.IsVisible = true;
            // Logs the file name and its size in bytes, read from disk.
            Trace.WriteLine($"file length ={file} => {new FileInfo(Path.Combine(FileSystem.CacheDirectory, file)).Length}");
        }

        this.IsCPREvalVideoPlayer = true;
        OnPropertyChanged(nameof(this.IsCPREvalVideoPlayer));

    }

    /// <summary>
    /// When evaluation playback ends, the timer is stopped and the run and stop buttons are
    /// restored on the UI thread, the same button state that `ClosePlayCPREvalVideo` sets.
    /// </summary>
    private void mediaElement_MediaEnded(object sender, EventArgs e)
    {
        this.Dispatcher.Dispatch(async () =>
        {
            timerTimElpased.Stop();
            RunCPRPlay.IsVisible = true;
            StopCPRPlay.IsVisible = false;
        });
    }

    private void mediaElement_MediaOpened(object sender, EventArgs e)
    {
        this.Dispatcher.Dispatch(() =>
        {
        });
    }

    private void mediaElement_MediaFailed(object sender, CommunityToolkit.Maui.Core.Primitives.MediaFailedEventArgs e)
    {

    }

    private void testmodeCheckBox_StateChanged(object sender, Syncfusion.Maui.Buttons.StateChangedEventArgs e)
    {

    }
}
