// Stand-in for Syncfusion.Maui.Shimmer.SfShimmer (Syncfusion.Maui.Core assembly): while IsActive, a grey
// placeholder takes the place of the content; otherwise the content shows.
namespace Syncfusion.Maui.Shimmer;

/// <summary>
/// While IsActive, the content is only dimmed to 0.3 opacity; Syncfusion instead shows an animated
/// placeholder shaped by Type.
/// </summary>
public enum ShimmerType { Shopping }

public class SfShimmer : ContentView
{
    public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(SfShimmer), true,
        propertyChanged: (b, o, n) => ((SfShimmer)b).Show());
    public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(ShimmerType), typeof(SfShimmer), ShimmerType.Shopping);

    public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
    public ShimmerType Type { get => (ShimmerType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == nameof(Content)) Show();
    }

    void Show()
    {
        if (Content != null) Content.Opacity = IsActive ? 0.3 : 1;
    }
}
