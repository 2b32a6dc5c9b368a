namespace TalmeRix;

using Microsoft.Maui.Controls;

public partial class TalmeRixKioskPublicModePage : ContentPage
{
}
