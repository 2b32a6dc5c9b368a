// Stand-in for the booth phone's platform services that the app resolves through DependencyService:
// the Bluetooth server of the public booth (Android BleServer, IBLEServerService) and the volume
// control (Android VolumeService, IVolumeService). The server shows up as a peripheral named
// "AXICPPR" in the Plugin.BLE stand-in of this process, so a console (ServiceBLEManager) and a booth
// in one process exchange their JSON through it.
using Plugin.BLE;

namespace TalmeRix.Headless;

public static class HeadlessDevices
{
    public static void Register()
    {
        DependencyService.RegisterSingleton<IBLEServerService>(new HeadlessBLEServerService());
        DependencyService.RegisterSingleton<IVolumeService>(new HeadlessVolumeService());
    }
}

public class HeadlessBLEServerService : IBLEServerService
{
    // The booth's own GATT layout: one service, a characteristic the console writes and one it
    // is notified on.
    static readonly Guid ServiceId = new("6e400001-0000-4000-8000-00000000a001");
    static readonly Guid WriteId = new("6e400002-0000-4000-8000-00000000a001");
    static readonly Guid NotifyId = new("6e400003-0000-4000-8000-00000000a001");

    SimulatedPeripheral _peripheral;
    SimulatedCharacteristic _notify;

    public event EventHandler<BLEServerServiceEventArgs> Received;
    public event EventHandler<EventArgs> Connected;
    public event EventHandler<EventArgs> DisConnected;

    /// <summary>Starts advertising once; later calls do nothing.</summary>
    public void Start()
    {
        if (_peripheral != null) return;
        _peripheral = new SimulatedPeripheral("AXICPPR");
        var service = _peripheral.AddService(ServiceId);
        service.AddCharacteristic(WriteId, canWrite: true, canUpdate: false).WriteReceived +=
            (s, data) => Received?.Invoke(this, new BLEServerServiceEventArgs { Data = data });
        _notify = service.AddCharacteristic(NotifyId, canWrite: false, canUpdate: true);
        _peripheral.Connected += (s, e) => Connected?.Invoke(this, EventArgs.Empty);
        _peripheral.Disconnected += (s, e) => DisConnected?.Invoke(this, EventArgs.Empty);
        ((BleAdapter)CrossBluetoothLE.Current.Adapter).AddPeripheral(_peripheral);
    }

    public void Send(byte[] data)
    {
        _notify?.Notify(data);
    }
}

public class HeadlessVolumeService : IVolumeService
{
    float _volume = 1;

    public void SetVolume(float volume)
    {
        _volume = volume;
        Console.WriteLine($"[host] volume: {volume}");
    }

    public float GetVolume() => _volume;
}
