/*
 * Event arguments whose only payload is a settable byte array, Data.
 */
namespace TalmeRix;

public class BLEServerServiceEventArgs : EventArgs
{
    public byte[] Data { get; set; }
}
