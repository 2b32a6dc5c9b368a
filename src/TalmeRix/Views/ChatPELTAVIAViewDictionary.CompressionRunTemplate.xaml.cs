/*
 * Builds, in code, the view for one chat entry whose bubble shows two bound counters, and returns
 * its root grid. The root has three columns: an optional left panel with avatar, share button and
 * time; a star-sized center with the sender name and a tappable bubble; and an optional right
 * panel with another share button and time. Every value comes from bindings resolved against
 * whatever binding context the returned view later receives. Most bindings are OneTime, so only
 * the time, the sender name, the avatar and the two counters follow later change notifications.
 * Each call creates a fresh, unshared tree, and the only outside state it reads is the application
 * resource holding the inverted-bool converter.
 */
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Buttons;

namespace TalmeRix.Views;

public partial class ChatPELTAVIAViewDictionary : ResourceDictionary
{
  private sealed partial class ChatItemTemplateLoader
  {
    /// <summary>
    /// Declared to return object, though the result is the Grid built below; no binding resolves
    /// until the caller gives that grid a binding context.
    /// </summary>
    internal object LoadDataTemplate()
    {
      object invertedBoolConverter = null;
      // If Application.Current is null or the key is missing, the variable stays null and the
      // later cast yields a null converter, so the left time label would take IsPeer unchanged
      // instead of inverted.
      Application.Current?.Resources.TryGetValue("InvertedBoolConverter", out invertedBoolConverter);

