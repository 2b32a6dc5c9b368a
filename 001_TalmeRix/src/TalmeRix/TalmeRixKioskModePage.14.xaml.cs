using Microsoft.Maui.Controls;
using AXIUI;

namespace TalmeRix
{
    public partial class TalmeRixKioskModePage : ContentPage
    {
        private sealed partial class GalleryItem
        {
            /// <summary>
            /// Parameterless constructor does no work; fields keep their default values.
            /// </summary>
            public GalleryItem()
            {
            }
        }
    }
}
