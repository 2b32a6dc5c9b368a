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

namespace TalmeRix
{
    public partial class TalmeRixMultiUserPage : ContentPage
    {
        /// <summary>What a card tells the page (CPREvalStart, CCEventCompression, CPRComplete...).</summary>
        public class NotifiyEventData : EventArgs
        {
            public string Command { get; set; }
        }

        // The card body the pieces share (modelled on TalmeRixKioskModePage's CPREvalPanel).
        public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
        {
            CPRDataParaser _CPRDataParaser = new CPRDataParaser();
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
            public ObservableCollection<ChatPELTAVIAViewItem> TalkDataItemViewList => ChatPELTAVIAViewPanelContent?.TalkDataItemViewList;
            public DataItem Data { get; set; } = null;
            public AICPRDataItemEntity CurrentAICPRDataItemEntity { get; set; } = null;
            public CPRDataParaser CurrentCPRDataParaser => _CPRDataParaser;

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

            public void Update(IDevice device)
            {
                this.Device = device;
                this.CurrentCPRCommKind = CPRCommKind.Bluetooth;
                this.IsDeviceDisconnected = device == null;
                Update();
            }

            /// <summary>A new parser with the same limits, and a cleared card, for the next evaluation.</summary>
            public void InitView()
            {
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
                InitView();
                IsWaitingResponse = true;
                OnPropertyChanged(nameof(IsWaitingResponse));
                if (CurrentCPRCommKind == CPRCommKind.BluetoothSerial)
                {
                    await MAUISerialServiceManager.Instance.RequestCommand("ControlCommand", "Eval", BTSDevice?.DeviceName);
                    await Task.Delay(500);
                    await MAUISerialServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", BTSDevice?.DeviceName);
                    return;
                }
                var id = Device?.Id.ToString();
                await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, id);
                await Task.Delay(500);
                await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", id);
                await Task.Delay(500);
                await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", id);
            }

            /// <summary>Stamps the realtime evaluation's totals (and its video) on Data and keeps it as a local file.</summary>
            void BuildDataOnStorage(DateTime date, string file = null)
            {
                if (Data == null)
                    return;
                Data.Properties.Set("LastTimeestamp", $"{DateTime.UtcNow:O}");
                Data.Properties.Set("CPREvalLevel", ((int)Math.Round(_CPRDataParaser.TotalCPRLevel)).ToString());
                if (!string.IsNullOrEmpty(file))
                {
                    Data.Properties.Set("EvalVideoFile", file);
                    Data.Properties.Set("EvalVideoRecordDate", date.ToString("O"));
                }
                DataController.SaveDataItem(Path.Combine(FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"), Data);
            }
        }
    }
}
