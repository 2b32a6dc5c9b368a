namespace TalmeRix;

using System.Runtime.InteropServices.JavaScript;

#if WINDOWS
using TalmeRix.VTCExtensions;
using TalmeRixUIKit;
#endif 

public partial class TalmeRixKioskPublicModePage : ContentPage
{
    private sealed partial class KioskModeState
    {
    }
}
