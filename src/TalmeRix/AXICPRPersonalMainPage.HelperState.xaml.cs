/*
 * Declares a private nested type inside the page whose parameterless constructor does nothing.
 */
namespace TalmeRix;

public partial class AXICPRPersonalMainPage : ContentPage
{
    private sealed partial class HelperState
    {
        public HelperState()
        {
        }
    }
}
