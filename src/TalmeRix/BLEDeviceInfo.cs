/*
 * Plain settable holder pairing a service UUID and a device name, each with its own boolean flag.
 */
using System.Runtime.CompilerServices;



namespace TalmeRix
{
    public class BLEDeviceInfo
    {
        public string ServiceUUID { get; set; }
        public bool IsConByServiceUUID { get; set; }
        public string DeviceName { get; set; }

        public bool IsConByDeviceName { get; set; }
    }
}
