using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using System.Diagnostics;

namespace DeviceService
{
    /// <summary>
    /// Keeps the manikins connected over Bluetooth, one BluetoothDevice each, keyed by the device
    /// Id as text (the deviceId callers pass). Scanning reports found devices and, with
    /// IsAutoConnect, connects those named in ConnectDeviceName (every one when the list is empty).
    /// Readings of every manikin come out of DeviceRead; connection changes carry the IDevice as
    /// Param.
    /// </summary>
    public class BluetoothDeviceServiceManager
    {
        private Dictionary<string, BluetoothDevice> _connectedDevices = new();

        private static readonly Lazy<BluetoothDeviceServiceManager> instanceHolder =
            new(() => new BluetoothDeviceServiceManager());
        public static BluetoothDeviceServiceManager Instance => instanceHolder.Value;

        IAdapter Adapter => CrossBluetoothLE.Current.Adapter;

        public BluetoothDeviceServiceManager()
        {
            Adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
            Adapter.DeviceDisconnected += (s, e) => Removed(e.Device, DeviceDisconnected, "DeviceDisconnected");
            Adapter.DeviceConnectionLost += (s, e) => Removed(e.Device, DeviceConnectionLost, "DeviceConnectionLost");
            Adapter.ScanTimeoutElapsed += (s, e) => DeviceScanTimeout?.Invoke(this, new DeviceEventArgs { Command = "DeviceScanTimeout" });
        }

        public bool IsConnected { get; set; }
        public string CurrentMicroCode { get; set; }
        public bool IsAutoConnect { get; set; } = true;
        /// <summary>
        /// Set while ServiceBLEManager scans on the same adapter, so its finds are not taken here.
        /// </summary>
        public bool DiscoveryDisable { get; set; }
        public List<IDevice> FoundBTDevice { get; set; } = new();
        public List<string> ConnectDeviceName { get; set; } = new();

        public event EventHandler<DeviceEventArgs> DeviceRead;
        public event EventHandler<DeviceEventArgs> DeviceFound;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceEventArgs> DeviceConnectionLost;
        public event EventHandler<DeviceEventArgs> DeviceScanTimeout;

        public bool IsOn()
        {
            return CrossBluetoothLE.Current.IsOn;
        }

        public async Task TrySetStateAsync(bool on)
        {
            await CrossBluetoothLE.Current.TrySetStateAsync(on);
        }

        /// <summary>
        /// Scans until the adapter's scan timeout or a stop; devices are connected as they are
        /// found.
        /// </summary>
        public async Task StartScanningAndConnect()
        {
            if (!IsOn()) return;
            await Adapter.StartScanningForDevicesAsync();
        }

        public async Task StopScanningForDevicesAsync()
        {
            await Adapter.StopScanningForDevicesAsync();
        }

        public async Task StopScaningAsync()
        {
            await Adapter.StopScanningForDevicesAsync();
        }

        private void Adapter_DeviceDiscovered(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
            if (DiscoveryDisable) return;
            var device = e.Device;
            if (!FoundBTDevice.Contains(device))
            {
                FoundBTDevice.Add(device);
            }
            DeviceFound?.Invoke(this, new DeviceEventArgs { DeviceId = device.Id.ToString(), DeviceName = device.Name, Command = "DeviceFound", Param = device });
            if (IsAutoConnect && (ConnectDeviceName.Count == 0 || ConnectDeviceName.Contains(device.Name)))
            {
                _ = ConnectKnown(device);
            }
        }

        /// <summary>
        /// Scans and returns the devices whose name is in names (not connected yet); null when none is found.
        /// </summary>
        public Task<List<IDevice>> ConnectWithScan(List<string> names)
        {
            return ScanFor(names, d => d.Name);
        }

        /// <summary>
        /// Scans and returns the devices whose Id text is in addresses (not connected yet); null when none is found.
        /// </summary>
        public Task<List<IDevice>> ConnectWithDeviceAddr(List<string> addresses)
        {
            return ScanFor(addresses, d => d.Id.ToString());
        }

