using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DeviceService;
using DravaRen.Data;
using Microsoft.Maui.Controls;
using Plugin.BLE.Abstractions.Contracts;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.TableDataEntity.Specific;
using TalmeRix.Views;
using System.Diagnostics;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using DravaRen.Helpers;

namespace TalmeRix
{
    public partial class TalmeRixMultiUserPage : ContentPage
    {
        // The page state the pieces share (same names as in AXICPRPersonalMainPage).
        IDispatcherTimer timer;
        IDispatcherTimer updatetimer;
        IDispatcherTimer timerTimElpased;
        bool _IsLoaded;
        bool _isplayed;
        bool _hasAck;
        bool _runtemputation;
        bool _isvideorecorderenable = true;
        string _currentEvalVideoFileName;
        DateTime _currentEvalVideoRecordDate = DateTime.UtcNow;
        const string axicprdatacontainer = "axicprdatacontainer";
        CPRDataParaser _CPRDataParaser = new CPRDataParaser();

        public bool IsDebugMode { get; set; } = false;
        public int PointerValueCoount { get; set; }
        public CPREnvData CurrentCPREnvData { get; set; } = new CPREnvData() { CycleCount = 2, CCCount = 30, ARCount = 0, CCStandbyInterval = 5, BLEModeEnable = false };
        public string AddUSerUrl { get; set; } = "http://www.cpr-share.example/iam?microcode=10001000";
        public string WebAppLinkUrl { get; set; } = "http://www.cpr-share.example/iam?microcode=10001000";
        public string MicroCodeLink { get; set; }
        public string MicroQRCode { get; set; } = "https://www.curator-portal.example/default";
        public string InternetConnectionIocon { get; set; } = "internet_connection.png";
        public string BluetoothConnectionIocon { get; set; } = "disconnect_b_50.png";
        public Command NavigateCommand { get; set; }
        public ICommand MDXContentItemCommand { get; set; }
        public ObservableCollection<CPRData> CPRDataList { get; set; }
        public ObservableCollection<CPRData> CPRBCDataList { get; set; }
        public ObservableCollection<BTDevice> BTDeviceltems { get; set; }
        public ObservableCollection<CPREvalPanel> CPREvalltems { get; set; }

        public enum CPRCommKind : int
        {
            Bluetooth = 0,
            BluetoothSerial = 1
        }

        public class CPRData
        {
            public int TimeTag { get; set; }
            public int Timestamp { get; set; }
            public string Time { get; set; }
            public double Height { get; set; }
            public double PHeight { get; set; }
        }

