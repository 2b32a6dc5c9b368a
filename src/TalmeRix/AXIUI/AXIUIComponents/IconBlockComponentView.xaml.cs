namespace TalmeRix.AXIUI.AXIUIComponents;

/// <summary>
/// A block of the AXIUI frame grid, bound to its AXIUIItem (AXIUIFrameManager.StartAXIUI).
/// </summary>
public partial class IconBlockComponentView : ContentView, IAXIUIComponent
{
    public IconBlockComponentView()
    {
        InitializeComponent();
    }

    public string Guid { get; set; }
    public DravaRen.Data.DataItem Data { get; set; }
}
