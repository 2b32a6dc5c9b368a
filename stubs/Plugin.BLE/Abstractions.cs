// Stand-in for Plugin.BLE's enumerations, event arguments and exceptions (the package is not served
// here).
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions
{
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected,
        Limited,
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        public ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        /// <summary>
        /// The name and id are folded into Message, and no DeviceId or DeviceName property is kept,
        /// unlike Plugin.BLE's exception.
        /// </summary>
        public DeviceConnectionException(Guid deviceId, string deviceName, string message) : base($"{deviceName} ({deviceId}): {message}")
        {
        }
    }
}
