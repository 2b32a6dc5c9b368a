#nullable enable
using Microsoft.Maui.Controls;

namespace TalmeRix;

public partial class CPRResultFullAanalyticPage : ContentPage {
    static readonly Lazy<CPRResultFullAanalyticPage> instanceHolder = new(() => new CPRResultFullAanalyticPage());

    // The controls the code-built layout (.2) keeps for later use.
    Grid videoViewGrid;
    Camera.MAUI.CameraView cameraView;
    Image recordStatus;
    Syncfusion.Maui.Buttons.SfButton linkToSNSButton;
    CollectionView cprResultCollectionView;

    // One row of the cycle list: the bands of one CPRExtData (ExtDataBandTemplate), side by side.
    object LoadDataTemplate()
    {
        var bands = new CollectionView { ItemsLayout = LinearItemsLayout.Horizontal, ItemTemplate = ExtDataBandTemplate, HeightRequest = 40 };
        bands.SetBinding(ItemsView.ItemsSourceProperty, nameof(CPRExtData.CPRExtDataltems));
        return bands;
    }

    // A depth sample of the depth chart (CPRDataList).
    public class CPRData
    {
        public string Time { get; set; }
        public double Height { get; set; }
    }

    // One column of the timeline charts: the compression number and its value.
    public class CPRTimelineData
    {
        public string XValue { get; set; }
        public double YValue { get; set; }
    }
}
