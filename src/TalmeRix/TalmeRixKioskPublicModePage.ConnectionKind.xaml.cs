/*
 * Adds to the page a nested int-backed enum with two connection kinds, numbered 0 and 1.
 */
namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage : ContentPage
{
    public enum CPRCommKind : int
    {
        Bluetooth = 0,
        BluetoothSerial = 1
    }
}
