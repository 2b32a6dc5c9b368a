/*
 * Dispatches the main page's named commands through one switch over the command string. The cases
 * cover evaluation video playback, sharing evaluation videos through cloud upload and links,
 * Bluetooth scanning, connection and disconnection, settings saved to local storage, and moves
 * between reservation, video-education and self-training states. Several cases read page state
 * that is set elsewhere, such as CPREvalltems, the current reservation entity and the
 * education-complete flag. They toggle overlays whose bound properties are announced with
 * OnPropertyChanged. Local functions at the end of the method send device commands, build share
 * links, report upload progress and match devices by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Camera.MAUI;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using DravaRen.Data;
using DravaRen.Helpers;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using VelleRio.CloudService.Azure.CloudServices;

namespace TalmeRix;

/// <summary>
/// This Page class implements the Main page of the CPR Curator.
/// 큐레이터 메인 페이지
/// </summary>
public partial class TalmeRixProPage : ContentPage
{
    /// <summary>
    /// Executes a navigation command of the page.
    /// </summary>
    /// <param name="param">command name</param>
    private async Task ExecuteNavigateCommand(string param)
    {
        // The command name is traced on entry and again after the switch, so the two trace lines
        // bracket whatever work the chosen case awaits.
        Trace.WriteLine("NavigateCommand = " + param);

        // Cases match the exact, case-sensitive command string; an unknown name falls to the
        // default case and does nothing.
        switch (param)
        {
            case "DownloadVideo":
                await DownloadCPRContent(true);
                break;

            case "ExitShareContentMode":
                shareContentView.IsVisible = false;
                break;

            case "StartSimulator":
                // InitCPREval runs first, then the media is rewound to zero, so each start plays
                // from the beginning rather than resuming where it stopped.
                InitCPREval();
                cprevalMediaElement.SeekTo(TimeSpan.Zero);
                cprevalMediaElement.Play();
                // RunCPRPlay and StopCPRPlay are kept as an exclusive pair across the cases:
                // exactly one is visible, here the stop button while playing.
                RunCPRPlay.IsVisible = false;
                StopCPRPlay.IsVisible = true;
                break;

            case "StopSimulator":
                cprevalMediaElement.Stop();
                RunCPRPlay.IsVisible = true;
                StopCPRPlay.IsVisible = false;
                break;

            case "ShareData":
                // Only full internet access passes; every other NetworkAccess value, including
                // constrained or local access, leads to the alert in the else branch.
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    // The progress grid is shown and playback is stopped before any upload begins.
                    uploadprogGrid.IsVisible = true;
                    cprevalMediaElement.Stop();
                    RunCPRPlay.IsVisible = true;
                    StopCPRPlay.IsVisible = false;

                    // Every path through this loop body ends in a break, so only the first panel
                    // in CPREvalltems is considered; with no panels nothing is shared and the grid
                    // is hidden again.
                    foreach (var cprevalItem in CPREvalltems)
                    {
                        string evalVideoFile = cprevalItem.Data.Properties.Get("EvalVideoFile") as string;

                        // A panel with no recorded video file name, or whose file is gone from the
                        // cache directory, ends sharing with no link and no message.
                        if (string.IsNullOrEmpty(evalVideoFile) || !File.Exists(System.IO.Path.Combine(FileSystem.CacheDirectory, evalVideoFile)))
                        {
                            break;
                        }

                        // The upload is skipped when a blob with that name already exists in the
                        // container, so sharing again reuses the stored video and goes straight to
                        // the link.
                        if (!await CloudServices.AICPRCloudServiceManagerV2.Instance.IsBolbExistsAsync(evalVideoFile, axicprdatacontainer))
                        {
                            string filePath = System.IO.Path.Combine(FileSystem.CacheDirectory, evalVideoFile);
                            // The length is read once so the progress callback can turn uploaded
                            // byte counts into a fraction of the whole file.
                            long length = new FileInfo(filePath).Length;

                            // The boolean result of the upload is checked here, as in
                            // LinkToSNS, so the share link is shown only after a successful
                            // upload.
                            bool isUploaded = await CloudServices.AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(filePath, evalVideoFile, axicprdatacontainer, new Progress<long>(uploaded => UpdateUploadProgress(length, uploaded)), null);

                            if (!isUploaded)
                            {
                                await DisplayAlert("전송오류", "영상전송중 오류가 발생했습니다. 인터넷 연결을 확인하세요", "확인");
                                break;
                            }

                            Trace.WriteLine($"length ={length}");
                        }

                        // The link form depends on the panel data's Name: CPRDataP400 selects one
                        // form, any other name the other; both carry the data Guid and the entity
                        // RowKey as query values.
                        switch (cprevalItem.Data.Name)
                        {
                            case "CPRDataP400":
                                ShareUrl = "http://www.share-portal.example/ishareadv?guid=" + cprevalItem.Data?.Guid + "&rowkey=" + cprevalItem.CurrentAICPRDataItemEntity?.RowKey;
                                break;

                            default:
                                ShareUrl = "http://www.share-portal.example/ishare?guid=" + cprevalItem.Data?.Guid + "&rowkey=" + cprevalItem.CurrentAICPRDataItemEntity?.RowKey;
                                break;
                        }

                        // A missing entity or a null link becomes an empty string, so the bound
                        // value is never null.
                        MicroCodeLink = cprevalItem.CurrentAICPRDataItemEntity?.MicroCodeLink ?? "";
                        // Change notices are raised by name so the bound share view picks up the
                        // new link and code before it is shown.
                        OnPropertyChanged("ShareUrl");
                        OnPropertyChanged("MicroCodeLink");
                        Helpers.AudioHelper.Instance.PlayAudio("snsqrlink.mp3");
                        shareContentView.IsVisible = true;
                        break;
                    }

                    // Reached after any break in the loop, so the progress grid is hidden whether
                    // sharing succeeded, failed, or found no file.
                    uploadprogGrid.IsVisible = false;
                }
                else
                {
                    await DisplayAlert("인터넷 연결확인", "이 기능은 인터넷이 연결된 상태에서 가능합니다. 인터넷연결을 확인하세요", "확인");
                }
                break;

            case "OpenCPREvalVideoPanel":
                // The loop breaks after its first pass, so only the first panel's video is loaded;
                // an empty collection loads nothing.
                foreach (var cprevalItem in CPREvalltems)
                {
                    LoadAndPlayCPREvalVideo(cprevalItem.Data);
                    break;
                }
                break;

            case "ExitCPREvalVideoPanel":
                // Playback is stopped and the buttons reset before the video panel is closed.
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
                // The player and the result view are cleared together, each with its own change
                // notice.
                IsCPREvalVideoPlayer = false;
                OnPropertyChanged("IsCPREvalVideoPlayer");
                IsCPREvalResultShow = false;
                OnPropertyChanged("IsCPREvalResultShow");
                break;

            case "ExitStandByViewPanel":
                {
                    // The wake-up goes over the service BLE link when it is connected; otherwise
                    // it is published to the current micro code and false comes back.
                    bool sentByBLE = await SendCPRDeviceCommand("WakeUp");

                    // The second argument is true exactly when the wake-up was not sent over BLE.
                    await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration, !sentByBLE);

                    // After focus moves to the registration code entry, sysTimerElpased is stopped
                    // and then started, restarting it as the stand-by view is left; BLE
                    // reconnection is awaited last.
                    editRegCode.Focus();
                    sysTimerElpased.Stop();
                    sysTimerElpased.Start();

                    await ReconnectBLE();
                }
                break;

            case "EvalComplete":
                // Outside reservation evaluation mode this command does nothing; inside it,
                // CanCompleteEvalMode chooses between the completion popup and the cancellation
                // popup.
                if (IsReservationEvalMode)
                {
                    if (CanCompleteEvalMode)
                    {
                        completeReservationpopup.IsOpen = true;
                    }
                    else
                    {
                        cancelReservationpopup.IsOpen = true;
                    }
                }
                break;

            case "ConnectCuratorbyBLE":
                // This case only reports an existing connection to the main screen; when not
                // connected, the busy indicator is shown and hidden with no other effect.
                busyindicator.IsVisible = true;

                if (DeviceService.ServiceBLEManager.Instance.IsConnected)
                {
                    SystemMessageHelper.ToastMessage("메인화면과 이미 연결되어 있습니다.", ToastDuration.Long, 18);
                }

                busyindicator.IsVisible = false;
                break;

            case "EditCPRParamers":
                // The drawer is closed before the parameter manager is pushed as a modal page.
                navigationDrawer.IsOpen = false;
                await Shell.Current.Navigation.PushModalAsync(new CPREvalParamtersManager());
                break;

            case "GoCheckReservation":
                // While a reservation is in progress past the registration step, the command is
                // refused with a toast and a spoken notice naming the reservation holder;
                // otherwise the device is woken and the page returns to registration, as in
                // ExitStandByViewPanel but without the timer restart or BLE reconnect.
                if (IsReservationEvalMode && CurrentCPROperationState != CPROperationState.ReservationRegisteration)
                {
                    SystemMessageHelper.ToastMessage(CurrentPELTAVIACuratorReservationDataEntity?.Name + "님의 심소생술 훈련이 진행중입니다.", ToastDuration.Long, 18);

                    await TextToSpeech.Default.SpeakAsync(CurrentPELTAVIACuratorReservationDataEntity?.Name + "님의 심소생술 훈련이 진행중입니다. 평가를 취소하거나 계속 진행해주세요").ConfigureAwait(false);
                }
                else
                {
                    bool sentByBLE = await SendCPRDeviceCommand("WakeUp");

                    await SetCheckCPROperationMode(CPROperationState.ReservationRegisteration, !sentByBLE);

                    editRegCode.Focus();
                }
                break;

            case "CheckRegisteration":
                await CheckRegisteration();
                break;

            case "VideoClick":
                {
                    // The camera is stopped, given a one-second pause, then started again; both
                    // results are only traced, so the user sees no report of either outcome.
                    CameraResult cameraResult = await cameraView.StopCameraAsync();
                    Trace.WriteLine("StopCameraAsync = " + cameraResult.ToString());

                    await Task.Delay(1000);

                    cameraResult = await cameraView.StartCameraAsync();
                    Trace.WriteLine("StartCameraAsync = " + cameraResult.ToString());
                }
                break;

            case "UpdateAPK":
                // Nothing happens unless the update service reports that an update is available;
                // CanUpdate is set and a toast naming the version is shown before UpdateApk is
                // called.
                if (Services.UpdateServiceManager.Instance.CanUpdate)
                {
                    CanUpdate = true;
                    SystemMessageHelper.ToastMessage("새로운 업데이트 버전: " + Services.UpdateServiceManager.Instance.VersionString + "이 준비되었습니다. 업데이트를 준비합니다.", ToastDuration.Long, 18);
                    Services.UpdateServiceManager.Instance.UpdateApk();
                }
                break;

            case "SaveCPREnvData":
                {
                    // Commit must come before the reads of CurrentCPREnvData below, which take the
                    // settings the form holds.
                    dataForm.Commit();

                    DataItem commonDataItem = LocalStorageController.Instance.GetCommonDataItem();

                    // Each panel's parser gets the new cycle, compression, ventilation and
                    // standby-interval limits, and Update is called on the panel only after all
                    // four are set.
                    foreach (var cprevalItem in CPREvalltems)
                    {
                        cprevalItem.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                        cprevalItem.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                        cprevalItem.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                        cprevalItem.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                        cprevalItem.Update();
                    }

                    // Every setting is stored as a string in the common data item, including the
                    // practice level, BLE mode flag and curator keys that the panels do not
                    // receive; the single SaveCommonDataItem call below persists them together.
                    commonDataItem.Properties.Set<string>("CycleCount", CurrentCPREnvData.CycleCount.ToString());
                    commonDataItem.Properties.Set<string>("CCCount", CurrentCPREnvData.CCCount.ToString());
                    commonDataItem.Properties.Set<string>("ARCount", CurrentCPREnvData.ARCount.ToString());
                    commonDataItem.Properties.Set<string>("CCStandbyInterval", CurrentCPREnvData.CCStandbyInterval.ToString());
                    commonDataItem.Properties.Set<string>("EvalPracticeLevel", CurrentCPREnvData.EvalPracticeLevel.ToString());
                    commonDataItem.Properties.Set<string>("BLEModeEnable", CurrentCPREnvData.BLEModeEnable.ToString());
                    commonDataItem.Properties.Set<string>("CuratorGroupKey", CurrentCPREnvData.CuratorGroupKey);
                    commonDataItem.Properties.Set<string>("CuratorKey", CurrentCPREnvData.CuratorKey);

                    Trace.WriteLine($"CycleCount = {CurrentCPREnvData.CycleCount}, CCCount = {CurrentCPREnvData.CCCount} ARCount = {CurrentCPREnvData.ARCount} ");

                    LocalStorageController.Instance.SaveCommonDataItem();

                    // The confirmation repeats the three counts just saved;
                    // CurrentCPREnvData.Update runs only after the user dismisses it.
                    await DisplayAlert("확인", $"반복횟수: {CurrentCPREnvData.CycleCount}, 가슴압박: {CurrentCPREnvData.CCCount}회  인공호흡: {CurrentCPREnvData.ARCount}회로 설정했습니다. ", "확인");

                    CurrentCPREnvData.Update();
                }
                break;

            case "SaveToDisk":
                // The text in editMessage is stored under CuratorShareMicroCode in the common item
                // and saved at once.
                LocalStorageController.Instance.GetCommonDataItem().Properties.Set<string>("CuratorShareMicroCode", editMessage.Text);
                LocalStorageController.Instance.SaveCommonDataItem();

                await DisplayAlert("확인", "큐레이터 [" + editMessage.Text + "]를 공유합니다.", "확인");
                break;

            case "RemoveFromDisk":
                // Removing the key and saving leaves the common item with no shared micro code.
                LocalStorageController.Instance.GetCommonDataItem().Properties.Remove("CuratorShareMicroCode");
                LocalStorageController.Instance.SaveCommonDataItem();

                await DisplayAlert("확인", "큐레이터 [" + editMessage.Text + "]를 공유합니다.", "확인");
                break;

            case "ReconnectDevice":
                busyindicator.IsVisible = true;

                try
                {
                    // Names come from LastConnectedDeviceName on each stored device entry; a
                    // missing list or blank names leave the list empty, and then nothing is
                    // attempted beyond showing the busy indicator.
                    DataItem bluetoothDeviceList = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");

                    List<string> deviceNames = new List<string>();

                    // This unbraced if governs the whole foreach that follows.
                    if (bluetoothDeviceList != null)
                    foreach (DataItem deviceItem in bluetoothDeviceList.Items)
                    {
                        string deviceName = deviceItem.Properties.Get("LastConnectedDeviceName") as string;

                        if (!string.IsNullOrEmpty(deviceName))
                        {
                            deviceNames.Add(deviceName);
                        }
                    }

                    if (deviceNames.Count > 0)
                    {
                        // The toast names only the first stored device, though every collected
                        // name is passed to the scan.
                        SystemMessageHelper.ToastMessage("CPR 장치" + deviceNames.FirstOrDefault() + "에  연결을 시도합니다.", ToastDuration.Long, 18);

                        // A null result shows the reconnect view; otherwise each returned device
                        // gets ConnectKnown with a toast for any that fails, and the reconnect
                        // view is hidden even when some failed.
                        List<IDevice> devices = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectWithScan(deviceNames);

                        if (devices != null)
                        {
                            foreach (IDevice device in devices)
                            {
                                if (!await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(device))
                                {
                                    SystemMessageHelper.ToastMessage("CPR 장치" + device.Name + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                                }
                            }

                            HasReconnectView = false;
                            OnPropertyChanged("HasReconnectView");
                        }
                        else
                        {
                            HasReconnectView = true;
                            OnPropertyChanged("HasReconnectView");

                            SystemMessageHelper.ToastMessage("CPR 장치" + deviceNames.FirstOrDefault() + "에  연결할수 없습니다.", ToastDuration.Long, 18);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error display goes through the dispatcher so the toast is raised on the
                    // UI thread; the busy indicator is still cleared after the catch.
                    Dispatcher.Dispatch(() => ShowReconnectError(ex));
                }

                busyindicator.IsVisible = false;
                break;

            case "ExitPage":
                // Pops the top modal page from this page's navigation stack.
                await Navigation.PopModalAsync();
                break;

            case "ViewCPRResultRecords":
                {
                    // A shared instance of the result board is reused; SetParam is called and its
                    // size fixed at 781 by 1250 before it is pushed without animation.
                    AXICPREvalResultBoardPage resultBoardPage = AXICPREvalResultBoardPage.Instance;
                    resultBoardPage.SetParam();
                    resultBoardPage.WidthRequest = 781;
                    resultBoardPage.HeightRequest = 1250;

                    await Shell.Current.Navigation.PushModalAsync(resultBoardPage, false);
                }
                break;

            case "SkipVideoEducation":
                // Skipping is refused unless the test-mode box is checked or the education video
                // was already finished; with test mode on, the skip also marks education complete,
                // which ExitAddUserMode later relies on.
                if (testmodeCheckBox.IsChecked == false && !_videoEducationModeComplete)
                {
                    SystemMessageHelper.ToastMessage("비디오 교육이 마무리되지 않아 진행할수 없습니다.", ToastDuration.Long, 18);
                    break;
                }

                _videoEducationModeComplete = true;
                // The video is paused, then the device is told to skip education, and only then
                // does the page enter self training.
                mediaElement.Pause();
                IsVideoEducationMode = false;
                OnPropertyChanged("IsVideoEducationMode");

                await SendCPRDeviceCommand("SkipVideoEducation");

                await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);
                break;

            case "AddEvalUser":
                // The add-user link carries the page's MicroCode as its query value; showing it
                // turns on video education mode, whose completion SkipVideoEducation and
                // ExitAddUserMode check.
                AddUSerUrl = "http://www.share-portal.example/iam?microcode=" + MicroCode;
                Trace.WriteLine("AddUSerUrl = " + AddUSerUrl);
                OnPropertyChanged("AddUSerUrl");
                IsVideoEducationMode = true;
                OnPropertyChanged("IsVideoEducationMode");
                break;

            case "RemoveEvalUser":
                // The pattern test passes over both an empty selection and a selection of another
                // type.
                if (evalUserItemsListView.SelectedItem is EvalUserViewModel evalUser)
                {
                    EvalUserltems.Remove(evalUser);
                }
                break;

            case "ExitAddUserMode":
                addUserControlView.IsVisible = false;
                linkTOSNSControlView.IsVisible = false;
                mediaElement.Pause();

                // With a reservation, leaving is allowed only after the education video is
                // complete, which moves straight into self training; otherwise a spoken prompt
                // asks to finish the video and the mode stays on. Without a reservation the mode
                // is simply turned off.
                if (CurrentPELTAVIACuratorReservationDataEntity != null)
                {
                    if (_videoEducationModeComplete)
                    {
                        IsVideoEducationMode = false;
                        OnPropertyChanged("IsVideoEducationMode");

                        await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);
                    }
                    else
                    {
                        await TextToSpeech.Default.SpeakAsync("영상 시청을 완료해주세요").ConfigureAwait(false);
                    }
                }
                else
                {
                    IsVideoEducationMode = false;
                    OnPropertyChanged("IsVideoEducationMode");
                }
                break;

            case "LinkToSNS":
                // Like ShareData, but it requires a completed evaluation, shows the link through
                // ShowWebAppLink in the SNS view, and alerts on a failed upload without skipping
                // the grid cleanup.
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    // The break at the end of the body means only the first panel is examined,
                    // whether or not its evaluation is complete.
                    foreach (var cprevalItem in CPREvalltems)
                    {
                        if (cprevalItem.IsEvalCompleted)
                        {
                            uploadprogGrid.IsVisible = true;

                            string evalVideoFile = cprevalItem.Data.Properties.Get("EvalVideoFile") as string;

                            // If the file name is empty or the file is gone from the cache, no
                            // link and no message appear; the grid is just hidden.
                            if (!string.IsNullOrEmpty(evalVideoFile) && File.Exists(System.IO.Path.Combine(FileSystem.CacheDirectory, evalVideoFile)))
                            {
                                // An existing blob skips the upload and shows the link at once.
                                if (await CloudServices.AICPRCloudServiceManagerV2.Instance.IsBolbExistsAsync(evalVideoFile, axicprdatacontainer))
                                {
                                    ShowWebAppLink(cprevalItem);
                                }
                                else
                                {
                                    string filePath = System.IO.Path.Combine(FileSystem.CacheDirectory, evalVideoFile);
                                    long length = new FileInfo(filePath).Length;

                                    bool isUploaded = await CloudServices.AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(filePath, evalVideoFile, axicprdatacontainer, new Progress<long>(uploaded => UpdateUploadProgress(length, uploaded)), null);

                                    if (isUploaded)
                                    {
                                        Trace.WriteLine($"length ={length}");
                                        ShowWebAppLink(cprevalItem);
                                    }
                                    else
                                    {
                                        await DisplayAlert("전송오류", "영상전송중 오류가 발생했습니다. 인터넷 연결을 확인하세요", "확인");
                                    }
                                }
                            }

                            uploadprogGrid.IsVisible = false;
                        }
                        else
                        {
                            // An incomplete evaluation gets an alert and the progress grid is
                            // hidden.
                            await DisplayAlert("확인", "평가가 완료되지 않았습니다.", "확인");
                            uploadprogGrid.IsVisible = false;
                        }

                        break;
                    }
                }
                else
                {
                    await DisplayAlert("인터넷 연결확인", "이 기능은 인터넷이 연결된 상태에서 가능합니다. 인터넷연결을 확인하세요", "확인");
                }
                break;

            case "ExitLinkTOSNSMode":
                addUserControlView.IsVisible = false;
                linkTOSNSControlView.IsVisible = false;
                break;

            case "DisconnectAll":
                // The two-button alert returns true only for the accept button, so nothing is torn
                // down on cancel.
                if (await DisplayAlert("장치 연결", "모든 장치 연결을 해제합니다. 계속할까요?", "연결해제", "취소"))
                {
                    busyindicator.IsVisible = true;

                    // The manager's DisconnectAll is followed by per-panel Disconnect calls below,
                    // then each panel is disposed and the collection emptied.
                    DeviceService.BluetoothDeviceServiceManager.Instance.DisconnectAll();

                    DataItem bluetoothDeviceList = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");

                    // Clearing the stored device list and saving means ReconnectDevice later finds
                    // no names and attempts nothing.
                    if (bluetoothDeviceList != null)
                    {
                        bluetoothDeviceList.Items.Clear();
                        LocalStorageController.Instance.SaveAXICPRDataItem();
                    }

                    BTDeviceltems.Clear();

                    foreach (var cprevalItem in CPREvalltems)
                    {
                        await DeviceService.BluetoothDeviceServiceManager.Instance.Disconnect(cprevalItem.Device);
                        cprevalItem.Dispose();
                    }

                    CPREvalltems.Clear();

                    busyindicator.IsVisible = false;

                    await DisplayAlert("장치 연결", "모든 장치 연결을 해제했습니다.", "확인");
                }
                break;

            case "DisConnectSelected":
                {
                    // No selection, or a selected item that is not a BTDevice, ends the case with
                    // no prompt.
                    BTDevice selected = btDeviceItemsListView.SelectedItem as BTDevice;

                    if (selected == null)
                    {
                        break;
                    }

                    string deviceName = selected.Name;

                    if (await DisplayAlert("장치 연결", "장치" + deviceName + " 연결을 해제합니다. 계속할까요?", "연결해제", "취소"))
                    {
                        busyindicator.IsVisible = true;

                        try
                        {
                            // Only the selected device is disconnected, and removed from storage
                            // and from the lists.
                            if (selected.Device != null)
                            {
                                await DeviceService.BluetoothDeviceServiceManager.Instance.Disconnect(selected.Device);
                            }

                            DataItem bluetoothDeviceList = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");

                            if (bluetoothDeviceList != null)
                            {
                                // Through MatchesSelectedDevice, stored entries are matched by
                                // their BTDeviceName parameter and panels by their device's name,
                                // so every entry and panel with the same name is removed, not just
                                // one.
                                bluetoothDeviceList.Items.RemoveAll(deviceItem => MatchesSelectedDevice(deviceItem, selected));
                                LocalStorageController.Instance.SaveAXICPRDataItem();
                            }

                            BTDeviceltems.Remove(selected);

                            // Where is deferred, and ToList below takes a snapshot, so removing
                            // panels from CPREvalltems inside the loop does not change the
                            // sequence being walked.
                            IEnumerable<CPREvalPanel> selectedPanels = CPREvalltems.Where(cprevalItem => MatchesSelectedDevice(cprevalItem, selected));

                            if (selectedPanels != null && selectedPanels.Count() > 0)
                            {
                                foreach (var cprevalItem in selectedPanels.ToList())
                                {
                                    // Each matching panel is disconnected, disposed and then
                                    // removed from the collection.
                                    await DeviceService.BluetoothDeviceServiceManager.Instance.Disconnect(cprevalItem.Device);
                                    cprevalItem.Dispose();
                                    CPREvalltems.Remove(cprevalItem);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // Any exception inside the try is discarded; the indicator is cleared and
                        // the completion alert shown either way.
                        busyindicator.IsVisible = false;

                        await DisplayAlert("장치 연결", "장치" + deviceName + " 연결을 해제했습니다.", "확인");
                    }
                }
                break;

            case "ConnectSelected":
                {
                    BTDevice selectedDevice = btDeviceItemsListView.SelectedItem as BTDevice;

                    if (selectedDevice == null)
                    {
                        break;
                    }

                    busyindicator.IsVisible = true;

                    try
                    {
                        // A BTDevice without an IDevice gets a toast asking for a new connection
                        // instead of any attempt.
                        if (selectedDevice.Device != null)
                        {
                            // Connected and Connecting only produce a toast; Disconnected and
                            // Limited rebuild the page around this device.
                            switch (selectedDevice.Device.State)
                            {
                                case DeviceState.Connected:
                                    SystemMessageHelper.ToastMessage(selectedDevice.Name + "는 이미 연결되어있습니다.", ToastDuration.Long, 18);
                                    break;

                                case DeviceState.Connecting:
                                    SystemMessageHelper.ToastMessage(selectedDevice.Name + "는 이미 연결이 진행되고 있습니다.", ToastDuration.Long, 18);
                                    break;

                                case DeviceState.Disconnected:
                                case DeviceState.Limited:
                                    // Connecting a new device first drops every existing
                                    // connection, the stored device list and all panels, so this
                                    // path leaves a single panel in CPREvalltems.
                                    DeviceService.BluetoothDeviceServiceManager.Instance.DisconnectAll();

                                    DataItem bluetoothDeviceList = LocalStorageController.Instance.GetAXICPRDataItem().GetDataItemByName("BluetoothDeviceList");

                                    if (bluetoothDeviceList != null)
                                    {
                                        bluetoothDeviceList.Items.Clear();
                                        LocalStorageController.Instance.SaveAXICPRDataItem();
                                    }

                                    foreach (var cprevalItem in CPREvalltems)
                                    {
                                        await DeviceService.BluetoothDeviceServiceManager.Instance.Disconnect(cprevalItem.Device);
                                        cprevalItem.Dispose();
                                        // The real-time data handler is detached from each old
                                        // panel, so a disposed panel no longer invokes it.
                                        cprevalItem.RealTimeDataEvent -= Cprevalpanel_RealTimeDataEvent;
                                    }

                                    CPREvalltems.Clear();

                                    // One upper-case GUID string names the new panel and is copied
                                    // into each of its command parameters, so every command the
                                    // panel raises carries the panel's Guid alongside its action
                                    // name.
                                    string panelGuid = Guid.NewGuid().ToString().ToUpper();

                                    // The panel takes the scroll view's current height and starts
                                    // with a connecting description.
                                    CPREvalPanel cprevalPanel = new CPREvalPanel()
                                    {
                                        Height = scrollView.Height,
                                        Name = selectedDevice.Device.Name,
                                        Description = "연결중...",
                                        Icon = "internet_connection.png",
                                        CPREvalPanelContent = new CPRTrainingPanelComponentView(),
                                        Guid = panelGuid,
                                        MDXItemCommand = MDXContentItemCommand,
                                        CurrentCommandParamData = new CommandParamData() { Guid = panelGuid, CommandParam = "Select" },
                                        CurrentCommandParamDataReconnect = new CommandParamData() { Guid = panelGuid, CommandParam = "Reconnect" },
                                        CurrentCommandParamDataStartEval = new CommandParamData() { Guid = panelGuid, CommandParam = "StartEval" },
                                        CurrentLongPressedCommandParamData = new CommandParamData() { Guid = panelGuid, CommandParam = "LongPressed" },
                                        CurrentCommandParamDataViewCPRResult = new CommandParamData() { Guid = panelGuid, CommandParam = "ViewCPRResultPanel" }
                                    };
                                    // The handler is attached before the panel is added and before
                                    // the connection attempt.
                                    cprevalPanel.RealTimeDataEvent += Cprevalpanel_RealTimeDataEvent;

                                    CPREvalltems.Add(cprevalPanel);

                                    SystemMessageHelper.ToastMessage(selectedDevice.Name + "와 연결을 시도합니다.", ToastDuration.Long, 18);

                                    // A false result from ConnectKnown shows an alert; the new
                                    // panel stays in CPREvalltems either way.
                                    if (await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(selectedDevice.Device))
                                    {
                                        SystemMessageHelper.ToastMessage(selectedDevice.Name + "와 연결됩니다. 잠시 기다리세요", ToastDuration.Long, 18);
                                    }
                                    else
                                    {
                                        await DisplayAlert("블루트스 연결오류", selectedDevice.Name + "을 연결할수 없습니다. 점시후 연결을 다시 시도하세요", "확인");
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            SystemMessageHelper.ToastMessage(selectedDevice?.Name + "와 연결되 않았습니다. 다시 연결해 주세요", ToastDuration.Long, 18);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged under MicroCode with the message, inner message and
                        // stack trace; nothing is shown to the user.
                        Helpers.LogServiceHelper.Instance.Log(MicroCode, "Error", GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                    }

                    busyindicator.IsVisible = false;
                }
                break;

            case "ScanRequest":
                LocalStorageController.Instance.GetAXICPRDataItem();

                try
                {
                    // When the Bluetooth check fails, access is requested and no scan runs.
                    if (await CheckBluetoothStatus())
                    {
                        BTDeviceltems.Clear();

                        // If the adapter is off, turning it on is requested and a one-second wait
                        // follows before scanning.
                        if (!DeviceService.BluetoothDeviceServiceManager.Instance.IsOn())
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                            await Task.Delay(1000);
                        }

                        // Auto-connect is switched off and FoundBTDevice replaced with an empty
                        // list before scanning, so the loop below lists only devices found by this
                        // scan.
                        DeviceService.BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                        DeviceService.BluetoothDeviceServiceManager.Instance.FoundBTDevice = new List<IDevice>();
                        busyindicator.IsVisible = true;

                        await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                        // Each found device becomes a BTDevice whose description is its connection
                        // state at this moment.
                        foreach (IDevice device in DeviceService.BluetoothDeviceServiceManager.Instance.FoundBTDevice)
                        {
                            Trace.WriteLine($"{device.Name} = {device.State}");

                            BTDevice btDevice = new BTDevice()
                            {
                                Device = device,
                                Name = device.Name,
                                Description = $"{device.State}"
                            };

                            BTDeviceltems.Add(btDevice);
                        }

                        // Auto-connect and the busy indicator are restored here on success and in
                        // the catch block when an exception is thrown.
                        DeviceService.BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                        busyindicator.IsVisible = false;
                    }
                    else
                    {
                        await RequestBluetoothAccess();
                    }
                }
                catch (Exception ex)
                {
                    // After an exception the error is toasted and traced with its stack, and
                    // access is requested.
                    DeviceService.BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                    busyindicator.IsVisible = false;

                    SystemMessageHelper.ToastMessage($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", ToastDuration.Long, 18);
                    Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");

                    await RequestBluetoothAccess();
                }
                break;

            case "GoMenu":
                sfWaitPopup.IsOpen = true;
                break;

            case "GoSelfTrainingMode":
                // StartTrain, Restart and StartEval are handed to the dispatcher rather than
                // called inline, and none of them is awaited here.
                Dispatcher.Dispatch(StartTrain);
                break;

            case "RestartCPREval":
                Dispatcher.Dispatch(Restart);
                break;

            case "CheckCPRDevice":
                if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    // The status query is always preceded by a SendDummy request and a 500 ms
                    // pause; both steps are skipped entirely when no device is connected.
                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                    await Task.Delay(500);
                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
                }
                break;

            case "RealtimeMode":
                if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, null);
                    await Task.Delay(500);
                    // Same sequence as CheckCPRDevice, but it asks for real-time data instead of
                    // status.
                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "RealTimeCPRData", null);
                }
                break;

            case "ViewVideo":
                await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                break;

            case "DoEvalCPR":
                // Evaluation mode is turned on and both timers stopped before StartEval is queued;
                // ExitCPREval turns the mode off and stops the same timers without starting
                // anything.
                IsEnableCPREval = true;
                OnPropertyChanged("IsEnableCPREval");
                timer.Stop();
                updatetimer.Stop();
                Dispatcher.Dispatch(StartEval);
                break;

            case "ExitCPREval":
                IsEnableCPREval = false;
                OnPropertyChanged("IsEnableCPREval");
                timer.Stop();
                updatetimer.Stop();
                break;

            case "ConnectDeviceDirect":
                {
                    DataItem peltaviaCPRDataItem = LocalStorageController.Instance.GetAXICPRDataItem();

                    if (await CheckBluetoothStatus())
                    {
                        // A stored LastConnectedDevice id leads to a direct connect by Guid, and
                        // without one a scan-and-connect runs; the Guid constructor throws
                        // FormatException for text that is not in a GUID format.
                        string lastConnectedDevice = peltaviaCPRDataItem.Properties.Get("LastConnectedDevice") as string;

                        if (!DeviceService.BluetoothDeviceServiceManager.Instance.IsOn())
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                            await Task.Delay(1000);
                        }

                        if (!string.IsNullOrEmpty(lastConnectedDevice))
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(lastConnectedDevice));
                        }
                        else
                        {
                            await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                        }
                    }
                    else
                    {
                        await RequestBluetoothAccess();
                    }
                }
                break;

            case "DisConnect":
                if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
                {
                    // Removing LastConnectedDevice after the disconnect request means the next
                    // ConnectDeviceDirect scans instead of reconnecting directly.
                    await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand("DisconnectDevice", null, null);

                    LocalStorageController.Instance.GetAXICPRDataItem().Properties.Remove("LastConnectedDevice");
                    LocalStorageController.Instance.SaveAXICPRDataItem();
                }
                break;

            case "FindDevice":
                LocalStorageController.Instance.GetAXICPRDataItem();

                // Unlike ScanRequest, a failed check requests access and then continues on to
                // power the adapter and scan.
                if (!await CheckBluetoothStatus())
                {
                    await RequestBluetoothAccess();
                }

                if (!DeviceService.BluetoothDeviceServiceManager.Instance.IsOn())
                {
                    await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                    await Task.Delay(1000);
                }

                await DeviceService.BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                break;

            case "DeleteChatData":
                LocalStorageController.Instance.GetAXICPRDataItem();
                LocalStorageController.Instance.SaveAXICPRDataItem();
                break;

            case "ExitPELTAVIABook":
                IsEnablePELTAVIABook = false;
                OnPropertyChanged("IsEnablePELTAVIABook");
                break;

            default:
                break;
        }

        // This is the second trace of the same name; an unmatched name still produces both lines
        // because the default case does nothing.
        Trace.WriteLine(string.Format("NavigateCommand = {0}", param));

        // Wraps the command in a ParserResult tagged CPRDeviceCommand and sends it as JSON: over
        // the service BLE link when connected, returning true, otherwise through
        // MicroPlatformPubSub to the current micro code, returning false. Callers pass the
        // negation on to SetCheckCPROperationMode.
        async Task<bool> SendCPRDeviceCommand(string command)
        {
            DeviceService.ParserResult parserResult = new DeviceService.ParserResult()
            {
                Result = "CPRDeviceCommand",
                Data = new CPRDeviceCommand() { Command = command }
            };

            if (DeviceService.ServiceBLEManager.Instance.IsConnected)
            {
                await DeviceService.ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(parserResult));
                return true;
            }

            MicroPlatformPubSub.Instance.SendTo(DeviceService.BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(parserResult));
            return false;
        }

        void ShowWebAppLink(CPREvalPanel cprevalItem)
        {
            // Chooses the link form by the panel's Version, P400 or any other, where ShareData
            // tests the data Name; it writes WebAppLinkUrl and shows the SNS view, where ShareData
            // writes ShareUrl and shows the share view.
            switch (cprevalItem.Version)
            {
                case "P400":
                    WebAppLinkUrl = "http://www.share-portal.example/ishareadv?guid=" + cprevalItem.Data.Guid + "&rowkey=" + cprevalItem.CurrentAICPRDataItemEntity.RowKey;
                    break;

                default:
                    WebAppLinkUrl = "http://www.share-portal.example/ishare?guid=" + cprevalItem.Data.Guid + "&rowkey=" + cprevalItem.CurrentAICPRDataItemEntity.RowKey;
                    break;
            }

            // A null MicroCodeLink becomes an empty string before the change notices go out.
            MicroCodeLink = cprevalItem.CurrentAICPRDataItemEntity.MicroCodeLink ?? "";
            linkTOSNSControlView.IsVisible = true;
            OnPropertyChanged("WebAppLinkUrl");
            OnPropertyChanged("MicroCodeLink");
            Helpers.AudioHelper.Instance.PlayAudio("snsqrlink.mp3");
        }

        // Shows the share upload's progress as a fraction of the file length.
        void UpdateUploadProgress(long length, long uploaded)
        {
            // Progress reports are dispatched to the UI before they touch the bar and the label.
            // Example: 500,000 of 2,000,000 bytes uploaded gives 0.25 on the bar and 25.00% in the
            // label. A zero length divides by 0.0, which gives NaN or infinity rather than an
            // exception.
            Dispatcher.Dispatch(() =>
            {
                uploadprog.Progress = uploaded / (double)length;
                uploadprogLabel.Text = $"심폐소생술 평가자료 보관중... {uploaded / (double)length * 100.0:F2}%";
            });
        }

        // A stored device entry and a panel belong to the selected device by its name.
        bool MatchesSelectedDevice(object item, BTDevice selected) => item switch
        {
            DataItem deviceItem => deviceItem.GetParameterValue("BTDeviceName") as string == selected.Name,
            CPREvalPanel panel => panel.Device?.Name == selected.Name,
            _ => false,
        };

        // Toasts the message and inner message, and traces them with the stack trace;
        // ReconnectDevice calls it through Dispatcher.Dispatch.
        void ShowReconnectError(Exception ex)
        {
            SystemMessageHelper.ToastMessage($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message}", ToastDuration.Long, 18);
            Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
        }
    }
}
