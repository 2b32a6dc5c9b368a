using Microsoft.Maui.Controls;

namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{
    private sealed partial class UserEntryState
    {
    }
}
