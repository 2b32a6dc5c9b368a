/*
 * Builds the whole results page in code rather than markup. InitializeComponent sets page-wide
 * options and stacks six sections in a root grid of six auto-height rows, and each section picks
 * its own row with Grid.SetRow. Most numbers and texts shown are fixed values; only some controls
 * bind by path to properties of the inherited BindingContext, such as NavigateCommand, the CPR
 * level properties, the chart lists and the cycle data. CreateCycleSection and CreateVideoSection
 * are instance methods because they assign the fields cprResultCollectionView, linkToSNSButton,
 * videoViewGrid, cameraView and recordStatus. Small static helpers build the spans, labels, text
 * cards, gauge cards and column charts that the sections reuse.
 */
using Camera.MAUI;
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Charts;
using Syncfusion.Maui.Gauges;

namespace TalmeRix;

public partial class CPRResultFullAanalyticPage : ContentPage
{
    /// <summary>
    /// Hides the navigation bar through both NavigationPage and Shell, so it stays hidden under
    /// either host. HideSoftInputOnTapped closes the keyboard when the user taps outside an input.
    /// The order of the Children.Add calls does not decide placement, because each section sets its
    /// own row.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "CPRResultFullAanalyticPage";
        NavigationPage.SetHasNavigationBar(this, false);
        Shell.SetNavBarIsVisible(this, false);
        HideSoftInputOnTapped = true;
        BackgroundColor = Colors.White;

        var rootGrid = new Grid { VerticalOptions = LayoutOptions.StartAndExpand };
        for (int i = 0; i < 6; i++)
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        rootGrid.Children.Add(CreateHeader());
        rootGrid.Children.Add(CreateSummarySection());
        rootGrid.Children.Add(CreateGaugeSection());
        rootGrid.Children.Add(CreateTimelineSection());
        rootGrid.Children.Add(CreateCycleSection());
        rootGrid.Children.Add(CreateVideoSection());

