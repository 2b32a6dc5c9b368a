/*
 * Builds in code a chat-row view that shows two bound count values inside a message bubble. It has
 * optional side columns for an avatar, a share button and a timestamp. The whole tree reads its
 * data from the BindingContext the returned root receives. Most properties use OneTime bindings,
 * so they are read once when that context is set. The count texts and timestamps use OneWay
 * bindings and keep tracking changes. Taps, long presses and share-button presses all go to the
 * same MDXItemCommand, and only the command parameter tells them apart.
 */
namespace TalmeRix.Views
{
    using System;
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Shapes;
    using Microsoft.Maui.Controls.Xaml;
    using Microsoft.Maui.Graphics;
    using CommunityToolkit.Maui.Behaviors;
    using Syncfusion.Maui.Buttons;
#nullable disable
    public partial class ChatPELTAVIAViewDictionary : ResourceDictionary
    {
        /// <summary>
        /// Each call creates a new, independent tree with its own converter reference, buttons and
        /// behavior, so the result can be used as a per-item view without sharing state between
        /// rows.
        /// </summary>
        private View CreateCprCountItemView()
        {
            // The same colour is applied to both share buttons, once as BackgroundColor and once
            // as a SolidColorBrush Background. In MAUI a set Background brush takes precedence, so
            // both properties must change together to recolour the buttons.
            var shareButtonColor = Color.FromRgb(111, 167, 183);
            // The converter is looked up first in this dictionary and then in the application
            // resources. If there is no current application, the cast yields null, and the binding
            // then passes IsPeer through unconverted.
            var invertedBoolConverter = (IValueConverter)(TryGetValue("InvertedBoolConverter", out var localConverter)
                ? localConverter
                : Application.Current?.Resources["InvertedBoolConverter"]);

            // There are three columns: the left side panel takes Auto width, the message takes the
            // remaining Star space, and the right side panel takes Auto width. Children without a
            // Grid.SetColumn call land in column 0.
            var rootGrid = new Grid
            {
                Padding = new Thickness(4),
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
            };
            // These OneTime bindings are read once from the item, so a later change to
            // CurrentMargin or HorMode does not move an already built row.
            rootGrid.SetBinding(View.MarginProperty, new Binding("CurrentMargin", BindingMode.OneTime));
            rootGrid.SetBinding(View.HorizontalOptionsProperty, new Binding("HorMode", BindingMode.OneTime));

            // Left side: avatar, share button and timestamp
            var leftGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                },
            };
            // The whole left panel is hidden or shown by LeftSideViewEnable. Its children's own
            // visibility bindings only matter when the panel is visible.
            leftGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("LeftSideViewEnable", BindingMode.OneTime));

            var avatarImage = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFill,
                WidthRequest = 32,
                HeightRequest = 32,
            };
            avatarImage.SetBinding(Image.SourceProperty, new Binding("UserTImage"));

            var avatarBorder = new Border
            {
                BackgroundColor = Colors.WhiteSmoke,
                Padding = new Thickness(0),
                StrokeThickness = 1,
                Stroke = Brush.LightGray,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
                Content = avatarImage,
            };
            // The avatar sits in row 0 of the left panel. It appears only for peer items, which
            // are the same items that show the user name and the right-hand timestamp.
            avatarBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime));
            leftGrid.Children.Add(avatarBorder);

            var leftShareButton = new SfButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ImageAlignment = Syncfusion.Maui.Core.Alignment.Default,
                VerticalOptions = LayoutOptions.Center,
                ShowIcon = true,
                Margin = new Thickness(0),
                TextColor = Colors.Black,
                ImageSource = ImageSource.FromFile("talk_w_24.png"),
                CornerRadius = new CornerRadius(16),
                WidthRequest = 32,
                HeightRequest = 32,
                BackgroundColor = shareButtonColor,
                Background = new SolidColorBrush(shareButtonColor),
                EnableRippleEffect = true,
                ImageSize = 24,
            };
            // Row 1 is the only Star row, so the share button is centred in the leftover height
            // between the avatar and the timestamp. Row 2 stays empty as Auto spacing.
            Grid.SetRow(leftShareButton, 1);
            leftShareButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasLeftShareButton", BindingMode.OneTime));
            // The command and parameter are bound OneTime, so this button keeps whatever command
            // object existed when the context was first set.
            leftShareButton.SetBinding(SfButton.CommandProperty, new Binding("MDXItemCommand", BindingMode.OneTime));
            leftShareButton.SetBinding(SfButton.CommandParameterProperty, new Binding("ShareCommandParamData", BindingMode.OneTime));
            leftGrid.Children.Add(leftShareButton);

            var leftTimeLabel = new Label
            {
                FontSize = 11,
                TextColor = Colors.Black,
            };
            Grid.SetRow(leftTimeLabel, 3);
            // Through the inverted converter, this timestamp shows only for non-peer items. Peer
            // items show their timestamp in the right panel instead, so a row never shows both.
            leftTimeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime, invertedBoolConverter));
            leftTimeLabel.SetBinding(Label.TextProperty, new Binding("TimeStamp", BindingMode.OneWay));
            leftGrid.Children.Add(leftTimeLabel);

            rootGrid.Children.Add(leftGrid);

            // Middle: user name and message bubble with the counts
            var messageGrid = new Grid
            {
                Margin = new Thickness(4, 0, 4, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                },
            };
            // The message column also binds its own HorizontalOptions to HorMode. This lets the
            // bubble hug one side within the Star column, not just the row as a whole.
            Grid.SetColumn(messageGrid, 1);
            messageGrid.SetBinding(View.HorizontalOptionsProperty, new Binding("HorMode", BindingMode.OneTime));

            var userNameLabel = new Label
            {
                FontSize = 14,
                TextColor = Colors.Black,
            };
            userNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime));
            userNameLabel.SetBinding(Label.TextProperty, new Binding("UserName"));
            messageGrid.Children.Add(userNameLabel);

            // LongPressDuration is in milliseconds, so a press must be held for one second before
            // the long-press command fires instead of the tap command.
            var touchBehavior = new TouchBehavior
            {
                LongPressDuration = 1000,
            };
            touchBehavior.SetBinding(TouchBehavior.LongPressCommandProperty, new Binding("MDXItemCommand"));
            touchBehavior.SetBinding(TouchBehavior.LongPressCommandParameterProperty, new Binding("LongPressMenuCommandParamData"));
            // Tap and long press call the same command. Tap passes MenuCommandParamData and long
            // press passes LongPressMenuCommandParamData, so the command must branch on its
            // parameter.
            touchBehavior.SetBinding(TouchBehavior.CommandProperty, new Binding("MDXItemCommand"));
            touchBehavior.SetBinding(TouchBehavior.CommandParameterProperty, new Binding("MenuCommandParamData"));

            // The behavior is attached to this wrapper grid in row 1 of the message column.
            // Touches anywhere on the bubble, including the count labels, reach it.
            var touchGrid = new Grid();
            Grid.SetRow(touchGrid, 1);
            touchGrid.Behaviors.Add(touchBehavior);

            var bubbleGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // PeerMode aligns the bubble within the message column separately from HorMode on the
            // parent grid.
            bubbleGrid.SetBinding(View.HorizontalOptionsProperty, new Binding("PeerMode", BindingMode.OneTime));

            var bubbleShape = new RoundRectangle();
            // The corner radius is bound on the shape, not the Border, because Border takes its
            // outline from StrokeShape.
            bubbleShape.SetBinding(RoundRectangle.CornerRadiusProperty, new Binding("CurrentCornerRadius", BindingMode.OneTime));

            var bubbleBorder = new Border
            {
                StrokeThickness = 0,
                Stroke = Brush.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                StrokeShape = bubbleShape,
            };
            bubbleBorder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("TalkBackgroundColor", BindingMode.OneTime));
            // The border is added before the counts grid. Later children of a Grid draw on top, so
            // this order keeps the coloured background behind the text.
            bubbleGrid.Children.Add(bubbleBorder);

            var countsGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)),
            };

            var cycleCountSpan = new Span
            {
                FontSize = 18,
                TextColor = Colors.Blue,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "digital7",
            };
            // The bound span sits between two fixed caption spans. Spans inherit the label's
            // BindingContext, so CycleCountText resolves against the item like the other bindings.
            cycleCountSpan.SetBinding(Span.TextProperty, new Binding("CycleCountText", BindingMode.OneWay));

            var cycleCountText = new FormattedString();
            cycleCountText.Spans.Add(new Span { Text = "인공호흡 ", FontSize = 12, TextColor = Colors.Black, FontAttributes = FontAttributes.None });
            cycleCountText.Spans.Add(cycleCountSpan);
            cycleCountText.Spans.Add(new Span { Text = "  회", FontSize = 12, TextColor = Colors.Black, FontAttributes = FontAttributes.None });

            var cycleCountLabel = new Label
            {
                Margin = new Thickness(8),
                LineBreakMode = LineBreakMode.CharacterWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                FormattedText = cycleCountText,
            };
            countsGrid.Children.Add(cycleCountLabel);

            var runPointSpan = new Span
            {
                FontSize = 38,
                TextColor = Colors.Red,
                FontAttributes = FontAttributes.Bold,
                FontFamily = "digital7",
            };
            // This second count uses a much larger red span (38 versus 18) in the same "digital7"
            // font family, so it stands out as the primary figure.
            runPointSpan.SetBinding(Span.TextProperty, new Binding("RunPointText", BindingMode.OneWay));

            var runPointText = new FormattedString();
            runPointText.Spans.Add(new Span { Text = "인공호흡 횟수", FontSize = 12, TextColor = Colors.Black, FontAttributes = FontAttributes.None });
            runPointText.Spans.Add(runPointSpan);
            runPointText.Spans.Add(new Span { Text = " 회", FontSize = 12, TextColor = Colors.Black, FontAttributes = FontAttributes.None });

            var runPointLabel = new Label
            {
                Margin = new Thickness(8),
                LineBreakMode = LineBreakMode.CharacterWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                FormattedText = runPointText,
            };
            // Both count grid columns are Auto, so each label takes its text width side by side.
            // Long values wrap per character because of CharacterWrap.
            Grid.SetColumn(runPointLabel, 1);
            countsGrid.Children.Add(runPointLabel);

            bubbleGrid.Children.Add(countsGrid);
            touchGrid.Children.Add(bubbleGrid);
            messageGrid.Children.Add(touchGrid);
            rootGrid.Children.Add(messageGrid);

            // Right side: share button and timestamp
            var rightGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition(),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                },
            };
            Grid.SetColumn(rightGrid, 2);
            // The right panel mirrors the left one and is gated by RightSideViewEnable. Its single
            // Star row 0 holds the share button, so the button centres vertically above the
            // timestamp.
            rightGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("RightSideViewEnable", BindingMode.OneTime));

            var rightShareButton = new SfButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ImageAlignment = Syncfusion.Maui.Core.Alignment.Default,
                VerticalOptions = LayoutOptions.Center,
                ShowIcon = true,
                Margin = new Thickness(0),
                TextColor = Colors.Black,
                ImageSource = ImageSource.FromFile("talk_w_24.png"),
                CornerRadius = new CornerRadius(16),
                WidthRequest = 32,
                HeightRequest = 32,
                BackgroundColor = shareButtonColor,
                Background = new SolidColorBrush(shareButtonColor),
                EnableRippleEffect = true,
                ImageSize = 24,
            };
            rightShareButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasRightShareButton", BindingMode.OneTime));
            // These bindings use the default mode rather than OneTime. They send the same command
            // and ShareCommandParamData as the left button, so the handler cannot tell which side
            // was pressed.
            rightShareButton.SetBinding(SfButton.CommandProperty, new Binding("MDXItemCommand"));
            rightShareButton.SetBinding(SfButton.CommandParameterProperty, new Binding("ShareCommandParamData"));
            rightGrid.Children.Add(rightShareButton);

            var rightTimeLabel = new Label
            {
                FontSize = 11,
                TextColor = Colors.Black,
            };
            Grid.SetRow(rightTimeLabel, 2);
            // Without the converter this label shows only for peer items, the opposite case of the
            // left timestamp. Row 1 is left empty as Auto spacing above it.
            rightTimeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime));
            rightTimeLabel.SetBinding(Label.TextProperty, new Binding("TimeStamp", BindingMode.OneWay));
            rightGrid.Children.Add(rightTimeLabel);

            rootGrid.Children.Add(rightGrid);

            // The root grid is returned without a BindingContext. Every binding above stays
            // unresolved until the caller or a hosting template assigns one.
            return rootGrid;
        }
    }
}