        private async Task<List<IDevice>> ScanFor(List<string> keys, Func<IDevice, string> key)
        {
            var found = new List<IDevice>();
            EventHandler<Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs> onFound = (s, e) =>
            {
                if (keys.Contains(key(e.Device)) && !found.Contains(e.Device))
                {
                    found.Add(e.Device);
                    if (found.Count == keys.Count) Adapter.StopScanningForDevicesAsync();
                }
            };
            Adapter.DeviceDiscovered += onFound;
            try
            {
                await Adapter.StartScanningForDevicesAsync();
            }
            finally
            {
                Adapter.DeviceDiscovered -= onFound;
            }
            return found.Count > 0 ? found : null;
        }

        /// <summary>
        /// Connects the known device with that Id; the device, or null when it can't be reached.
        /// </summary>
        public async Task<IDevice> ConnectKnown(Guid id)
        {
            try
            {
                var device = await Adapter.ConnectToKnownDeviceAsync(id);
                return await ConnectKnown(device) ? device : null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ConnectKnown {id} = {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Connects the device, wires its fff1/fff2 channels and raises DeviceConnected. A device
        /// already held is not wired twice.
        /// </summary>
        public async Task<bool> ConnectKnown(IDevice device)
        {
            try
            {
                var key = device.Id.ToString();
                lock (_connectedDevices)
                {
                    if (_connectedDevices.ContainsKey(key)) return true;
                }
                await Adapter.ConnectToDeviceAsync(device);
                var ble = new BluetoothDevice(device);
                await ble.Connect(device);
                lock (_connectedDevices)
                {
                    if (_connectedDevices.ContainsKey(key)) return true;
                    _connectedDevices.Add(key, ble);
                }
                ble.DeviceRead += Device_DeviceRead;
                IsConnected = true;
                DeviceConnected?.Invoke(this, new DeviceEventArgs { DeviceId = key, DeviceName = device.Name, Command = "DeviceConnected", Param = device });
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ConnectKnown {device?.Name} = {ex.Message}");
                return false;
            }
        }

        private void Device_DeviceRead(object sender, DeviceEventArgs e)
        {
            DeviceRead?.Invoke(sender, e);
        }

        public async Task Disconnect(IDevice device)
        {
            if (device != null) await Adapter.DisconnectDeviceAsync(device);
        }

        public async Task DisconnectAll()
        {
            List<BluetoothDevice> devices;
            lock (_connectedDevices) devices = _connectedDevices.Values.ToList();
            foreach (var ble in devices)
            {
                await Adapter.DisconnectDeviceAsync(ble.Device);
            }
        }

        private void Removed(IDevice device, EventHandler<DeviceEventArgs> handler, string command)
        {
            BluetoothDevice ble;
            lock (_connectedDevices)
            {
                if (!_connectedDevices.Remove(device.Id.ToString(), out ble)) return;
                IsConnected = _connectedDevices.Count > 0;
            }
            ble.DeviceRead -= Device_DeviceRead;
            handler?.Invoke(this, new DeviceEventArgs { DeviceId = device.Id.ToString(), DeviceName = device.Name, Command = command, Param = device });
        }

        /// <summary>
        /// Sends the command to the manikin with that Id, or to every manikin when deviceId is
        /// null. The four device commands go through BluetoothDevice.RequestCommand; any other name
        /// (SendDummy, SetP400Param, InqueryControl) is built by EvvaZoCommand and written as is.
        /// </summary>
        /// <summary>
        /// Sends a message (a ParserResult, e.g. the reply to "ReqeustCPRDeviceList") to the apps of
        /// this booth's micro-platform group, as the pages send theirs.
        /// </summary>
        public Task RequestCommand(ParserResult result)
        {
            return VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(CurrentMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(result));
        }

        public Task RequestCRPDeviceInfo(ParserResult result) => RequestCommand(result);

        public async Task RequestCommand(string command, string option = null, string deviceId = null)
        {
            List<BluetoothDevice> devices;
            lock (_connectedDevices)
            {
                devices = _connectedDevices.Where(s => deviceId == null || s.Key == deviceId).Select(s => s.Value).ToList();
            }
            foreach (var ble in devices)
            {
                switch (command)
                {
                    case "DisconnectDevice":
                    case "ControlCommand":
                    case "SendControlTraining":
                    case "InqueryControlCommand":
                        await ble.RequestCommand(command, option);
                        break;
                    default:
                        var data = EvvaZoCommand.BuildCommand(command, option);
                        if (data != null) await ble.WriteAsync(data);
                        break;
                }
            }
        }
    }
}
