/*
 * Declares a sealed class nested in the kiosk page, with an empty public constructor.
 */
using Microsoft.Maui.Controls;

namespace TalmeRix
{
    public partial class TalmeRixKioskPublicModePage : ContentPage
    {
        private sealed partial class GalleryItem
        {
            public GalleryItem()
            {
            }
        }
    }
}
