using CommunityToolkit.Maui.Core;

namespace TalmeRix;

public partial class CPREvalPersonalSimulatorPage : ContentPage
{
    }
