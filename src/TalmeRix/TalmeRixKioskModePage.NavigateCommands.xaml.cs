/*
 * Routes the kiosk page's button and gesture commands: each string parameter selects one branch of
 * a single switch. A branch may update page fields and bound properties, drive the two media
 * players, read and write the stored data items through LocalStorageController, or call the
 * Bluetooth managers and the cloud upload service. Most branches change visible state and then
 * raise OnPropertyChanged for the property they touched so bindings refresh. The stored
 * "BluetoothDeviceList" and "LastConnectedDevice" entries are shared across branches: the connect,
 * disconnect and reconnect cases write them, and later cases read them back. Several cases act
 * only on the first entry of CPREvalltems, and a parameter with no case is only logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.ComponentModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Azure.Data.Tables;
using Azure;
using Azure.Storage.Blobs;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using DravaRen.Helpers;
using DravaRen.Data;
using DeviceService;
using Camera.MAUI;
using TalmeRix.Services;
using TalmeRix.CloudServices;
using TalmeRix.Helpers;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

namespace TalmeRix;
    public partial class TalmeRixKioskPublicModePage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds a new Command on every read of the property, so two reads give two distinct
        /// objects. One string parameter selects the action. The handler is async void in effect,
        /// so an exception after the first await is not returned to the caller. NavigateCommand
        /// (InitPage) hands it every parameter it does not handle itself.
        /// </summary>
        public ICommand NavigateCommandHandler => 
            new Command<string>(async (param) => 
            {


                // Logs the parameter on entry. The matching trace at the end of the handler is
                // written only when the chosen branch finishes without throwing.
                System.Diagnostics.Trace.WriteLine($"NavigateCommand = {param}"); 
                // Exactly one case runs per call. Only stacked labels, such as "VideoPlayStop"
                // with "PrintEvalCerificaitonPaper", share a body, and a parameter with no
                // matching label leaves the page unchanged.
                switch(param) 
                {
                    // Quits the whole application. "ExitPage" below only pops this modal page.
                    case "Exit":
                        Application.Current.Quit();
                        break;
                    // The three answer buttons and the three "AnswerNTextRequest" selectors form a
                    // matching quiz. A selector stores a slot index in SelectedItem, and an answer
                    // button counts as correct only when that index matches its own slot: Answer1
                    // belongs to slot 1, Answer2 to slot 2 and Answer3 to slot 0. For example,
                    // tapping "Answer2TextRequest" sets SelectedItem to 1, so a following
                    // "Answer1" passes the check and fills Answer2Text. Tapping "Answer3" instead
                    // fails the check and gives the wrong-answer toast and speech.
                    case "Answer1" :
                        if(this.CurrentAnswerPanel.SelectedItem == 1)
                        {
                            // Writing the answer text into its slot marks that slot as solved,
                            // because the completion test below counts a slot as solved when its
                            // text is non-empty.
                            this.CurrentAnswerPanel.Answer2Text = "119에 신고";                                 
                            // Update refreshes the panel's own bindings. The property change
                            // notification then lets page-level bindings that read
                            // CurrentAnswerPanel pick up the new text and colours.
                            this.CurrentAnswerPanel.Update();
                            this.OnPropertyChanged(nameof(CurrentAnswerPanel));                            
                            // The completion message runs only after a correct answer, and only
                            // when all three slots hold text, so the last of the three correct
                            // answers triggers it. Repeating a correct answer afterwards repeats
                            // the message.
                            if(!string.IsNullOrEmpty(this.CurrentAnswerPanel.Answer1Text)&& !string.IsNullOrEmpty(this.CurrentAnswerPanel.Answer2Text)&& !string.IsNullOrEmpty(this.CurrentAnswerPanel.Answer3Text))
                            {
                                SystemMessageHelper.ToastMessage("정답입니다. 체험을 마무리해주세요");
                                // Speaks the same text that the toast shows. The first argument is
                                // an identifier string passed unchanged, and the await keeps the
                                // command running until the speech task completes.
                                await AXIAPIController.SynthesisToSpeakerAsync("32CD684F-53F0-4C26-AA99-AB9EE6C7AF6F", "정답입니다. 체험을 마무리해주세요");
                            }
                        }else
                        {
                            // A wrong answer changes no slot text and no selection, so the user
                            // can try another answer for the same slot straight away.
                            SystemMessageHelper.ToastMessage("정답이 아닙니다.");
                            await AXIAPIController.SynthesisToSpeakerAsync("A9858E34-16B8-4848-86D3-E117D042E8FB", "정답이 아닙니다.");
                        }
                        break;
                    case "Answer2" :
                        // Same pattern as "Answer1", for slot 2: only with SelectedItem at 2,
                        // which "Answer3TextRequest" sets, does this fill Answer3Text.
                        if(this.CurrentAnswerPanel.SelectedItem == 2)
                        {
                            this.CurrentAnswerPanel.Answer3Text = "가슴뼈 하단부 1/2지점";
                            this.CurrentAnswerPanel.Update();
                            this.OnPropertyChanged(nameof(CurrentAnswerPanel));                            
                            if(!string.IsNullOrEmpty(this.CurrentAnswerPanel.Answer1Text)&& !string.IsNullOrEmpty(this.CurrentAnswerPanel.Answer2Text)&& !string.IsNullOrEmpty(this.CurrentAnswerPanel.Answer3Text))
                            {
                                SystemMessageHelper.ToastMessage("정답입니다. 체험을 마무리해주세요");
                                await AXIAPIController.SynthesisToSpeakerAsync("32CD684F-53F0-4C26-AA99-AB9EE6C7AF6F", "정답입니다. 체험을 마무리해주세요");
                            }
                        }else
                        {
                            SystemMessageHelper.ToastMessage("정답이 아닙니다.");
                            await AXIAPIController.SynthesisToSpeakerAsync("A9858E34-16B8-4848-86D3-E117D042E8FB", "정답이 아닙니다.");
                        }
                        
                        break;
                    // Same pattern for slot 0: "Answer1TextRequest" sets SelectedItem to 0, and
                    // only then does "Answer3" fill Answer1Text.
                    case "Answer3" :
                        if(this.CurrentAnswerPanel.SelectedItem == 0)
                        {
                            this.CurrentAnswerPanel.Answer1Text= "반응과 호흡";
                            this.CurrentAnswerPanel.Update();
                            this.OnPropertyChanged(nameof(CurrentAnswerPanel));                            
                            if(!string.IsNullOrEmpty(this.CurrentAnswerPanel.Answer1Text)&& !string.IsNullOrEmpty(this.CurrentAnswerPanel.Answer2Text)&& !string.IsNullOrEmpty(this.CurrentAnswerPanel.Answer3Text))
                            {
                                SystemMessageHelper.ToastMessage("정답입니다. 체험을 마무리해주세요");
                                await AXIAPIController.SynthesisToSpeakerAsync("32CD684F-53F0-4C26-AA99-AB9EE6C7AF6F", "정답입니다. 체험을 마무리해주세요");
                            }
                        }else
                        {
                            SystemMessageHelper.ToastMessage("정답이 아닙니다.");
                            await AXIAPIController.SynthesisToSpeakerAsync("A9858E34-16B8-4848-86D3-E117D042E8FB", "정답이 아닙니다.");
                        }

                        break;
                     // Each selector sets SelectedItem, paints its own request background red and
                     // paints the other two black. Exactly one slot is highlighted at a time, and
                     // the highlight matches the index that the answer cases test.
                     case "Answer1TextRequest" :
                        
                        this.CurrentAnswerPanel.SelectedItem = 0;
                        this.CurrentAnswerPanel.Answer1TextRequestBK = Colors.Red;
                        this.CurrentAnswerPanel.Answer2TextRequestBK = Colors.Black;
                        this.CurrentAnswerPanel.Answer3TextRequestBK = Colors.Black;
                        this.CurrentAnswerPanel.Update();
                       this.OnPropertyChanged(nameof(CurrentAnswerPanel));
                       break;
                     // Selects slot 1, the slot that "Answer1" must match.
                     case "Answer2TextRequest" :
                        
                        this.CurrentAnswerPanel.SelectedItem = 1;
                        this.CurrentAnswerPanel.Answer1TextRequestBK = Colors.Black;
                        this.CurrentAnswerPanel.Answer2TextRequestBK = Colors.Red;
                        this.CurrentAnswerPanel.Answer3TextRequestBK = Colors.Black;
                        this.CurrentAnswerPanel.Update();
                       this.OnPropertyChanged(nameof(CurrentAnswerPanel));
                        break;
                    // Selects slot 2, the slot that "Answer2" must match.
                    case "Answer3TextRequest" :
                        
                        this.CurrentAnswerPanel.SelectedItem = 2;
                        this.CurrentAnswerPanel.Answer1TextRequestBK = Colors.Black;
                        this.CurrentAnswerPanel.Answer2TextRequestBK = Colors.Black;
                        this.CurrentAnswerPanel.Answer3TextRequestBK = Colors.Red;
                        this.CurrentAnswerPanel.Update();
                       this.OnPropertyChanged(nameof(CurrentAnswerPanel));

                        break;
                    // Clears the evaluation result and awaits the switch to StandBy before
                    // resetting the tab and the name entry. Unlike "GoMain", it keeps the user
                    // fields stored on each evaluation panel.
                    case "CompleteCPREval" :
                        InitEvalResult();
                        await SetCheckCPROperationMode(CPROperationState.StandBy, true);
                        this.kindMethodTab.SelectedIndex = 0;
                        this.editUserName.Text = null;

                        break;                    
                    case "GoMain" :
                        InitEvalResult();
                        await SetCheckCPROperationMode(CPROperationState.StandBy, true);
                        this.kindMethodTab.SelectedIndex = 0;
                        this.editUserName.Text = null;
                        // Clears the identity held by every evaluation panel so that nothing about
                        // the previous user carries over, and calls Update so each panel's view
                        // shows the cleared fields.
                        foreach (var item in this.CPREvalltems)
                        {
                            item.EvalUserName = null;
                            item.EvalUserGuid = null;
                            item.EvalUserKey = null;
                            item.EvalUserGender = null;
                            item.Update();
                        }
                        break;
                    // Pops only the top modal page of this page's navigation stack.
                    case "ExitPage":
                        await Navigation.PopModalAsync();
                        break;
                    // Hides the overlay that "ShareData" shows. ShareUrl and MicroCodeLink keep
                    // their values until the next share replaces them.
                    case "ExitShareContentMode" :
                        this.shareContentView.IsVisible = false;
                        break;
                    case "StartSimulator" :
                        #region CPR/AED 시연 시나리도
                        // Resets the evaluation state and rewinds the result video to zero, so
                        // playback starts at the beginning even after an earlier partial play. The
                        // Run and Stop buttons swap visibility so only one of them is offered;
                        // "StopSimulator" and the exit cases swap them back.
                        this.InitCPREval();
                        this.cprevalMediaElement.SeekTo(TimeSpan.Zero);
                        this.cprevalMediaElement.Play();
                        this.RunCPRPlay.IsVisible = false;
                        this.StopCPRPlay.IsVisible = true;
                        #endregion
                        break;
                    case "StopSimulator" :
                        #region CPR/AED 시연 시나리도
                        // Stops the result video and restores the Run button. The position is not
                        // reset here because "StartSimulator" seeks to zero itself.
                        this.cprevalMediaElement.Stop();

                        this.RunCPRPlay.IsVisible = true;
                        this.StopCPRPlay.IsVisible = false;
                        #endregion
                        break;
                    case "ShareData":
                        #region 결과 공유
                        // Sharing needs internet access. Without it, only the alert below runs and
                        // nothing is uploaded or shown. With access, the result video is stopped
                        // and the play buttons are reset before any upload, and the progress grid
                        // stays visible until the loop ends.
                        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                        {
                            this.uploadprogGrid.IsVisible = true;
                            this.cprevalMediaElement.Stop();
                            this.RunCPRPlay.IsVisible = true;
                            this.StopCPRPlay.IsVisible = false;
                            // The loop body ends in an unconditional break, so only the first
                            // evaluation panel is shared. An empty list shows the progress grid
                            // and hides it again without an upload.
                            foreach (var item in this.CPREvalltems)
                            {
                                // The video file name comes from the panel's stored properties and
                                // is looked up in the app cache directory. A missing name or file
                                // skips both the upload and the link, so the overlay stays hidden.
                                var evalVideoFile = item.Data.Properties.Get("EvalVideoFile") as string;
                                if (!string.IsNullOrEmpty(evalVideoFile) && File.Exists(Path.Combine(FileSystem.CacheDirectory, evalVideoFile)))
                                {
                                    // Upload is skipped when the blob already exists, so sharing
                                    // twice does not send the file again. A failed upload shows an
                                    // alert and no link, as in "LinkToSNS".
                                    bool isExists = await AICPRCloudServiceManagerV2.Instance.IsBolbExistsAsync(evalVideoFile, axicprdatacontainer);
                                    if (!isExists)
                                    {
                                        // The file length is read only for the trace output and is
                                        // not passed to the upload call.
                                        string path = System.IO.Path.Combine(FileSystem.CacheDirectory, evalVideoFile);
                                        long length = new System.IO.FileInfo(path).Length;
                                        bool isUploaded = await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(path, evalVideoFile, axicprdatacontainer, new Progress<long>(bytes =>
                                        {
                                            // 업로드 진행 상황을 보고하는 콜백 처리
                                            Trace.WriteLine($"length ={length}");
                                        }));
                                        Trace.WriteLine($"length ={length}");
                                        if (!isUploaded)
                                        {
                                            await this.DisplayAlert("전송오류", "영상전송중 오류가 발생했습니다. 인터넷 연결을 확인하세요", "확인");
                                            // This break leaves the foreach loop, not the switch,
                                            // so the link code below is skipped and the progress
                                            // grid is still hidden after the loop.
                                            break;
                                        }

                                    }

                                    // The share page depends on the data name: "CPRDataP400" gets
                                    // the "ishareadv" URL, and every other name, including
                                    // "CPRData", gets "ishare". Both URLs carry the panel data
                                    // guid and the row key of the current cloud entity. A missing
                                    // entity gives an empty rowkey value through the
                                    // null-conditional read. For example, name "CPRDataP400" with
                                    // guid G and row key R gives ishareadv?guid=G&rowkey=R.
                                    switch (item.Data.Name)
                                    {
                                        case "CPRDataP400":
                                            this.ShareUrl = $"http://www.cprshare.example/ishareadv?guid={item.Data?.Guid}&rowkey={item.CurrentAICPRDataItemEntity?.RowKey}";                                           
                                            break;
                                        case "CPRData":
                                        default:
                                            this.ShareUrl = $"http://www.cprshare.example/ishare?guid={item.Data?.Guid}&rowkey={item.CurrentAICPRDataItemEntity?.RowKey}";
                                            break;
                                            
                                    }
                                    // A missing micro code link becomes an empty string. Both
                                    // notifications are raised after both values are set, so the
                                    // overlay never binds a new URL together with an old link.
                                    this.MicroCodeLink = item.CurrentAICPRDataItemEntity?.MicroCodeLink ?? "";
                                    this.OnPropertyChanged(nameof(ShareUrl));
                                    this.OnPropertyChanged(nameof(MicroCodeLink));
                                    // The audio cue and the overlay appear only on this path,
                                    // after the blob was found or just uploaded.
                                    AudioHelper.Instance.PlayAudio("snsqrlink.mp3", false);
                                    this.shareContentView.IsVisible = true;
                                }
                                break;
                            }           
                            this.uploadprogGrid.IsVisible = false;
                        }
                        else
                        {                           
                            await this.DisplayAlert("인터넷 연결확인", "이 기능은 인터넷이 연결된 상태에서 가능합니다. 인터넷연결을 확인하세요", "확인");
                        }
                        #endregion
                        break;
                    case "OpenCPREvalVideoPanel":
                        #region 평가결과 영상보기 창
                        
                        // Loads and plays the video of the first evaluation panel only, since the
                        // break ends the loop after one pass. An empty list opens nothing.
                        foreach(var item in this.CPREvalltems)
                        {
                            this.LoadAndPlayCPREvalVideo(item.Data);
                            break;
                        }
                        #endregion
                        break;
                    case "ExitCPREvalVideoPanel":
                        #region 평가결과 영상보기 창 닫기
                        // Stops playback and restores the Run button before ClosePlayCPREvalVideo,
                        // so the button state matches the one "StopSimulator" leaves.
                        this.cprevalMediaElement.Stop();
                        this.RunCPRPlay.IsVisible = true;
                        this.StopCPRPlay.IsVisible = false;
                        this.ClosePlayCPREvalVideo();
                        #endregion
                        break;
                    case "ExitCPREvalResultPanel":
                        #region 평가결과 창 닫기
                        // Closes the result panel and everything layered on it. Playback stops,
                        // the share overlay hides, and the video-player and result-shown flags
                        // both drop to false. Each flag gets its own notification so its bindings
                        // update.
                        this.cprevalMediaElement.Stop();
                        this.RunCPRPlay.IsVisible = true;
                        this.StopCPRPlay.IsVisible = false;
                        this.shareContentView.IsVisible = false;
                        this.IsCPREvalVideoPlayer = false;
                        this.OnPropertyChanged(nameof(this.IsCPREvalVideoPlayer));
                        this.IsCPREvalResultShow = false;
                        this.OnPropertyChanged(nameof(this.IsCPREvalResultShow));
                        #endregion
                        break;
                    case "ExitStandByViewPanel" :
                        // Leaving standby switches to reservation registration, shows the first
                        // tab and puts focus in the name entry so the next user can type at once.
                        // The elapsed timer is stopped and started again each time this panel is
                        // left.
                        await this.SetCheckCPROperationMode(CPROperationState.ReservationRegisteration, true);

                        this.kindMethodTab.SelectedIndex = 0;
                        this.editUserName.Focus();

                        this.sysTimerElpased.Stop();
                        this.sysTimerElpased.Start();
                        
                        break;
                    case "EvalComplete":
                        // Outside reservation mode this case does nothing. In reservation mode,
                        // CanCompleteEvalMode decides whether the complete popup or the cancel
                        // popup opens, so exactly one of the two opens.
                        if (this.IsReservationEvalMode)
                        {
                            if(CanCompleteEvalMode)
                            {
                                this.completeReservationpopup.IsOpen = true;                                
                            }else
                            {
                                this.cancelReservationpopup.IsOpen = true;
                            }
                        }
                        break;
                    case "ConnectCuratorbyBLE" :
   
                        #region BLE연결
                        // The busy indicator covers the whole connect attempt and is hidden after
                        // the attempt returns, whether or not a connection was made. When already
                        // connected, only a toast is shown.
                        this.busyindicator.IsVisible = true;

                        if (!ServiceBLEManager.Instance.IsConnected)
                        {
                            // Discovery on BluetoothDeviceServiceManager is disabled for the
                            // duration of the awaited scan-and-connect on ServiceBLEManager and
                            // re-enabled once that call returns.
                            BluetoothDeviceServiceManager.Instance.DiscoveryDisable = true;
                            await ServiceBLEManager.Instance.StartScanningAndConnect();
                            BluetoothDeviceServiceManager.Instance.DiscoveryDisable = false;
                        }else
                        {
                            SystemMessageHelper.ToastMessage("메인화면과 이미 연결되어 있습니다.");
                        }

                        this.busyindicator.IsVisible = false;
                        
                        #endregion
                        break;
                    case "EditCPRParamers":
                        #region CPR파라메터 변경

                        // The drawer is closed before the parameters page is pushed, so it is not
                        // left open underneath the modal page. Each visit creates a fresh
                        // CPREvalParamtersManager page.
                        this.navigationDrawer.IsOpen = false;

                        CPREvalParamtersManager paramsmanager = new CPREvalParamtersManager();

                        await Shell.Current.Navigation.PushModalAsync(paramsmanager);

                        #endregion
                        break;
                    case "GoCheckReservation":
                        // Registers the typed name on the first evaluation panel only, because the
                        // loop body ends in break, and an empty name does nothing. Unlike
                        // "CheckRegisteration", it leaves the entry text, the tab and the focus as
                        // they are.
                        if(!string.IsNullOrEmpty(this.editUserName.Text))
                        {
                            foreach(var item in this.CPREvalltems)
                            {

                                item.EvalUserName = this.editUserName.Text;
                                item.Update();
                                SystemMessageHelper.ToastMessage($"{item.EvalUserName}님을 심폐소생술 체험자로 등록하였습니다.");
                                await AXIAPIController.SynthesisToSpeakerFromCSAsync($"{item.EvalUserName}님을 심폐소생술 체험자로 등록하였습니다.");
                                break;
                            }
                        }
                        break;
                    case "ExitCPREval":
                        
                        // Disables evaluation and stops both timers. "DoEvalCPR" sets the flag
                        // back to true and also stops both timers, so neither case restarts them.
                        this.IsEnableCPREval = false;
                        this.OnPropertyChanged(nameof(this.IsEnableCPREval));
                        this.timer.Stop();
                        this.updatetimer.Stop();

                        break;
                    case "RealtimeMode":
                        // Sends nothing when no device is connected. Otherwise it sends a
                        // "SendDummy" request, pauses 500 ms, then sends the inquiry for real-time
                        // CPR data. "CheckCPRDevice" follows the same three steps with "Status".
                        if (BluetoothDeviceServiceManager.Instance.IsConnected)
                        {
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy",null,null);
                            await Task.Delay(500);
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "RealTimeCPRData", null);
                        }
                        break;
                    case "ConnectDeviceDirect":
                        {
                            // The stored data item is read before the permission check, but it is
                            // used only when the check passes.
                            var mapData = LocalStorageController.Instance.GetAXICPRDataItem();

                            if (await this.CheckBluetoothStatus())
                            {
                                // The stored "LastConnectedDevice" text is parsed as a Guid and
                                // used to connect to that known device. Guid.Parse throws a
                                // FormatException for text that is not a GUID. With no stored
                                // value, the code scans and connects instead. "DisConnect" removes
                                // this value, so after a disconnect this case scans.
                                string mac = mapData.Properties.Get("LastConnectedDevice") as string;
                                if (!BluetoothDeviceServiceManager.Instance.IsOn())
                                {
                                    // When the adapter is off, it is switched on and given a
                                    // one-second pause before connecting. With the adapter already
                                    // on, the same connect-or-scan choice runs without the pause.
                                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                    await Task.Delay(1000);
                                    if (!string.IsNullOrEmpty(mac))
                                    {
                                        await BluetoothDeviceServiceManager.Instance.ConnectKnown(Guid.Parse(mac));
                                    }
                                    else
                                    {
                                        await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(mac))
                                    {
                                        await BluetoothDeviceServiceManager.Instance.ConnectKnown(Guid.Parse(mac));
                                    }
                                    else
                                    {
                                        await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                    }
                                }
                            }
                            else
                            {
                                // Without Bluetooth permission only the access request runs. No
                                // connection is tried in this pass, so the command has to be sent
                                // again.
                                await RequestBluetoothAccess();
                            }
                        }
                        break;
                    // The case body is empty, so this parameter only produces the two trace lines.
                    // "BTDeviceItemSelect", "GoVideoEducation", "PlayAndStop", "GoWebPage",
                    // "VideoClick" and "ReconnteBLuetoothDevice" behave the same way.
                    case "EvalCPR":
                        break;
                    case "DoEvalCPR":
                        // Enables evaluation, notifies bindings on IsEnableCPREval and stops both
                        // timers.
                        this.IsEnableCPREval = true;
                        this.OnPropertyChanged(nameof(this.IsEnableCPREval));
                        this.timer.Stop();
                        this.updatetimer.Stop();
                        this.Dispatcher.Dispatch(() =>
                        {
                        });
                        break;
                    case "SaveCPREnvData":
                        // Commit is called first so that the form's edits are written to
                        // CurrentCPREnvData before the values are read below.
                        this.dataForm.Commit();
                        DataItem common = LocalStorageController.Instance.GetCommonDataItem();
                        // The new limits go into the parser of every evaluation panel in the list:
                        // cycle count, compression count, breath count and compression interval.
                        foreach (var item in this.CPREvalltems)
                        {
                            item.CurrentCPRDataParaser.MaxCycleCount = this.CurrentCPREnvData.CycleCount;
                            item.CurrentCPRDataParaser.MaxCycleCount = this.CurrentCPREnvData.CycleCount;
                            item.CurrentCPRDataParaser.MAXCCRunCount = this.CurrentCPREnvData.CCCount;
                            item.CurrentCPRDataParaser.MAXARRunCount = this.CurrentCPREnvData.ARCount;
                            item.CurrentCPRDataParaser.CCEventInterval = this.CurrentCPREnvData.CCStandbyInterval;                            
                            item.Update();
                        }
                        // The same values are stored as strings in the common data item and
                        // written out by SaveCommonDataItem. The practice level, the BLE mode flag
                        // and the curator keys are stored here as well, but they are not pushed to
                        // the parsers.
                        common.Properties.Set<string>("CycleCount", this.CurrentCPREnvData.CycleCount.ToString());
                        common.Properties.Set<string>("CCCount", this.CurrentCPREnvData.CCCount.ToString());
                        common.Properties.Set<string>("ARCount", this.CurrentCPREnvData.ARCount.ToString());
                        common.Properties.Set<string>("CCStandbyInterval", this.CurrentCPREnvData.CCStandbyInterval.ToString());
                        common.Properties.Set<string>("EvalPracticeLevel", this.CurrentCPREnvData.EvalPracticeLevel.ToString());

                        common.Properties.Set<string>("BLEModeEnable", this.CurrentCPREnvData.BLEModeEnable.ToString());

                        common.Properties.Set<string>("CuratorGroupKey", this.CurrentCPREnvData.CuratorGroupKey);
                        common.Properties.Set<string>("CuratorKey", this.CurrentCPREnvData.CuratorKey);

                        Trace.WriteLine($"CycleCount = {this.CurrentCPREnvData.CycleCount}, CCCount = {this.CurrentCPREnvData.CCCount} ARCount = {this.CurrentCPREnvData.ARCount} ");
                        LocalStorageController.Instance.SaveCommonDataItem();

                        // The confirmation reports only the cycle, compression and breath counts,
                        // not the other stored settings.
                        await this.DisplayAlert("확인", $"반복횟수: {this.CurrentCPREnvData.CycleCount}, 가슴압박: {this.CurrentCPREnvData.CCCount}회  인공호흡: {this.CurrentCPREnvData.ARCount}회로 설정했습니다. ", "확인");
                        
                        // Update runs after the alert is dismissed and refreshes the views bound
                        // to CurrentCPREnvData.
                        CurrentCPREnvData.Update(); 
                        break;
                    case "ViewCPRResultRecords" :
                        {
                            // The results board is one shared instance, so SetParam is called on
                            // it each time before it is pushed. The page size is fixed at 781 by
                            // 1250, and the push is not animated.
                            AXICPREvalResultBoardPage evalBoardPage = AXICPREvalResultBoardPage.Instance;
                            evalBoardPage.SetParam();
                            evalBoardPage.WidthRequest = 781;
                            evalBoardPage.HeightRequest = 1250;
                            await Shell.Current.Navigation.PushModalAsync(evalBoardPage, false);
                        }
                        break;
                    case "AddEvalUser" :
                        // Builds the registration link from the page's MicroCode and logs it; for
                        // example, a MicroCode of M gives iam?microcode=M. IsVideoEducationMode is
                        // then set to true and announced.
                        this.AddUSerUrl = $"http://www.cprshare.example/iam?microcode={MicroCode}";
                        System.Diagnostics.Trace.WriteLine($"AddUSerUrl = {AddUSerUrl}");
                        this.OnPropertyChanged(nameof(this.AddUSerUrl));
                        this.IsVideoEducationMode = true;
                        this.OnPropertyChanged(nameof(this.IsVideoEducationMode));
                        break;
                    case "RemoveEvalUser":
                        {
                            // Removes the highlighted user from the list. With no selection, or a
                            // selection that is not an EvalUserViewModel, the cast gives null and
                            // nothing is removed.
                            var selectedItem = this.evalUserItemsListView.SelectedItem as EvalUserViewModel;
                            if (selectedItem != null)
                            {                               
                                this.EvalUserltems.Remove(selectedItem);
                            }
                        }
                        break;
                    case "ExitAddUserMode" :
                    {
                        // Hides both the add-user overlay and the link overlay, then pauses the
                        // education video. "ExitLinkTOSNSMode" hides the same two overlays without
                        // touching the video.
                        this.addUserControlView.IsVisible = false;
                        this.linkTOSNSControlView.IsVisible = false;

                        this.mediaElement.Pause();
                    }
                    break;
                    case "LinkToSNS" :
                    {
                            // Works like "ShareData" with three differences: the first panel must
                            // have IsEvalCompleted or an alert is shown; the URL is chosen from
                            // item.Version rather than the data name; and the result goes to
                            // WebAppLinkUrl and the link overlay. Only the first panel is handled,
                            // since the loop ends in break.
                            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                            {
                                foreach (var item in this.CPREvalltems)
                                {
                                    if (item.IsEvalCompleted)
                                    {
                                        this.uploadprogGrid.IsVisible = true;

                                        var evalVideoFile = item.Data.Properties.Get("EvalVideoFile") as string;
                                        if (!string.IsNullOrEmpty(evalVideoFile) && File.Exists(Path.Combine(FileSystem.CacheDirectory, evalVideoFile)))
                                        {
                                            bool isExists = await AICPRCloudServiceManagerV2.Instance.IsBolbExistsAsync(evalVideoFile, axicprdatacontainer);
                                            if (!isExists)
                                            {
                                                string path = System.IO.Path.Combine(FileSystem.CacheDirectory, evalVideoFile);
                                                long length = new System.IO.FileInfo(path).Length;
                                                // As in "ShareData", the upload result is checked
                                                // here. The link is shown only on success, and an
                                                // error alert is shown on failure.
                                                bool isUploaded = await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(path, evalVideoFile, axicprdatacontainer, new Progress<long>(bytes =>
                                                {
                                                    // 업로드 진행 상황을 보고하는 콜백 처리
                                                    Trace.WriteLine($"length ={length}");
                                                }));
                                                if (isUploaded)
                                                {
                                                    Trace.WriteLine($"length ={length}");
                                                    // "P400" gets the "ishareadv" URL, and any other
                                                    // version, including "L330", gets "ishare". Here
                                                    // Data and CurrentAICPRDataItemEntity are read
                                                    // without null-conditionals, so both must be set
                                                    // before this case runs.
                                                    switch (item.Version)
                                                    {
                                                        case "P400":
                                                            this.WebAppLinkUrl = $"http://www.cprshare.example/ishareadv?guid={item.Data.Guid}&rowkey={item.CurrentAICPRDataItemEntity.RowKey}";
                                                            break;
                                                        case "L330":
                                                        default:
                                                            this.WebAppLinkUrl = $"http://www.cprshare.example/ishare?guid={item.Data.Guid}&rowkey={item.CurrentAICPRDataItemEntity.RowKey}";
                                                            break;
                                                    }
                                                    this.MicroCodeLink = item.CurrentAICPRDataItemEntity.MicroCodeLink ?? "";
                                                    this.linkTOSNSControlView.IsVisible = true;
                                                    this.OnPropertyChanged(nameof(this.WebAppLinkUrl));
                                                    this.OnPropertyChanged(nameof(this.MicroCodeLink));

                                                    AudioHelper.Instance.PlayAudio("snsqrlink.mp3", false);
                                                }
                                                else
                                                {
                                                    await this.DisplayAlert("전송오류", "영상전송중 오류가 발생했습니다. 인터넷 연결을 확인하세요", "확인");
                                                }
                                            }
                                            else
                                            {
                                                // When the blob already exists, the upload is
                                                // skipped and the same link is built at once, so
                                                // sharing the same video again transfers nothing.
                                                switch (item.Version)
                                                {
                                                    case "P400":
                                                        this.WebAppLinkUrl = $"http://www.cprshare.example/ishareadv?guid={item.Data.Guid}&rowkey={item.CurrentAICPRDataItemEntity.RowKey}";
                                                        break;
                                                    case "L330":
                                                    default:
                                                        this.WebAppLinkUrl = $"http://www.cprshare.example/ishare?guid={item.Data.Guid}&rowkey={item.CurrentAICPRDataItemEntity.RowKey}";
                                                        break;
                                                }
                                                this.MicroCodeLink = item.CurrentAICPRDataItemEntity.MicroCodeLink ?? "";
                                                this.linkTOSNSControlView.IsVisible = true;
                                                this.OnPropertyChanged(nameof(this.WebAppLinkUrl));
                                                this.OnPropertyChanged(nameof(this.MicroCodeLink));

                                                AudioHelper.Instance.PlayAudio("snsqrlink.mp3", false);
                                            }
                                        }
                                        // The progress grid hides once the first panel is handled,
                                        // whatever the outcome of the upload.
                                        this.uploadprogGrid.IsVisible = false;
                                    }
                                    else
                                    {
                                        await this.DisplayAlert("확인", "평가가 완료되지 않았습니다.", "확인");
                                        this.uploadprogGrid.IsVisible = false;
                                    }
                                    break;
                                }
                            }
                            else
                            {                            
                                await this.DisplayAlert("인터넷 연결확인", "이 기능은 인터넷이 연결된 상태에서 가능합니다. 인터넷연결을 확인하세요", "확인");
                            }
                    }
                        break;
                    case "ExitLinkTOSNSMode":
                        this.addUserControlView.IsVisible = false;
                        this.linkTOSNSControlView.IsVisible = false;
                        break;
                    case "DisconnectAll" :
                        {
                            // The user must confirm first. Cancelling leaves every connection and
                            // every stored entry in place.
                            var result = await this.DisplayAlert("장치 연결", "모든 장치 연결을 해제합니다. 계속할까요?", "연결해제", "취소");
                            if (result)
                            {
                                this.busyindicator.IsVisible = true;
                                // Teardown runs in this order: the manager drops all connections,
                                // the stored device list is emptied and saved, the scan list is
                                // cleared, and then each panel's device is disconnected and the
                                // panel disposed while it is still in the list. The panel list is
                                // cleared only after that loop.
                                BluetoothDeviceServiceManager.Instance.DisconnectAll();
                                var mapData = LocalStorageController.Instance.GetAXICPRDataItem();
                                var deviceListData = mapData.GetDataItemByName("BluetoothDeviceList");
                                if (deviceListData != null)
                                {
                                    deviceListData.Items.Clear();

                                    LocalStorageController.Instance.SaveAXICPRDataItem();
                                }                                
                                this.BTDeviceltems.Clear();
                                foreach (var item in this.CPREvalltems)
                                {
                                    await BluetoothDeviceServiceManager.Instance.Disconnect(item.Device);
                                    item.Dispose();
                                }
                                this.CPREvalltems.Clear();
                                this.busyindicator.IsVisible = false;
                                await this.DisplayAlert("장치 연결", "모든 장치 연결을 해제했습니다.", "확인");
                            }


                        }
                        break;
                    case "DisConnectSelected" :
                        // Acts on the list selection. With nothing selected, the case does nothing
                        // and shows no dialog.
                        var selected = this.btDeviceItemsListView.SelectedItem as BTDevice;
                        if (selected != null)
                        {
                            var devicename = selected.Name;
                            var result = await this.DisplayAlert("장치 연결", $"장치{devicename} 연결을 해제합니다. 계속할까요?", "연결해제", "취소");
                            if (result)
                            {
                                this.busyindicator.IsVisible = true;
                                try
                                {
                                    // Only the selected device is disconnected. Its name is removed
                                    // from storage and from the lists.
                                    if (selected.Device != null)
                                        await BluetoothDeviceServiceManager.Instance.Disconnect(selected.Device);
                                    var mapData = LocalStorageController.Instance.GetAXICPRDataItem();
                                    var deviceListData = mapData.GetDataItemByName("BluetoothDeviceList");
                                    if (deviceListData != null)
                                    {
                                        // Stored entries are matched by name, so every stored
                                        // entry carrying the selected device's name is removed,
                                        // duplicates included.
                                        deviceListData.Items.RemoveAll((p) => p.Name == selected.Name);

                                        LocalStorageController.Instance.SaveAXICPRDataItem();
                                    }
                                    this.BTDeviceltems.Remove(selected);

                                    // Evaluation panels are also matched by name. The query is
                                    // lazy, so it is copied with ToList before the loop; removing
                                    // items from CPREvalltems while enumerating the query directly
                                    // would break the enumeration.
                                    var selectedCPREvalItems = from item in this.CPREvalltems where item.Name == selected.Name select item;

                                    if (selectedCPREvalItems != null && selectedCPREvalItems.Count() > 0)
                                    {
                                        foreach (var item in selectedCPREvalItems.ToList())
                                        {
                                            await BluetoothDeviceServiceManager.Instance.Disconnect(item.Device);
                                            item.Dispose();
                                            this.CPREvalltems.Remove(item);

                                        }
                                    }
                                }
                                catch (Exception )
                                {

                                }

                                // Any exception in the steps above is caught and not reported. The
                                // indicator is then hidden and the closing alert is shown in
                                // either case.
                                this.busyindicator.IsVisible = false;
                                await this.DisplayAlert("장치 연결", $"장치{devicename} 연결을 해제했습니다.", "확인");
                            }
                        }
                        break;
                    case "BTDeviceItemSelect":
                        break;
                    case "ConnectSelected":
                        {
                            // Connecting a Limited or Disconnected device first tears down every
                            // connection, every stored entry and every panel, so exactly one
                            // evaluation panel exists after this path. A device already connected
                            // or connecting is left alone, with a toast.
                            var selectedBTDevice = this.btDeviceItemsListView.SelectedItem as BTDevice;
                            if (selectedBTDevice != null)
                            {
                                this.busyindicator.IsVisible = true;

                                try
                                {
                                    if (selectedBTDevice.Device != null)
                                    {
                                        switch (selectedBTDevice.Device.State)
                                        {
                                            case Plugin.BLE.Abstractions.DeviceState.Connected:
                                                {
                                                    SystemMessageHelper.ToastMessage($"{selectedBTDevice.Name}는 이미 연결되어있습니다.");
                                                }
                                                break;
                                            case Plugin.BLE.Abstractions.DeviceState.Connecting:
                                                {
                                                    SystemMessageHelper.ToastMessage($"{selectedBTDevice.Name}는 이미 연결이 진행되고 있습니다.");
                                                }
                                                break;
                                            case Plugin.BLE.Abstractions.DeviceState.Limited:
                                            case Plugin.BLE.Abstractions.DeviceState.Disconnected:
                                                {
                                                    BluetoothDeviceServiceManager.Instance.DisconnectAll();
                                                    var mapData = LocalStorageController.Instance.GetAXICPRDataItem();
                                                    var deviceListData = mapData.GetDataItemByName("BluetoothDeviceList");
                                                    if (deviceListData != null)
                                                    {
                                                        deviceListData.Items.Clear();

                                                        LocalStorageController.Instance.SaveAXICPRDataItem();
                                                    }

                                                    foreach (var olditem in this.CPREvalltems)
                                                    {
                                                        await BluetoothDeviceServiceManager.Instance.Disconnect(olditem.Device);
                                                        olditem.Dispose();
                                                    }
                                                    this.CPREvalltems.Clear();

                                                    // A fresh upper-case GUID string names the new panel
                                                    // and is copied into each of its command parameters.
                                                    // Every command the panel sends through
                                                    // MDXContentItemCommand therefore carries this Guid
                                                    // next to its action name: "Select", "Reconnect",
                                                    // "StartEval", "LongPressed" or
                                                    // "ViewCPRResultPanel".
                                                    Guid guid = Guid.NewGuid();
                                                    string uuidString = guid.ToString().ToUpper();

                                                    var item = new CPREvalPanel { Height = this.scrollView.Height, Name = selectedBTDevice.Device.Name, Description = $"연결중...", Icon = "internet_connection.png", CPREvalPanelContent = new CPRTrainingPanelComponentView(selectedBTDevice.Device), Guid = uuidString, MDXItemCommand = this.MDXContentItemCommand, 
                                                        CurrentCommandParamData = new CommandParamData { Guid = uuidString, CommandParam = "Select" }, CurrentCommandParamDataReconnect = new CommandParamData { Guid = uuidString, CommandParam = "Reconnect" }, CurrentCommandParamDataStartEval = new CommandParamData { Guid = uuidString, CommandParam = "StartEval" }, CurrentLongPressedCommandParamData = new CommandParamData { Guid = uuidString, CommandParam = "LongPressed" }, CurrentCommandParamDataViewCPRResult = new CommandParamData { Guid = uuidString, CommandParam = "ViewCPRResultPanel" } };
                                                    // The panel is added before the connect call, so it
                                                    // shows its connecting description while the attempt
                                                    // runs. A failed attempt shows an alert, and the
                                                    // panel stays in the list.
                                                    this.CPREvalltems.Add(item);
                                                    SystemMessageHelper.ToastMessage($"{selectedBTDevice.Name}와 연결을 시도합니다.");
                                                    var result = await BluetoothDeviceServiceManager.Instance.ConnectKnown(selectedBTDevice.Device);
                                                    if (!result)
                                                    {
                                                        await this.DisplayAlert("블루트스 연결오류", $"{selectedBTDevice.Name}을 연결할수 없습니다. 점시후 연결을 다시 시도하세요", "확인");
                                                    }
                                                    else
                                                    {
                                                        SystemMessageHelper.ToastMessage($"{selectedBTDevice.Name}와 연결됩니다. 잠시 기다리세요");
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // A list entry with no device object cannot be connected,
                                        // so only a toast is shown.
                                        SystemMessageHelper.ToastMessage($"{selectedBTDevice?.Name}와 연결되 않았습니다. 다시 연결해 주세요");
                                    }
                                }
                                catch (Exception err)
                                {
                                    // Any exception during the teardown or the connect is shown in
                                    // an alert with its message, its inner message and its stack
                                    // trace. The busy indicator is still hidden afterwards.
                                    await this.DisplayAlert("블루트스 연결오류", $"{err.Message}{err.InnerException?.Message} {err.StackTrace}", "확인");
                                }

                                this.busyindicator.IsVisible = false;
                            }
                        }
                        break;                                                                         
                    case "ScanRequest":
                        LocalStorageController.Instance.GetAXICPRDataItem();
                        try
                        {
                            if (await this.CheckBluetoothStatus())
                            {
                                // The visible scan list is cleared before scanning, so it shows
                                // only what this scan finds.
                                this.BTDeviceltems.Clear();

                                if (!BluetoothDeviceServiceManager.Instance.IsOn())
                                {
                                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                    await Task.Delay(1000);

                                    {
                                        // Auto-connect is off during the scan so found devices are
                                        // only listed, not connected. It is turned back on after
                                        // the scan finishes or fails.
                                        BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                                        // A new FoundBTDevice list is assigned before each scan,
                                        // so devices from earlier scans are not listed again. The
                                        // loop then copies each found device into a BTDevice whose
                                        // description is the device state read at that moment.
                                        BluetoothDeviceServiceManager.Instance.FoundBTDevice = new List<IDevice>();
                                        this.busyindicator.IsVisible = true;
                                        BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                                        await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                        foreach (var del in BluetoothDeviceServiceManager.Instance.FoundBTDevice)
                                        {
                                            
                                            var end = new BTDevice { Device = del, Name = del.Name };
                                            
                                            end.Description = $"{del.State}";
                                            
                                            System.Diagnostics.Trace.WriteLine($"{del.Name} = {del.State}");
                                            this.BTDeviceltems.Add(end);
                                        }
                                        BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;

                                    }
                                    this.busyindicator.IsVisible = false;
                                }
                                else
                                {
                                    {
                                        // With the adapter already on, the same scan runs without
                                        // the power-on step and the one-second pause.
                                        BluetoothDeviceServiceManager.Instance.IsAutoConnect = false;
                                        BluetoothDeviceServiceManager.Instance.FoundBTDevice = new List<IDevice>();
                                        this.busyindicator.IsVisible = true;
                                        await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                        foreach (var del in BluetoothDeviceServiceManager.Instance.FoundBTDevice)
                                        {
                                            
                                            var end = new BTDevice { Device = del, Name = del.Name };
                                            end.Description = $"{del.State}";
                                            System.Diagnostics.Trace.WriteLine($"{del.Name} = {del.State}");
                                            this.BTDeviceltems.Add(end);
                                        }
                                        BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                                    }
                                    this.busyindicator.IsVisible = false;


                                }

                            }
                            else
                            {
                                await this.RequestBluetoothAccess();
                            }

                        }
                        catch (Exception err)
                        {
                            // A failure restores auto-connect, hides the indicator, reports the
                            // error by toast and trace, and then asks for Bluetooth access.
                            BluetoothDeviceServiceManager.Instance.IsAutoConnect = true;
                            this.busyindicator.IsVisible = false;
                            DravaRen.Helpers.SystemMessageHelper.ToastMessage($"{this.GetType().Name}= {err.Message}{err.InnerException?.Message} {err.StackTrace}");
                            Trace.WriteLine($"{this.GetType().Name}= {err.Message}{err.InnerException?.Message} {err.StackTrace}");
                            await this.RequestBluetoothAccess();
                        }
                        break;
                    case "GoMenu":
                        
                        this.navigationDrawer.IsOpen = true;
                        break;
                    case "GoVideoEducation" :
                        break;
                    case "RestartCPREval":
                        {
                            // The popup is sized to 80% of the page in each direction; for
                            // example, an 800 by 1280 page gives a 640 by 1024 popup.
                            var popup = new CPREvalStartPopup {  Size = new Size(this.Width*0.8, this.Height*0.8)};
                            var restultval = await this.ShowPopupAsync(popup);
                            // Only a boxed bool result is used, and a null or any other result
                            // type is ignored. InitCPREval runs through the dispatcher only when
                            // the result is true.
                            if (restultval is bool)
                            {
                                var result = (bool)restultval;
                                Trace.WriteLine($"Timeout = {result}");
                                if (result)
                                {
                                    Dispatcher.Dispatch(() =>
                                    {
                                        InitCPREval();
                                    });
                                }
                            }
                            
                        }
                        break;                    
                    case "DeleteChatData" :
                        DataItem achiveData = LocalStorageController.Instance.GetAXICPRDataItem();                        
                        LocalStorageController.Instance.SaveAXICPRDataItem();
                     break;
                     case "CheckCPRDevice":
                        // Uses the same dummy-then-inquiry sequence as "RealtimeMode", this time
                        // asking for "Status".
                        if(BluetoothDeviceServiceManager.Instance.IsConnected)
                        {
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy",null,null);
                            await Task.Delay(500);
                            await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", null);
                            
                        }
                        break;
                     case "CheckRegisteration" :
                        // Like "GoCheckReservation", this names the first panel only. It then also
                        // moves to the second tab and clears the entry, and the entry loses focus
                        // even when the name was empty.
                        if(!string.IsNullOrEmpty(this.editUserName.Text))
                        {
                            foreach(var item in this.CPREvalltems)
                            {

                                item.EvalUserName = this.editUserName.Text;
                                item.Update();
                                SystemMessageHelper.ToastMessage($"{item.EvalUserName}님을 심폐소생술 체험자로 등록하였습니다.");
                                await AXIAPIController.SynthesisToSpeakerFromCSAsync($"{item.EvalUserName}님을 심폐소생술 체험자로 등록하였습니다.");
                                break;

                            }
                            this.kindMethodTab.SelectedIndex = 1;
                            this.editUserName.Text = null;
                        }
                        this.editUserName.Unfocus();
                        break;
                     case "GoSelfTrainingMode":
                        {
                            // The page is pushed on the application's main page navigation inside
                            // a dispatched action, wrapped in a NavigationPage and without
                            // animation. The push is not awaited, so the case returns before the
                            // page appears. "ViewVideo" pushes the same page type through Shell
                            // navigation and awaits it.
                            Dispatcher.Dispatch(() =>
                            {
                                Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()),false);
                            });
                            
                        }
                        break;
                     case "ViewVideo":
                        await Shell.Current.Navigation.PushModalAsync(new NavigationPage(new CPREducationPage()), false);
                        break;
                     case "UpdateAPK" :
                            // Acts only when an update is available: it sets the page's CanUpdate
                            // flag, announces the new version and starts the update. With no
                            // update, the case is silent.
                            if(UpdateServiceManager.Instance.CanUpdate)
                            {
                                this.CanUpdate = true;
                                SystemMessageHelper.ToastMessage($"새로운 업데이트 버전: {UpdateServiceManager.Instance.VersionString}이 준비되었습니다. 업데이트를 준비합니다.");
                             
                                
                                UpdateServiceManager.Instance.UpdateApk();   
                            }
                        break;
                    case "VideoPlayStop":
                    case "PrintEvalCerificaitonPaper":
                            // Both labels share this body, which runs on the dispatcher. If the
                            // education player is playing, it pauses. Each handler is removed
                            // before it is added, so each event has exactly one subscription
                            // however often this runs. Otherwise playback starts over from the
                            // first video in _videolist.
                            Dispatcher.Dispatch(() =>
                            {
                                if (videoInPlay)
                                {
                                    this.mediaElement.Pause();
                                    this.mediaElement.MediaOpened -= MediaElement_MediaOpened;
                                    this.mediaElement.MediaOpened += MediaElement_MediaOpened;
                                    this.mediaElement.MediaEnded -= MediaElement_MediaEnded;
                                    this.mediaElement.MediaEnded += MediaElement_MediaEnded;
                                }
                                else
                                {
                                    this._videoplayIndex = 0;
                                    // Video files are looked up by name in the app cache
                                    // directory. A missing file gives a toast naming it and leaves
                                    // the player's source unchanged.
                                    string currentVideofile = this._videolist[this._videoplayIndex];
                                    if (File.Exists(Path.Combine(FileSystem.CacheDirectory, currentVideofile)))
                                    {
                                        this.mediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, currentVideofile));
                                        this.mediaElement.Play();
                                    }
                                    else
                                    {
                                        SystemMessageHelper.ToastMessage($"{currentVideofile} 동영상이 존재하지 않습니다.");
                                    }
                                }
                            });
                        break;
                     case "OpenAEDVideo":
                        // The three open-video cases each use a fixed index into _videolist: 0 for
                        // "OpenAEDVideo", 1 for "OpenCCVideo" and 2 for "OpenARVideo". The list
                        // therefore needs at least three entries, and the chosen index is kept in
                        // _videoplayIndex.
                        this._videoplayIndex = 0;
                        string currentVideofile1 = this._videolist[this._videoplayIndex];
                        if (File.Exists(Path.Combine(FileSystem.CacheDirectory, currentVideofile1)))
                        {
                             
                            this.mediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, currentVideofile1));
                            this.mediaElement.Play();
                        }
                        else
                        {
                            SystemMessageHelper.ToastMessage($"{currentVideofile1} 동영상이 존재하지 않습니다.");
                        }
                        break;
                     case "OpenCCVideo" :
                        // Same steps as "OpenAEDVideo", using index 1.
                        this._videoplayIndex = 1;
                        string currentVideofile2 = this._videolist[this._videoplayIndex];
                        if (File.Exists(Path.Combine(FileSystem.CacheDirectory, currentVideofile2)))
                        {
                            this.mediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, currentVideofile2));
                            this.mediaElement.Play();
                        }
                        else
                        {
                            SystemMessageHelper.ToastMessage($"{currentVideofile2} 동영상이 존재하지 않습니다.");
                        }                                                                                                                                                                     
                        break;
                     case "OpenARVideo":
                        // Same steps as "OpenAEDVideo", using index 2.
                        this._videoplayIndex = 2;
                        string currentVideofile3 = this._videolist[this._videoplayIndex];
                        if (File.Exists(Path.Combine(FileSystem.CacheDirectory, currentVideofile3)))
                        {
                            this.mediaElement.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile(Path.Combine(FileSystem.CacheDirectory, currentVideofile3));
                            this.mediaElement.Play();
                        }
                        else
                        {
                            SystemMessageHelper.ToastMessage($"{currentVideofile3} 동영상이 존재하지 않습니다.");
                        }                                                                                                                                                                     
                        break;
                     case "SkipVideoEducation":
                        // Marks video education as complete, pauses the player, leaves video
                        // education mode and jumps to the third tab, index 2.
                        this._videoEducationModeComplete = true;
                        this.mediaElement.Pause();
                        this.IsVideoEducationMode = false;
                        this.OnPropertyChanged(nameof(this.IsVideoEducationMode));
                        this.kindMethodTab.SelectedIndex = 2;
                        break;
                     case "ExitPELTAVIABook":
                        // Clears the book flag and notifies bindings on IsEnablePELTAVIABook.
                        this.IsEnablePELTAVIABook = false; 
                        this.OnPropertyChanged(nameof(this.IsEnablePELTAVIABook));
                        break;
                     case "SaveToDisk":
                        // Stores the text of editMessage under "CuratorShareMicroCode" in the
                        // common data item and saves it at once. "RemoveFromDisk" deletes that key
                        // and saves.
                        LocalStorageController.Instance.GetCommonDataItem().Properties.Set<string>("CuratorShareMicroCode", this.editMessage.Text);
                        LocalStorageController.Instance.SaveCommonDataItem();
                        
                        await this.DisplayAlert("확인", $"큐레이터 [{this.editMessage.Text}]를 공유합니다.", "확인");
                        break;
                     case "RemoveFromDisk":
                        LocalStorageController.Instance.GetCommonDataItem().Properties.Remove("CuratorShareMicroCode");
                        LocalStorageController.Instance.SaveCommonDataItem();                        
                        await this.DisplayAlert("확인", $"큐레이터 [{this.editMessage.Text}]를 공유합니다.", "확인");
                        break;
                     case "PlayAndStop":
                        break;
                     case "GoWebPage":
                        break;
                     case "VideoClick":
                        break;
                     case "ReconnteBLuetoothDevice":
                        break;
                     case "ReconnectDevice":
                        {
                            this.busyindicator.IsVisible = true;
                            // Reconnecting starts from the stored device list. The name saved
                            // under "LastConnectedDeviceName" on each entry is collected, and
                            // entries without a name are skipped.
                            var mapData = LocalStorageController.Instance.GetAXICPRDataItem();
                            var deviceListData = mapData.GetDataItemByName("BluetoothDeviceList");
                            List<string> deviceNames = new List<string>();
                            
                            // A missing stored device list leaves no names to reconnect, as in
                            // the disconnect cases.
                            if (deviceListData != null)
                            foreach (var item in deviceListData.Items)
                            {
                                var addr = item.Properties.Get("LastConnectedDevice");
                                var name = item.Properties.Get("LastConnectedDeviceName") as string;
                                if (!string.IsNullOrEmpty(name))
                                {
                                    deviceNames.Add(name);
                                }

                            }
                            // With at least one name, a combined scan-and-connect by name runs,
                            // and the toast mentions only the first name. Each returned device is
                            // then connected as a known device, with a toast for each failure. A
                            // null result shows the reconnect view and a failure toast. Any
                            // non-null result, even an empty one, hides that view.
                            if(deviceNames.Count>0)
                            {
                                DravaRen.Helpers.SystemMessageHelper.ToastMessage($"CPR 장치{deviceNames.FirstOrDefault()}에  연결을 시도합니다.");

                                var device = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectWithScan(deviceNames);

                                if(device != null)
                                {
                                    foreach (var item in device)
                                    {
                                        if (!await BluetoothDeviceServiceManager.Instance.ConnectKnown(item))
                                        {
                                            SystemMessageHelper.ToastMessage($"CPR 장치{item.Name}에  연결할수 없습니다.");
                                        }
                                    }
                                    this.HasReconnectView = false;
                                    this.OnPropertyChanged(nameof(this.HasReconnectView));
                                }
                                else
                                {
                                    this.HasReconnectView = true;
                                    this.OnPropertyChanged(nameof(this.HasReconnectView));
                                    SystemMessageHelper.ToastMessage($"CPR 장치{deviceNames.FirstOrDefault()}에  연결할수 없습니다.");
                                }
                            }
                            
                            // With no stored names, the case only shows and hides the busy
                            // indicator.
                            this.busyindicator.IsVisible = false;
                        }
                        break;
                    case "DisConnect":
                        {
                            // Acts only when a device is connected. It sends the disconnect
                            // request and removes "LastConnectedDevice", so "ConnectDeviceDirect"
                            // scans next time instead of connecting by the stored value.
                            if (BluetoothDeviceServiceManager.Instance.IsConnected)
                            {
                                await BluetoothDeviceServiceManager.Instance.RequestCommand("DisconnectDevice",null,null);
                                var mapData = LocalStorageController.Instance.GetAXICPRDataItem();
                                mapData.Properties.Remove("LastConnectedDevice");
                                LocalStorageController.Instance.SaveAXICPRDataItem();
                            }
                        }
                        break;
                    case "FindDevice" :
                        {
                            var mapData = LocalStorageController.Instance.GetAXICPRDataItem();
                            // Both outcomes of the permission check end in a scan-and-connect;
                            // without permission, access is requested first and the scan still
                            // runs. As in the other cases, an adapter that is off is switched on
                            // and given one second before scanning.
                            if (await this.CheckBluetoothStatus())
                            {
                                mapData.Properties.Get("LastConnectedDevice");
                                if (!BluetoothDeviceServiceManager.Instance.IsOn())
                                {
                                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                    await Task.Delay(1000);
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                }
                                else
                                {

                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();

                                }                                
                            }
                            else
                            {
                                await this.RequestBluetoothAccess();
                                mapData.Properties.Get("LastConnectedDevice");
                                if (!BluetoothDeviceServiceManager.Instance.IsOn())
                                {
                                    await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
                                    await Task.Delay(1000);
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                }
                                else
                                {
                                    await BluetoothDeviceServiceManager.Instance.StartScanningAndConnect();
                                }
                            }
                        }
                        break;
                }
                // Written only when the selected case completed without an exception.
                System.Diagnostics.Trace.WriteLine(string.Format("NavigateCommand = {0}", param));
            });
    
        // The play/stop toggle follows the player's own state.
        bool videoInPlay => this.mediaElement.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing;
        /// <summary>
        /// Both media handlers only write traces. "VideoPlayStop" attaches them while the education
        /// video is playing.
        /// </summary>
        void MediaElement_MediaOpened(object sender, EventArgs e) => Trace.WriteLine("MediaOpened");
        void MediaElement_MediaEnded(object sender, EventArgs e) => Trace.WriteLine("MediaEnded");
    }
