/*
 * Code-behind for a .NET MAUI view whose constructor only loads the layout declared in XAML.
 */
using CommunityToolkit.Maui.Converters;
using Syncfusion.Maui.Gauges;
using Syncfusion.Maui.Charts;

namespace TalmeRix.GALTEVIA.GALTEVIAComponents.SpecificComponents;

public partial class CPRTrainingResultPanelComponentView : ContentView, IDisposable
{
    public CPRTrainingResultPanelComponentView()
    {
        // Named XAML elements stay null until this call creates them.
        InitializeComponent();
    }
}
