using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using System.Diagnostics;
using System.Text;

namespace DeviceService
{
    /// <summary>
    /// Console side of the console-to-booth link: connects to the booth (the IBLEServerService of
    /// the public booth, advertised as "AXICPPR"), writes JSON text to its writable characteristic
    /// and raises DeviceRead with each notification it sends back.
    /// </summary>
    public class ServiceBLEManager
    {
        private static readonly Lazy<ServiceBLEManager> instanceHolder = new(() => new ServiceBLEManager());
        public static ServiceBLEManager Instance => instanceHolder.Value;

        IAdapter Adapter => CrossBluetoothLE.Current.Adapter;
        IDevice _device;
        ICharacteristic _writeCharacteristic;
        ICharacteristic _notifyCharacteristic;
        List<IDevice> _found = new();

        public ServiceBLEManager()
        {
            Adapter.DeviceDisconnected += (s, e) => Lost(e.Device, DeviceDisconnected, "DeviceDisconnected");
            Adapter.DeviceConnectionLost += (s, e) => Lost(e.Device, DeviceConnectionLost, "DeviceConnectionLost");
        }

        public bool IsConnected { get; set; }
        /// <summary>
        /// Name of the booth to connect to; after a connection, the name of the one connected.
        /// </summary>
        public string LastConnectedDevice { get; set; } = "AXICPPR";
        public IEnumerable<IDevice> BLEDeviceList => _found;

        public event EventHandler<ServiceBLEEventArgs> DeviceRead;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceEventArgs> DeviceConnectionLost;

        public async Task StartScanningAndConnect()
        {
            if (IsConnected || !CrossBluetoothLE.Current.IsOn) return;
            await StartScanningForDevices();
            var device = _found.FirstOrDefault(s => s.Name == LastConnectedDevice);
            if (device != null)
            {
                await ConnectToDevice(device);
            }
        }

        /// <summary>
        /// Collects what the scan finds into BLEDeviceList; the scan ends when the booth is found.
        /// </summary>
        public async Task StartScanningForDevices()
        {
            _found = new List<IDevice>();
            Adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
            try
            {
                await Adapter.StartScanningForDevicesAsync();
            }
            finally
            {
                Adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
            }
        }

        private void Adapter_DeviceDiscovered(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
            if (!_found.Contains(e.Device)) _found.Add(e.Device);
            if (e.Device.Name == LastConnectedDevice) Adapter.StopScanningForDevicesAsync();
        }

        public async Task StopScanningForDevices()
        {
            await Adapter.StopScanningForDevicesAsync();
        }

        /// <summary>
        /// Connects, takes the first writable characteristic for SendData and subscribes to the
        /// first notifying one.
        /// </summary>
        public async Task<bool> ConnectToDevice(IDevice device)
        {
            await Adapter.ConnectToDeviceAsync(device);
            foreach (var service in await device.GetServicesAsync())
            {
                foreach (var characteristic in await service.GetCharacteristicsAsync())
                {
                    if (characteristic.CanWrite && _writeCharacteristic == null)
                    {
                        _writeCharacteristic = characteristic;
                    }
                    else if (characteristic.CanUpdate && _notifyCharacteristic == null)
                    {
                        _notifyCharacteristic = characteristic;
                        characteristic.ValueUpdated += Characteristic_ValueUpdated;
                        await characteristic.StartUpdatesAsync();
                    }
                }
            }
            _device = device;
            LastConnectedDevice = device.Name;
            IsConnected = true;
            DeviceConnected?.Invoke(this, new DeviceEventArgs { DeviceId = device.Id.ToString(), DeviceName = device.Name, Command = "DeviceConnected", Param = device });
            return true;
        }

        private void Characteristic_ValueUpdated(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs e)
        {
            DeviceRead?.Invoke(this, new ServiceBLEEventArgs { Data = e.Characteristic.Value });
        }

        /// <summary>
        /// Sends one JSON text (a ParserResult) to the booth; false when it was not sent (unconnected).
        /// </summary>
        public async Task<bool> SendData(string json)
        {
            if (!IsConnected || _writeCharacteristic == null) return false;
            await _writeCharacteristic.WriteAsync(Encoding.Default.GetBytes(json));
            return true;
        }

        private void Lost(IDevice device, EventHandler<DeviceEventArgs> handler, string command)
        {
            if (device != _device) return;
            _device = null;
            _writeCharacteristic = null;
            if (_notifyCharacteristic != null) _notifyCharacteristic.ValueUpdated -= Characteristic_ValueUpdated;
            _notifyCharacteristic = null;
            IsConnected = false;
            handler?.Invoke(this, new DeviceEventArgs { DeviceId = device.Id.ToString(), DeviceName = device.Name, Command = command, Param = device });
        }

        /// <summary>
        /// The radio the booth link scans with (the console's ReconnectBLE uses it): whether it is
        /// on, and a scan into BLEDeviceList that tells whether it ran.
        /// </summary>
        public ServiceBLEAdapter BluetoothAdapter { get; } = new ServiceBLEAdapter();

        public class ServiceBLEAdapter
        {
            public bool IsOn => CrossBluetoothLE.Current.IsOn;

            public async Task<bool> StartScanningForDevicesAsync()
            {
                if (!IsOn) return false;
                await Instance.StartScanningForDevices();
                return true;
            }
        }
    }
}
