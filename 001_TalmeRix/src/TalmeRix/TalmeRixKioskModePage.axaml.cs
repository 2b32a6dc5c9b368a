namespace TalmeRix
{
    public partial class TalmeRixKioskModePage : global::Microsoft.Maui.Controls.ContentPage
    {
        private sealed partial class aha
        {
        }
    }
}
