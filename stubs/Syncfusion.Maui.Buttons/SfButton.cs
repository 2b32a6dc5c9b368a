// Stand-in for Syncfusion.Maui.Buttons.SfButton (Syncfusion.Maui.Buttons): a bordered button with text and an
// optional icon; a tap runs Command with CommandParameter.
using Syncfusion.Maui.Core;

namespace Syncfusion.Maui.Buttons;

/// <summary>
/// The icon goes before the text in a horizontal row when ImageAlignment is Bottom, whereas
/// Syncfusion's SfButton puts the icon below the text for Bottom.
/// </summary>
public class SfButton : ButtonBase
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfButton));
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfButton), Colors.Black);
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfButton), 14d);
    public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(SfButton), FontAttributes.None);
    public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SfButton));
    public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(SfButton), TextAlignment.Center);
    public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(SfButton), TextAlignment.Center);
    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(SfButton), default(CornerRadius));
    public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(SfButton));
    public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(SfButton), 0d);

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
    public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
    public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
    public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
    public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }

    readonly Microsoft.Maui.Controls.Shapes.RoundRectangle shape = new();
    readonly Image icon = new();
    readonly Label label = new();
    readonly StackLayout stack = new() { Spacing = 4 };

    public SfButton()
    {
        label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
        label.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
        label.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), source: this));
        label.SetBinding(Label.FontAttributesProperty, new Binding(nameof(FontAttributes), source: this));
        label.SetBinding(Label.FontFamilyProperty, new Binding(nameof(FontFamily), source: this));
        label.SetBinding(Label.HorizontalTextAlignmentProperty, new Binding(nameof(HorizontalTextAlignment), source: this));
        label.SetBinding(Label.VerticalTextAlignmentProperty, new Binding(nameof(VerticalTextAlignment), source: this));
        icon.SetBinding(Image.SourceProperty, new Binding(nameof(ImageSource), source: this));
        icon.SetBinding(WidthRequestProperty, new Binding(nameof(ImageSize), source: this));
        icon.SetBinding(HeightRequestProperty, new Binding(nameof(ImageSize), source: this));
        icon.SetBinding(IsVisibleProperty, new Binding(nameof(ShowIcon), source: this));
        shape.SetBinding(Microsoft.Maui.Controls.Shapes.RoundRectangle.CornerRadiusProperty, new Binding(nameof(CornerRadius), source: this));
        var border = new Border { StrokeShape = shape, Content = stack, Padding = 2 };
        border.SetBinding(Border.StrokeProperty, new Binding(nameof(Stroke), source: this));
        border.SetBinding(Border.StrokeThicknessProperty, new Binding(nameof(StrokeThickness), source: this));
        Arrange();
        Content = border;
        var tap = new TapGestureRecognizer();
        tap.Tapped += (s, e) => OnTapped();
        GestureRecognizers.Add(tap);
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == nameof(ImageAlignment)) Arrange();
    }

    // Top puts the icon above the text, End and Right after it; every other alignment before it.
    void Arrange()
    {
        stack.Clear();
        stack.Orientation = ImageAlignment == Alignment.Top ? StackOrientation.Vertical : StackOrientation.Horizontal;
        stack.HorizontalOptions = stack.VerticalOptions = LayoutOptions.Center;
        bool after = ImageAlignment is Alignment.End or Alignment.Right;
        stack.Add(after ? label : icon);
        stack.Add(after ? icon : label);
    }

    void OnTapped()
    {
        if (!IsEnabled) return;
        if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
    }
}
