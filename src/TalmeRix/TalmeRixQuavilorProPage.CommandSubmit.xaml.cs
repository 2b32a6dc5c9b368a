/*
 * Routes Bluetooth CPR manikin events to the matching evaluation panel and handles the page's
 * command buttons. Those buttons connect devices, start and stop evaluations, switch the panel
 * layout and record video. Each device handler filters the event by its concrete type and picks
 * the first panel in CPREvalltems whose device Id string equals the event's DeviceID. The command
 * handlers choose a branch from the pressed button's first style class and read a CommandParamData
 * from the button's EditableLabelComponentViewModel tag. Before connecting, a session start checks
 * the registration code with Firestore, then device idle status, then battery, and a forced stop
 * records a failed evaluation in Firestore and in the local CPREvalCollection.peltavia XML file.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE;
using System.Diagnostics;
using System.Numerics;
using System.Text.Json;
using System.Net.Mail;
using CommunityToolkit.Maui.Core.Platform;
using TalmeRix.AXIUI.AXIUIComponents;
using Microsoft.Maui.Controls.Shapes;
using Windows.ApplicationModel.VoiceCommands;
using Syncfusion.Maui.Core.Carousel;
using static TalmeRix.MemberPage;
using Microsoft.Maui.Controls.PlatformConfiguration;
using EventArg = TalmeRix.DeviceService.EventArg;
using TalmeRix.Service;
using TalmeRix.Helpers;
using MCSiteManagement.CPRMachine.Pages.Education;
using TalmeRix.Data;
using Camera.MAUI.Platforms.Windows.Views;
using YoutubeExplode.Videos.Streams;

namespace TalmeRix;

public partial class TalmeRixQuavilorProPage : ContentPage
{
    /// <summary>
    /// Hides the soft keyboard as soon as the registration code field gains focus, so the field can
    /// be focused without the on-screen keyboard covering the page.
    /// </summary>
    async void editRegCode_Focused(object sender, FocusEventArgs e)
    {
        try
        {
            // The hide call is made only when the keyboard is actually showing.
            if (editRegCode.IsSoftKeyboardShowing())
                await editRegCode.HideKeyboardAsync();
        }
        catch (Exception ex)
        {
            // An async void handler has no task to carry an exception to a caller, so the message,
            // any inner message and the stack trace are logged under this page's type name and the
            // exception is dropped.
            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " +
                   ex.StackTrace);
        }
    }

    async void DeviceCollection_Loaded(object sender, EventArgs e)
    {
        try
        {
            
        }
        catch (Exception ex)
        {
            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " +
                   ex.StackTrace);
        }
    }

    /// <summary>
    /// Handles compression events; any EventArgs that is not ChestCompressionEvData is ignored.
    /// </summary>
    public async void DeviceCollection_DeviceEvent(object? sender, EventArgs e)
    {
        try
        {
            if (e is not DeviceService.ChestCompressionEvData data)
                return;

            // Matches by comparing the panel device's Id as a string with data.DeviceID; when no
            // panel matches, the event is dropped.
            if (CPREvalltems.FirstOrDefault(s => s.Device?.Id.ToString() == data.DeviceID) is CPREvalPanel targetPanel)
            {
                // A matched panel without a device is told the device is ready, while a panel that
                // already holds one receives the compression data.
                if (targetPanel.Device == null)
                {
                    targetPanel.DeviceReady();
                }
                else
                {
                    targetPanel.ReceivedCompressionEvData(data);
                }
            }
        }
        catch (Exception ex)
        {
            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " +
                   ex.StackTrace);
        }
    }

    /// <summary>
    /// Uses the same routing as the compression handler, for completed-evaluation analysis data;
    /// other event types are ignored.
    /// </summary>
    public void DeviceCollection_ReceiveAnalysisEvent(object? sender, EventArg e)
    {
        try
        {
            if (e is not DeviceService.CRPEvalCompleteData data)
                return;

            if (CPREvalltems.FirstOrDefault(s => s.Device?.Id.ToString() == data.DeviceID) is CPREvalPanel targetPanel)
            {
                targetPanel.ReceivedAnalysisEvData(data);
            }
        }
        catch (Exception ex)
        {
            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " +
                   ex.StackTrace);
        }
    }

    /// <summary>
    /// Uses the same routing for real-time CPR data, which goes straight to the matching panel.
    /// </summary>
    public void DeviceCollection_RealTimeEvent(object? sender, EventArg e)
    {
        try
        {
            if (e is not DeviceService.CPRRealTimeData data)
                return;

            if (CPREvalltems.FirstOrDefault(s => s.Device?.Id.ToString() == data.DeviceID) is CPREvalPanel targetPanel)
            {
                targetPanel.ReceivedCPRRealTimeEvData(data);
            }
        }
        catch (Exception ex)
        {
            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " +
                   ex.StackTrace);
        }
    }

    /// <summary>
    /// Uses the same routing for device status updates, which the matching panel applies to itself.
    /// </summary>
    public async void DeviceCollection_DevicStateEvent(object? sender, EventArg e)
    {
        try
        {
            if (e is not DeviceService.CPRDeviceStatus data)
                return;

            if (CPREvalltems.FirstOrDefault(s => s.Device?.Id.ToString() == data.DeviceID) is CPREvalPanel targetPanel)
            {
                targetPanel.ReceivedCPRDeviceStatusEvData(data);
            }
        }
        catch (Exception ex)
        {
            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " +
                   ex.StackTrace);
        }
    }

    /// <summary>
    /// Reacts to a lost connection only for a panel in Ready or Evaulating status; in any other
    /// status the event changes nothing here.
    /// </summary>
    public async void DeviceCollection_DeviceDisconncetEvent(object? sender, EventArg e)
    {
        try
        {
            if (e is not DeviceService.CPRDeviceStatus data)
                return;

            // Both the device Id and the panel status must match, so a panel that has finished or
            // is already disconnected is skipped.
            if (CPREvalltems.FirstOrDefault(s => s.Device?.Id.ToString() == data.DeviceID && (s.DeviceStatus == CPREvalPanel.E_Device_Status.Ready || s.DeviceStatus == CPREvalPanel.E_Device_Status.Evaulating)) is CPREvalPanel targetPanel)
            {
                if(targetPanel.Device != null)
                {
                    // The panel is put into its ConnectionLost state before the loss is announced
                    // by speech. ConfigureAwait(false) lets the rest of the handler resume off the
                    // UI thread, and no UI work follows it.
                    targetPanel.DisconnecStates("ConnectionLost");
                    await TextToSpeech.Default.SpeakAsync("마네킹과 통신이 끊어졌습니다. ").ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex)
        {
            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " +
                   ex.StackTrace);
        }
    }

    /// <summary>
    /// A sender that is not a Button gives a null style class and falls to the default case. The
    /// registration code check below still runs first.
    /// </summary>
    async void OnCommandSubmitClicked(object sender, EventArgs e) // 명령
    {
        try
        {
            // The pressed button carries both the branch selector, which is its first style class,
            // and the payload, which is its BindingContext's Tag.
            var button = sender as Button;
            CommandParamData? param = null;

            // Every branch, CONNECTED and NORMAL included, needs at least 7 characters in the
            // registration code box. That is the 2 + 2 + 3 split taken by the Substring calls
            // below.
            if (editRegCode.Text == null || editRegCode.Text.Length < 7)
            {
                labelStatus.Text = "등록코드를 입력후 명령을 실행해 주세요.";
                return;
            }

            switch (button?.StyleClass?.FirstOrDefault())
            {
                
                // Toggles the evaluation panel for a device: a visible panel is hidden and
                // disconnected, and a hidden one is shown, connected and filled in.
                case "CONNECTED":
                    {
                        labelStatus.Text = null;
                        var edit = button?.BindingContext as EditableLabelComponentViewModel;
                        if (edit != null)
                        {
                            param = edit.Tag as CommandParamData;
                        }

                        // Without a parameter or a device there is nothing to toggle, so the click
                        // is ignored.
                        if (param == null)
                            return;
                        var Device = param.device;
                        if (Device == null)
                        {
                            return;
                        }
                        // Handles each panel bound to this device's Id, with its own try/catch
                        // around the asynchronous work.
                        CPREvalltems.Where(s => s.Device?.Id.ToString() == Device.Id.ToString()).ForAll(async s =>
                        {
                            try
                            {
                            if (s.IsCPREvalPanelVisible == true)
                            {
                                s.IsCPREvalPanelVisible = false;
                                // The form fields are cleared only after the disconnect call
                                // returns.
                                await Collection_DisConnectTo(Device);
                                
                                editRegCode.Text = string.Empty;
                                editReviewerCompanyCode.Text = string.Empty;
                                editTrainingCompanyCode.Text = string.Empty;
                                editManikincode.Text = string.Empty;
                                editNurseTestee.Text = string.Empty;
                                editNotes.Text = string.Empty;

                            }
                            else
                            {
                                // Showing the panel also resets its completion flag, so the panel
                                // starts as not yet evaluated.
                                s.IsCPREvalPanelVisible = true;
                                s.IsCPREvalComplete = false;
                                Collection_ConnectTo();

                                // A panel holding saved evaluation info refills the form from it.
                                // Otherwise the instructor's registration code is used, and the
                                // testee is looked up in Firestore.
                                CPREval evalInfo = s.CPREvalInfo;

                                if(evalInfo != null)
                                {
                                    editRegCode.Text = evalInfo.RegCode;
                                    // Splits the 7-character code into its parts; for "AB12XYZ"
                                    // this gives "AB" for the reviewer company, "12" for the
                                    // training company and "XYZ" for the manikin.
                                    editReviewerCompanyCode.Text = evalInfo.RegCode.Substring(0, 2);
                                    editTrainingCompanyCode.Text = evalInfo.RegCode.Substring(2, 2);
                                    editManikincode.Text = evalInfo.RegCode.Substring(4, 3);
                                    editNurseTestee.Text = evalInfo.NurseName;
                                }
                                else
                                {
                                    // With no saved info, the instructor's own registration code
                                    // seeds the form and the notes are blanked.
                                    string reg = InstructorData.RegCode;
                                    editRegCode.Text = reg;
                                    editReviewerCompanyCode.Text = reg.Substring(0, 2);
                                    editTrainingCompanyCode.Text = reg.Substring(2, 2);
                                    editManikincode.Text = reg.Substring(4, 3);
                                    editNotes.Text = null;

                                    FirestoreService firestoreService = new FirestoreService();
                                    // Looks up testee data for the registration code and shows its
                                    // UserID in the testee field.
                                    NurseData nurseData = await firestoreService.GetTesteeBCC(reg);
                                    editNurseTestee.Text = nurseData.UserID;
                               }
                               
                            }

                            }
                            catch (Exception ex)
                            {
                                LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " +
                                       ex.StackTrace);
                            }
                        });

                        return;
                    }

                // The panel and direct-panel control buttons only read the parameter and clear the
                // status label; the outer switch then ends with nothing else done.
                case "CPREVAL-CONTROL":
                    {
                        var edit = button?.BindingContext as EditableLabelComponentViewModel;
                        if (edit != null)
                        {
                            param = edit.Tag as CommandParamData;
                        }
                        labelStatus.Text = null;
                        break;
                    }
                case "CPREVALDIRECT-CONTROL":
                    {
                        var edit = button?.BindingContext as EditableLabelComponentViewModel;
                        if (edit != null)
                        {
                            param = edit.Tag as CommandParamData;
                        }
                        labelStatus.Text = null;
                        break;
                    }
                // Starts a session on a device. Action "USED" fills the form from the panel's own
                // evaluation info, and "DIRECTUSED" fills it from the last record in the local
                // evaluation file.
                case "DEVICE-CONTROLBUTTON":
                    {
                        labelStatus.Text = null;

                        var edit = button?.BindingContext as EditableLabelComponentViewModel;
                        if (edit != null)
                        {
                            param = edit.Tag as CommandParamData;
                        }

                        // IsRegCodeValid is checked before anything is sent, so an invalid code
                        // never reaches Firestore or the device.
                        if(IsRegCodeValid == false)
                        {
                            labelStatus.Text = "등록 코드 확인해 주세요.";
                            return;
                        }

                        if (param == null)
                            return;

                        IDevice? device = param.device;
                        if (device == null)
                            return;            

                        // The panel is matched by device Id string; a device with no panel makes
                        // the button do nothing.
                        var targetPanel = CPREvalltems.FirstOrDefault(s => s.Device?.Id.ToString() == param.device?.Id.ToString());
                        if (targetPanel == null)
                            return;



                        // An Action other than USED or DIRECTUSED matches no case and the handler
                        // ends quietly.
                        switch (param.Action)
                        {
                            case "USED":
                                {
                                    // Refuses when the device reports a connection and the panel
                                    // already holds a device, so a device in use is not started
                                    // again.
                                    var connected = await Collection_CheckConnect(param.device);
                                    if (connected == true && targetPanel.Device as IDevice != null)
                                    {
                                        labelStatus.Text = "장비가 블루투스와 연결되어 있습니다.";
                                        return;
                                    }

                                    // The checks run in this order: code availability in
                                    // Firestore, then device status, then battery. Each failure
                                    // ends the handler before Collection_ConnectTo, so nothing
                                    // connects unless all of them pass.
                                    bool isRegCodeAvailable = await CheckRegCodeAvailable();

                                    if (isRegCodeAvailable == false)
                                    {
                                        labelStatus.Text = "등 록 코 드 가 확 인 되 지 않 습 니 다.";
                                        return;
                                    }

                                    // Only the first item of the returned status is examined, and
                                    // it must be MeasurementStatus.IdleReady.
                                    var Status = await Collection_GetDevicesStatus(param.device);

                                    if(Status.Item1 != MeasurementStatus.IdleReady)
                                    {
                                        labelStatus.Text = "원격 시작에 실패 하였습니다.";
                                        return;
                                    }

                                    // The cast to int drops any fraction, so a charge of 9.9
                                    // counts as 9 and is refused, while 10.0 passes.
                                    int batteryCharge = (int)(await CheckDeviceBatteryCharge(device));

                                    if (batteryCharge < 10)
                                    {
                                        labelStatus.Text = "배 터 리 잔 량 이 10 % 이 하 입 니 다. ";
                                        // This break leaves the Action switch and then the outer
                                        // case, so the handler ends without connecting.
                                        break;
                                    }

                                    // The connection starts only after every check passes; the
                                    // normal panel is then shown and the direct panel hidden.
                                    Collection_ConnectTo();

                                    targetPanel.IsCPREvalPanelVisible = true;
                                    targetPanel.IsCPREvalDirectPanelVisible = false;
                                    
                                    CPREval evalInfo = targetPanel.CPREvalInfo;

                                    if (evalInfo != null)
                                    {
                                        editRegCode.Text = evalInfo.RegCode;
                                        editReviewerCompanyCode.Text = evalInfo.RegCode.Substring(0, 2);
                                        editTrainingCompanyCode.Text = evalInfo.RegCode.Substring(2, 2);
                                        editManikincode.Text = evalInfo.RegCode.Substring(4, 3);
                                        editNurseTestee.Text = evalInfo.NurseName;
                                        // Unlike the CONNECTED branch, this also restores the
                                        // saved notes into the form.
                                        editNotes.Text = evalInfo.Notes;
                                    }
                                    else
                                    {
                                        string reg = InstructorData.RegCode;
                                        editRegCode.Text = reg;
                                        editReviewerCompanyCode.Text = reg.Substring(0, 2);
                                        editTrainingCompanyCode.Text = reg.Substring(2, 2);
                                        editManikincode.Text = reg.Substring(4, 3);
                                        editNotes.Text = null;

                                        FirestoreService firestoreService = new FirestoreService();
                                        NurseData nurseData = await firestoreService.GetTesteeBCC(reg);
                                        editNurseTestee.Text = nurseData.UserID;
                                    }


                                    break;
                                }
                            case "DIRECTUSED":
                                {
                                    // Reads every CPREval element from the local XML file.
                                    // Inserting each one at index 0 reverses file order, so for
                                    // elements A, B and C the list becomes C, B, A and First() is
                                    // C.
                                    List<CPREval> records = new List<CPREval>();

                                    XDocument xDocument = XDocument.Load("CPREvalCollection.peltavia");
                                    XElement root = xDocument.Root!;
                                    foreach (var element in root.Elements("CPREval"))
                                        records.Insert(0, XMLManager.GetValueFromXML<CPREval>(element));

                                    // With no stored records there is nothing to resume from, so
                                    // the command stops with a message.
                                    if(records.Count == 0)
                                    {
                                        labelStatus.Text = "평가 기록이 존재하지 않습니다.";
                                        break;
                                    }

                                    var connected = await Collection_CheckConnect(param.device);
                                    // Here a live connection blocks the command unless the panel
                                    // status is Disconnected, rather than checking whether the
                                    // panel holds a device as USED does.
                                    if (connected == true && targetPanel.DeviceStatus != CPREvalPanel.E_Device_Status.Disconnected)
                                    {
                                        labelStatus.Text = "장비가 블루투스와 연결되어 있습니다.";
                                        return;
                                    }

                                    bool isRegCodeAvailable = await CheckRegCodeAvailable();

                                    if (isRegCodeAvailable == false)
                                    {
                                        labelStatus.Text = "등 록 코 드 가 확 인 되 지 않 습 니 다.";
                                        return;
                                    }

                                    var Status = await Collection_GetDevicesStatus(param.device);

                                    if (Status.Item1 != MeasurementStatus.IdleReady)
                                    {
                                        labelStatus.Text = "원격 시작에 실패 하였습니다.";
                                        return;
                                    }

                                    int batteryCharge = (int)(await CheckDeviceBatteryCharge(device));

                                    if (batteryCharge < 10)
                                    {
                                        labelStatus.Text = "배 터 리 잔 량 이 10 % 이 하 입 니 다. ";
                                        break;
                                    }

                                    Collection_ConnectTo();

                                    // A device still reporting "EVALUATING" gets 12 seconds to
                                    // settle, and the command continues only if the panel status
                                    // has become Ready by then.
                                    var evaluating = await Collection_GetDevicesEvaluating(param.device);
                                    if(evaluating == "EVALUATING")
                                    {
                                        #pragma warning disable
                                        // Task.WhenAny over the single delay completes when the
                                        // delay does, so this is a fixed 12000 ms wait. Status
                                        // events that arrive meanwhile update the panel through
                                        // the handlers above.
                                        Task timeoutTask = Task.Delay(12000);
                                        await Task.WhenAny(timeoutTask);

                                        if (targetPanel.DeviceStatus != CPREvalPanel.E_Device_Status.Ready)
                                        {
                                            labelStatus.Text = "이전의 평가와 연결이 끊어졌습니다. 다시 재시도 해주세요.";
                                            break;
                                        }
                                    }

                                    targetPanel.IsCPREvalPanelVisible = true;
                                    targetPanel.IsCPREvalDirectPanelVisible = false;
                                    
                                    // Takes the last record in the file and also stores it on the
                                    // panel, so a later forced end finds its DBID and details
                                    // there.
                                    CPREval evalInfo = records.First();

                                    if (evalInfo != null)
                                    {
                                        editRegCode.Text = evalInfo.RegCode;
                                        editReviewerCompanyCode.Text = evalInfo.RegCode.Substring(0, 2);
                                        editTrainingCompanyCode.Text = evalInfo.RegCode.Substring(2, 2);
                                        editManikincode.Text = evalInfo.RegCode.Substring(4, 3);
                                        editNurseTestee.Text = evalInfo.NurseName;
                                        editNotes.Text = evalInfo.Notes;
                                        targetPanel.CPREvalInfo = evalInfo;
                                    }
                                    else
                                    {
                                        string reg = InstructorData.RegCode;
                                        editRegCode.Text = reg;
                                        editReviewerCompanyCode.Text = reg.Substring(0, 2); 
                                        editTrainingCompanyCode.Text = reg.Substring(2, 2);
                                        editManikincode.Text = reg.Substring(4, 3);
                                        editNotes.Text = null;

                                        FirestoreService firestoreService = new FirestoreService();
                                        NurseData nurseData = await firestoreService.GetTesteeBCC(reg);
                                        editNurseTestee.Text = nurseData.UserID;
                                    }

                                    break;
                                }
                        }
                    }
                    break;
                case "NORMAL":
                    break;
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " +
                   ex.StackTrace);
        }
    }

    /// <summary>
    /// Handles the buttons inside a panel: start, end, the mini layout toggle and video recording,
    /// chosen by the button's first style class.
    /// </summary>
    async void OnCommandSubmitCPRClicked(object sender, EventArgs e) // 명령
    {
        try
        {
            var button = sender as Button;
            CommandParamData? param = null;

            switch (button?.StyleClass?.FirstOrDefault())
            {
                // Starting needs a live connection, a matching panel and panel status Ready, and
                // only then is the start signal sent.
                case "CPREVALSTART-CONTROLBUTTON":
                    {
                        var edit = button?.BindingContext as EditableLabelComponentViewModel;
                        if (edit != null)
                        {
                            param = edit.Tag as CommandParamData;
                        }

                        labelStatus.Text = null;
                        if (param == null)
                            return;

                        IDevice? device = param.device;
                        if (device == null)
                            return;

                        var connected = await Collection_CheckConnect(param.device);
                        var targetPanel = CPREvalltems.FirstOrDefault(s => s.Device?.Id.ToString() == param.device?.Id.ToString());

                        // A missing connection and a missing panel give the same refusal message.
                        if (connected != true || targetPanel == null)
                        {
                            labelStatus.Text = "장비에 캘리브레이션 신호를 보낼 수 없습니다.";
                            return;
                        }

                        // Any status other than Ready, including Evaulating, refuses a second
                        // start.
                        if (targetPanel.DeviceStatus != CPREvalPanel.E_Device_Status.Ready)
                        {
                            labelStatus.Text = "장비가 현재 대기 상태에 있지 않습니다.";
                            return;
                        }
                        await Collection_StartEvaluating(device);
                        break;
                    }
                // Ending sends a stop, waits 12 seconds for a result and, if none arrives, forces
                // the session closed and records it as a failed evaluation that needs fixing.
                case "CPREVALEND-CONTROLBUTTON":
                    {
                        
                        var edit = button?.BindingContext as EditableLabelComponentViewModel;
                        if (edit != null)
                        {
                            param = edit.Tag as CommandParamData;
                        }

                        labelStatus.Text = null;
                        if (param == null)
                            return;

                        IDevice? device = param.device;
                        if (device == null)
                            return;

                        // Swaps the button's style class to IsCPREvalComplete; this happens before
                        // the connection and status checks, so the style changes even when they
                        // refuse.
                        TalmeRix.AXIUI.AXIUIComponents.TextBlockComponentView view = (TalmeRix.AXIUI.AXIUIComponents.TextBlockComponentView)button;
                        view.StyleClass = new List<string>() { "IsCPREvalComplete" };

                        var connected = await Collection_CheckConnect(param.device);
                        var targetPanel = CPREvalltems.FirstOrDefault(s => s.Device?.Id.ToString() == param.device?.Id.ToString());

                        if (connected != true || targetPanel == null)
                        {
                            labelStatus.Text = "장비에 종료 신호를 보낼 수 없습니다.";
                            return;
                        }

                        // Only a panel in Evaulating status can be stopped.
                        if (targetPanel.DeviceStatus != CPREvalPanel.E_Device_Status.Evaulating)
                        {
                            labelStatus.Text = "장비가 현재 평가 상태에 있지 않습니다.";
                            return;
                        }

                        await Collection_StopEvaluatingAsync(device);

                        #pragma warning disable
                        // Fixed 12000 ms wait, during which a result event is expected to move the
                        // panel to EvalResult.
                        Task timeoutTask = Task.Delay(12000);
                        await Task.WhenAny(timeoutTask);

                        // Reaching here without EvalResult means a forced end: disconnect if still
                        // linked, play the force-end sound, show the alarm video if enabled, then
                        // record the failure.
                        if(targetPanel.DeviceStatus != CPREvalPanel.E_Device_Status.EvalResult)
                        {
                            Debug.WriteLine("EVAL END FORCE");
                            
                            if (connected == true && targetPanel.Device != null)
                            {
                                // Disconnects only when the earlier check found the device
                                // connected and the panel still holds a device.
                                bool state = await DeviceExtensions.DisconnectAsync(param.device, _ble);
                            }

                            //PLAY AUDIO ALARM
                            var stream = await FileSystem.OpenAppPackageFileAsync($"ETC/Audios/CprCommand_17_ForceEnd.wav");
                            // The new player is assigned to the page's sound member, replacing any
                            // player held there before.
                            sound = AudioManager.Current.CreatePlayer(stream);
                            sound?.Play();

                            var source = new UrlMediaSource
                            {
                                Uri = new Uri(FileSystem.AppDataDirectory + "/EducationVideo/20출동필요사항_화면보완_Final.mp4")
                            };

                            // 비디오 재생 시작
                            if (InstructorData.IsVideoAlarmActivated == true)
                            {
                                // The video is shown only when the instructor's video alarm
                                // setting is on.
                                ShowPopupVideoView(source);
                            }

                            FirestoreService firestoreService = new FirestoreService();

                            // The message is stored raw in RealStandardMessage and through
                            // TransLang.Get in StandardMessage. The analysis holds zero for every
                            // depth, rate and recoil figure, EvalResult false, a ClassIndex of
                            // four 5s and NeedsFix, which marks the session completed but failed.
                            string errorString = "실력평가 장비와 연결이 끊어졌습니다. 평가를 종료합니다.";
                            // ANALYSIS -> MARK AS NEEDS COMPLETE
                            CPREvalAnalysis analysis = new CPREvalAnalysis()
                            {
                                RegCode = targetPanel.CPREvalInfo!.RegCode,
                                DBID = targetPanel.CPREvalInfo!.DBID,
                                IsEvaluationCompleted = true,
                                CompletedDate = DateTime.Now,
                                InstructorUID = InstructorData.UID,
                                InstructorName = InstructorData.Name,
                                InstructorBCCCode = InstructorData.BCC,
                                InstructorAssignmentCode = InstructorData.Assignment,
                                SumDepth = 0,
                                SumRate = 0,
                                AVGDepth = 0,
                                AVGRate = 0,
                                RecoilNumber = 0,
                                MildCompression = 0,
                                RelaxationIncomplete = 0,
                                EvalResult = false,
                                ClassIndex = [5, 5, 5, 5],
                                StandardMessage = TransLang.Get(errorString)!,
                                RealStandardMessage = errorString,
                                NeedsFix = EvaluationFixState.NeedsFix
                            };

                            // INFO -> MARK AS NEEDS COMPLETE
                            CPREval evalInfo = new CPREval()
                            {
                                HospitalName = targetPanel.CPREvalInfo.HospitalName,
                                RegCode = targetPanel.CPREvalInfo.RegCode,
                                ManikinType = targetPanel.CPREvalInfo.ManikinType,
                                RegistedDate = targetPanel.CPREvalInfo.RegistedDate,
                                ExpireDate = targetPanel.CPREvalInfo.ExpireDate,
                                IsDiaryCompleted = targetPanel.CPREvalInfo.IsDiaryCompleted,
                                DiaryTotal = targetPanel.CPREvalInfo.DiaryTotal,
                                DiaryAttempt = targetPanel.CPREvalInfo.DiaryAttempt,
                                NurseUID = targetPanel.CPREvalInfo.NurseUID,
                                NurseName = targetPanel.CPREvalInfo.NurseName,
                                NurseBCCCode = targetPanel.CPREvalInfo.NurseBCCCode,
                                NurseAssignmentCode = targetPanel.CPREvalInfo.NurseAssignmentCode,
                                Notes = targetPanel.CPREvalInfo.Notes,
                                DBID = targetPanel.CPREvalInfo.DBID,
                                IsEvaluationCompleted = true,
                                CompletedDate = DateTime.Now,
                                InstructorUID = InstructorData.UID,
                                InstructorName = InstructorData.Name,
                                InstructorBCCCode = InstructorData.BCC,
                                InstructorAssignmentCode = InstructorData.Assignment,
                                NeedsFix = EvaluationFixState.NeedsFix,
                                IsAssigned = false,
                                IsPreTested = false,
                                Basics = targetPanel.CPREvalInfo.Basics,
                            };

                            // Firestore receives the analysis and the copied info only if
                            // measuring had begun on the panel, while the local file below is
                            // updated on every forced end.
                            if(targetPanel.HasMeasureStarted)
                            {
                                var data = await firestoreService.SaveEvaluationInfoFixAsync(analysis, evalInfo);
                            }

                            {
                                // Reloads the local file, reversed as before, to find the record
                                // with the panel's DBID.
                                List<CPREval> records = new List<CPREval>();

                                XDocument xDocument = XDocument.Load("CPREvalCollection.peltavia");
                                XElement root = xDocument.Root!;
                                foreach (var element in root.Elements("CPREval"))
                                    records.Insert(0, XMLManager.GetValueFromXML<CPREval>(element));

                                int recordIndex = records.FindIndex(s => s.DBID == targetPanel.CPREvalInfo.DBID);
                                CPREval record = records[recordIndex];
                                // Converts the reversed-list index back to the element's position
                                // in the file. With 5 records, recordIndex 0, the last element,
                                // maps to element 4, and recordIndex 4 maps to element 0.
                                int elementIndex = records.Count - 1 - recordIndex;

                                // The completion time and instructor fields are set on the record
                                // object and then written into the matching XML element one by
                                // one.
                                record.IsEvaluationCompleted = true;
                                record.CompletedDate = DateTime.Now;
                                record.InstructorUID = InstructorData.UID;
                                record.InstructorName = InstructorData.Name;
                                record.InstructorBCCCode = InstructorData.BCC;
                                record.InstructorAssignmentCode = InstructorData.Assignment;

                                // NEW -> READ
                                root.Descendants("CPREval").ElementAt(elementIndex).SetElementValue("IsEvaluationCompleted", record.IsEvaluationCompleted);
                                root.Descendants("CPREval").ElementAt(elementIndex).SetElementValue("CompletedDate", record.CompletedDate);
                                root.Descendants("CPREval").ElementAt(elementIndex).SetElementValue("InstructorUID", record.InstructorUID);
                                root.Descendants("CPREval").ElementAt(elementIndex).SetElementValue("InstructorName", record.InstructorName);
                                root.Descendants("CPREval").ElementAt(elementIndex).SetElementValue("InstructorBCCCode", record.InstructorBCCCode);
                                root.Descendants("CPREval").ElementAt(elementIndex).SetElementValue("InstructorAssignmentCode", record.InstructorAssignmentCode);

                                // SetElementValue adds each child element if it is missing and
                                // replaces its value otherwise. IsRoundMarked is set false before
                                // the whole document is saved over the same file.
                                root.Descendants("CPREval").ElementAt(elementIndex).SetElementValue("IsRoundMarked", false);
                                xDocument.Save("CPREvalCollection.peltavia");
                            }
                        }
                        break;
                    }
                // Admin-only switch between a mini panel and the normal panel layout.
                case "CPREVALMOVETOCAM-CONTROLBUTTON":
                    {
                        if (InstructorData.HasAdminAcceess == false)
                            return;

                        var edit = button?.BindingContext as EditableLabelComponentViewModel;
                        if (edit != null)
                        {
                            param = edit.Tag as CommandParamData;
                        }

                        labelStatus.Text = null;
                        if (param == null)
                            return;

                        IDevice? device = param.device;
                        if (device == null)
                            return;

                        // Reuses the calibration message when no panel matches the device.
                        var targetPanel = CPREvalltems.FirstOrDefault(s => s.Device?.Id.ToString() == param.device?.Id.ToString());

                        if (targetPanel == null)
                        {
                            labelStatus.Text = "장비에 캘리브레이션 신호를 보낼 수 없습니다.";
                            return;
                        }

                        // Flips mini mode on the chosen panel. Leaving mini mode shows every panel
                        // again, entering it hides all the others and keeps this one, and in both
                        // cases the page-level IsCPREvalPanelVisible is set false.
                        targetPanel.IsCPREvalPanelMini = !targetPanel.IsCPREvalPanelMini;

                        if (targetPanel.IsCPREvalPanelMini == false)
                        {
                            foreach (var panel in CPREvalltems)
                            {
                                panel.IsCPREvalPanelVisibleByPanel = true;
                            }

                            IsCPREvalPanelVisible = false;
                        }
                        else
                        {
                            foreach (var panel in CPREvalltems)
                            {
                                if (panel == targetPanel)
                                    continue;

                                panel.IsCPREvalPanelVisibleByPanel = false;
                            }

                            targetPanel.IsCPREvalPanelVisibleByPanel = true;
                            IsCPREvalPanelVisible = false;
                        }

                        break;
                    }
                // Toggles recording on the device's panel and the page camera together, keyed on
                // the panel's IsCPREvalVideoRecording flag.
                case "CPREVALVIDEO-CONTROLBUTTON":
                    {
                        var edit = button?.BindingContext as EditableLabelComponentViewModel;
                        if (edit != null)
                        {
                            param = edit.Tag as CommandParamData;
                        }

                        if (param == null)
                            return;

                        IDevice? device = param.device;
                        if (device == null)
                            return;


                        var targetPanel = CPREvalltems.FirstOrDefault(s => s.Device?.Id.ToString() == param.device?.Id.ToString());

                        if (targetPanel == null)
                        {
                            labelStatus.Text = "장비에 캘리브레이션 신호를 보낼 수 없습니다.";
                            return;
                        }

                        if (targetPanel.IsCPREvalVideoRecording == true)
                        {
                            Debug.WriteLine("STOP RECORDING");
                            // Stopping calls the panel first and then the camera before clearing
                            // the flag.
                            targetPanel.StopRecording();
                            cameraView.StopRecording();
                            targetPanel.IsCPREvalVideoRecording = false;
                        }
                        else
                        {
                            Debug.WriteLine("RECORDING");

                            // The camera recording is awaited before the panel starts its own
                            // recording at 0. The flag is set only after both calls return, so a
                            // failure in either one leaves it off.
                            await cameraView.StartRecording();

                            targetPanel.StartRecording(0);

                            targetPanel.IsCPREvalVideoRecording = true;
                        }
                        break;
                    }
                case "NORMAL":
                    break;
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " +
                   ex.StackTrace);
        }
    }

    List<IDevice> devs = new List<IDevice>();

    /// <summary>
    /// Confirms the registration code in two steps: the full code must equal the three part fields
    /// joined, and then Firestore must report it available.
    /// </summary>
    private async Task<bool> CheckRegCodeAvailable()
    {
        try
        {
            // For parts "AB", "12" and "XYZ" the full code must be exactly "AB12XYZ". A mismatch
            // sets a message here, and the shown callers then replace it with their own failure
            // text.
            if (editRegCode.Text != editReviewerCompanyCode.Text + editTrainingCompanyCode.Text + editManikincode.Text)
            {
                labelStatus.Text = "등 록 코 드 에 문 제 가 있 습 니 다. 확 인 해 주 십 시 오 .";
                return false;
            }

            FirestoreService firestoreService = new FirestoreService();
            var validated = await firestoreService.CheckCPREvalAvailability(editRegCode.Text, _logger, MicroCode);
            // Item1 of the Firestore result is cast to bool. Any exception, including one from
            // this cast, is logged and gives false, which callers treat as unavailable.
            return (bool)validated.Item1;
        }
        catch (Exception ex)
        {
            LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " +
                   ex.StackTrace);
            return false;
        }
    }
}

/// <summary>
/// Groups a BLE device with lists of service and characteristic strings and two image strings;
/// nothing shown here creates or reads it.
/// </summary>
public class TalmeRixDevice
{
    public IDevice? Device { get; set; }
    public List<string>? Services { get; set; }
    public List<string>? Characteristics { get; set; }
    public string BtCurrentAddressImage { get; set; }
    public string BtBaseAddressImage { get; set; }
}
