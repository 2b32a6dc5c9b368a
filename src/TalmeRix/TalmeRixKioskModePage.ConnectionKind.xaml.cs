#pragma warning disable CS0105
using TalmeRix;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace TalmeRix {
    /// <summary>
    /// TalmeRixKioskModePage
    /// </summary>
    public partial class TalmeRixKioskModePage : ContentPage {
        /// <summary>
        /// Communication interface type
        /// </summary>
        public enum CPRCommKind {
            Bluetooth,
            BluetoothSerial
        }
    }
}
#pragma warning restore CS0105
