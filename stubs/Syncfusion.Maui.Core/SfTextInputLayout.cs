// Stand-in for Syncfusion.Maui.Core.SfTextInputLayout (Syncfusion.Maui.Core): a filled box around the input view
// (its Content) with an optional trailing view.
namespace Syncfusion.Maui.Core;

/// <summary>
/// A Border bound to the background, stroke, padding and corner radius values wraps the input view,
/// inside a two-column grid that puts the trailing view in the second column. No hint, helper or
/// assistive label is drawn, and FocusedStrokeThickness, ContainerType and TrailingViewPosition are
/// stored but never read. Syncfusion, by contrast, floats a hint label over the input and draws the
/// stroke with FocusedStrokeThickness while the input has focus.
/// </summary>
public enum ContainerType { Filled }

public enum ViewPosition { Inside, Outside }

public class SfTextInputLayout : ContentView
{
    public static readonly BindableProperty ContainerBackgroundProperty = BindableProperty.Create(nameof(ContainerBackground), typeof(Brush), typeof(SfTextInputLayout));
    public static readonly BindableProperty ContainerTypeProperty = BindableProperty.Create(nameof(ContainerType), typeof(ContainerType), typeof(SfTextInputLayout), ContainerType.Filled);
    public static readonly BindableProperty InputViewPaddingProperty = BindableProperty.Create(nameof(InputViewPadding), typeof(Thickness), typeof(SfTextInputLayout), default(Thickness));
    public static readonly BindableProperty OutlineCornerRadiusProperty = BindableProperty.Create(nameof(OutlineCornerRadius), typeof(double), typeof(SfTextInputLayout), 0d);
    public static readonly BindableProperty ReserveSpaceForAssistiveLabelsProperty = BindableProperty.Create(nameof(ReserveSpaceForAssistiveLabels), typeof(bool), typeof(SfTextInputLayout), true);
    public static readonly BindableProperty ShowHelperTextProperty = BindableProperty.Create(nameof(ShowHelperText), typeof(bool), typeof(SfTextInputLayout), true);
    public static readonly BindableProperty ShowHintProperty = BindableProperty.Create(nameof(ShowHint), typeof(bool), typeof(SfTextInputLayout), true);
    public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Color), typeof(SfTextInputLayout), Colors.Gray);
    public static readonly BindableProperty UnfocusedStrokeThicknessProperty = BindableProperty.Create(nameof(UnfocusedStrokeThickness), typeof(double), typeof(SfTextInputLayout), 1d);
    public static readonly BindableProperty FocusedStrokeThicknessProperty = BindableProperty.Create(nameof(FocusedStrokeThickness), typeof(double), typeof(SfTextInputLayout), 2d);
    public static readonly BindableProperty TrailingViewPositionProperty = BindableProperty.Create(nameof(TrailingViewPosition), typeof(ViewPosition), typeof(SfTextInputLayout), ViewPosition.Inside);
    public static readonly BindableProperty TrailingViewProperty = BindableProperty.Create(nameof(TrailingView), typeof(View), typeof(SfTextInputLayout),
        propertyChanged: (b, o, n) => ((SfTextInputLayout)b).Arrange());

    public Brush ContainerBackground { get => (Brush)GetValue(ContainerBackgroundProperty); set => SetValue(ContainerBackgroundProperty, value); }
    public ContainerType ContainerType { get => (ContainerType)GetValue(ContainerTypeProperty); set => SetValue(ContainerTypeProperty, value); }
    public Thickness InputViewPadding { get => (Thickness)GetValue(InputViewPaddingProperty); set => SetValue(InputViewPaddingProperty, value); }
    public double OutlineCornerRadius { get => (double)GetValue(OutlineCornerRadiusProperty); set => SetValue(OutlineCornerRadiusProperty, value); }
    public bool ReserveSpaceForAssistiveLabels { get => (bool)GetValue(ReserveSpaceForAssistiveLabelsProperty); set => SetValue(ReserveSpaceForAssistiveLabelsProperty, value); }
    public bool ShowHelperText { get => (bool)GetValue(ShowHelperTextProperty); set => SetValue(ShowHelperTextProperty, value); }
    public bool ShowHint { get => (bool)GetValue(ShowHintProperty); set => SetValue(ShowHintProperty, value); }
    public Color Stroke { get => (Color)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    public double UnfocusedStrokeThickness { get => (double)GetValue(UnfocusedStrokeThicknessProperty); set => SetValue(UnfocusedStrokeThicknessProperty, value); }
    public double FocusedStrokeThickness { get => (double)GetValue(FocusedStrokeThicknessProperty); set => SetValue(FocusedStrokeThicknessProperty, value); }
    public ViewPosition TrailingViewPosition { get => (ViewPosition)GetValue(TrailingViewPositionProperty); set => SetValue(TrailingViewPositionProperty, value); }
    public View TrailingView { get => (View)GetValue(TrailingViewProperty); set => SetValue(TrailingViewProperty, value); }

    readonly Border box = new();
    readonly Grid root = new() { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
    bool arranging;

    public SfTextInputLayout()
    {
        box.SetBinding(Border.BackgroundProperty, new Binding(nameof(ContainerBackground), source: this));
        box.SetBinding(Border.StrokeProperty, new Binding(nameof(Stroke), source: this));
        box.SetBinding(Border.StrokeThicknessProperty, new Binding(nameof(UnfocusedStrokeThickness), source: this));
        box.SetBinding(Border.PaddingProperty, new Binding(nameof(InputViewPadding), source: this));
        box.SetBinding(Border.StrokeShapeProperty, new Binding(nameof(OutlineCornerRadius), source: this,
            converter: new FuncConverter(r => new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius((double)r) })));
        root.Add(box);
    }

    // The input view given as Content goes into the box; the trailing view sits beside it.
    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == nameof(Content) && !arranging) Arrange();
    }

    void Arrange()
    {
        arranging = true;
        if (Content != root) { box.Content = Content; Content = root; }
        foreach (var v in root.Children.Where(c => c != box).ToList()) root.Remove(v);
        if (TrailingView != null) root.Add(TrailingView, 1);
        arranging = false;
    }

    sealed class FuncConverter(Func<object, object> f) : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => f(value);
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }
}
