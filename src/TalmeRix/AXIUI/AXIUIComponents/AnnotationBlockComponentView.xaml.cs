/*
 * A ContentView whose layout is declared in XAML, which also carries a Guid string and DataItem.
 */
namespace TalmeRix.AXIUI.AXIUIComponents;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AnnotationBlockComponentView : ContentView, IAXIUIComponent
{
    public AnnotationBlockComponentView()
    {
        // Builds the child elements declared in the view's XAML; Guid and Data stay null until a
        // caller sets them.
        InitializeComponent();
    }

    public string Guid { get; set; }
    public DravaRen.Data.DataItem Data { get; set; }
}
