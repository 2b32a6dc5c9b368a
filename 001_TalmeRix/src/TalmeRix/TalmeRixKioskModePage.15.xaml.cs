namespace TalmeRix;

using TalmeRix.AXIOSListeningEngine;
using System.Runtime.InteropServices.JavaScript;

#if WINDOWS
using TalmeRix.VTCExtensions;
using TalmeRixUIKit;
#endif 

public partial class TalmeRixKioskModePage : ContentPage
{
    private sealed partial class KioskModeState
    {
    }
}
