// Stand-in for Plugin.BLE (the package is not served here). The Bluetooth radio is a device: this
// stand-in has no radio.
namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IDevice
    {
    }
}
