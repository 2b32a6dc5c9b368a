// Stand-in for Syncfusion.Maui.Core.SfBusyIndicator (Syncfusion.Maui.Core): a spinner with a title; IsRunning
// starts and stops it.
namespace Syncfusion.Maui.Core;

/// <summary>
/// A stock ActivityIndicator with a Label above or below it stands in for the drawn indicator, and
/// AnimationType is stored but never read, so every type shows the same platform spinner, whereas
/// Syncfusion draws a different animation for each type.
/// </summary>
public enum AnimationType { SingleCircle, DoubleCircle }

public enum BusyIndicatorTitlePlacement { Bottom, Top }

public class SfBusyIndicator : ContentView
{
    public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(SfBusyIndicator), false);
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfBusyIndicator));
    public static readonly BindableProperty AnimationTypeProperty = BindableProperty.Create(nameof(AnimationType), typeof(AnimationType), typeof(SfBusyIndicator), AnimationType.SingleCircle);
    public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(SfBusyIndicator), Colors.Gray);
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfBusyIndicator), Colors.Black);
    public static readonly BindableProperty TitlePlacementProperty = BindableProperty.Create(nameof(TitlePlacement), typeof(BusyIndicatorTitlePlacement), typeof(SfBusyIndicator), BusyIndicatorTitlePlacement.Bottom,
        propertyChanged: (b, o, n) => ((SfBusyIndicator)b).Place());

    public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public AnimationType AnimationType { get => (AnimationType)GetValue(AnimationTypeProperty); set => SetValue(AnimationTypeProperty, value); }
    public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public BusyIndicatorTitlePlacement TitlePlacement { get => (BusyIndicatorTitlePlacement)GetValue(TitlePlacementProperty); set => SetValue(TitlePlacementProperty, value); }

    readonly ActivityIndicator spinner = new() { HorizontalOptions = LayoutOptions.Center };
    readonly Label title = new() { HorizontalOptions = LayoutOptions.Center };
    readonly VerticalStackLayout stack = new() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };

    public SfBusyIndicator()
    {
        spinner.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsRunning), source: this));
        spinner.SetBinding(ActivityIndicator.ColorProperty, new Binding(nameof(IndicatorColor), source: this));
        title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
        title.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
        Place();
        Content = stack;
    }

    void Place()
    {
        stack.Clear();
        if (TitlePlacement == BusyIndicatorTitlePlacement.Top) { stack.Add(title); stack.Add(spinner); }
        else { stack.Add(spinner); stack.Add(title); }
    }
}
