/*
 * Declares an empty private sealed class nested in the page, whose constructor does nothing.
 */
#nullable enable
using Microsoft.Maui.Controls;

namespace TalmeRix;

public partial class TalmeRixProPage : global::Microsoft.Maui.Controls.ContentPage {
    private sealed class PageScope {
        public PageScope() {
        }
    }
}
