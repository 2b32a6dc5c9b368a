using System.Collections.ObjectModel;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Plugin.BLE.Abstractions.Contracts;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

namespace TalmeRix;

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
        _CPRDataParaser = new CPRDataParaser();
        CPRDataList.Clear();
        CPRBCDataList.Clear();
    }

    CPREvalPanel GetSelectedCPREvalPanel(string guid)
    {
        return CPREvalltems.FirstOrDefault(s => s.Guid == guid);
    }

    CPREvalPanel GetSelectedCPREvalPanel()
    {
        return CPREvalltems.FirstOrDefault(s => s.IsSelected);
    }

    /// <summary>
    /// A connected manikin gets a list entry and its own card (as in AXICPRPersonalMainPage), one
    /// per device Id; a known device only has its card refreshed.
    /// </summary>
    void Instance_DeviceConnected(object sender, DeviceEventArgs e)
    {
        Dispatcher.Dispatch(() =>
        {
            IDevice device = e.Param as IDevice;
            if (device == null)
                return;

            var btdevice = BTDeviceltems.FirstOrDefault(s => s.Device?.Id == device.Id);
            if (btdevice == null)
            {
                BTDeviceltems.Add(new BTDevice() { Device = device, Name = device.Name, Description = $"{device.State}", Icon = "internet_connection.png" });
            }
            else
            {
                btdevice.Device = device;
                btdevice.Description = $"{device.State}";
                btdevice.Update();
            }

            var panel = CPREvalltems.FirstOrDefault(s => s.Device?.Id == device.Id);
            if (panel == null)
            {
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
                panel.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
                panel.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
                panel.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
                panel.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
                CPREvalltems.Add(panel);
            }
            panel.Description = $"{device.State}";
            panel.Update(device);
            reconnectDeviceGrid.IsVisible = false;

            SystemMessageHelper.ToastMessage(device.Name + " 가 연결되었습니다.", ToastDuration.Long, 18d);
            BluetoothConnectionIocon = BluetoothDeviceServiceManager.Instance.IsConnected ? "bluetooth_96.png" : "disconnect_b_50.png";
            OnPropertyChanged(nameof(BluetoothConnectionIocon));
        });
    }

    void Instance_DeviceFound(object sender, DeviceEventArgs e)
    {
        Trace.WriteLine($"DeviceFound : {e.DeviceName}");
    }
}
