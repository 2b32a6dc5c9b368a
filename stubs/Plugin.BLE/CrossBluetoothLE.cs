// Stand-in for Plugin.BLE's entry point CrossBluetoothLE.Current and its adapter (the package is not
// served here). There is no radio: the adapter sees only the SimulatedPeripherals a caller adds with
// AddPeripheral, and scanning, connecting and disconnecting act on those.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    public class BluetoothLE : IBluetoothLE
    {
        /// <summary>
        /// IsOn starts false, so scans do nothing and connections throw until
        /// TrySetStateAsync(true) is called, whereas Plugin.BLE reports the state of the device's
        /// radio.
        /// </summary>
        public bool IsOn { get; private set; }
        public IAdapter Adapter { get; }

        public BluetoothLE()
        {
            Adapter = new BleAdapter(this);
        }

        /// <summary>
        /// This always succeeds and flips the flag at once, whereas Plugin.BLE returns false on
        /// platforms that do not let an app switch the radio.
        /// </summary>
        public Task<bool> TrySetStateAsync(bool on)
        {
            IsOn = on;
            return Task.FromResult(true);
        }
    }

    public class BleAdapter : IAdapter
    {
        readonly BluetoothLE _radio;
        readonly List<SimulatedPeripheral> _inRange = new();
        readonly List<IDevice> _connected = new();
        CancellationTokenSource _scan;

        public BleAdapter(BluetoothLE radio)
        {
            _radio = radio;
        }

        public int ScanTimeout { get; set; } = 10000;
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        /// <summary>Brings a peripheral into range: later scans find it.</summary>
        public void AddPeripheral(SimulatedPeripheral peripheral)
        {
            lock (_inRange) _inRange.Add(peripheral);
        }

        /// <summary>Takes a peripheral out of range; a connection to it is lost.</summary>
        public void RemovePeripheral(SimulatedPeripheral peripheral)
        {
            bool wasConnected;
            lock (_inRange)
            {
                _inRange.Remove(peripheral);
                wasConnected = _connected.Remove(peripheral);
            }
            if (wasConnected)
            {
                peripheral.SetState(DeviceState.Disconnected);
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = peripheral });
            }
        }

        /// <summary>Reports every peripheral in range, then runs until ScanTimeout or a stop.</summary>
        public async Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
        {
            if (!_radio.IsOn || _scan != null)
            {
                return;
            }
            var scan = _scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            List<SimulatedPeripheral> found;
            lock (_inRange) found = _inRange.ToList();
            foreach (var peripheral in found)
            {
                if (scan.IsCancellationRequested) break;
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = peripheral });
            }
            try
            {
                await Task.Delay(ScanTimeout, scan.Token);
                _scan = null;
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                if (_scan == scan) _scan = null;
                scan.Dispose();
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            _scan?.Cancel();
            _scan = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The peripheral goes straight to Connected and the cancellation token is ignored, whereas
        /// Plugin.BLE's adapter waits on the platform connection and uses the token to abort a
        /// pending connect.
        /// </summary>
        public Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default)
        {
            var peripheral = device as SimulatedPeripheral;
            lock (_inRange)
            {
                if (peripheral == null || !_radio.IsOn || !_inRange.Contains(peripheral))
                {
                    throw new DeviceConnectionException(device?.Id ?? Guid.Empty, device?.Name, "device not in range");
                }
                if (_connected.Contains(peripheral))
                {
                    return Task.CompletedTask;
                }
                _connected.Add(peripheral);
            }
            peripheral.SetState(DeviceState.Connected);
            return Task.CompletedTask;
        }

        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, CancellationToken cancellationToken = default)
        {
            SimulatedPeripheral peripheral;
            lock (_inRange) peripheral = _inRange.FirstOrDefault(p => p.Id == deviceGuid);
            if (peripheral == null)
            {
                throw new DeviceConnectionException(deviceGuid, null, "device not in range");
            }
            await ConnectToDeviceAsync(peripheral, cancellationToken);
            return peripheral;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            bool wasConnected;
            lock (_inRange) wasConnected = _connected.Remove(device);
            if (wasConnected && device is SimulatedPeripheral peripheral)
            {
                peripheral.SetState(DeviceState.Disconnected);
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = peripheral });
            }
            return Task.CompletedTask;
        }
    }
}
