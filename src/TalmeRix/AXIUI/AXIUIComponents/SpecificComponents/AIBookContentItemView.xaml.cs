/*
 * Code-behind for a XAML view that only loads its compiled markup.
 */
namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AIBookContentItemView : ContentView
{
    public AIBookContentItemView()
    {
        InitializeComponent();
    }
}
