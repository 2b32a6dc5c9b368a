/*
 * Builds the template that draws each CPRExtDataItem as a rounded, gray-outlined color band with
 * centered white text. Width, padding, margin, color and text are all bound from the item, and
 * each read of the property creates a new DataTemplate.
 */
using Microsoft.Maui.Controls.Shapes;

namespace TalmeRix;

public partial class CPRResultFullAanalyticPage : ContentPage
{
    /// <summary>
    /// 色带条目模板 宽度、边距、颜色、文字均取自 CPRExtDataItem
    /// </summary>
    DataTemplate ExtDataBandTemplate => new DataTemplate(() =>
    {
        // Both children share the grid's single cell, so the label sits over the band.
        var grid = new Grid();
        grid.SetBinding(VisualElement.WidthRequestProperty, new Binding(nameof(CPRExtDataItem.Width)));
        grid.SetBinding(Grid.PaddingProperty, new Binding(nameof(CPRExtDataItem.CurrentPadding)));

        var band = new Border
        {
            Stroke = Brush.DarkGray,
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(2) },
        };
        band.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(CPRExtDataItem.BandColor)));
        // Only the band gets the margin, so the label stays centered in the grid's padded area.
        band.SetBinding(View.MarginProperty, new Binding(nameof(CPRExtDataItem.CurrentMargin)));
        grid.Children.Add(band);

        var label = new Label
        {
            TextColor = Colors.White,
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
        };
        label.SetBinding(Label.TextProperty, new Binding(nameof(CPRExtDataItem.DisplayString)));
        // The label is added after the band so it is drawn on top of it.
        grid.Children.Add(label);

        return grid;
    });
}
