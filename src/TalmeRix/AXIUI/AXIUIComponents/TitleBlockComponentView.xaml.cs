/*
 * Title block view that loads its markup and holds an identifier, data item and QR text.
 */
namespace TalmeRix.AXIUI.AXIUIComponents;

public partial class TitleBlockComponentView : ContentView, IAXIUIComponent
{
  public TitleBlockComponentView()
  {
    InitializeComponent();
  }
  
  public string? Guid { get; set; }

  public DravaRen.Data.DataItem? Data { get; set; }

  /// <summary>
  /// Starts with a fixed address until a caller assigns another.
  /// </summary>
  public string MicroQRCode { get; set; } = "http://www.title-link.example";
}
