// A peripheral for the Plugin.BLE stand-in (no radio here): the caller that adds it (a test, or the
// headless host's booth service) gives it services and characteristics, pushes notification bytes
// with Notify and reads what the app wrote from Written.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public class SimulatedPeripheral : IDevice
    {
        readonly List<IService> _services = new();

        public SimulatedPeripheral(string name, Guid? id = null)
        {
            Name = name;
            Id = id ?? Guid.NewGuid();
        }

        public Guid Id { get; }
        public string Name { get; }
        /// <summary>
        /// The Rssi is a fixed -60 unless a caller sets it, whereas a real device reports the
        /// measured signal strength.
        /// </summary>
        public int Rssi { get; set; } = -60;
        public DeviceState State { get; private set; }

        /// <summary>Raised on the peripheral side when a central connects or disconnects.</summary>
        public event EventHandler Connected;
        public event EventHandler Disconnected;

        public SimulatedService AddService(Guid id, string name = null)
        {
            var service = new SimulatedService(this, id, name);
            _services.Add(service);
            return service;
        }

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult<IReadOnlyList<IService>>(_services.ToList());
        }

        internal void SetState(DeviceState state)
        {
            State = state;
            (state == DeviceState.Connected ? Connected : Disconnected)?.Invoke(this, System.EventArgs.Empty);
        }
    }

    public class SimulatedService : IService
    {
        readonly List<ICharacteristic> _characteristics = new();

        internal SimulatedService(IDevice device, Guid id, string name)
        {
            Device = device;
            Id = id;
            Name = name ?? id.ToString();
        }

        public Guid Id { get; }
        public string Name { get; }
        internal IDevice Device { get; }

        public SimulatedCharacteristic AddCharacteristic(Guid id, bool canWrite, bool canUpdate, string name = null)
        {
            var characteristic = new SimulatedCharacteristic(this, id, canWrite, canUpdate, name);
            _characteristics.Add(characteristic);
            return characteristic;
        }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            return Task.FromResult<IReadOnlyList<ICharacteristic>>(_characteristics.ToList());
        }
    }

    public class SimulatedCharacteristic : ICharacteristic
    {
        readonly SimulatedService _service;
        bool _updating;

        internal SimulatedCharacteristic(SimulatedService service, Guid id, bool canWrite, bool canUpdate, string name)
        {
            _service = service;
            Id = id;
            CanWrite = canWrite;
            CanUpdate = canUpdate;
            Name = name ?? id.ToString();
        }

        public Guid Id { get; }
        public string Uuid => Id.ToString();
        public string Name { get; }
        public byte[] Value { get; private set; } = Array.Empty<byte>();
        /// <summary>
        /// CanRead is always false, whereas Plugin.BLE reports whether the peripheral's
        /// characteristic allows reads.
        /// </summary>
        public bool CanRead => false;
        public bool CanWrite { get; }
        public bool CanUpdate { get; }

        /// <summary>Every value the central wrote, in order.</summary>
        public List<byte[]> Written { get; } = new();

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        /// <summary>Raised on the peripheral side with each value the central writes.</summary>
        public event EventHandler<byte[]> WriteReceived;

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            // Subscribing needs no connection here and only sets a flag, which Notify checks
            // together with the connection at delivery time, whereas Plugin.BLE fails to subscribe
            // on a device that is not connected.
            if (!CanUpdate) throw new InvalidOperationException("characteristic does not notify");
            _updating = true;
            return Task.CompletedTask;
        }

        public Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            if (!CanWrite || _service.Device.State != DeviceState.Connected)
            {
                throw new InvalidOperationException("characteristic not writable");
            }
            lock (Written) Written.Add(data.ToArray());
            WriteReceived?.Invoke(this, data.ToArray());
            return Task.FromResult(0);
        }

        /// <summary>The peripheral sends a notification: delivered if the central subscribed.</summary>
        public void Notify(byte[] value)
        {
            Value = value.ToArray();
            if (_updating && _service.Device.State == DeviceState.Connected)
            {
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
