/*
 * A layout Grid that also carries a Guid string and DataItem.
 */
namespace TalmeRix.AXIUI.AXIUIComponents;

public class AXIUIGrid : Grid, IAXIUIComponent
{
    public string Guid { get; set; }
    public DravaRen.Data.DataItem Data { get; set; }
}
