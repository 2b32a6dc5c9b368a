/*
 * Gives the page's nested private scope class a public parameterless constructor.
 */
namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage : ContentPage
{
    private sealed partial class KioskPublicModeScope
    {
        /// <summary>
        /// Empty body, so only field initializers run.
        /// </summary>
        public KioskPublicModeScope() { }
    }
}
