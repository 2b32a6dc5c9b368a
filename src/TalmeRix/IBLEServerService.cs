/*
 * Contract for a BLE server: start it, push raw bytes with Send, and observe incoming data and
 * connection changes through the events.
 */
using System;

namespace TalmeRix
{
    public interface IBLEServerService
    {
        void Start();
        void Send(byte[] data);
        event EventHandler<BLEServerServiceEventArgs> Received;
        event EventHandler<EventArgs> Connected;
        event EventHandler<EventArgs> DisConnected;
    }
}
