/*
 * Event data carrying a raw byte payload in Data.
 */
using System;

namespace DeviceService
{
    public class ServiceBLEEventArgs : EventArgs
    {
        public byte[] Data { get; set; }
    }
}