      var rootGrid = new Grid();
      // OneTime bindings read the value once, when the binding context is set, and ignore later
      // PropertyChanged events, so margin and side cannot change on a displayed item without
      // rebinding.
      rootGrid.SetBinding(View.MarginProperty, new Binding("CurrentMargin", BindingMode.OneTime));
      rootGrid.SetValue(Layout.PaddingProperty, new Thickness(4D));
      rootGrid.SetBinding(View.HorizontalOptionsProperty, new Binding("HorMode", BindingMode.OneTime));
      rootGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
      // Auto columns 0 and 2 size to the side panels and collapse when those panels are hidden;
      // the star column 1 takes the remaining width for the bubble.
      rootGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)));

      var leftGrid = new Grid();
      leftGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("LeftSideViewEnable", BindingMode.OneTime));
      leftGrid.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
      leftGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
      // Left panel rows: 0 avatar, 1 (star) share button, 2 unused, 3 time; children with no
      // Grid.Row land in row 0.
      leftGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      leftGrid.RowDefinitions.Add(new RowDefinition());
      leftGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      leftGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

      var avatarBorder = new Border();
      // The avatar appears only for peer messages; its 32x32 image is clipped by the rounded
      // stroke shape set below.
      avatarBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime));
      avatarBorder.SetValue(VisualElement.BackgroundColorProperty, Colors.WhiteSmoke);
      avatarBorder.SetValue(Border.PaddingProperty, new Thickness(0D));
      avatarBorder.SetValue(Border.StrokeThicknessProperty, 1D);
      avatarBorder.SetValue(Border.StrokeProperty, Brush.LightGray);
      avatarBorder.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
      avatarBorder.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
      var avatarShape = new RoundRectangle();
      // A radius of 12 on a 32-wide image rounds the corners without making a full circle, which
      // would need 16.
      avatarShape.SetValue(RoundRectangle.CornerRadiusProperty, new CornerRadius(12D));
      avatarBorder.SetValue(Border.StrokeShapeProperty, avatarShape);

      var avatarImage = new Image();
      avatarImage.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
      avatarImage.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
      avatarImage.SetValue(Image.AspectProperty, Aspect.AspectFill);
      avatarImage.SetBinding(Image.SourceProperty, new Binding("UserTImage"));
      avatarImage.SetValue(VisualElement.WidthRequestProperty, 32D);
      avatarImage.SetValue(VisualElement.HeightRequestProperty, 32D);
      avatarBorder.SetValue(Border.ContentProperty, avatarImage);
      leftGrid.Children.Add(avatarBorder);

      // The left and right share buttons are set up the same way apart from binding modes and grid
      // placement, so a visual change to one normally has to be repeated on the other.
      var leftShareButton = new SfButton();
      leftShareButton.SetValue(Grid.RowProperty, 1);
      leftShareButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasLeftShareButton", BindingMode.OneTime));
      leftShareButton.HorizontalOptions = LayoutOptions.FillAndExpand;
      leftShareButton.ImageAlignment = Syncfusion.Maui.Core.Alignment.End;
      leftShareButton.VerticalOptions = LayoutOptions.Center;
      leftShareButton.ShowIcon = true;
      leftShareButton.Margin = new Thickness(0D);
      leftShareButton.TextColor = Colors.Black;
      leftShareButton.ImageSource = ImageSource.FromFile("talk_w_24.png");
      leftShareButton.CornerRadius = new CornerRadius(16D);
      leftShareButton.WidthRequest = 32D;
      leftShareButton.HeightRequest = 32D;
      leftShareButton.BackgroundColor = new Color(0.43529412f, 0.654902f, 0.7176471f, 1f);
      // The same colour goes to both BackgroundColor and Background; in MAUI the Background brush
      // wins when both are set, so recolouring needs both lines changed.
      leftShareButton.Background = new SolidColorBrush(new Color(0.43529412f, 0.654902f, 0.7176471f, 1f));
      leftShareButton.EnableRippleEffect = true;
      // MDXItemCommand also receives the tap and long-press parameters bound on the bubble below;
      // only the parameter object tells the three actions apart.
      leftShareButton.SetBinding(SfButton.CommandProperty, new Binding("MDXItemCommand", BindingMode.OneTime));
      leftShareButton.SetBinding(SfButton.CommandParameterProperty, new Binding("ShareCommandParamData", BindingMode.OneTime));
      leftShareButton.ImageSize = 24D;
      leftGrid.Children.Add(leftShareButton);

      var leftTimeLabel = new Label();
      leftTimeLabel.SetValue(Grid.RowProperty, 3);
      // Visible when IsPeer is false once inverted, so the user's own messages show their time in
      // the left column.
      leftTimeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime, invertedBoolConverter as IValueConverter));
      // OneWay, unlike most bindings here, so the time text refreshes whenever the item raises
      // PropertyChanged for TimeStamp.
      leftTimeLabel.SetBinding(Label.TextProperty, new Binding("TimeStamp", BindingMode.OneWay));
      leftTimeLabel.SetValue(Label.FontSizeProperty, 11D);
      leftTimeLabel.SetValue(Label.TextColorProperty, Colors.Black);
      leftGrid.Children.Add(leftTimeLabel);
      rootGrid.Children.Add(leftGrid);

      var centerGrid = new Grid();
      centerGrid.SetValue(Grid.ColumnProperty, 1);
      // The 4-unit side margins separate the bubble from the side panels; alignment reuses
      // HorMode, the same property that places the root.
      centerGrid.SetValue(View.MarginProperty, new Thickness(4D, 0D, 4D, 0D));
      centerGrid.SetBinding(View.HorizontalOptionsProperty, new Binding("HorMode", BindingMode.OneTime));
      centerGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
      // Center rows: 0 sender name, 1 message bubble, 2 unused.
      centerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      centerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      centerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

      var userNameLabel = new Label();
      // The sender name shows only for peer messages, the same condition as the avatar.
      userNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime));
      userNameLabel.SetBinding(Label.TextProperty, new Binding("UserName"));
      userNameLabel.SetValue(Label.FontSizeProperty, 14D);
      userNameLabel.SetValue(Label.TextColorProperty, Colors.Black);
      centerGrid.Children.Add(userNameLabel);

      var messageGrid = new Grid();
      messageGrid.SetValue(Grid.RowProperty, 1);
      // Tap and long press both invoke MDXItemCommand, each with its own parameter; a press must
      // last 1000 ms to count as a long press, and the behavior covers the whole bubble cell.
      var touchBehavior = new TouchBehavior();
      touchBehavior.SetBinding(TouchBehavior.LongPressCommandProperty, new Binding("MDXItemCommand"));
      touchBehavior.SetBinding(TouchBehavior.LongPressCommandParameterProperty, new Binding("LongPressMenuCommandParamData"));
      touchBehavior.SetBinding(TouchBehavior.CommandProperty, new Binding("MDXItemCommand"));
      touchBehavior.SetBinding(TouchBehavior.CommandParameterProperty, new Binding("MenuCommandParamData"));
      touchBehavior.SetValue(TouchBehavior.LongPressDurationProperty, 1000);
      messageGrid.Behaviors.Add(touchBehavior);

      var bubbleGrid = new Grid();
      // Bubble alignment inside its cell comes from PeerMode, a separate property from the HorMode
      // used by the outer grids.
      bubbleGrid.SetBinding(View.HorizontalOptionsProperty, new Binding("PeerMode", BindingMode.OneTime));
      bubbleGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);

      // The border has no content; it shares one cell with countGrid and, added first, is drawn
      // behind it, forming the rounded coloured backdrop that stretches to the counters' size.
      var bubbleBorder = new Border();
      bubbleBorder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("TalkBackgroundColor", BindingMode.OneTime));
      bubbleBorder.SetValue(Border.StrokeThicknessProperty, 0D);
      bubbleBorder.SetValue(Border.StrokeProperty, Brush.Transparent);
      bubbleBorder.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
      bubbleBorder.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
      var bubbleShape = new RoundRectangle();
      bubbleShape.SetBinding(RoundRectangle.CornerRadiusProperty, new Binding("CurrentCornerRadius", BindingMode.OneTime));
      bubbleBorder.SetValue(Border.StrokeShapeProperty, bubbleShape);
      bubbleGrid.Children.Add(bubbleBorder);

      var countGrid = new Grid();
      // Two Auto columns, each as wide as its text: the cycle counter in column 0 and the second
      // counter in column 1.
      countGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto)));

      // Each counter label holds one FormattedString of three spans: a fixed caption, a bound
      // value in the digital7 font, and a fixed unit. Only the middle span is bound, and it is
      // OneWay, so a new value updates the text without rebuilding the label.
      var cycleLabel = new Label();
      cycleLabel.SetValue(View.MarginProperty, new Thickness(8D));
      cycleLabel.LineBreakMode = LineBreakMode.CharacterWrap;
      cycleLabel.HorizontalTextAlignment = TextAlignment.Start;
      cycleLabel.VerticalTextAlignment = TextAlignment.End;
      var cycleText = new FormattedString();
      var cycleCaptionSpan = new Span();
      cycleCaptionSpan.SetValue(Span.TextProperty, "흉부압박 ");
      cycleCaptionSpan.SetValue(Span.FontSizeProperty, 12D);
      cycleCaptionSpan.SetValue(Span.TextColorProperty, Colors.Black);
      cycleCaptionSpan.SetValue(Span.FontAttributesProperty, FontAttributes.None);
      cycleText.Spans.Add(cycleCaptionSpan);
      var cycleCountSpan = new Span();
      cycleCountSpan.SetBinding(Span.TextProperty, new Binding("CycleCountText", BindingMode.OneWay));
      cycleCountSpan.SetValue(Span.FontSizeProperty, 18D);
      cycleCountSpan.SetValue(Span.TextColorProperty, Colors.Blue);
      cycleCountSpan.SetValue(Span.FontAttributesProperty, FontAttributes.Bold);
      cycleCountSpan.SetValue(Span.FontFamilyProperty, "digital7");
      cycleText.Spans.Add(cycleCountSpan);
      var cycleUnitSpan = new Span();
      cycleUnitSpan.SetValue(Span.TextProperty, "  Cycle");
      cycleUnitSpan.SetValue(Span.FontSizeProperty, 12D);
      cycleUnitSpan.SetValue(Span.TextColorProperty, Colors.Black);
      cycleUnitSpan.SetValue(Span.FontAttributesProperty, FontAttributes.None);
      cycleText.Spans.Add(cycleUnitSpan);
      cycleLabel.SetValue(Label.FormattedTextProperty, cycleText);
      countGrid.Children.Add(cycleLabel);

      var runLabel = new Label();
      runLabel.SetValue(View.MarginProperty, new Thickness(8D));
      runLabel.SetValue(Grid.ColumnProperty, 1);
      runLabel.LineBreakMode = LineBreakMode.CharacterWrap;
      runLabel.HorizontalTextAlignment = TextAlignment.Start;
      runLabel.VerticalTextAlignment = TextAlignment.End;
      var runText = new FormattedString();
      var runCaptionSpan = new Span();
      runCaptionSpan.SetValue(Span.TextProperty, "압박 횟수");
      runCaptionSpan.SetValue(Span.FontSizeProperty, 12D);
      runCaptionSpan.SetValue(Span.TextColorProperty, Colors.Black);
      runCaptionSpan.SetValue(Span.FontAttributesProperty, FontAttributes.None);
      runText.Spans.Add(runCaptionSpan);
      var runPointSpan = new Span();
      runPointSpan.SetBinding(Span.TextProperty, new Binding("RunPointText", BindingMode.OneWay));
      // At 38 points the value is more than three times the size of the 12-point caption and unit
      // spans, so it sets the height of that label's line.
      runPointSpan.SetValue(Span.FontSizeProperty, 38D);
      runPointSpan.SetValue(Span.TextColorProperty, Colors.Red);
      runPointSpan.SetValue(Span.FontAttributesProperty, FontAttributes.Bold);
      runPointSpan.SetValue(Span.FontFamilyProperty, "digital7");
      runText.Spans.Add(runPointSpan);
      var runUnitSpan = new Span();
      runUnitSpan.SetValue(Span.TextProperty, " 회");
      runUnitSpan.SetValue(Span.FontSizeProperty, 12D);
      runUnitSpan.SetValue(Span.TextColorProperty, Colors.Black);
      runUnitSpan.SetValue(Span.FontAttributesProperty, FontAttributes.None);
      runText.Spans.Add(runUnitSpan);
      runLabel.SetValue(Label.FormattedTextProperty, runText);
      countGrid.Children.Add(runLabel);

      bubbleGrid.Children.Add(countGrid);
      messageGrid.Children.Add(bubbleGrid);
      centerGrid.Children.Add(messageGrid);
      rootGrid.Children.Add(centerGrid);

      var rightGrid = new Grid();
      rightGrid.SetValue(Grid.ColumnProperty, 2);
      // Right-panel visibility does not depend on LeftSideViewEnable; if both flags are true, both
      // side panels take space.
      rightGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("RightSideViewEnable", BindingMode.OneTime));
      rightGrid.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
      rightGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
      // Right panel rows: 0 (star) share button, which has no Grid.Row, then 1 unused, then 2
      // time.
      rightGrid.RowDefinitions.Add(new RowDefinition());
      rightGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      rightGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

      var rightShareButton = new SfButton();
      rightShareButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasRightShareButton", BindingMode.OneTime));
      rightShareButton.HorizontalOptions = LayoutOptions.FillAndExpand;
      rightShareButton.ImageAlignment = Syncfusion.Maui.Core.Alignment.End;
      rightShareButton.VerticalOptions = LayoutOptions.Center;
      rightShareButton.ShowIcon = true;
      rightShareButton.Margin = new Thickness(0D);
      rightShareButton.TextColor = Colors.Black;
      rightShareButton.ImageSource = ImageSource.FromFile("talk_w_24.png");
      rightShareButton.CornerRadius = new CornerRadius(16D);
      rightShareButton.WidthRequest = 32D;
      rightShareButton.HeightRequest = 32D;
      rightShareButton.BackgroundColor = new Color(0.43529412f, 0.654902f, 0.7176471f, 1f);
      rightShareButton.Background = new SolidColorBrush(new Color(0.43529412f, 0.654902f, 0.7176471f, 1f));
      rightShareButton.EnableRippleEffect = true;
      // These two bindings use each property's default mode rather than the OneTime used on the
      // left button.
      rightShareButton.SetBinding(SfButton.CommandProperty, new Binding("MDXItemCommand"));
      rightShareButton.SetBinding(SfButton.CommandParameterProperty, new Binding("ShareCommandParamData"));
      rightShareButton.ImageSize = 24D;
      rightGrid.Children.Add(rightShareButton);

      var rightTimeLabel = new Label();
      rightTimeLabel.SetValue(Grid.RowProperty, 2);
      // Shown for peer messages, the opposite of the left time label when the converter resolved,
      // so each message then has at most one visible time label.
      rightTimeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime));
      rightTimeLabel.SetBinding(Label.TextProperty, new Binding("TimeStamp", BindingMode.OneWay));
      rightTimeLabel.SetValue(Label.FontSizeProperty, 11D);
      rightTimeLabel.SetValue(Label.TextColorProperty, Colors.Black);
      rightGrid.Children.Add(rightTimeLabel);
      rootGrid.Children.Add(rightGrid);

      // Placement comes from Grid.Column and Grid.Row, not from the order of the Add calls, so
      // reordering them changes only which child draws on top.
      return rootGrid;
    }
  }
}