        Content = rootGrid;
    }

    /// <summary>
    /// Puts the back button and title in a two-column inner grid, then adds a one-pixel divider to
    /// the outer grid.
    /// </summary>
    private static Grid CreateHeader()
    {
        var headerGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) }
        };

        // The auto column 0 holds the back button at its natural width. The star column 1 gives
        // the title the rest of the width.
        var titleGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) }
        };

        // The title is a single bold span inside a formatted label, centred both ways within
        // column 1 of the inner grid.
        var titleLabel = CreateFormattedLabel(CreateSpan("CPR 평가 최종 결과", 20, Colors.Black));
        titleLabel.Margin = new Thickness(6);
        titleLabel.HorizontalTextAlignment = TextAlignment.Center;
        titleLabel.VerticalTextAlignment = TextAlignment.Center;
        titleGrid.Add(titleLabel, 1);

        // An icon-only button: StrokeThickness 0 hides the black stroke, and its transparent
        // Background sits over the white colour.
        var backButton = new SfButton
        {
            ImageAlignment = Syncfusion.Maui.Core.Alignment.Default,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.Center,
            ShowIcon = true,
            StrokeThickness = 0,
            Stroke = Brush.Black,
            TextColor = Colors.Black,
            ImageSource = ImageSource.FromFile("back_64.png"),
            BackgroundColor = Colors.White,
            Background = Brush.Transparent,
            EnableRippleEffect = true,
            CommandParameter = "ExitPage",
            ImageSize = 38
        };
        // The command is looked up on the BindingContext at run time, and the literal "ExitPage"
        // is its parameter. If no NavigateCommand is found, the binding fails without an exception
        // and the button does nothing.
        backButton.SetBinding(SfButton.CommandProperty, "NavigateCommand");
        titleGrid.Add(backButton, 0);

        headerGrid.Children.Add(titleGrid);

        var headerLine = new BoxView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center,
            HeightRequest = 1,
            BackgroundColor = Colors.DarkGray,
            Margin = new Thickness(4, 0, 4, 0)
        };
        // Column 1 is the star column of the outer grid, in row 0, so the divider sits beside the
        // auto-width title grid and is centred vertically there.
        headerGrid.Add(headerLine, 1);

        return headerGrid;
    }

    /// <summary>
    /// The summary is 200 units tall, split into two equal columns: the overall score gauge on the
    /// left and the detail column on the right.
    /// </summary>
    private static Grid CreateSummarySection()
    {
        var summaryGrid = new Grid
        {
            HeightRequest = 200,
            Margin = new Thickness(8),
            ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() }
        };
        Grid.SetRow(summaryGrid, 1);

        // The score axis runs from 0 to 100 with a label every 10, giving 11 labels drawn outside
        // the arc.
        var scoreAxis = new RadialAxis
        {
            Interval = 10,
            LabelPosition = GaugeLabelsPosition.Outside,
            Maximum = 100
        };
        // The colour bands are 0–50 red, 50–75 orange and 75–100 green, so a pointer at 60 would
        // sit in the orange band.
        scoreAxis.Ranges.Add(new RadialRange { StartValue = 0, EndValue = 50, Fill = Brush.Red });
        scoreAxis.Ranges.Add(new RadialRange { StartValue = 50, EndValue = 75, Fill = Brush.Orange });
        scoreAxis.Ranges.Add(new RadialRange { StartValue = 75, EndValue = 100, Fill = Brush.Green });
        // The needle is fixed at 100 and is not bound, so it always points at the top of the green
        // band.
        scoreAxis.Pointers.Add(new NeedlePointer { Value = 100 });
        // The annotation sits at 90 degrees, 0.8 of the radius out from the centre. Its "100" text
        // is a fixed span, not a bound value.
        scoreAxis.Annotations.Add(new GaugeAnnotation
        {
            DirectionUnit = AnnotationDirection.Angle,
            DirectionValue = 90,
            PositionFactor = 0.8,
            Content = CreateFormattedLabel(
                CreateSpan(" 최종 ", 12, Colors.Black),
                CreateSpan("100", 25, Colors.Black),
                CreateSpan(" 점", 12, Colors.Black))
        });

        var scoreGauge = new SfRadialGauge { BackgroundColor = Colors.Transparent };
        scoreGauge.Axes.Add(scoreAxis);

        var scoreGrid = new Grid();
        scoreGrid.Children.Add(scoreGauge);
        summaryGrid.Children.Add(scoreGrid);

        var detailGrid = new Grid { VerticalOptions = LayoutOptions.Start };
        Grid.SetColumn(detailGrid, 1);

        // The polar chart is built but hidden. Its series still binds, so it would show the data
        // as soon as IsVisible became true.
        var radarChart = new SfPolarChart
        {
            IsVisible = false,
            PrimaryAxis = new CategoryAxis(),
            SecondaryAxis = new NumericalAxis { Minimum = 0, Maximum = 100 }
        };
        // Each item in the bound list gives its Kind as a category on the polar axis and its Level
        // as the radial value, which the secondary axis fixes to 0–100.
        var radarSeries = new PolarLineSeries
        {
            XBindingPath = "Kind",
            YBindingPath = "Level",
            EnableTooltip = true,
            ShowDataLabels = false
        };
        // The path resolves against the page's BindingContext, which every child inherits.
        radarSeries.SetBinding(ChartSeries.ItemsSourceProperty, "CPResultDataList");
        radarChart.Series.Add(radarSeries);
        detailGrid.Children.Add(radarChart);

        // The stack fills the detail column: an info text block, a divider, then two side-by-side
        // cards.
        var infoStack = new VerticalStackLayout();

        // Each CreateLineBreakSpan puts a platform newline between spans, so one label shows four
        // lines with different sizes and colours.
        infoStack.Children.Add(CreateTextBlock(new Thickness(0, 0, 0, 0),
            CreateSpan("교육자", 20, Colors.DarkBlue),
            CreateLineBreakSpan(),
            CreateSpan("2024-09-13/15:25:55", 14, Colors.Black),
            CreateLineBreakSpan(),
            CreateSpan("FBL601_H(D2B63A)", 14, Colors.Black),
            CreateLineBreakSpan(),
            CreateSpan("CPR(가슴압박 + 인공호흡) AHA2020", 14, Colors.Black)));

        infoStack.Children.Add(new BoxView
        {
            HeightRequest = 1,
            BackgroundColor = Colors.DarkGray,
            Margin = new Thickness(0, 5, 0, 5)
        });

        // Two equal star columns. The practice card stays in the default column 0, and the
        // feedback card is moved to column 1.
        var cardsGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) }
        };

        // Each row pairs a dark blue caption span with an orange-red value span, and newline spans
        // separate the rows. All values are fixed text.
        var practiceCard = CreateTextCard(CreateTextBlock(new Thickness(8),
            CreateSpan("실습시간: ", 16, Colors.DarkBlue),
            CreateSpan("26초 ", 16, Colors.OrangeRed),
            CreateLineBreakSpan(),
            CreateSpan("가습압박: ", 16, Colors.DarkBlue),
            CreateSpan("32회 ", 16, Colors.OrangeRed),
            CreateLineBreakSpan(),
            CreateSpan("호흡수 : ", 16, Colors.DarkBlue),
            CreateSpan("2회 ", 16, Colors.OrangeRed),
            CreateLineBreakSpan(),
            CreateSpan("총사이클: ", 16, Colors.DarkBlue),
            CreateSpan("1회 ", 16, Colors.OrangeRed),
            CreateLineBreakSpan(),
            CreateSpan("Hand-off time: ", 16, Colors.DarkBlue),
            CreateSpan("6초 ", 16, Colors.OrangeRed)));
        cardsGrid.Children.Add(practiceCard);

        // All feedback lines use size 12 except the last value span, which is 14.
        var feedbackCard = CreateTextCard(CreateTextBlock(new Thickness(8),
            CreateSpan("누루고 평가결과 ", 12, Colors.Black),
            CreateLineBreakSpan(),
            CreateSpan("가습압박이 ", 12, Colors.DarkBlue),
            CreateSpan("좋아요", 12, Colors.OrangeRed),
            CreateLineBreakSpan(),
            CreateSpan("속도가", 12, Colors.DarkBlue),
            CreateSpan("적당해요", 12, Colors.OrangeRed),
            CreateLineBreakSpan(),
            CreateSpan("이완", 12, Colors.DarkBlue),
            CreateSpan("좋아요", 12, Colors.OrangeRed),
            CreateLineBreakSpan(),
            CreateSpan("압박자세가", 12, Colors.DarkBlue),
            CreateSpan("좋아요", 12, Colors.OrangeRed),
            CreateLineBreakSpan(),
            CreateSpan("호흡량이 ", 12, Colors.DarkBlue),
            CreateSpan("좋아요", 12, Colors.OrangeRed),
            CreateLineBreakSpan(),
            CreateSpan("압박중단시간이 ", 12, Colors.DarkBlue),
            CreateSpan("좋아요", 14, Colors.OrangeRed)));
        Grid.SetColumn(feedbackCard, 1);
        cardsGrid.Children.Add(feedbackCard);

        infoStack.Children.Add(cardsGrid);
        detailGrid.Children.Add(infoStack);
        summaryGrid.Children.Add(detailGrid);

        return summaryGrid;
    }

    /// <summary>
    /// Five equal star columns, each holding one gauge card. The grid is centred, so its width
    /// comes from its content.
    /// </summary>
    private static Grid CreateGaugeSection()
    {
        var gaugeGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(gaugeGrid, 2);
        for (int i = 0; i < 5; i++)
            gaugeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        // The depth card's pointer is fixed at 100, and its "5.5" text is fixed as well.
        gaugeGrid.Children.Add(CreateGaugeCard(0, 4, new Thickness(8), 150,
            new RangePointer { Value = 100 }, "깊이", "5.5", "cm"));

        // The pointer value binds to CPRSpeedLevel, but the "110" shown in the card is fixed text,
        // so the arc and the number are independent. The same holds for the relax and posture
        // cards.
        var speedPointer = new RangePointer();
        speedPointer.SetBinding(RadialPointer.ValueProperty, "CPRSpeedLevel");
        gaugeGrid.Children.Add(CreateGaugeCard(1, 8, new Thickness(8), 150,
            speedPointer, "속도", "110", "min"));

        var relaxPointer = new RangePointer();
        relaxPointer.SetBinding(RadialPointer.ValueProperty, "CPRRelaxLevel");
        gaugeGrid.Children.Add(CreateGaugeCard(2, 8, new Thickness(8), 150,
            relaxPointer, "이완", "100", "%"));

        var posturePointer = new RangePointer();
        posturePointer.SetBinding(RadialPointer.ValueProperty, "CPRPostureLevel");
        // The last two cards use a margin of 2 and a height of 120, against 8 and 150 for the
        // first three, so they look smaller.
        gaugeGrid.Children.Add(CreateGaugeCard(3, 8, new Thickness(2), 120,
            posturePointer, "자세", "100", "%"));

        gaugeGrid.Children.Add(CreateGaugeCard(4, 8, new Thickness(2), 120,
            new RangePointer { Value = 100 }, "호흡", "450", "ml"));

        return gaugeGrid;
    }

    /// <summary>
    /// Hidden timeline area with two auto-height rows: the score chart in row 0 and the speed chart
    /// in row 1.
    /// </summary>
    private static Grid CreateTimelineSection()
    {
        var timelineGrid = new Grid
        {
            IsVisible = false,
            Margin = new Thickness(4),
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        };
        Grid.SetRow(timelineGrid, 3);

        // Passing null as the palette path skips the palette binding, so this chart keeps the
        // default series colours.
        timelineGrid.Children.Add(CreateTimelineChart(
            "CPR 실행시 실행횟수별 압축-이완 점수",
            "점수(100점기준)",
            "CPResultPercentTimelineList",
            null));

        // This chart also binds its column colours to the IntervalBusrh property of the
        // BindingContext.
        var speedChart = CreateTimelineChart(
            "CPR 실행시 실행횟수별 압축-이완 속도 현황",
            "압축이완속도(초)",
            "CPResultIntervalTimelineList",
            "IntervalBusrh");
        Grid.SetRow(speedChart, 1);
        timelineGrid.Children.Add(speedChart);

        return timelineGrid;
    }

    /// <summary>
    /// Hosts the per-cycle result list and stores it in cprResultCollectionView.
    /// </summary>
    private Grid CreateCycleSection()
    {
        var cycleGrid = new Grid { Margin = new Thickness(8) };
        Grid.SetRow(cycleGrid, 4);
        // The grid's BindingContext is rebound to CurrentCPRExtCycleData. Every binding below it,
        // including the list's ItemsSource, therefore resolves against that object rather than the
        // page's context.
        cycleGrid.SetBinding(BindableObject.BindingContextProperty, "CurrentCPRExtCycleData");

        // LoadDataTemplate is passed as a factory and called for each item view that is created.
        // MeasureAllItems measures every item, so rows can have different heights.
        // KeepScrollOffset keeps the scroll position when items change.
        cprResultCollectionView = new CollectionView
        {
            SelectionMode = SelectionMode.Single,
            ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
            ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset,
            ItemTemplate = new DataTemplate(LoadDataTemplate)
        };
        cprResultCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "CPRExtCycleDataltems");
        cycleGrid.Children.Add(cprResultCollectionView);

        return cycleGrid;
    }

    /// <summary>
    /// Builds the video area and assigns the linkToSNSButton, videoViewGrid, cameraView and
    /// recordStatus fields. Children that share a grid cell stack in the order they are added, with
    /// the last one on top.
    /// </summary>
    private Grid CreateVideoSection()
    {
        var videoSection = new Grid { VerticalOptions = LayoutOptions.End };
        Grid.SetRow(videoSection, 5);

        // The white rounded Border is added first, so it draws behind contentGrid in the same
        // cell. IsClippedToBounds cuts any content that goes past the grid.
        var clipGrid = new Grid { IsClippedToBounds = true };
        clipGrid.Children.Add(new Border
        {
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) }
        });

        // A 300-unit-high row split in half: the title and share area in column 0, and the camera
        // area in column 1.
        var contentGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            VerticalOptions = LayoutOptions.FillAndExpand,
            HeightRequest = 300
        };

        var infoGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
            Padding = new Thickness(12)
        };

        var titleGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition() }
        };

        // A long press held for 1000 ms runs the command. Here CommandParameter is a binding to
        // the OpenThingsTalkInfo path, whereas the other controls pass a literal string.
        var iconTouch = new TouchBehavior { LongPressDuration = 1000 };
        iconTouch.SetBinding(TouchBehavior.CommandProperty, "NavigateCommand");
        iconTouch.SetBinding(TouchBehavior.CommandParameterProperty, "OpenThingsTalkInfo");

        var iconBorder = new Border
        {
            BackgroundColor = Colors.White,
            Padding = new Thickness(0),
            StrokeThickness = 1,
            Stroke = Brush.DarkGray,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Start,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
            Content = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(4),
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFill,
                Source = ImageSource.FromFile("video_48.png"),
                WidthRequest = 42,
                HeightRequest = 42
            }
        };
        iconBorder.Behaviors.Add(iconTouch);
        titleGrid.Children.Add(iconBorder);

        // A 28-point heading, then a newline span, then a regular-weight 14-point description that
        // wraps at any character.
        var titleLabel = CreateFormattedLabel(
            CreateSpan("CPR 평가 영상 기록 ", 28, Colors.Black),
            CreateLineBreakSpan(),
            CreateSpan("CPR 평가 영상 기록하여, 평가후 자세 교정 및 SNS에 자신의 CPR 평가 모습을 공유하세요", 14, Colors.Black, FontAttributes.None));
        titleLabel.Margin = new Thickness(8, 0, 0, 0);
        titleLabel.LineBreakMode = LineBreakMode.CharacterWrap;
        titleLabel.HorizontalTextAlignment = TextAlignment.Start;
        titleLabel.HorizontalOptions = LayoutOptions.Center;
        titleLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
        titleGrid.Add(titleLabel, 1);

        infoGrid.Children.Add(titleGrid);

        // The share area is hidden and sits in row 1 of infoGrid: the button in its auto row and
        // the image in its star row.
        var shareGrid = new Grid { IsVisible = false };
        Grid.SetRow(shareGrid, 1);

        var shareLayout = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
            VerticalOptions = LayoutOptions.End
        };

        // Stored in linkToSNSButton. Tapping it runs the bound NavigateCommand with the literal
        // parameter "LinkToSNS".
        linkToSNSButton = new SfButton
        {
            ImageAlignment = Syncfusion.Maui.Core.Alignment.Left,
            HorizontalTextAlignment = TextAlignment.Start,
            Margin = new Thickness(8),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center,
            ShowIcon = true,
            StrokeThickness = 1,
            Stroke = Brush.Black,
            TextColor = Colors.Black,
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
            HeightRequest = 48,
            ImageSource = ImageSource.FromFile("socialink_64.png"),
            Text = "내 휴대전화로 공유하기",
            BackgroundColor = Colors.White,
            Background = Brush.White,
            EnableRippleEffect = true,
            CommandParameter = "LinkToSNS",
            ImageSize = 32
        };
        linkToSNSButton.SetBinding(SfButton.CommandProperty, "NavigateCommand");
        shareLayout.Children.Add(linkToSNSButton);

        var shareImageGrid = new Grid();
        Grid.SetRow(shareImageGrid, 1);
        shareImageGrid.Children.Add(new Image
        {
            Source = ImageSource.FromFile("sociallink.png"),
            Aspect = Aspect.AspectFit
        });
        shareLayout.Children.Add(shareImageGrid);

        shareGrid.Children.Add(shareLayout);
        infoGrid.Children.Add(shareGrid);
        contentGrid.Children.Add(infoGrid);

        // Stored in videoViewGrid. Its three children share one cell: the black tap target at the
        // back, the camera view over it, and the record badge on top at the bottom left.
        videoViewGrid = new Grid
        {
            VerticalOptions = LayoutOptions.Fill,
            Margin = new Thickness(12),
            Padding = new Thickness(4),
            IsClippedToBounds = true
        };
        Grid.SetColumn(videoViewGrid, 1);

        // Taps on the black border run NavigateCommand with the literal parameter "VideoPlayStop".
        var playTouch = new TouchBehavior { CommandParameter = "VideoPlayStop" };
        playTouch.SetBinding(TouchBehavior.CommandProperty, "NavigateCommand");

        var playBorder = new Border
        {
            BackgroundColor = Colors.Black,
            Padding = new Thickness(0),
            StrokeThickness = 1,
            Stroke = Brush.DarkGray,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(14) }
        };
        playBorder.Behaviors.Add(playTouch);
        videoViewGrid.Children.Add(playBorder);

        // Stored in cameraView. Its margin of 8 leaves a strip of the black border visible around
        // the preview.
        cameraView = new CameraView
        {
            Margin = new Thickness(8),
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill
        };
        videoViewGrid.Children.Add(cameraView);

        var recordStatusGrid = new Grid
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(2)
        };

        // Stored in recordStatus, starting with the stop-record image.
        recordStatus = new Image { Source = ImageSource.FromFile("stoprecord_64.png") };

        // A corner radius of 32 on a 42×42 box is more than half the side, so the badge renders as
        // a circle.
        recordStatusGrid.Children.Add(new Border
        {
            BackgroundColor = Colors.WhiteSmoke,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            WidthRequest = 42,
            HeightRequest = 42,
            Opacity = 1,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(32) },
            Content = recordStatus
        });
        videoViewGrid.Children.Add(recordStatusGrid);

        contentGrid.Children.Add(videoViewGrid);
        clipGrid.Children.Add(contentGrid);
        videoSection.Children.Add(clipGrid);

        return videoSection;
    }

    /// <summary>
    /// Builds one bordered card that overlays a centred label on a 0–100 radial gauge, then sets
    /// the card's column before returning it. For example, the call with column 1, corner 8, margin
    /// 8 and height 150 gives a card in column 1 with 8-unit corners and a 150-unit-high content
    /// grid.
    /// </summary>
    private static Border CreateGaugeCard(int column, double cornerRadius, Thickness margin, double height,
        RangePointer pointer, string title, string value, string unit)
    {
        var axis = new RadialAxis
        {
            LabelPosition = GaugeLabelsPosition.Outside,
            ShowLabels = false,
            Maximum = 100,
            LabelOffset = 2.5,
            CanRotateLabels = true
        };
        // The caller's pointer object is changed here and added to this axis, so each card needs
        // its own pointer instance.
        pointer.CornerStyle = CornerStyle.BothCurve;
        axis.Pointers.Add(pointer);

        var gauge = new SfRadialGauge();
        gauge.Axes.Add(axis);

        // The label shows three lines: title, large value and unit. The top margin of 18 moves it
        // down from the gauge centre.
        var label = CreateFormattedLabel(
            CreateSpan(title, 18, Colors.DarkBlue),
            CreateLineBreakSpan(),
            CreateSpan(value, 32, Colors.Black),
            CreateLineBreakSpan(),
            CreateSpan(unit, 18, Colors.Black, FontAttributes.None));
        label.LineBreakMode = LineBreakMode.CharacterWrap;
        label.HorizontalTextAlignment = TextAlignment.Center;
        label.HorizontalOptions = LayoutOptions.Center;
        label.VerticalOptions = LayoutOptions.Center;
        label.Margin = new Thickness(0, 18, 0, 0);

        // The gauge and the label share one cell, and the label is added second so it draws over
        // the arc.
        var content = new Grid { Margin = margin, HeightRequest = height };
        content.Children.Add(gauge);
        content.Children.Add(label);

        var card = new Border
        {
            Stroke = Brush.DarkGray,
            StrokeThickness = 1,
            BackgroundColor = Colors.White,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(cornerRadius) },
            Content = content
        };
        Grid.SetColumn(card, column);
        return card;
    }

    /// <summary>
    /// Builds a 200-unit-high column chart whose items are read from the XValue and YValue
    /// properties. Pinch and directional zoom are on. The x-axis title is the same for every chart.
    /// </summary>
    private static SfCartesianChart CreateTimelineChart(string title, string yAxisTitle, string itemsSourcePath, string paletteBrushesPath)
    {
        var chart = new SfCartesianChart
        {
            HeightRequest = 200,
            ZoomPanBehavior = new ChartZoomPanBehavior
            {
                EnablePinchZooming = true,
                EnableDirectionalZooming = true
            },
            Title = new Label { Text = title }
        };
        chart.XAxes.Add(new CategoryAxis { Title = new ChartAxisTitle { Text = "압축이완횟수" } });
        chart.YAxes.Add(new NumericalAxis { Title = new ChartAxisTitle { Text = yAxisTitle } });

        var series = new ColumnSeries { XBindingPath = "XValue", YBindingPath = "YValue" };
        // The items source is bound by path, not set directly, so the chart follows whatever list
        // the BindingContext currently exposes.
        series.SetBinding(ChartSeries.ItemsSourceProperty, itemsSourcePath);
        // Palette brushes are bound only when a path is given. A null path leaves the series on
        // its default colours.
        if (paletteBrushesPath != null)
            series.SetBinding(ChartSeries.PaletteBrushesProperty, paletteBrushesPath);
        chart.Series.Add(series);

        return chart;
    }

    /// <summary>
    /// Draws the label over an empty rounded Border in the same cell. Because the Border stretches
    /// to the cell, the outline follows the label's size plus its margin.
    /// </summary>
    private static Grid CreateTextCard(Label label)
    {
        var card = new Grid();
        card.Children.Add(new Border
        {
            Stroke = Brush.DarkGray,
            StrokeThickness = 1,
            BackgroundColor = Colors.White,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(4) }
        });
        card.Children.Add(label);
        return card;
    }

    /// <summary>
    /// Left-aligned label that wraps at any character, not only at word breaks. The caller's margin
    /// sets the gap to the card edge, for example 8 inside the summary cards.
    /// </summary>
    private static Label CreateTextBlock(Thickness margin, params Span[] spans)
    {
        var label = CreateFormattedLabel(spans);
        label.LineBreakMode = LineBreakMode.CharacterWrap;
        label.HorizontalTextAlignment = TextAlignment.Start;
        label.HorizontalOptions = LayoutOptions.StartAndExpand;
        label.VerticalOptions = LayoutOptions.Start;
        label.Margin = margin;
        return label;
    }

    /// <summary>
    /// Spans are appended in argument order, so their order fixes how the text reads. Calling with
    /// no spans gives a label with an empty formatted string.
    /// </summary>
    private static Label CreateFormattedLabel(params Span[] spans)
    {
        var formattedText = new FormattedString();
        foreach (var span in spans)
            formattedText.Spans.Add(span);
        return new Label { FormattedText = formattedText };
    }

    /// <summary>
    /// Bold is the default weight. Callers pass FontAttributes.None for regular-weight text, as
    /// with the units and the video description.
    /// </summary>
    private static Span CreateSpan(string text, double fontSize, Color textColor, FontAttributes fontAttributes = FontAttributes.Bold)
    {
        return new Span
        {
            Text = text,
            FontSize = fontSize,
            TextColor = textColor,
            FontAttributes = fontAttributes
        };
    }

    /// <summary>
    /// Uses Environment.NewLine, so the break matches the platform. The span sets no size or colour
    /// of its own.
    /// </summary>
    private static Span CreateLineBreakSpan()
    {
        return new Span { Text = Environment.NewLine };
    }
}
