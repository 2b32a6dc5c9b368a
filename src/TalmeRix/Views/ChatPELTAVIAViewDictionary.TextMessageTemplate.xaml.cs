/*
 * Builds in code the visual tree for one chat message row: a three-column grid with a left column
 * (avatar, share button, time stamp), a center message bubble that reacts to taps and long
 * presses, and a right column (share button, time stamp). Almost every property is bound by name
 * to members of the row's binding context, so layout, colors, visibility and commands all come
 * from that object. Most bindings are OneTime and are read once when the context is set, while the
 * message text and time stamps use OneWay and follow later changes. CreateShareButton builds the
 * identical share button for both sides, and FindStaticResource supplies the converter used by the
 * left time stamp.
 */
using System;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;


using CommunityToolkit.Maui.Behaviors;

using DravaRen.Helpers;

using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core;



namespace TalmeRix.Views;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ChatPELTAVIAViewDictionary : ResourceDictionary
{
    /// <summary>
    /// Static, so both share buttons share this one color for their BackgroundColor and their
    /// Background brush.
    /// </summary>
    private static readonly Color ShareButtonColor = Color.FromRgb(0x6F, 0xA7, 0xB7);

    /// <summary>
    /// Sets no BindingContext itself; every path below resolves against whatever context the
    /// returned grid is given, which must expose the ChatPELTAVIAViewItem member names used here.
    /// </summary>
    private Grid CreateChatMessageView()
    {
        var rootGrid = new Grid
        {
            Padding = new Thickness(4),
            VerticalOptions = LayoutOptions.FillAndExpand,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        // OneTime, so a later change to CurrentMargin or HorMode does not move a row that is
        // already built.
        rootGrid.SetBinding(View.MarginProperty, nameof(ChatPELTAVIAViewItem.CurrentMargin), BindingMode.OneTime);
        rootGrid.SetBinding(View.HorizontalOptionsProperty, nameof(ChatPELTAVIAViewItem.HorMode), BindingMode.OneTime);

        // Left side: avatar, share button and time stamp
        var leftSideGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        // Hiding this column hides the avatar, share button and time stamp together, whatever
        // their own visibility bindings say.
        leftSideGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatPELTAVIAViewItem.LeftSideViewEnable), BindingMode.OneTime);

