namespace TalmeRix
{
    public partial class TalmeRixKioskPublicModePage : global::Microsoft.Maui.Controls.ContentPage
    {
        private sealed partial class aha
        {
        }
    }
}
