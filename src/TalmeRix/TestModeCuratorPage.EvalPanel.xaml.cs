/*
 * Drives CPR manikin evaluation panels on a curator test page. The start handlers reset every
 * panel and send a fixed command sequence through the shared Bluetooth manager, and the stop
 * handler resets the panels and sends a control command with no argument. Each CPREvalPanel takes
 * what its device reports: status packets set its mode and version labels and play an
 * announcement, and realtime events are logged to its chat view and appended to a DataItem record.
 * Completion data closes that record, writes it to a JSON file, adds a summary to local storage
 * and uploads it to cloud storage. The panels' auto properties raise no change events when set, so
 * the Update methods and the status handler raise them in batches.
 */
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.CloudServices;
using TalmeRix.Helpers;
using TalmeRix.TableDataEntity.Specific;
using TalmeRix.Views;
using Camera.MAUI;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Newtonsoft.Json;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;
using static TalmeRix.TestModeCuratorPage;
using static DravaRen.Data.DataController;
using ListView = Microsoft.Maui.Controls.ListView;
using Path = System.IO.Path;

namespace TalmeRix;

public partial class TestModeCuratorPage : ContentPage
{
    /// <summary>
    /// Folder paths under the local application data directory, built once when the type is first
    /// used.
    /// </summary>
    static string WorkSpace = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "contents");
    static string WorkSpaceLC = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "listcontents");
    /// <summary>
    /// Resets every panel's view and then, only while a device is connected, sends a dummy command,
    /// the "Training" control command and a status inquiry, waiting 500 ms after each of the first
    /// two. With a device connected the busy indicator stays up for at least 2000 ms (500 + 500 +
    /// 1000) plus the time the commands take. Without one it shows for only the final 1000 ms.
    /// </summary>
    private async void OnStartTrainingButtonClicked()
    {
        this.busyindicator.IsVisible = true;

        this.busyindicator.IsRunning = true;

        // The views are cleared before any command is sent, so data that arrives in the new mode
        // does not mix with the previous run.
        foreach (CPREvalPanel deviceState in this.CPREvalltems)
        {
            deviceState.InitView();
        }
        if (BluetoothDeviceServiceManager.Instance.IsConnected)
        {
            await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null);
            await Task.Delay(500);
            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");
            await Task.Delay(500);
            // The status inquiry comes last so that the reply shows the mode just set. Each panel
            // handles that reply in UdapteStatus.
            await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
        }

        await Task.Delay(1000);

        this.busyindicator.IsRunning = false;

        this.busyindicator.IsVisible = false;
    }
    /// <summary>
    /// Follows the same sequence as the training handler but sends "Eval" as the control command.
    /// The status reply for this mode makes each panel post its start-of-evaluation messages.
    /// </summary>
    private async void OnStartEvalButtonClicked()
    {
        this.busyindicator.IsVisible = true;

        this.busyindicator.IsRunning = true;

        foreach (CPREvalPanel deviceState in this.CPREvalltems)
        {
            deviceState.InitView();

        }
        if (BluetoothDeviceServiceManager.Instance.IsConnected)
        {
            await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null);
            await Task.Delay(500);
            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval");
            await Task.Delay(500);
            await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");

        }


        await Task.Delay(1000);

        this.busyindicator.IsRunning = false;

        this.busyindicator.IsVisible = false;
    }

    /// <summary>
    /// Follows the same sequence as the other start handlers, with one extra step: "SetP400Param"
    /// is sent before the "Realtime" control command. With a device connected this keeps the busy
    /// indicator up for at least 2500 ms.
    /// </summary>
    private async void OnStartReatimeButtonClicked()
    {
        this.busyindicator.IsVisible = true;

        this.busyindicator.IsRunning = true;

        foreach (CPREvalPanel deviceState in this.CPREvalltems)
        {
            deviceState.InitView();

        }
        if (BluetoothDeviceServiceManager.Instance.IsConnected)
        {
            await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null);
            await Task.Delay(500);

            await BluetoothDeviceServiceManager.Instance.RequestCommand("SetP400Param", null);
            await Task.Delay(500);
            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime");
            await Task.Delay(500);
            await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
        }

        await Task.Delay(1000);

        this.busyindicator.IsRunning = false;

        this.busyindicator.IsVisible = false;

    }

    /// <summary>
    /// Shows no busy indicator and does not wait. It clears the panels, calls InitCPREval, and only
    /// while connected sends "ControlCommand" with a null argument.
    /// </summary>
    private async void OnStopButtonClicked()
    {
        foreach (CPREvalPanel deviceState in this.CPREvalltems)
        {
            deviceState.InitView();

        }

        InitCPREval();
        if (BluetoothDeviceServiceManager.Instance.IsConnected)
        {
            await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", null);
        }

    }

    /// <summary>
    /// Plain holder for one sample's time and height values. It has no behaviour and raises no
    /// change events.
    /// </summary>
    public class CPRData
    {
        public int TimeTag { get; set; }
        public int Timestamp { get; set; }
        public string Time { get; set; }

        public double Height { get; set; }
        public double PHeight { get; set; }
    }

    // The raw event kinds under the names the event log uses; their values are those of
    // DeviceService.CRPEvalEventDataKindEnum, which the manikin sends.
    enum CRPEvalEventDataKind
    {
        PressStart = (int)CRPEvalEventDataKindEnum.ChestCompressionStart,
        PressCompress = (int)CRPEvalEventDataKindEnum.ChestCompressionNthComplete,
        AIIntervalCompress = (int)CRPEvalEventDataKindEnum.ResuscitationStart,
        AIRun = (int)CRPEvalEventDataKindEnum.ResuscitationNthInHComplete,
        AIInjaleComplete = (int)CRPEvalEventDataKindEnum.ResuscitationNthExHComplete,
    }

    /// <summary>
    /// List entry for a Bluetooth device. Setting its properties raises nothing, so callers must
    /// call Update afterwards for bound views to refresh.
    /// </summary>
    public class BTDevice : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
           => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        /// <summary>
        /// Raises change events for the three display properties only. A new Device is not
        /// announced here.
        /// </summary>
        public void Update()
        {
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(Icon));
        }

        public IDevice Device { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
    }

    /// <summary>
    /// Per-device evaluation panel. It forwards device data to its CPRTrainingPanelComponentView,
    /// logs events to its chat view, and builds the DataItem record that UpdateCompleteData saves
    /// and uploads. Its properties are plain auto properties, so a binding sees new values only
    /// after Update, Update(IDevice) or UdapteStatus raises the events.
    /// </summary>
    public class CPREvalPanel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// This holds the same name as the container literal that UpdateOnCloud passes to the
        /// upload call.
        /// </summary>
        private const string axicprdatacontainer = "axicprdatacontainer";
        public double Height { get; set; } = -1;
        public string EvalUserName { get; set; } = "Public";
        public string EvalUserContact { get; set; }
        public string EvalUserGuid { get; set; }
        public string EvalUserKey { get; set; }
        public string EvalUserAge { get; set; }
        public string EvalUserGender { get; set; }
        public bool IsEvalCompleted { get; set; }
        public bool IsSelected { get; set; } = false;
        public bool IsEvalStata { get; set; } = false;

        public Microsoft.Maui.Graphics.Color SelectedColor { get; set; } = Colors.White;

        /// <summary>
        /// Starts as true and is cleared once Update receives a non-null device or any status
        /// packet arrives.
        /// </summary>
        public bool IsDeviceDisconnected { get; set; } = true;
        /// <summary>
        /// Only the chat view is created here. CPREvalPanelContent must be assigned by the owner
        /// before Update(IDevice) is called, because that method uses it without a null check.
        /// </summary>
        public CPREvalPanel()
        {
            ChatPELTAVIAViewPanelContent = new ChatPELTAVIAViewPanel();
        }
        public string MicroCode { get; set; }
        /// <summary>
        /// Drops the references to the two views and the cloud entity, then forces a full garbage
        /// collection. The device and the data record are left as they are.
        /// </summary>
        public void Dispose()
        {
            this.ChatPELTAVIAViewPanelContent = null;
            this.CPREvalPanelContent = null;
            this.CurrentAICPRDataItemEntity = null;
            GC.Collect();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Raises change events for every bound display property at once, because setting these
        /// properties raises nothing on its own.
        /// </summary>
        public void Update()
        {
            OnPropertyChanged(nameof(IsDeviceDisconnected));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(Icon));
            OnPropertyChanged(nameof(EvalUserName));
            OnPropertyChanged(nameof(EvalUserContact));
            OnPropertyChanged(nameof(IsSelected));
            OnPropertyChanged(nameof(SelectedColor));
        }
        /// <summary>
        /// Passes the device on to the training view and sets IsDeviceDisconnected from whether the
        /// device is null. It then raises the same set of change events as Update().
        /// </summary>
        public void Update(IDevice device)
        {
            Device = device;
            CPREvalPanelContent.Device = Device;
            if (Device is not null)
            {
                IsDeviceDisconnected = false;
            }
            else
            {
                IsDeviceDisconnected = true;
            }

            OnPropertyChanged(nameof(IsDeviceDisconnected));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(Icon));
            OnPropertyChanged(nameof(EvalUserName));
            OnPropertyChanged(nameof(EvalUserContact));
            OnPropertyChanged(nameof(IsSelected));
            OnPropertyChanged(nameof(SelectedColor));

        }

        public IDevice Device { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public string Guid { get; set; }
        public ICommand MDXItemCommand { get; set; }
        public CommandParamData CurrentCommandParamData { get; set; }
        public CommandParamData CurrentCommandParamDataReconnect { get; set; }
        public CommandParamData CurrentCommandParamDataStartEval { get; set; }
        public CommandParamData CurrentLongPressedCommandParamData { get; set; }
        public CPRTrainingPanelComponentView CPREvalPanelContent { get; set; }
        public ChatPELTAVIAViewPanel ChatPELTAVIAViewPanelContent { get; set; }
        public DataItem Data { get; set; }
        public DataItem LastData { get; set; }
        public AICPRDataItemEntity CurrentAICPRDataItemEntity { get; set; }

        /// <summary>
        /// InitView and Start behave the same way: each resets the training view if one is assigned
        /// and does nothing otherwise.
        /// </summary>
        public void InitView()
        {
            this.CPREvalPanelContent?.InitView();
        }
        public void Start()
        {
            this.CPREvalPanelContent?.InitView();

        }
        /// <summary>
        /// Turns a raw device packet, chosen by its kind name, into a text line in the chat view.
        /// The object is cast with "as", so it must match the kind name. Unknown kind names, and
        /// event kinds outside the five enum members, add nothing.
        /// </summary>
        public void UpdateRealtimeData(String kind, object obj)
        {
            switch (kind)
            {
                case "CPRCompleteStatusExtData":
                    {
                        CPRCompleteStatusExtData data = obj as CPRCompleteStatusExtData;
                        ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"CPRCompleteStatusExtData: Index = {data.CPREvResultLevel}, index = {data.CRPEvalEventDataIndex}");
                    }
                    break;
                case "CRPEvalEventData":
                    {
                        CRPEvalEventData data = obj as CRPEvalEventData;
                        switch (data.CRPEvalEventDataKind)
                        {
                            case (int)CRPEvalEventDataKind.PressStart:
                                {
                                    // The raw fields are scaled for display by the units in the
                                    // text. For example, CRPEvalEventData1 = 5 is shown as 500ms.
                                    // The same field fills both time slots in this line.
                                    ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"시작 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 압박시작시간: {data.CRPEvalEventData1 * 100}ms, HOT:{data.CRPEvalEventData1 * 100}ms ");
                                }
                                break;
                            case (int)CRPEvalEventDataKind.PressCompress:
                                {
                                    // Depth and recoil are shown as received in mm, and the
                                    // interval is multiplied by 10. A raw CRPEvalEventData3 of 55
                                    // is shown as 550ms.
                                    ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"가슴압박 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 압박깊이: {data.CRPEvalEventData1}mm, 이완높이:{data.CRPEvalEventData2}mm 압박간견:{data.CRPEvalEventData3 * 10}ms ");
                                }
                                break;
                            case (int)CRPEvalEventDataKind.AIIntervalCompress:
                                {
                                    ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡시작/간격 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 인공호흡시작: {data.CRPEvalEventData1 * 100}ms, 인공호흡사이:{data.CRPEvalEventData2 * 100}ms ");
                                }
                                break;
                            case (int)CRPEvalEventDataKind.AIRun:
                                {
                                    // Volume and inspiration are multiplied by 10 and the breath
                                    // time by 100. Raw values 50, 10 and 3 are shown as 500ml,
                                    // 100ms and 300ms.
                                    ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 인공호흡량: {data.CRPEvalEventData1 * 10}ml, 흡기:{data.CRPEvalEventData2 * 10}ms, 호흡:{data.CRPEvalEventData3 * 100}ms ");
                                }
                                break;
                            case (int)CRPEvalEventDataKind.AIInjaleComplete:
                                {
                                    ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 호기: {data.CRPEvalEventData1 * 10}ms");
                                }
                                break;
                        }
                    }
                    break;
                case "CRPEvalExtTotalCompleteData":
                    {
                        CRPEvalExtTotalCompleteData data = obj as CRPEvalExtTotalCompleteData;
                        ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"CRPEvalExtTotalCompleteData Index = {data.CPREvalLevel}");
                    }
                    break;
            }

        }
        /// <summary>
        /// Handles one compression event. A packet marked complete only sets IsEvalCompleted,
        /// without raising an event, and returns: it is neither shown nor recorded. Any other
        /// packet clears a previous completed state, raises the event, forwards the data to the
        /// training view, appends it to the record and posts it to the chat view with
        /// MDXItemCommand.
        /// </summary>
        public void UpdateRealtimeData(ChestCompressionEvData data)
        {
            if (data.IsCPREvalComplete)
            {
                IsEvalCompleted = data.IsCPREvalComplete;
                return;

            }
            else
            {
                if (IsEvalCompleted)
                {
                    IsEvalCompleted = false;
                    OnPropertyChanged(nameof(IsEvalCompleted));
                }

                this.CPREvalPanelContent?.UpdateRealtimeData(data);

            }

            // A run count of 1 marks the first compression, so a new CPRData record replaces any
            // earlier one. Device must not be null here, because its Id and Name are read. Later
            // counts add to the current record.
            if (data.CPRRunCount == 1)
            {
                this.Data = new DataItem() { Name = "CPRData", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new DravaRen.Data.Properties(), Items = new List<DataItem>() };
                Data.Properties.Set("DeviceID", Device.Id.ToString());
                Data.Properties.Set("DeviceName", Device.Name);
                // This start time is overwritten with the completion time in UpdateCompleteData.
                Data.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
                Data.Properties.Set("PanelGuid", this.Guid);
                // Each event becomes a child item that stores every flag and value as a string, so
                // the saved JSON holds the whole sequence of compressions.
                DataItem dataItem = new DataItem() { Name = "CPRDataEvent", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new DravaRen.Data.Properties(), Items = new List<DataItem>() };

                dataItem.Properties.Set("DataKind", "ChestCompressionEvData");
                dataItem.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
                dataItem.Properties.Set("CPRRunCount", data.CPRRunCount.ToString());
                dataItem.Properties.Set("CPREvResult", data.CPREvResult.ToString());
                dataItem.Properties.Set("CPRInterval", data.CPRInterval.ToString());
                dataItem.Properties.Set("CPRError", data.CPRError.ToString());
                dataItem.Properties.Set("IsCPRRelaxInsufficent", data.IsCPRRelaxInsufficent.ToString());
                dataItem.Properties.Set("IsCPRDeptInsufficent", data.IsCPRDeptInsufficent.ToString());
                dataItem.Properties.Set("IsCPRDeptOverflow", data.IsCPRDeptOverflow.ToString());
                dataItem.Properties.Set("IsCPRPosturError", data.IsCPRPosturError.ToString());
                dataItem.Properties.Set("IsCPRIntervalError", data.IsCPRIntervalError.ToString());
                dataItem.Properties.Set("IsCPRNoactive", data.IsCPRNoactive.ToString());
                dataItem.Properties.Set("IsCPREvalComplete", data.IsCPREvalComplete.ToString());
                this.Data.Items.Add(dataItem);
            }
            else
            {
                DataItem dataItem = new DataItem() { Name = "CPRDataEvent", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new DravaRen.Data.Properties(), Items = new List<DataItem>() };

                dataItem.Properties.Set("DataKind", "ChestCompressionEvData");
                dataItem.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
                dataItem.Properties.Set("CPRRunCount", data.CPRRunCount.ToString());
                dataItem.Properties.Set("CPREvResult", data.CPREvResult.ToString());
                dataItem.Properties.Set("CPRInterval", data.CPRInterval.ToString());
                dataItem.Properties.Set("CPRError", data.CPRError.ToString());
                dataItem.Properties.Set("IsCPRRelaxInsufficent", data.IsCPRRelaxInsufficent.ToString());
                dataItem.Properties.Set("IsCPRDeptInsufficent", data.IsCPRDeptInsufficent.ToString());
                dataItem.Properties.Set("IsCPRDeptOverflow", data.IsCPRDeptOverflow.ToString());
                dataItem.Properties.Set("IsCPRPosturError", data.IsCPRPosturError.ToString());
                dataItem.Properties.Set("IsCPRIntervalError", data.IsCPRIntervalError.ToString());
                dataItem.Properties.Set("IsCPRNoactive", data.IsCPRNoactive.ToString());
                dataItem.Properties.Set("IsCPREvalComplete", data.IsCPREvalComplete.ToString());
                // Events that arrive before any run count of 1 has created a record are posted to
                // the chat view but not stored.
                this.Data?.Items.Add(dataItem);
            }


            ChatPELTAVIAViewPanelContent.Add("AddEvalData", "ChestCompressionEvData", data, null, this.MDXItemCommand);
        }
        /// <summary>
        /// Finishes an evaluation. It posts the result to the chat view on the UI thread, marks the
        /// panel complete and updates the training view. It then fills the record with the device,
        /// time and score fields and saves it as &lt;Guid&gt;.CPR.JSON in the app data directory. A
        /// summary item goes to local storage, a sound plays and the upload starts. The file and
        /// date arguments are stored only when a file name is given.
        /// </summary>
        public void UpdateCompleteData(CRPEvalCompleteData data, DateTime date, string file = null)
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                ChatPELTAVIAViewPanelContent.Add("AddEvalData", "CRPEvalCompleteData", data, null, this.MDXItemCommand);
            });

            IsEvalCompleted = true;
            OnPropertyChanged(nameof(IsEvalCompleted));
            this.CPREvalPanelContent?.UpdateCompleteData(data);

            // A record is started here when no run count of 1 has started one.
            this.Data ??= new DataItem() { Name = "CPRData", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new DravaRen.Data.Properties(), Items = new List<DataItem>() };
            // Device must not be null here. These fields replace the ones written at run count 1,
            // so Timeestamp and LastTimeestamp both end up as the completion time.
            Data.Properties.Set("DeviceID", Device.Id.ToString());
            Data.Properties.Set("DeviceName", Device.Name);
            Data.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
            Data.Properties.Set("PanelGuid", this.Guid);
            Data.Properties.Set("Version", "P");
            Data.Properties.Set("LastTimeestamp", DateTime.UtcNow.ToString("O"));
            Data.Properties.Set("DataKind", "CRPEvalCompleteData");
            if (!string.IsNullOrEmpty(file))
            {
                Data.Properties.Set("EvalVideoFile", file);
                Data.Properties.Set("EvalVideoRecordDate", date.ToString("O"));
            }

            Data.Properties.Set("CPREvalLevel", data.CPREvalLevel.ToString());
            Data.Properties.Set("CPRDeptLevel", data.CPRDeptLevel.ToString());
            Data.Properties.Set("CPRDeptSucessCount", data.CPRDeptSucessCount.ToString());
            Data.Properties.Set("CPRSpeedLevel", data.CPRSpeedLevel.ToString());
            Data.Properties.Set("CPRSpeedSucessCount", data.CPRSpeedSucessCount.ToString());
            Data.Properties.Set("CPRRelaxLevel", data.CPRRelaxLevel.ToString());
            Data.Properties.Set("CPRRelaSucessCount", data.CPRRelaSucessCount.ToString());
            Data.Properties.Set("CPRPostureLevel", data.CPRPostureLevel.ToString());
            Data.Properties.Set("CPRPostureSucessCount", data.CPRPostureSucessCount.ToString());

            // The same new RowKey is stored on the full record and on the local summary, which
            // links the two entries.
            var data2 = System.Guid.NewGuid().ToString().ToUpper();
            Data.Properties.Set("RowKey", data2);


            // The "CPREvalResults" group is created and saved to storage the first time it is
            // missing. From then on, summaries are added to that group.
            var localStorage = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();
            var evalResule = localStorage.GetDataItemByName("CPREvalResults");
            if (evalResule == null)
            {
                evalResule = new DataItem() { Name = "CPREvalResults", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new DravaRen.Data.Properties(), Items = new List<DataItem>() };
                localStorage.Items.Add(evalResule);
                DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
            }
            if (this.Data is not null)
            {
                Data.Properties.Set("FileName", this.Data.Guid + ".CPR.JSON");
                // The summary uses the record's Guid and file name, so the stored entry points to
                // the JSON file written below. It copies the user fields from the panel and the
                // score fields from the record.
                var localResultDataItem = new DataItem() { Name = "LocalCPREvalResult", Guid = this.Data.Guid, Properties = new DravaRen.Data.Properties(), Items = new List<DataItem>() };
                localResultDataItem.Properties.Set("EvalUserName", this.EvalUserName);
                localResultDataItem.Properties.Set("EvalUserContact", this.EvalUserContact);
                localResultDataItem.Properties.Set("EvalUserGuid", this.EvalUserGuid);
                localResultDataItem.Properties.Set("EvalUserKey", this.EvalUserKey);
                localResultDataItem.Properties.Set("EvalUserAge", this.EvalUserAge);
                localResultDataItem.Properties.Set("EvalUserGender", this.EvalUserGender);
                localResultDataItem.Properties.Set("MicroCode",
                    this.MicroCode);

                localResultDataItem.Properties.Set("DataKind", Data.Properties.Get("DataKind"));
                localResultDataItem.Properties.Set("EvalVideoFile", Data.Properties.Get("EvalVideoFile"));
                localResultDataItem.Properties.Set("EvalVideoRecordDate", Data.Properties.Get("EvalVideoRecordDate"));
                localResultDataItem.Properties.Set("DeviceID", Data.Properties.Get("DeviceID"));
                localResultDataItem.Properties.Set("DeviceName", Data.Properties.Get("DeviceName"));
                localResultDataItem.Properties.Set("Timeestamp", Data.Properties.Get("Timeestamp"));
                localResultDataItem.Properties.Set("LastTimeestamp", Data.Properties.Get("LastTimeestamp"));
                localResultDataItem.Properties.Set("PanelGuid", Data.Properties.Get("PanelGuid"));
                localResultDataItem.Properties.Set("FileName", this.Data.Guid + ".CPR.JSON");
                localResultDataItem.Properties.Set("Version", Data.Properties.Get("Version"));
                localResultDataItem.Properties.Set("CPREvalLevel", Data.Properties.Get("CPREvalLevel"));
                localResultDataItem.Properties.Set("CPRDeptLevel", Data.Properties.Get("CPRDeptLevel"));
                localResultDataItem.Properties.Set("CPRDeptSucessCount", Data.Properties.Get("CPRDeptSucessCount"));
                localResultDataItem.Properties.Set("CPRSpeedLevel", Data.Properties.Get("CPRSpeedLevel"));
                localResultDataItem.Properties.Set("CPRSpeedSucessCount", Data.Properties.Get("CPRSpeedSucessCount"));
                localResultDataItem.Properties.Set("CPRRelaxLevel", Data.Properties.Get("CPRRelaxLevel"));
                localResultDataItem.Properties.Set("CPRRelaSucessCount", Data.Properties.Get("CPRRelaSucessCount"));
                localResultDataItem.Properties.Set("CPRPostureLevel", Data.Properties.Get("CPRPostureLevel"));
                localResultDataItem.Properties.Set("CPRPostureSucessCount", Data.Properties.Get("CPRPostureSucessCount"));
                localResultDataItem.Properties.Set("RowKey", data2);
                try
                {
                    // Summaries are put at index 0, so the list runs from newest to oldest. If the
                    // insert throws, the summary is appended at the end instead.
                    evalResule.Items.Insert(0, localResultDataItem);
                }
                catch
                {
                    evalResule.Items.Add(localResultDataItem);
                }


                // The file is written before UpdateOnCloud starts, because the upload reads this
                // path.
                DataController.SaveDataItem(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"), this.Data);
                AudioHelper.Instance.PlayAudio("completeeval.mp3");
                UpdateOnCloud(data, data2);
            }
            // Saves local storage a second time so that the new summary is written, even if the
            // group was already saved above.
            DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();

        }

        public string Mode { get; set; }
        public string EvalStatus { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Applies a device status packet. It sets EvalStatus from the completion flag. Mode 0 or 1
        /// then sets the mode label and plays a spoken announcement when the device has internet
        /// access, or a bundled audio file otherwise. Change events are raised only after all
        /// fields are set. A packet with any other mode leaves Mode and IsEvalStata unchanged.
        /// </summary>
        public async void UdapteStatus(CPRDeviceStatus data)
        {
            this.CPREvalPanelContent?.UdapteStatus(data);
            if (data.IsCPREvalCompleteMode)
            {
                EvalStatus = "평가완료상태";
                IsEvalCompleted = true;
            }

            else
            {
                EvalStatus = "평가중상태";
                IsEvalCompleted = false;

            }
            switch (data.Mode)
            {
                case 0:
                    Mode = "훈련모드";
                    IsEvalStata = true;
                    // Training mode always clears IsEvalCompleted, even when the packet reported
                    // completion mode above.
                    IsEvalCompleted = false;
                    if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                        await TextToSpeech.Default.SpeakAsync("교육 모드입니다.");
                    else
                    {
                        AudioHelper.Instance.PlayAudio("trainingmode.mp3");
                    }


                    break;
                case 1:
                    Mode = "평가모드";
                    IsEvalStata = false;
                    if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                        await TextToSpeech.Default.SpeakAsync("평가 모드입니다.");
                    else
                    {
                        AudioHelper.Instance.PlayAudio("prepareeeval.mp3");
                    }
                    // Evaluation mode also posts a start marker and an instruction message to the
                    // chat view. These messages follow every status reply in mode 1, including the
                    // one that OnStartEvalButtonClicked asks for.
                    ChatPELTAVIAViewPanelContent.Add("AddStartEval");
                    ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, "CPR 평가를 시작합니다. 자세를 준비하고 3초후 심장 압축을 시작하세요");
                    break;
            }

            // The version number is compared as text. Values 32 and 17 map to "P400" and "L330",
            // and any other value keeps the previous Version.
            switch (data.Version.ToString())
            {
                case "32":
                    Version = "P400";
                    break;
                case "17":
                    Version = "L330";
                    break;
                default:
                    break;
            }
            OnPropertyChanged(nameof(Mode));
            OnPropertyChanged(nameof(EvalStatus));
            OnPropertyChanged(nameof(Version));
            OnPropertyChanged(nameof(IsEvalStata));
            OnPropertyChanged(nameof(IsEvalCompleted));
            // Any status packet counts as proof that the device is connected, so a panel that
            // still shows as disconnected is switched to connected here.
            if (IsDeviceDisconnected)
            {
                IsDeviceDisconnected = false;
                OnPropertyChanged(nameof(IsDeviceDisconnected));

            }

        }
        /// <summary>
        /// Runs on a thread pool thread. It builds a cloud entity whose BlobGuid matches the local
        /// file name, uploads that file to the data container, and saves the entity only if the
        /// upload returns true. Any exception is written to the trace and not raised again.
        /// </summary>
        async void UpdateOnCloud(CRPEvalCompleteData data, string guid)
        {
            await Task.Run(async () =>
            {
                try
                {
                    // The entity is kept in CurrentAICPRDataItemEntity, so the panel can reach the
                    // last uploaded result until Dispose clears it.
                    this.CurrentAICPRDataItemEntity = new AICPRDataItemEntity(System.Guid.NewGuid().ToString().ToUpper(), "Public")
                    {
                        BlobGuid = Data.Guid + ".CPR.JSON",
                        RegiserationDate = DateTime.UtcNow,
                        DataKind = "CRPEvalCompleteData",
                        JsonData = JsonDataController.GetJSONStringFromData(data),
                        DeviceID = this.Device.Id.ToString(),
                        MicroCode = this.MicroCode,
                        MicroCodeLink = gen_Digits(8),
                        PayStatus = "Assigned"
                    };

                    if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"), Data.Guid + ".CPR.JSON", containerName: "axicprdatacontainer", targetItem: null))
                    {
                        await AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(this.CurrentAICPRDataItemEntity);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                }

            });
        }
        /// <summary>
        /// Returns a string of random digits with the given length. For length 8, the digit set is
        /// repeated 8 times to make 80 characters, these are shuffled by sorting on a fresh Guid
        /// each, and the first 8 are taken. A digit can therefore repeat, and a length of 0 gives
        /// an empty string.
        /// </summary>
        public string gen_Digits(int length)
        {
            var chars = new StringBuilder().Insert(0, "0123456789", length).ToString().ToCharArray();
            return string.Join("", chars.OrderBy(o => System.Guid.NewGuid()).Take(length));
        }
    }
    /// <summary>
    /// Holds the list of result view models and the command their items use. Setting either
    /// property raises no change event, though the collection itself reports items being added or
    /// removed.
    /// </summary>
    public class CRPEvalResultViewModel : INotifyPropertyChanged
    {


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
           => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));


        public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { get; set; }

        public ICommand MDXContentItemCommand { get; set; }

    }
    public partial class CRPEvalCompleteDataViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
           => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    }
}