        var userImage = new Image
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Start,
            Aspect = Aspect.AspectFill,
            WidthRequest = 32,
            HeightRequest = 32
        };
        userImage.SetBinding(Image.SourceProperty, nameof(ChatPELTAVIAViewItem.UserTImage));

        var userImageBorder = new Border
        {
            BackgroundColor = Colors.WhiteSmoke,
            Padding = new Thickness(0),
            StrokeThickness = 1,
            Stroke = Brush.LightGray,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Start,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
            Content = userImage
        };
        // The avatar and, further down, the user name and right time stamp show only for peer
        // messages.
        userImageBorder.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatPELTAVIAViewItem.IsPeer), BindingMode.OneTime);
        leftSideGrid.Children.Add(userImageBorder);

        var leftShareButton = CreateShareButton(nameof(ChatPELTAVIAViewItem.HasLeftShareButton), BindingMode.OneTime);
        // Row 1 is the star row, so the button sits in the stretching middle between the avatar in
        // row 0 and the time stamp in row 3; row 2 stays empty.
        Grid.SetRow(leftShareButton, 1);
        leftSideGrid.Children.Add(leftShareButton);

        var leftTimeStampLabel = new Label
        {
            FontSize = 11,
            TextColor = Colors.Black
        };
        Grid.SetRow(leftTimeStampLabel, 3);
        // The inverted IsPeer makes this label the opposite of the right time stamp, so with both
        // columns enabled only one time stamp shows. If the key is in neither dictionary, the cast
        // yields null and the binding runs without a converter, so the label then follows IsPeer
        // directly.
        leftTimeStampLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ChatPELTAVIAViewItem.IsPeer), BindingMode.OneTime, FindStaticResource("InvertedBoolConverter") as IValueConverter));
        leftTimeStampLabel.SetBinding(Label.TextProperty, nameof(ChatPELTAVIAViewItem.TimeStamp), BindingMode.OneWay);
        leftSideGrid.Children.Add(leftTimeStampLabel);

        rootGrid.Children.Add(leftSideGrid);

        // Center: user name and message bubble
        var centerGrid = new Grid
        {
            Margin = new Thickness(4, 0, 4, 0),
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        Grid.SetColumn(centerGrid, 1);
        centerGrid.SetBinding(View.HorizontalOptionsProperty, nameof(ChatPELTAVIAViewItem.HorMode), BindingMode.OneTime);

        var userNameLabel = new Label
        {
            FontSize = 14,
            TextColor = Colors.Black
        };
        userNameLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatPELTAVIAViewItem.IsPeer), BindingMode.OneTime);
        userNameLabel.SetBinding(Label.TextProperty, nameof(ChatPELTAVIAViewItem.UserName));
        centerGrid.Children.Add(userNameLabel);

        // Wraps the bubble so that the touch behavior covers the whole bubble area.
        var touchGrid = new Grid();
        Grid.SetRow(touchGrid, 1);

        // A press held for 1000 ms counts as a long press instead of a tap.
        var touchBehavior = new TouchBehavior
        {
            LongPressDuration = 1000
        };
        // Tap and long press run the same MDXItemCommand and are told apart only by their
        // parameters, LongPressMenuCommandParamData versus MenuCommandParamData.
        touchBehavior.SetBinding(TouchBehavior.LongPressCommandProperty, nameof(ChatPELTAVIAViewItem.MDXItemCommand));
        touchBehavior.SetBinding(TouchBehavior.LongPressCommandParameterProperty, nameof(ChatPELTAVIAViewItem.LongPressMenuCommandParamData));
        touchBehavior.SetBinding(TouchBehavior.CommandProperty, nameof(ChatPELTAVIAViewItem.MDXItemCommand));
        touchBehavior.SetBinding(TouchBehavior.CommandParameterProperty, nameof(ChatPELTAVIAViewItem.MenuCommandParamData));
        touchGrid.Behaviors.Add(touchBehavior);

        var bubbleGrid = new Grid
        {
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        // The bubble takes its alignment from PeerMode, while the center grid around it uses
        // HorMode.
        bubbleGrid.SetBinding(View.HorizontalOptionsProperty, nameof(ChatPELTAVIAViewItem.PeerMode), BindingMode.OneTime);

        var bubbleShape = new RoundRectangle();
        bubbleShape.SetBinding(RoundRectangle.CornerRadiusProperty, nameof(ChatPELTAVIAViewItem.CurrentCornerRadius), BindingMode.OneTime);

        // Added before the label in the same cell, so it draws underneath and provides the
        // rounded, colored background behind the text.
        var bubbleBorder = new Border
        {
            StrokeThickness = 0,
            Stroke = Brush.Transparent,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            StrokeShape = bubbleShape
        };
        bubbleBorder.SetBinding(VisualElement.BackgroundColorProperty, nameof(ChatPELTAVIAViewItem.TalkBackgroundColor), BindingMode.OneTime);
        bubbleGrid.Children.Add(bubbleBorder);

        var messageSpan = new Span
        {
            FontSize = 16,
            FontAttributes = FontAttributes.None
        };
        // Message text is OneWay, so edits to ChatMessageText appear in the bubble after the row
        // is built, unlike its color and background.
        messageSpan.SetBinding(Span.TextProperty, nameof(ChatPELTAVIAViewItem.ChatMessageText), BindingMode.OneWay);
        // The span's color, when set, takes precedence over the label's black TextColor for the
        // message text.
        messageSpan.SetBinding(Span.TextColorProperty, nameof(ChatPELTAVIAViewItem.CurrentTextColor), BindingMode.OneTime);
        messageSpan.SetBinding(Span.FontFamilyProperty, nameof(ChatPELTAVIAViewItem.CurrentFontFamily));

        var messageText = new FormattedString();
        messageText.Spans.Add(messageSpan);

        var messageLabel = new Label
        {
            Margin = new Thickness(8),
            LineBreakMode = LineBreakMode.CharacterWrap,
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Start,
            TextColor = Colors.Black,
            FormattedText = messageText
        };
        bubbleGrid.Children.Add(messageLabel);

        touchGrid.Children.Add(bubbleGrid);
        centerGrid.Children.Add(touchGrid);
        rootGrid.Children.Add(centerGrid);

        // Right side: share button and time stamp
        var rightSideGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition(),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        // The right share button goes into row 0, the star row, so it stretches above the time
        // stamp in row 2, leaving row 1 empty.
        Grid.SetColumn(rightSideGrid, 2);
        rightSideGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatPELTAVIAViewItem.RightSideViewEnable), BindingMode.OneTime);

        // Default mode lets this button pick up later changes to the command and its parameter,
        // while the left button passes OneTime and reads them once.
        var rightShareButton = CreateShareButton(nameof(ChatPELTAVIAViewItem.HasRightShareButton), BindingMode.Default);
        rightSideGrid.Children.Add(rightShareButton);

        var rightTimeStampLabel = new Label
        {
            FontSize = 11,
            TextColor = Colors.Black
        };
        Grid.SetRow(rightTimeStampLabel, 2);
        rightTimeStampLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatPELTAVIAViewItem.IsPeer), BindingMode.OneTime);
        rightTimeStampLabel.SetBinding(Label.TextProperty, nameof(ChatPELTAVIAViewItem.TimeStamp), BindingMode.OneWay);
        rightSideGrid.Children.Add(rightTimeStampLabel);

        rootGrid.Children.Add(rightSideGrid);

        return rootGrid;
    }

    /// <summary>
    /// Visibility is always bound OneTime; commandBindingMode applies to both the command and its
    /// parameter.
    /// </summary>
    private static SfButton CreateShareButton(string visibilityPath, BindingMode commandBindingMode)
    {
        var shareButton = new SfButton
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            ImageAlignment = Alignment.Center,
            VerticalOptions = LayoutOptions.Center,
            ShowIcon = true,
            Margin = new Thickness(0),
            TextColor = Colors.Black,
            ImageSource = ImageSource.FromFile("talk_w_24.png"),
            CornerRadius = new CornerRadius(16),
            WidthRequest = 32,
            HeightRequest = 32,
            BackgroundColor = ShareButtonColor,
            Background = new SolidColorBrush(ShareButtonColor),
            EnableRippleEffect = true,
            ImageSize = 24
        };
        shareButton.SetBinding(VisualElement.IsVisibleProperty, visibilityPath, BindingMode.OneTime);
        // Uses the same MDXItemCommand as the bubble and passes ShareCommandParamData so the
        // handler can tell a share press from a tap.
        shareButton.SetBinding(SfButton.CommandProperty, nameof(ChatPELTAVIAViewItem.MDXItemCommand), commandBindingMode);
        shareButton.SetBinding(SfButton.CommandParameterProperty, nameof(ChatPELTAVIAViewItem.ShareCommandParamData), commandBindingMode);
        return shareButton;
    }

    /// <summary>
    /// Looks in this dictionary first, then in the application's resources, so a local entry takes
    /// precedence over an application one with the same key.
    /// </summary>
    private object FindStaticResource(string key)
    {
        if (TryGetValue(key, out var value))
            return value;

        // Application.Current is checked because there may be no running application, in which
        // case the lookup falls through to null.
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;

        return null;
    }
}