        public class BTDevice : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public void Update()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Description)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Icon)));
            }
            public IDevice Device { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Icon { get; set; }
        }

        void InitCPREval()
        {
            PointerValueCoount = 0;
            // The page-level parser is replaced as well. Both lists must already exist before this
            // is called.
            _CPRDataParaser = new CPRDataParaser();
            CPRDataList.Clear();
            CPRBCDataList.Clear();
        }

        CPREvalPanel GetSelectedCPREvalPanel(string guid)
        {
            // Null when no card has this Guid.
            return CPREvalltems.FirstOrDefault(s => s.Guid == guid);
        }

        CPREvalPanel GetSelectedCPREvalPanel()
        {
            // If several cards are flagged, only the first selected one is returned. Null when
            // none is.
            return CPREvalltems.FirstOrDefault(s => s.IsSelected);
        }

        /// <summary>
        /// A connected manikin gets a list entry and its own card (as in AXICPRPersonalMainPage), one
        /// per device Id; a known device only has its card refreshed.
        /// </summary>
        void Instance_DeviceConnected(object sender, DeviceEventArgs e)
        {
            // The bound collections, card fields and reconnectDeviceGrid are only changed inside
            // this dispatched block, on the UI thread.
            Dispatcher.Dispatch(() =>
            {
                IDevice device = e.Param as IDevice;
                if (device == null)
                    return;

                // Entries are matched by device Id, so a reconnecting manikin refreshes its entry
                // instead of adding a second one. Entries with no Device never match.
                var btdevice = BTDeviceltems.FirstOrDefault(s => s.Device?.Id == device.Id);
                if (btdevice == null)
                {
                    BTDeviceltems.Add(new BTDevice() { Device = device, Name = device.Name, Description = $"{device.State}", Icon = "internet_connection.png" });
                }
                else
                {
                    // Icon and Name are not refreshed for a known device. Update raises only
                    // Description and Icon.
                    btdevice.Device = device;
                    btdevice.Description = $"{device.State}";
                    btdevice.Update();
                }

                // One card per device Id. A known device keeps its card, parser and Guid.
                var panel = CPREvalltems.FirstOrDefault(s => s.Device?.Id == device.Id);
                if (panel == null)
                {
                    // The same upper-case Guid goes on the card and on every CommandParamData. A
                    // command can then find its card through GetSelectedCPREvalPanel(guid), whose
                    // == comparison is case-sensitive.
                    String tGuid = Guid.NewGuid().ToString().ToUpper();
                    panel = new CPREvalPanel()
                    {
                        Name = device.Name,
                        Description = $"{device.State}",
                        Icon = "internet_connection.png",
                        MicroCode = MicroCode,
                        ActiveDeviceUUID = device.Id.ToString(),
                        CPREvalPanelContent = new CPRTrainingPanelComponentView(device),
                        Guid = tGuid,
                        MDXItemCommand = MDXContentItemCommand,
                        CurrentCommandParamData = new CommandParamData() { Guid = tGuid, CommandParam = "Select" },
                        CurrentLongPressedCommandParamData = new CommandParamData() { Guid = tGuid, CommandParam = "LongPressed" },
                        CurrentCommandParamDataReconnect = new CommandParamData() { Guid = tGuid, CommandParam = "Reconnect" },
                        CurrentCommandParamDataStartEval = new CommandParamData() { Guid = tGuid, CommandParam = "StartEval" },
                        CurrentCommandParamDataEvalDetails = new CommandParamData() { Guid = tGuid, CommandParam = "EvalDetails" },
                    };
                    // Limits are copied from CurrentCPREnvData only when the card is created.
                    // Later changes to CurrentCPREnvData do not reach existing cards. With the
                    // defaults this is 2 cycles of 30 compressions, 0 AR and a standby interval of
                    // 5.
                    panel.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                    panel.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                    panel.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                    panel.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                    CPREvalltems.Add(panel);
                }
                panel.Description = $"{device.State}";
                // Runs for new and existing cards. The device is non-null here, so the card shows
                // as connected.
                panel.Update(device);
                reconnectDeviceGrid.IsVisible = false;

                SystemMessageHelper.ToastMessage(device.Name + " 가 연결되었습니다.", ToastDuration.Long, 18d);
                // The icon follows the manager-wide IsConnected flag, not this device alone.
                BluetoothConnectionIocon = BluetoothDeviceServiceManager.Instance.IsConnected ? "bluetooth_96.png" : "disconnect_b_50.png";
                OnPropertyChanged(nameof(BluetoothConnectionIocon));
            });
        }

        void Instance_DeviceFound(object sender, DeviceEventArgs e)
        {
            Trace.WriteLine($"DeviceFound : {e.DeviceName}");
        }

        /// <summary>What a card tells the page (CPREvalStart, CCEventCompression, CPRComplete...).</summary>
        public class NotifiyEventData : EventArgs
        {
            public string Command { get; set; }
        }

        // The card body the pieces share (modelled on TalmeRixKioskModePage's CPREvalPanel).
        public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
        {
            CPRDataParaser _CPRDataParaser = new CPRDataParaser();
            /// <summary>
            /// UTC start of the current evaluation, reset by InitView.
            /// </summary>
            public DateTime _starttime = DateTime.UtcNow;

            public event EventHandler<NotifiyEventData> HasNotifyEvent;
            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public CPREvalPanel()
            {
                this.ChatPELTAVIAViewPanelContent = new ChatPELTAVIAViewPanel();
            }

            public void Dispose()
            {
                // Only references are dropped. The parser and HasNotifyEvent subscribers are left
                // as they are.
                this.ChatPELTAVIAViewPanelContent = null;
                this.CPREvalPanelContent = null;
                this.CurrentAICPRDataItemEntity = null;
            }

            public string EvalUserName { get; set; } = "Public";
            public string EvalUserContact { get; set; }
            public string EvalUserGuid { get; set; }
            public string EvalUserKey { get; set; }
            public string EvalUserID { get; set; }
            public string EvalUserAge { get; set; }
            public string EvalUserGender { get; set; }
            public Color SelectedColor { get; set; } = Colors.White;
            public CPRCommKind CurrentCPRCommKind { get; set; } = CPRCommKind.Bluetooth;
            public bool IsEvalStata { get; set; } = true;
            /// <summary>
            /// Stays true until Update(device) is given a device.
            /// </summary>
            public bool IsDeviceDisconnected { get; set; } = true;
            public bool IsEvalCompleted { get; set; } = false;
            public bool IsSelected { get; set; } = false;
            public bool IsWaitingResponse { get; set; } = false;
            public bool HasEvalMessageView { get; set; } = false;
            public string EvalMessageViewText { get; set; }
            public string MicroCode { get; set; }
            public IDevice Device { get; set; } = null;
            public MAUIBTSerialDevice BTSDevice { get; set; } = null;
            public string ActiveDeviceUUID { get; set; } = null;
            public string Name { get; set; }
            public string Description { get; set; }
            public string Icon { get; set; }
            public string Guid { get; set; }
            public System.Windows.Input.ICommand MDXItemCommand { get; set; }
            public CommandParamData CurrentCommandParamData { get; set; } = null;
            public CommandParamData CurrentCommandParamDataEvalDetails { get; set; } = null;
            public CommandParamData CurrentCommandParamDataReconnect { get; set; } = null;
            public CommandParamData CurrentCommandParamDataStartEval { get; set; } = null;
            public CommandParamData CurrentLongPressedCommandParamData { get; set; } = null;
            public CPRTrainingPanelComponentView CPREvalPanelContent { get; set; } = null;
            public ChatPELTAVIAViewPanel ChatPELTAVIAViewPanelContent { get; set; } = null;
            /// <summary>
            /// Becomes null once Dispose clears the chat panel.
            /// </summary>
            public ObservableCollection<ChatPELTAVIAViewItem> TalkDataItemViewList => ChatPELTAVIAViewPanelContent?.TalkDataItemViewList;
            public DataItem Data { get; set; } = null;
            public AICPRDataItemEntity CurrentAICPRDataItemEntity { get; set; } = null;
            public CPRDataParaser CurrentCPRDataParaser => _CPRDataParaser;

            public void Update()
            {
                // IsEvalCompleted and IsWaitingResponse are not raised here. Their setters'
                // callers raise them individually.
                OnPropertyChanged(nameof(IsDeviceDisconnected));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(EvalUserName));
                OnPropertyChanged(nameof(EvalUserContact));
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(SelectedColor));
            }

            public void Update(IDevice device)
            {
                this.Device = device;
                this.CurrentCPRCommKind = CPRCommKind.Bluetooth;
                // A card counts as disconnected exactly when it has no device.
                this.IsDeviceDisconnected = device == null;
                Update();
            }

            /// <summary>A new parser with the same limits, and a cleared card, for the next evaluation.</summary>
            public void InitView()
            {
                // The parser is replaced, not reset. Only these four limits carry over, so the
                // next evaluation keeps the same cycle and count settings while its totals start
                // from zero. CurrentCPRDataParaser reads the field, so anything still holding the
                // old parser keeps the old data.
                var parser = new CPRDataParaser
                {
                    MaxCycleCount = _CPRDataParaser.MaxCycleCount,
                    MAXCCRunCount = _CPRDataParaser.MAXCCRunCount,
                    MAXARRunCount = _CPRDataParaser.MAXARRunCount,
                    CCEventInterval = _CPRDataParaser.CCEventInterval
                };
                _CPRDataParaser = parser;
                _starttime = DateTime.UtcNow;
                IsEvalCompleted = false;
                OnPropertyChanged(nameof(IsEvalCompleted));
                CPREvalPanelContent?.InitView();
            }

            /// <summary>Puts this card's manikin into evaluation mode (as btnOnEvalClick does for one card).</summary>
            public async Task StartCPREvalAsync()
            {
                // The parser is renewed before the Eval command is sent, so data arriving after it
                // lands in a fresh parser.
                InitView();
                // IsWaitingResponse is set here but never cleared in this method.
                IsWaitingResponse = true;
                OnPropertyChanged(nameof(IsWaitingResponse));
                // Serial cards are addressed by BTSDevice.DeviceName and return early, so they
                // never receive the BLE command sequence.
                if (CurrentCPRCommKind == CPRCommKind.BluetoothSerial)
                {
                    await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Eval", BTSDevice?.DeviceName);
                    await Task.Delay(500);
                    await MAUISerialServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", BTSDevice?.DeviceName);
                    return;
                }
                var id = Device?.Id.ToString();
                // Commands go out in this order: dummy, Eval, then Status inquiry, each 500 ms
                // apart. A null Device gives a null id.
                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, id);
                await Task.Delay(500);
                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", id);
                await Task.Delay(500);
                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", id);
            }

            /// <summary>Stamps the realtime evaluation's totals (and its video) on Data and keeps it as a local file.</summary>
            void BuildDataOnStorage(DateTime date, string file = null)
            {
                // Without Data nothing is stamped or saved.
                if (Data == null)
                    return;
                // The "O" round-trip format keeps the UTC kind in the stored text.
                Data.Properties.Set("LastTimeestamp", $"{DateTime.UtcNow:O}");
                // Math.Round defaults to banker's rounding, for example 72.5 gives 72 and 73.5
                // gives 74.
                Data.Properties.Set("CPREvalLevel", ((int)Math.Round(_CPRDataParaser.TotalCPRLevel)).ToString());
                // Video properties are written only when a file is given. Otherwise whatever Data
                // already holds for them is left unchanged.
                if (!string.IsNullOrEmpty(file))
                {
                    Data.Properties.Set("EvalVideoFile", file);
                    Data.Properties.Set("EvalVideoRecordDate", date.ToString("O"));
                }
                // The path depends only on Data.Guid, so repeated saves of one item target the
                // same file.
                DataController.SaveDataItem(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"), Data);
            }
        }
    }
}
