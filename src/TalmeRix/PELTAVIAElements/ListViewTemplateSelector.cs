namespace TalmeRix.PELTAVIAElements;

/// <summary>
/// The row template of ChatPage's text dialog: each entry is one line of text.
/// </summary>
public class ListViewTemplateSelector : DataTemplateSelector
{
    readonly DataTemplate line = new(() =>
    {
        var cell = new TextCell();
        cell.SetBinding(TextCell.TextProperty, ".");
        return cell;
    });

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => line;
}
