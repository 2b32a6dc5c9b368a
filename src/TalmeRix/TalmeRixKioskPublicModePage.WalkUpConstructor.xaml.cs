/*
 * Supplies the kiosk public-mode page's parameterless constructor, which only builds the page
 * content defined in its XAML.
 */
using TalmeRix.AXIAPI.AXIAPICall;
using TalmeRix.AXIBE.PELTAVIAActions.ActionBases.AXIBEActionBase;
using TalmeRix.AXIUI.AXIUIComponents;
using TalmeRix.AXIUI.AXIUIDelegate;
using Containers = TalmeRix.AXIBE.PELTAVIAServerContainers.PELTAVIAContainers;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;
using Newtonsoft.Json;
using Syncfusion.Maui.DataForm;

namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage : ContentPage
{
    public TalmeRixKioskPublicModePage()
    {
        // Loads the XAML markup and wires up named elements, so any code that uses those elements
        // must run after this call.
        InitializeComponent();
    }
}
