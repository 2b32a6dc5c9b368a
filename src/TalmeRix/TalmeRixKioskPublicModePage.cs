/*
 * Routes every string command from the kiosk's public-mode screen through one switch in
 * NavigateCommand. The commands cover registering a trainee name on the CPR evaluation panels, a
 * three-slot quiz, playing, uploading and sharing evaluation videos, saving CPR settings, and
 * scanning, connecting and disconnecting Bluetooth training devices. The branches share the page's
 * CPREvalltems panel collection, the BTDeviceltems device list, CurrentAnswerPanel and two records
 * kept by LocalStorageController. Each change to a stored record is followed by its matching Save
 * call so that it persists. Several branches handle only the first panel in CPREvalltems, because
 * their loops break after one pass.
 */
#pragma warning disable CS8669
using Azure.Data.Tables;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using DravaRen.Helpers;
using TalmeRix.CloudServices;
using TalmeRix.Helpers;
using TalmeRix.Services;
using DeviceService;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Dispatching;
using System.Diagnostics;
namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage : ContentPage
{   
        /// <summary>
        /// Bound command handler that receives the command name as its only input; an unknown name
        /// matches no case and only produces the two trace lines. Because the method is async void,
        /// callers cannot await it, and an exception not caught inside is raised on the UI context
        /// rather than returned to the caller.
        /// </summary>
        async void NavigateCommand(string param) {
                Trace.WriteLine($"NavigateCommand = {param}");
                // Each case ends with its own break, so the trace at the end of the method runs
                // for every command. The one exception is the print command, which shares its body
                // with VideoPlayStop.
                switch (param) {
                    case "Exit":
                        Application.Current.Quit();
                        break;
                    case "GoCheckReservation":
                        // An empty or null name ends the case before any panel is touched.
                        if (string.IsNullOrEmpty(editUserName.Text)) {
                            break;
                        }
                        // The break at the end of the loop body means only the first panel gets
                        // the name, the Update call, the toast and the spoken announcement; with
                        // no panels nothing is registered. The speech call is awaited, so the case
                        // ends only after the announcement task completes.
                        foreach (var item in CPREvalltems) {
                            item.EvalUserName = editUserName.Text;
                            item.Update();
                            SystemMessageHelper.ToastMessage($"{item.EvalUserName}님을 심폐소생술 체험자로 등록하였습니다.", ToastDuration.Long, 18);
                            await AXIAPIController.SynthesisToSpeakerFromCSAsync($"{item.EvalUserName}님을 심폐소생술 체험자로 등록하였습니다.");
                        break;
                        }
                        break;
                    case "CheckRegisteration":
                        // Same single-panel registration as GoCheckReservation. Here a successful
                        // registration also moves the tab to index 1 and clears the entry for the
                        // next trainee.
                        if (!string.IsNullOrEmpty(editUserName.Text)) {
                            foreach (var item in CPREvalltems) {
                                item.EvalUserName = editUserName.Text;
                                item.Update();
                                SystemMessageHelper.ToastMessage($"{item.EvalUserName}님을 심폐소생술 체험자로 등록하였습니다.", ToastDuration.Long, 18);
                                await AXIAPIController.SynthesisToSpeakerFromCSAsync($"{item.EvalUserName}님을 심폐소생술 체험자로 등록하였습니다.");
                                break;
                            }
                            kindMethodTab.SelectedIndex = 1;
                            editUserName.Text = null;
                        }
                        // Unfocus runs whether or not a name was entered, so the on-screen
                        // keyboard is dismissed in both paths.
                        editUserName.Unfocus();
                        break;
                    case "Answer1TextRequest":
                        // The three request commands pick which answer slot is being filled:
                        // SelectedItem 0, 1 or 2. Only the picked slot's background is red and the
                        // other two are set to black, so exactly one slot looks active at a time.
                        CurrentAnswerPanel.SelectedItem = 0;
                        CurrentAnswerPanel.Answer1TextRequestBK = Colors.Red;
                        CurrentAnswerPanel.Answer2TextRequestBK = Colors.Black;
                        CurrentAnswerPanel.Answer3TextRequestBK = Colors.Black;
                        CurrentAnswerPanel.Update();
                        // The panel object itself is not replaced, so the page raises the change
                        // by name to make bindings that reach through CurrentAnswerPanel read the
                        // new values.
                        OnPropertyChanged("CurrentAnswerPanel");
                        break;
                    case "Answer2TextRequest":
                        CurrentAnswerPanel.SelectedItem = 1;
                        CurrentAnswerPanel.Answer1TextRequestBK = Colors.Black;
                        CurrentAnswerPanel.Answer2TextRequestBK = Colors.Red;
                        CurrentAnswerPanel.Answer3TextRequestBK = Colors.Black;
                        CurrentAnswerPanel.Update();
                        OnPropertyChanged("CurrentAnswerPanel");
                        break;
                    case "Answer3TextRequest":
                        CurrentAnswerPanel.SelectedItem = 2;
                        CurrentAnswerPanel.Answer1TextRequestBK = Colors.Black;
                        CurrentAnswerPanel.Answer2TextRequestBK = Colors.Black;
                        CurrentAnswerPanel.Answer3TextRequestBK = Colors.Red;
                        CurrentAnswerPanel.Update();
                        OnPropertyChanged("CurrentAnswerPanel");
                        break;

                    // Each answer button is correct for exactly one slot. Answer1 fills slot 2
                    // (SelectedItem 1), Answer2 fills slot 3 (SelectedItem 2), and Answer3 fills
                    // slot 1 (SelectedItem 0). For example, after Answer2TextRequest sets
                    // SelectedItem to 1, pressing Answer1 writes Answer2Text; pressing Answer2
                    // instead gives the wrong-answer toast and speech.
                    case "Answer1":
                        if (CurrentAnswerPanel.SelectedItem == 1) {
                            CurrentAnswerPanel.Answer2Text = "119에 신고";
                            CurrentAnswerPanel.Update();
                            OnPropertyChanged("CurrentAnswerPanel");
                            // The completion message appears only once all three answer texts are
                            // non-empty, that is, after each slot has been answered correctly. Any
                            // order of slots works, and the check runs again after every correct
                            // answer.
                            if (!(string.IsNullOrEmpty(CurrentAnswerPanel.Answer1Text) || string.IsNullOrEmpty(CurrentAnswerPanel.Answer2Text) || string.IsNullOrEmpty(CurrentAnswerPanel.Answer3Text))) {
                                SystemMessageHelper.ToastMessage($"정답입니다. 체험을 마무리해주세요", ToastDuration.Long, 18);
                                await AXIAPIController.SynthesisToSpeakerAsync("32CD684F-53F0-4C26-AA99-AB9EE6C7AF6F", $"정답입니다. 체험을 마무리해주세요");
                            }
                        } else {
                            // A wrong answer changes no panel state, so the user can pick another
                            // answer for the same slot.
                            SystemMessageHelper.ToastMessage("정답이 아닙니다.", ToastDuration.Long, 18);
                            await AXIAPIController.SynthesisToSpeakerAsync("A9858E34-16B8-4848-86D3-E117D042E8FB", $"정답이 아닙니다.");
                        }
                        break;
                    case "Answer2":
                        if (CurrentAnswerPanel.SelectedItem == 2) {
                            CurrentAnswerPanel.Answer3Text = "가슴뼈 하단부 1/2지점";
                            CurrentAnswerPanel.Update();
                            OnPropertyChanged("CurrentAnswerPanel");
                            if (!(string.IsNullOrEmpty(CurrentAnswerPanel.Answer1Text) || string.IsNullOrEmpty(CurrentAnswerPanel.Answer2Text) || string.IsNullOrEmpty(CurrentAnswerPanel.Answer3Text))) {
                                SystemMessageHelper.ToastMessage($"정답입니다. 체험을 마무리해주세요", ToastDuration.Long, 18);
                                await AXIAPIController.SynthesisToSpeakerAsync("32CD684F-53F0-4C26-AA99-AB9EE6C7AF6F", $"정답입니다. 체험을 마무리해주세요");
                            }
                        } else {
                            SystemMessageHelper.ToastMessage("정답이 아닙니다.", ToastDuration.Long, 18);
                            await AXIAPIController.SynthesisToSpeakerAsync("A9858E34-16B8-4848-86D3-E117D042E8FB", $"정답이 아닙니다.");
                        }
                        break;
                    case "Answer3":
                        if (CurrentAnswerPanel.SelectedItem == 0) {
                            CurrentAnswerPanel.Answer1Text = "반응과 호흡";
                            CurrentAnswerPanel.Update();
                            OnPropertyChanged("CurrentAnswerPanel");
                            if (!(string.IsNullOrEmpty(CurrentAnswerPanel.Answer1Text) || string.IsNullOrEmpty(CurrentAnswerPanel.Answer2Text) || string.IsNullOrEmpty(CurrentAnswerPanel.Answer3Text))) {
                                SystemMessageHelper.ToastMessage($"정답입니다. 체험을 마무리해주세요", ToastDuration.Long, 18);
                                await AXIAPIController.SynthesisToSpeakerAsync("32CD684F-53F0-4C26-AA99-AB9EE6C7AF6F", $"정답입니다. 체험을 마무리해주세요");
                            }
                        } else {
                            SystemMessageHelper.ToastMessage("정답이 아닙니다.", ToastDuration.Long, 18);
                            await AXIAPIController.SynthesisToSpeakerAsync("A9858E34-16B8-4848-86D3-E117D042E8FB", $"정답이 아닙니다.");
                        }
                        break;
                    case "GoMenu":
                        navigationDrawer.IsOpen = true;
                        break;
                    case "GoMain":
                        // Returns to the start screen by resetting the result, switching to
                        // StandBy mode and tab 0, then clearing the entered name. Unlike
                        // CompleteCPREval, it also wipes the user name, guid, key and gender from
                        // every panel.
                        InitEvalResult();
                        await SetCheckCPROperationMode(CPROperationState.StandBy, true);
                        kindMethodTab.SelectedIndex = 0;
                        editUserName.Text = null;
                        foreach (var item in CPREvalltems) {
                            item.EvalUserName = null;
                            item.EvalUserGuid = null;
                            item.EvalUserKey = null;
                            item.EvalUserGender = null;
                            item.Update();
                        }
                        break;
                    case "EvalComplete":
                        // Outside reservation evaluation mode the command does nothing. Inside it,
                        // CanCompleteEvalMode decides whether the complete popup or the cancel
                        // popup opens.
                        if (!IsReservationEvalMode) {
                            break;
                        }
                        if (CanCompleteEvalMode) {
                            completeReservationpopup.IsOpen = true;
                        } else {
                            cancelReservationpopup.IsOpen = true;
                        }
                        
                        break;
                    case "CompleteCPREval":
                        // Same reset as GoMain without clearing the per-panel user fields, so the
                        // panels keep the trainee identity.
                        InitEvalResult();
                        await SetCheckCPROperationMode(CPROperationState.StandBy,true);
                        kindMethodTab.SelectedIndex = 0;
                        editUserName.Text = null;
                        break;
                    case "ExitShareContentMode":
                        shareContentView.IsVisible = false;
                        break;
                    case "StartSimulator":
                        // Starts the evaluation replay from the beginning. The RunCPRPlay and
                        // StopCPRPlay buttons are kept in opposite visibility, and every case that
                        // stops cprevalMediaElement restores the pair the same way.
                        InitCPREval();
                        cprevalMediaElement.SeekTo(TimeSpan.Zero);
                        cprevalMediaElement.Play();
                        RunCPRPlay.IsVisible = false;
                        StopCPRPlay.IsVisible = true;
                        break;
                    case "StopSimulator":
                        cprevalMediaElement.Stop();
                        RunCPRPlay.IsVisible = true;
                        StopCPRPlay.IsVisible = false;
                        break;
                    case "ViewCPRResultRecords":
                        // The result board is a shared instance that is reconfigured by SetParam
                        // on each open. It is then given a fixed 781 by 1250 size and pushed
                        // modally without animation.
                        var page = AXICPREvalResultBoardPage.Instance;
                        page.SetParam();
                        page.WidthRequest = 781;
                        page.HeightRequest = 1250;
                        await Shell.Current.Navigation.PushModalAsync(page,false);
                        break;
                    case "ShareData":
                        // Sharing needs full Internet access; any other NetworkAccess value shows
                        // an alert and ends the case before the progress grid appears.
                        if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet) {
                            await DisplayAlert("인터넷 연결확인", "이 기능은 인터넷이 연결된 상태에서 가능합니다. 인터넷연결을 확인하세요", "확인");
                            break;
                        }
                        // The progress grid stays visible while the upload runs and is hidden at
                        // the end of the case, whether the share succeeds, the file is missing, or
                        // the upload fails.
                        uploadprogGrid.IsVisible = true;
                        cprevalMediaElement.Stop();
                        RunCPRPlay.IsVisible = true;
                        StopCPRPlay.IsVisible = false;
                        // Only the first panel is shared, because the loop breaks after one pass.
                        // Its video file name comes from the panel data's EvalVideoFile property.
                        foreach (var item in CPREvalltems) {
                            var evalVideofile = item.Data.Properties.Get("EvalVideoFile") as string;
                            // The panel is skipped with no message when it has no video name or
                            // the named file is not in the app cache directory.
                            if (!(string.IsNullOrEmpty(evalVideofile) || !File.Exists(Path.Combine(FileSystem.CacheDirectory,evalVideofile)))) {
                                // The blob existence check means a video already in the container
                                // is not uploaded again, and the link is built straight away.
                                bool returnLink = await AICPRCloudServiceManagerV2.Instance.IsBolbExistsAsync(evalVideofile, axicprdatacontainer);
                                if (!returnLink) {
                                    var filePath = Path.Combine(FileSystem.CacheDirectory, evalVideofile);
                                    long fileSize = new FileInfo(filePath).Length;
                                    // The result of the upload is stored, and no link is built
                                    // when the upload fails.
                                    returnLink = await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(filePath, evalVideofile, axicprdatacontainer,new Progress<long>(progress => {
                                        // Progress is reported in bytes and turned into a fraction
                                        // of the file length. For example, 500,000 of 2,000,000
                                        // bytes gives 0.25 on the bar and "25.00%" in the label.
                                        uploadprogLabel.Text = $"1/2 심폐소생술 평가자료 임시 보관중... {(progress / (double)fileSize) * 100.0:F2}%";
                                        uploadprog.Progress = (progress / (double)fileSize);
                                    }),default(CancellationToken));
                                    Trace.WriteLine($"length ={fileSize}");
                                    if (!returnLink) {
                                        await DisplayAlert("전송오류", "영상전송중 오류가 발생했습니다. 인터넷 연결을 확인하세요", "확인");
                                        // This break leaves the panel loop, not only the if, so a
                                        // failed upload skips the share view and continues to
                                        // hiding the progress grid.
                                        break;
                                    }
                                }
                                // The share page variant depends on the panel data's name:
                                // "CPRDataP400" selects one endpoint, and "CPRData" or any other
                                // name falls to the default one. Both carry the data guid and the
                                // entity row key.
                                switch (item.Data.Name) {
                                    case "CPRDataP400":
                                        ShareUrl = $"http://www.cprshare.example/ishareadv?guid={item.Data?.Guid}&rowkey={item.CurrentAICPRDataItemEntity?.RowKey}";
                                        break;
                                    case "CPRData":
                                    default:
                                        ShareUrl = $"http://www.cprshare.example/ishare?guid={item.Data?.Guid}&rowkey={item.CurrentAICPRDataItemEntity?.RowKey}";
                                        break;
                                }
                                
                                // A missing entity or code link becomes an empty string, so the
                                // bound code view gets "" rather than null.
                                MicroCodeLink = item.CurrentAICPRDataItemEntity?.MicroCodeLink??"";
                                OnPropertyChanged("ShareUrl");
                                OnPropertyChanged("MicroCodeLink");
                                // The property changes are raised before the sound plays and the
                                // share view is shown, so the view opens with the new link values.
                                AudioHelper.Instance.PlayAudio("snsqrlink.mp3");
                                shareContentView.IsVisible = true;
                            }
                            break;
                        }
                        uploadprogGrid.IsVisible = false;
                        break;

                    case "ConnectCuratorbyBLE":
                            // The busy indicator covers the whole connection attempt and is hidden
                            // in both branches.
                            busyindicator.IsVisible = true;
                        if (!ServiceBLEManager.Instance.IsConnected) {
                            // Discovery by the device manager is switched off while the curator
                            // connection scans and switched back on after it. If
                            // StartScanningAndConnect throws, the flag is not reset here.
                            BluetoothDeviceServiceManager.Instance.DiscoveryDisable = true;
                            await ServiceBLEManager.Instance.StartScanningAndConnect();
                            BluetoothDeviceServiceManager.Instance.DiscoveryDisable = false;
                            }
                            else {
                            SystemMessageHelper.ToastMessage("메인화면과 이미 연결되어 있습니다.", ToastDuration.Long,18);
                            }
                            busyindicator.IsVisible = false;
                        break;

                    case "EditCPRParamers":
                        navigationDrawer.IsOpen = false;
                        // The drawer is closed before the parameter editor is pushed, so the
                        // drawer is not left open behind the modal page.
                        var popup = new CPREvalParamtersManager();
                        await Shell.Current.Navigation.PushModalAsync(popup);
                        break;
                    case "OpenCPREvalVideoPanel":
                        // Loads and plays the evaluation video of the first panel only; with no
                        // panels nothing opens.
                        foreach (var item in CPREvalltems) {
                            LoadAndPlayCPREvalVideo(item.Data);
                            break;
                        }
                        break;
                    case "ExitCPREvalVideoPanel":
                        cprevalMediaElement.Stop();
                        RunCPRPlay.IsVisible = true;
                        StopCPRPlay.IsVisible = false;
                        ClosePlayCPREvalVideo();
                        break;
                    case "ExitCPREvalResultPanel":
                        cprevalMediaElement.Stop();
                        RunCPRPlay.IsVisible = true;
                        StopCPRPlay.IsVisible = false;
                        shareContentView.IsVisible = false;
                        // Closing the result panel stops playback, hides the share view and clears
                        // both the video-player and result-show flags. Each flag is raised by name
                        // so bindings update.
                        IsCPREvalVideoPlayer = false;
                        OnPropertyChanged("IsCPREvalVideoPlayer");
                        IsCPREvalResultShow = false;
                        OnPropertyChanged("IsCPREvalResultShow");
                        break;
                    case "ExitStandByViewPanel":
                        // Leaving standby switches to reservation registration and puts focus in
                        // the name entry. Calling Stop before Start restarts sysTimerElpased from
                        // zero, even when it was already running.
                        await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration,true);
                        kindMethodTab.SelectedIndex = 0;
                        editUserName.Focus();
                        sysTimerElpased.Stop();
                        sysTimerElpased.Start();
                        break;
                    case "ExitPage":
                        await Navigation.PopModalAsync();
                        break;
                    case "OpenAEDVideo":
                        // The three video cases differ only in the index, 0, 1 or 2, into
                        // _videolist. The file must already exist in the cache directory;
                        // otherwise only a toast naming the file is shown. _videoplayIndex keeps
                        // the chosen index for other code.
                        _videoplayIndex = 0;
                        var aedvideo = _videolist[_videoplayIndex];
                        if (File.Exists(Path.Combine(FileSystem.CacheDirectory, aedvideo))) {
                            mediaElement.Source = MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, aedvideo));
                            mediaElement.Play();
                        } else {
                            SystemMessageHelper.ToastMessage($"{aedvideo} 동영상이 존재하지 않습니다.", ToastDuration.Long, 18);
                        }
                        break;
                    case "OpenCCVideo":
                        _videoplayIndex = 1;
                        var ccvideo = _videolist[_videoplayIndex];
                        if (File.Exists(Path.Combine(FileSystem.CacheDirectory, ccvideo))) {
                            mediaElement.Source = MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, ccvideo));
                            mediaElement.Play();
                        } else {
                            SystemMessageHelper.ToastMessage($"{ccvideo} 동영상이 존재하지 않습니다.", ToastDuration.Long, 18);
                        }
                        break;
                    case "OpenARVideo":
                        _videoplayIndex = 2;
                        var arvideo = _videolist[_videoplayIndex];
                        if (File.Exists(Path.Combine(FileSystem.CacheDirectory, arvideo))) {
                            mediaElement.Source = MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, arvideo));
                            mediaElement.Play();
                        } else {
                            SystemMessageHelper.ToastMessage($"{arvideo} 동영상이 존재하지 않습니다.", ToastDuration.Long, 18);
                        }
                        break;
                    case "PrintEvalCerificaitonPaper":
                    case "VideoPlayStop":
                        // The print command has no body of its own and falls into VideoPlayStop.
                        // Both queue VideoPlayStop on the dispatcher rather than calling it
                        // inline.
                        Dispatcher.Dispatch(VideoPlayStop);
                        break;
                    case "UpdateAPK":
                        // The update starts only when the update service reports one is ready;
                        // CanUpdate on the page is set first so bindings can reflect it.
                        if (UpdateServiceManager.Instance.CanUpdate) {
                            CanUpdate = true;
                            SystemMessageHelper.ToastMessage($"새로운 업데이트 버전: {UpdateServiceManager.Instance.VersionString}이 준비되었습니다. 업데이트를 준비합니다.", ToastDuration.Long, 18);
                            UpdateServiceManager.Instance.UpdateApk();
                        }
                        break;
                    case "RealtimeMode":
                         // Both device query commands do nothing without a connection. They send
                         // "SendDummy" first, wait 500 ms, and only then send the control command
                         // with "RealTimeCPRData" or "Status".
                         if (!BluetoothDeviceServiceManager.Instance.IsConnected) {
                           break;
                        }
                        await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                        await Task.Delay(500);
                         
                        await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "RealTimeCPRData");
                        break;
                    case "CheckCPRDevice":
                        if (!BluetoothDeviceServiceManager.Instance.IsConnected) {
                            break;
                        }
                        await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
                        await Task.Delay(500);
                        await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
                        break;
                    case "ViewVideo":
                        // The education page is wrapped in its own NavigationPage, so it can push
                        // pages inside the modal.
                        await Shell.Current.Navigation.PushModalAsync((new NavigationPage(new CPREducationPage())),false);
                        break;
                    case "ExitLinkTOSNSMode":
                        addUserControlView.IsVisible = false;
                        linkTOSNSControlView.IsVisible = false;
                        break;
                    case "LinkToSNS":
                        if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet) {
                            foreach (var item in CPREvalltems) {
                                // Only the first panel is checked, because the loop ends with
                                // break. If its evaluation is not complete, an alert is shown and
                                // no upload or link is made.
                                if (item.IsEvalCompleted) {
                                    uploadprogGrid.IsVisible = true;
                                    var evalVideofile = item.Data.Properties.Get("EvalVideoFile") as string;
                                    // As in ShareData, a panel without a cached video file is
                                    // passed over silently, and only the progress grid is hidden
                                    // afterwards.
                                    if (!(string.IsNullOrEmpty(evalVideofile) || !File.Exists(Path.Combine(FileSystem.CacheDirectory,evalVideofile)))) {
                                        bool returnLink = await AICPRCloudServiceManagerV2.Instance.IsBolbExistsAsync(evalVideofile, axicprdatacontainer);
                                        if (!returnLink) {

                                            var filePath = Path.Combine(FileSystem.CacheDirectory,evalVideofile);
                                            long fileSize = new FileInfo(filePath).Length;
                                            returnLink = await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(filePath, evalVideofile, axicprdatacontainer,new Progress<long>(progress => {
                                                uploadprog.Progress = (progress / (double)fileSize);
                                                uploadprogLabel.Text = $"1/2 심폐소생술 평가자료 임시 보관중... {(progress / (double)fileSize) * 100.0:F2}%";
                                            }),default(CancellationToken));
                                            if (returnLink) {
                                                Trace.WriteLine($"length ={fileSize}");
                                                // Here the link variant is chosen by the panel's
                                                // Version: "P400" selects one page, and "L330" or
                                                // any other value the default one.
                                                switch (item.Version) {
                                                    case "P400":
                                                        WebAppLinkUrl = $"http://www.cprshare.example/ishareadv?guid={item.Data.Guid}&rowkey={item.CurrentAICPRDataItemEntity.RowKey}";
                                                        break;
                                                    case "L330":
                                                    default:
                                                        WebAppLinkUrl = $"http://www.cprshare.example/ishare?guid={item.Data.Guid}&rowkey={item.CurrentAICPRDataItemEntity.RowKey}";
                                                        break;
                                                }
                                                MicroCodeLink = item.CurrentAICPRDataItemEntity.MicroCodeLink??"";
                                                linkTOSNSControlView.IsVisible = true;
                                                OnPropertyChanged("WebAppLinkUrl");
                                                OnPropertyChanged("MicroCodeLink");
                                                AudioHelper.Instance.PlayAudio("snsqrlink.mp3");
                                            } else {
                                                await DisplayAlert("전송오류", "영상전송중 오류가 발생했습니다. 인터넷 연결을 확인하세요", "확인");
                                            }
                                        }
                                        else {
                                                // A video already in the container takes this branch
                                                // and builds the same link without uploading.
                                                switch (item.Version) {
                                                    case "P400":
                                                        WebAppLinkUrl = $"http://www.cprshare.example/ishareadv?guid={item.Data.Guid}&rowkey={item.CurrentAICPRDataItemEntity.RowKey}";
                                                        break;
                                                    case "L330":
                                                    default:
                                                        WebAppLinkUrl = $"http://www.cprshare.example/ishare?guid={item.Data.Guid}&rowkey={item.CurrentAICPRDataItemEntity.RowKey}";
                                                        break;
                                                }
                                                MicroCodeLink = item.CurrentAICPRDataItemEntity.MicroCodeLink??"";
                                                linkTOSNSControlView.IsVisible = true;
                                                OnPropertyChanged("WebAppLinkUrl");
                                                OnPropertyChanged("MicroCodeLink");
                                                AudioHelper.Instance.PlayAudio("snsqrlink.mp3");
                                        }
                                    }
                                    // The grid is hidden after the link view is shown or the error
                                    // alert is closed, since the alerts are awaited.
                                    uploadprogGrid.IsVisible = false;
                                }
                                else {
                                    await DisplayAlert("확인", "평가가 완료되지 않았습니다.", "확인");
                                    uploadprogGrid.IsVisible = false;
                                }
                                break;
                            }
                        }
                        else {
                            await DisplayAlert("인터넷 연결확인", "이 기능은 인터넷이 연결된 상태에서 가능합니다. 인터넷연결을 확인하세요", "확인");
                        }
                        break;
                        case "AddEvalUser":
                            // The add-user link embeds the page's MicroCode. Setting
                            // IsVideoEducationMode to true then shows the education view that
                            // binds to it.
                            AddUSerUrl = $"http://www.cprshare.example/iam?microcode={MicroCode}";
                            Trace.WriteLine($"AddUSerUrl = {AddUSerUrl}");
                            OnPropertyChanged("AddUSerUrl");
                            IsVideoEducationMode = true;
                            OnPropertyChanged("IsVideoEducationMode");
                        break;
                    case "RemoveEvalUser":
                        // Removal happens only when the selected list item is an
                        // EvalUserViewModel; no selection, or another type, leaves EvalUserltems
                        // unchanged.
                        if (evalUserItemsListView.SelectedItem is EvalUserViewModel item1) {
                            EvalUserltems.Remove(item1);
                        }
                        break;
                    case "ExitAddUserMode":
                        addUserControlView.IsVisible = false;
                        linkTOSNSControlView.IsVisible = false;
                        mediaElement.Pause();
                        break;
                    case "SaveCPREnvData":
                        // The form is committed first so that CurrentCPREnvData holds the edited
                        // values before they are copied anywhere.
                        dataForm.Commit();
                        var docommondataItem = LocalStorageController.Instance.GetCommonDataItem();
                        foreach (var item in CPREvalltems) {
                            // Every panel's parser receives the cycle count, compression count,
                            // breath count and compression standby interval from the same settings
                            // object, and each panel is refreshed with Update.
                            item.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                            item.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                            item.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                            item.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                            item.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                            item.Update();
                        }
                        // The settings are stored as strings in the common data item, including
                        // the practice level, BLE mode flag and curator keys, which are not pushed
                        // to the panels. Nothing persists until SaveCommonDataItem runs below.
                        docommondataItem.Properties.Set("CycleCount", CurrentCPREnvData.CycleCount.ToString());
                        docommondataItem.Properties.Set("CCCount", CurrentCPREnvData.CCCount.ToString());
                        docommondataItem.Properties.Set("ARCount", CurrentCPREnvData.ARCount.ToString());
                        docommondataItem.Properties.Set("CCStandbyInterval", CurrentCPREnvData.CCStandbyInterval.ToString());
                        docommondataItem.Properties.Set("EvalPracticeLevel", CurrentCPREnvData.EvalPracticeLevel.ToString());
                        docommondataItem.Properties.Set("BLEModeEnable", CurrentCPREnvData.BLEModeEnable.ToString());
                        docommondataItem.Properties.Set("CuratorGroupKey", CurrentCPREnvData.CuratorGroupKey);
                        docommondataItem.Properties.Set("CuratorKey", CurrentCPREnvData.CuratorKey);
                        Trace.WriteLine($"CycleCount = {CurrentCPREnvData.CycleCount}, CCCount = {CurrentCPREnvData.CCCount} ARCount = {CurrentCPREnvData.ARCount} ");
                        LocalStorageController.Instance.SaveCommonDataItem();
                        await DisplayAlert("확인",$"반복횟수: {CurrentCPREnvData.CycleCount}, 가슴압박: {CurrentCPREnvData.CCCount}회  인공호흡: {CurrentCPREnvData.ARCount}회로 설정했습니다. ", "확인");
                        // CurrentCPREnvData is refreshed only after the confirmation alert is
                        // closed.
                        CurrentCPREnvData.Update();
                        break;

                    case "DeleteChatData":
                        // 무시한다.
                        LocalStorageController.Instance.GetAXICPRDataItem();
                        LocalStorageController.Instance.SaveAXICPRDataItem();
                        break;
                    case "DoEvalCPR":
                        // Entering evaluation stops both timers before PlayAndStop is queued on
                        // the dispatcher; leaving it stops them as well without restarting either.
                        IsEnableCPREval = true;
                        OnPropertyChanged("IsEnableCPREval");
                        timer.Stop();
                        updatetimer.Stop();
                        Dispatcher.Dispatch(PlayAndStop);
                        break;
                    case "ExitCPREval":
                        IsEnableCPREval = false;
                        OnPropertyChanged("IsEnableCPREval");
                        timer.Stop();
                        updatetimer.Stop();
                        break;
                    case "ConnectDeviceDirect":
                        var commondataItem = LocalStorageController.Instance.GetAXICPRDataItem();
                        // Without Bluetooth permission or status, access is requested and the case
                        // ends; the user has to send the command again.
                        if (!await CheckBluetoothStatus()) {
                            await RequestBluetoothAccess();
                            break;
                        }
                        // LastConnectedDevice holds a device id as a string; new Guid throws a
                        // FormatException if the stored text is not in a GUID format.
                        var lastconnectdevice = commondataItem.Properties.Get("LastConnectedDevice") as string;
                        // When the radio is off it is switched on and given one second before
                        // connecting. In both branches, a stored device is reconnected by id, and
                        // with none stored a scan-and-connect runs instead.
                        if (!BluetoothDeviceServiceManager.Instance.IsOn()) {
                            await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                            await Task.Delay(1000);
                            if (!string.IsNullOrEmpty(lastconnectdevice)) {
                                await BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(lastconnectdevice));
                            } else {
                                await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }
                        } else {
                            if (!string.IsNullOrEmpty(lastconnectdevice)) {
                                await BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(lastconnectdevice));
                            } else {
                                await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                            }
                        }

                        break;
                    case "FindDevice":
                            var commondataItem1 = LocalStorageController.Instance.GetAXICPRDataItem();
                            // Every path ends in StartScanningAndConnect. The status check only
                            // decides whether access is requested first, and the radio is switched
                            // on with a one-second wait when it is off.
                            if (!await CheckBluetoothStatus()) {
                                await RequestBluetoothAccess();
                                if (!BluetoothDeviceServiceManager.Instance.IsOn()) {
                                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                    await Task.Delay(1000);
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                } else {
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                }
                            }
                            else {
                                if (!BluetoothDeviceServiceManager.Instance.IsOn()) {
                                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                    await Task.Delay(1000);
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                } else {
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                }
                            }
                        break;
                    case "DisConnect":
                            var commondataItem2 = LocalStorageController.Instance.GetAXICPRDataItem();
                            // Disconnecting is skipped when nothing is connected.
                            if (!BluetoothDeviceServiceManager.Instance.IsConnected) {
                                break;
                            }
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("DisconnectDevice");
                            // Removing LastConnectedDevice makes a later ConnectDeviceDirect scan
                            // for a device instead of reconnecting the one just dropped.
                            commondataItem2.Properties.Remove("LastConnectedDevice");
                            LocalStorageController.Instance.SaveAXICPRDataItem();

                        break;
                    case "DisConnectSelected":
                        var selected = btDeviceItemsListView.SelectedItem as BTDevice;
                        if (selected != null) {
                            var name = selected.Name;
                           
                            // Nothing happens unless a BTDevice is selected and the user confirms
                            // the prompt.
                            var request = await DisplayAlert("장치 연결", $"장치{name} 연결을 해제합니다. 계속할까요?", "연결해제", "취소");
                           
                            if (request) {
                                busyindicator.IsVisible = true;
                                try {
                                    //이 장치가 메인장치 인경우 분리
                                    BluetoothDeviceServiceManager.Instance.DisconnectAll();
                                    var btListItem3 = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");
                                    if (btListItem3 != null) {
                                        btListItem3.Items.RemoveAll(x => x.GetParameterValue("BTDeviceName") as string == name);
                                        LocalStorageController.Instance.SaveAXICPRDataItem();
                                    }
                                    BTDeviceltems.Remove(selected);
                                    // Panels are matched to the device by name; every match is
                                    // disconnected, disposed and removed from CPREvalltems.
                                    var cprevalpanels = CPREvalltems.Where(x => x.Device.Name == name);
                                    if (cprevalpanels != null && cprevalpanels.Count() > 0) {
                                        // The matches are copied to a list first, because removing
                                        // panels from CPREvalltems while enumerating the lazy
                                        // Where query over it would invalidate the enumeration.
                                        var cprevels = cprevalpanels.ToList();
                                        foreach (var device in cprevels) {
                                            // 나머지 연결 장치도 분리
                                            await BluetoothDeviceServiceManager.Instance.Disconnect(device.Device);
                                            device.Dispose();
                                            CPREvalltems.Remove(device);
                                        }
                                    }
                                } catch (Exception) {
                                }
                                // Any exception in the block is discarded, so the busy indicator
                                // is hidden and the success alert is shown whether or not every
                                // step completed.
                                busyindicator.IsVisible = false;
                                
                                await DisplayAlert("장치 연결", $"장치{name} 연결을 해제했습니다.", "확인");
                            }
                        }
                        
                        
                        break;
                        case "DisconnectAll":
                        var answer = await DisplayAlert("장치 연결", "모든 장치 연결을 해제합니다. 계속할까요?", "연결해제", "취소");
                        if (answer) {
                            busyindicator.IsVisible = true;
                            // Tears down in order: all connections, the stored device list (saved
                            // when present), the on-screen list, then each panel is disconnected
                            // and disposed. CPREvalltems is cleared only after the loop, since the
                            // loop enumerates it.
                            BluetoothDeviceServiceManager.Instance.DisconnectAll();
                            var btListItem = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");
                            if (btListItem != null) {
                                btListItem.Items.Clear();
                                LocalStorageController.Instance.SaveAXICPRDataItem();
                            }
                            BTDeviceltems.Clear();
                            foreach (var device in CPREvalltems) {
                                await BluetoothDeviceServiceManager.Instance.Disconnect(device.Device);
                                device.Dispose();
                            }
                            CPREvalltems.Clear();
                            busyindicator.IsVisible = false;
                            await DisplayAlert("장치 연결", "모든 장치 연결을 해제했습니다.", "확인");
                        }
                        break;
                        case "ExitPELTAVIABook":
                            IsEnablePELTAVIABook = false;
                            OnPropertyChanged("IsEnablePELTAVIABook");
                            break;

                        case "BTDeviceItemSelect":
                            break;
                        // A selected device is connected only from the Disconnected or Limited
                        // state; Connected and Connecting states just show a toast.
                        case "ConnectSelected":
                            var selected1 = btDeviceItemsListView.SelectedItem as BTDevice;
                            if (selected1 != null) {
                                busyindicator.IsVisible = true;
                                try {
                                        if (selected1.Device != null) {
                                        switch (selected1.Device.State) {
                                            case Plugin.BLE.Abstractions.DeviceState.Connected:
                                                SystemMessageHelper.ToastMessage($"{selected1.Name}는 이미 연결되어있습니다.", ToastDuration.Long,18);
                                                break;
                                            case Plugin.BLE.Abstractions.DeviceState.Connecting:
                                                SystemMessageHelper.ToastMessage($"{selected1.Name}는 이미 연결이 진행되고 있습니다.", ToastDuration.Long,18);
                                                break;
                                            case Plugin.BLE.Abstractions.DeviceState.Disconnected:
                                            case Plugin.BLE.Abstractions.DeviceState.Limited:
                                                // Connecting a new device first clears every
                                                // existing connection, the stored list and all
                                                // panels. Only one device panel exists after this
                                                // case.
                                                BluetoothDeviceServiceManager.Instance.DisconnectAll();
                                                var btListItem = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");
                                                if (btListItem != null) {
                                                    btListItem.Items.Clear();
                                                    LocalStorageController.Instance.SaveAXICPRDataItem();
                                                }
                                                 
                                                foreach (var device in CPREvalltems) {
                                                    await BluetoothDeviceServiceManager.Instance.Disconnect(device.Device);
                                                    device.Dispose();
                                                }
                                                CPREvalltems.Clear();
                                                // One upper-case GUID ties the new panel to its
                                                // command parameters: Select, Reconnect, StartEval,
                                                // LongPressed and ViewCPRResultPanel all carry the
                                                // same Guid.
                                                var commandid = Guid.NewGuid();
                                                var guid = commandid.ToString().ToUpper();
                                                // The panel is sized to the scroll view's current
                                                // height and starts with a connecting description.
                                                // It is added to CPREvalltems before the connection
                                                // attempt, so it appears while connecting.
                                                var newItem = new CPREvalPanel() {
                                                    Height=scrollView.Height,
                                    Name = selected1.Device.Name,
                                    Description = "연결중...",
                                    Icon = "internet_connection.png",
                                                    CPREvalPanelContent = new AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView(selected1.Device),
                                                    Guid = guid,
                                    MDXItemCommand = MDXContentItemCommand,
                                    CurrentCommandParamData = new CommandParamData() { Guid = guid, CommandParam = "Select" },
                                    CurrentCommandParamDataReconnect = new CommandParamData() { Guid = guid, CommandParam = "Reconnect" },
                                    CurrentCommandParamDataStartEval = new CommandParamData() { Guid = guid, CommandParam = "StartEval" },
                                    CurrentLongPressedCommandParamData = new CommandParamData() { Guid = guid, CommandParam = "LongPressed" },
                                    CurrentCommandParamDataViewCPRResult = new CommandParamData() { Guid = guid, CommandParam = "ViewCPRResultPanel" },
                                              };
                                             
                                                CPREvalltems.Add(newItem);

                                            SystemMessageHelper.ToastMessage($"{selected1.Name}와 연결을 시도합니다.", ToastDuration.Long,18);
                                    // ConnectKnown returns whether the attempt started; false
                                    // shows an alert asking to retry, and the panel added above
                                    // stays in the list.
                                    if (await BluetoothDeviceServiceManager.Instance.ConnectKnown(selected1.Device)) {
                                                        SystemMessageHelper.ToastMessage($"{selected1.Name}와 연결됩니다. 잠시 기다리세요", ToastDuration.Long,18);
                                        } else {
                                                        await DisplayAlert("블루트스 연결오류", $"{selected1.Name}을 연결할수 없습니다. 점시후 연결을 다시 시도하세요", "확인");
                                            }
                                        
                                            break;
                                    }
                                    } else {
                                                // A selected entry with no underlying device gets a
                                                // toast asking the user to connect again.
                                                SystemMessageHelper.ToastMessage($"{selected1?.Name}와 연결되 않았습니다. 다시 연결해 주세요", ToastDuration.Long,18);
                                    }
                                } catch (Exception ex) {
                                // Any exception is shown in an alert with its message, the inner
                                // message and the stack trace. The busy indicator is hidden
                                // afterwards in both outcomes.
                                Exception ex1 = ex;
                                await DisplayAlert("블루트스 연결오류", $"{ex1.Message}{ex1.InnerException?.Message} {ex1.StackTrace}", "확인");
                                }
                                busyindicator.IsVisible = false;
                            }
                            break;
                    case "ReconnectDevice":
                        busyindicator.IsVisible = true;
                        // Names come from each stored device entry's LastConnectedDeviceName, and
                        // empty names are skipped. With no stored list or no names, the case only
                        // hides the busy indicator.
                        var btListItem2 = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");
                        var devicenames = new List<string>();
                        if (btListItem2 != null) {
                        foreach (var item in btListItem2.Items) {
                                var devicename = item.Properties.Get("LastConnectedDeviceName") as string;
                                if (!string.IsNullOrEmpty(devicename)) {
                                   devicenames.Add(devicename);
                           }
                        }
                        }
                        if (devicenames.Count > 0) {
                            SystemMessageHelper.ToastMessage($"CPR 장치{devicenames.FirstOrDefault()}에  연결을 시도합니다.", ToastDuration.Long,18);

                            // A scan looks for the listed names. Each device it returns gets its
                            // own ConnectKnown attempt, with a toast for each failure.
                            var reconnectdevices = await BluetoothDeviceServiceManager.Instance.ConnectWithScan(devicenames);
                            if (reconnectdevices != null) {
                                foreach (var item in reconnectdevices) {
                                    var isconnectd = await BluetoothDeviceServiceManager.Instance.ConnectKnown(item);
                                    if (!isconnectd) {
                                        SystemMessageHelper.ToastMessage($"CPR 장치{item.Name}에  연결할수 없습니다.", ToastDuration.Long,18);
                                    }
                                }
                                // HasReconnectView is cleared when the scan returns a device list,
                                // even if single connections failed, and set when the scan returns
                                // null, so the reconnect view appears only then.
                                HasReconnectView = false;
                                OnPropertyChanged("HasReconnectView");
                            } else {
                                HasReconnectView = true;
                                OnPropertyChanged("HasReconnectView");
                                SystemMessageHelper.ToastMessage($"CPR 장치{devicenames.FirstOrDefault()}에  연결할수 없습니다.", ToastDuration.Long,18);
                            }
                        }
                        busyindicator.IsVisible = false;
                        break;
                    case "RemoveFromDisk":
                        // Both disk commands persist the common data item right away. Removing and
                        // saving show the same alert text built from the current message entry.
                        LocalStorageController.Instance.GetCommonDataItem().Properties.Remove("CuratorShareMicroCode");
                        LocalStorageController.Instance.SaveCommonDataItem();
                        await DisplayAlert("확인",$"큐레이터 [{editMessage.Text}]를 공유합니다.", "확인");
                        break;
                    case "SaveToDisk":
                        LocalStorageController.Instance.GetCommonDataItem().Properties.Set("CuratorShareMicroCode",editMessage.Text);
                        LocalStorageController.Instance.SaveCommonDataItem();
                        await DisplayAlert("확인",$"큐레이터 [{editMessage.Text}]를 공유합니다.", "확인");
                        break;
                    case "SkipVideoEducation":
                        // Skipping marks the video education as complete, pauses the player, hides
                        // the education view and moves to tab 2.
                        _videoEducationModeComplete = true;
                        mediaElement.Pause();
                        IsVideoEducationMode = false;
                        OnPropertyChanged("IsVideoEducationMode");
                        kindMethodTab.SelectedIndex = 2;
                        break;
                    case "GoSelfTrainingMode":
                        Dispatcher.Dispatch(StartSelfTrainingMode);
                        break;
                    case "RestartCPREval":
                        // The start popup is 80% of the page size; for example, a page of 800 by
                        // 1280 gives 640 by 1024.
                        var startPopup = new CPREvalStartPopup() { Size = new Size(Width * 0.8, Height * 0.8) };
                        var popupResult = await this.ShowPopupAsync(startPopup, CancellationToken.None);
                        // The restart runs only when the popup returns a bool that is true. A
                        // false result, or any non-bool result such as null, leaves the current
                        // evaluation as it is.
                        if (popupResult is bool timeout) {
                            Trace.WriteLine($"Timeout = {timeout}");
                            if (timeout) {
                                Dispatcher.Dispatch(RestartCPREvalMode);
                            }
                        }
                        break;
                    case "ScanRequest":
                        var setting = LocalStorageController.Instance.GetAXICPRDataItem();
                        try {
                            // The device list is cleared only when Bluetooth status is available;
                            // otherwise access is requested and the previous list stays.
                            if (await this.CheckBluetoothStatus()) {
                            BTDeviceltems.Clear();
                                if (!BluetoothDeviceServiceManager.Instance.IsOn()) {
                                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                    await Task.Delay(1000);
                                    // Auto-connect is turned off and FoundBTDevice replaced with
                                    // an empty list before scanning, so the list built below holds
                                    // only devices found by this scan. Auto-connect is turned back
                                    // on once the list is filled.
                                    BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                                    BluetoothDeviceServiceManager.Instance.FoundBTDevice = new List<Plugin.BLE.Abstractions.Contracts.IDevice>();
                                    busyindicator.IsVisible = true;
                                    BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    // Each found device becomes a list entry whose description is
                                    // its connection state at the time of the scan.
                                    foreach (var del in BluetoothDeviceServiceManager.Instance.FoundBTDevice) {
                                        Trace.WriteLine($"{del.Name} = {del.State}");
                                        var item = new BTDevice() { Device = del, Name = del.Name };
                                        item.Description = $"{del.State}";
                                        BTDeviceltems.Add(item);
                                    }
                                    BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                                    busyindicator.IsVisible = false;

                                }
                                else {
                                    // Same scan as the branch above, without turning the radio on
                                    // or waiting one second.
                                    BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                                    BluetoothDeviceServiceManager.Instance.FoundBTDevice = new List<Plugin.BLE.Abstractions.Contracts.IDevice>();
                                    busyindicator.IsVisible = true;
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    foreach (var del in BluetoothDeviceServiceManager.Instance.FoundBTDevice) {
                                        Trace.WriteLine($"{del.Name} = {del.State}");
                                        var item = new BTDevice() { Device = del, Name = del.Name };
                                        item.Description = $"{del.State}";
                                        BTDeviceltems.Add(item);
                                    }
                                    BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                                    busyindicator.IsVisible = false;

                                }
                            }
                            else {
                                await this.RequestBluetoothAccess();
                            }
                        } catch (Exception ex) {
                            // A failure during the scan is shown as a toast, written to the trace
                            // with its stack, and followed by a new Bluetooth access request.
                            SystemMessageHelper.ToastMessage($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", ToastDuration.Long,18);
                            Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                            await this.RequestBluetoothAccess();
                        }
                        break;

            }
                // Pairs with the entry trace. Because every awaited step finishes first, the two
                // lines bracket the whole handling of the command.
                Trace.WriteLine($"NavigateCommand = {param}");
        }

}
