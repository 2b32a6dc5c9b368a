/*
 * MAUI content view whose contents are defined in its XAML markup.
 */
using Microsoft.Maui.Controls;

namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents
{
    public partial class CPREvalResultItemListView : ContentView
    {
        public CPREvalResultItemListView()
        {
            // Builds the XAML-declared elements; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
