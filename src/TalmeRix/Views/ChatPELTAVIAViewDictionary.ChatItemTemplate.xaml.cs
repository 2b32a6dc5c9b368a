/*
 * Builds, in code, the view for one chat item that shows an event. The view is a three-column grid
 * with an optional left side (avatar, share button, timestamp), a center (user name and a rounded
 * bubble with a calendar icon and the event time) and an optional right side (share button,
 * timestamp). The nested class keeps its owning resource dictionary only to look up a converter by
 * key, falling back to application resources. Every binding uses a relative path, so all data
 * comes from whatever BindingContext the returned view is given. Taps, long presses and both share
 * buttons all call MDXItemCommand, told apart only by the parameter each one binds.
 */
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Buttons;
using System;
using System.Net.Mail;
using System.Security.Cryptography;
using Microsoft.VisualBasic;
using TalmeRix.Views;
using DravaRen.Helpers;

namespace TalmeRix.Views;


public partial class ChatPELTAVIAViewDictionary: ResourceDictionary        
{
    /// <summary>
    /// Holds the construction logic for the item view. The owner passed in is searched first when a
    /// converter is resolved by key.
    /// </summary>
    private sealed class ChatItemTemplate
    {
        /// <summary>
        /// Shared fill for the event bubble and both share buttons, so they always match.
        /// </summary>
        private static readonly Color AccentColor = Color.FromRgb(111, 167, 183);

        /// <summary>
        /// May be null, because the constructor does not check it; FindConverter then goes straight
        /// to application resources.
        /// </summary>
        private readonly ResourceDictionary owner;

        public ChatItemTemplate(ResourceDictionary owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Each call builds a fresh tree, so returned views share no elements and each can take its
        /// own BindingContext.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var root = new Grid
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
            // OneTime bindings read CurrentMargin and HorMode once, when the BindingContext is
            // set, so later changes on the item do not move the row. HorMode is also applied to
            // the center grid below, so the bubble aligns with its row.
            root.SetBinding(View.MarginProperty, new Binding("CurrentMargin", BindingMode.OneTime));
            root.SetBinding(View.HorizontalOptionsProperty, new Binding("HorMode", BindingMode.OneTime));

            // Left side: avatar, share button and timestamp
            var leftSide = new Grid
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
            // LeftSideViewEnable is read once and hides the whole left column content together.
            leftSide.SetBinding(VisualElement.IsVisibleProperty, new Binding("LeftSideViewEnable", BindingMode.OneTime));

            var avatarImage = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFill,
                WidthRequest = 32,
                HeightRequest = 32
            };
            avatarImage.SetBinding(Image.SourceProperty, "UserTImage");

            var avatarBorder = new Border
            {
                BackgroundColor = Colors.WhiteSmoke,
                Padding = new Thickness(0),
                StrokeThickness = 1,
                Stroke = Brush.LightGray,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
                Content = avatarImage
            };
            // The avatar appears only when IsPeer is true at bind time.
            avatarBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime));
            leftSide.Children.Add(avatarBorder);

            // Row 1 is the only star row, so the button gets the leftover height and, being
            // centered vertically, sits in its middle. Row 2 holds nothing.
            var leftShareButton = CreateShareButton("HasLeftShareButton");
            Grid.SetRow(leftShareButton, 1);
            leftSide.Children.Add(leftShareButton);

            var leftTimeStamp = new Label
            {
                FontSize = 11,
                TextColor = Colors.Black
            };
            Grid.SetRow(leftTimeStamp, 3);
            // With the converter found, the left timestamp shows for items that are not from a
            // peer, while the right timestamp shows for peer items. If FindConverter returns null,
            // the binding has no converter and the raw IsPeer value is used.
            leftTimeStamp.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", converter: FindConverter("InvertedBoolConverter")));
            // OneWay rather than OneTime, so the text follows later TimeStamp changes when the
            // item raises change notification for it.
            leftTimeStamp.SetBinding(Label.TextProperty, new Binding("TimeStamp", BindingMode.OneWay));
            leftSide.Children.Add(leftTimeStamp);

            root.Children.Add(leftSide);

            // Center: user name and event bubble
            var center = new Grid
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
            // The center sits in the single star column and takes all the width the two Auto side
            // columns leave.
            Grid.SetColumn(center, 1);
            center.SetBinding(View.HorizontalOptionsProperty, new Binding("HorMode", BindingMode.OneTime));

            var userNameLabel = new Label
            {
                FontSize = 14,
                TextColor = Colors.Black
            };
            userNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime));
            userNameLabel.SetBinding(Label.TextProperty, "UserName");
            center.Children.Add(userNameLabel);

            var bubbleHost = new Grid();
            Grid.SetRow(bubbleHost, 1);

            // A tap runs MDXItemCommand with MenuCommandParamData. A hold of 1000 ms runs the same
            // command with LongPressMenuCommandParamData, so the command must tell the two apart
            // by parameter.
            var touchBehavior = new TouchBehavior
            {
                LongPressDuration = 1000
            };
            touchBehavior.SetBinding(TouchBehavior.LongPressCommandProperty, "MDXItemCommand");
            touchBehavior.SetBinding(TouchBehavior.LongPressCommandParameterProperty, "LongPressMenuCommandParamData");
            touchBehavior.SetBinding(TouchBehavior.CommandProperty, "MDXItemCommand");
            touchBehavior.SetBinding(TouchBehavior.CommandParameterProperty, "MenuCommandParamData");
            // The behavior is attached to the grid that hosts the bubble rather than to the bubble
            // itself.
            bubbleHost.Behaviors.Add(touchBehavior);

            var eventIcon = new Image
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromFile("calendar_w_64.png"),
                HeightRequest = 18
            };

            // The event time is a span inside formatted text, and EventTimeStamp is the only bound
            // data inside the bubble.
            var eventTimeSpan = new Span
            {
                FontSize = 11,
                TextColor = Colors.White
            };
            eventTimeSpan.SetBinding(Span.TextProperty, "EventTimeStamp");

            var eventTimeLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FormattedText = new FormattedString { Spans = { eventTimeSpan } }
            };
            Grid.SetColumn(eventTimeLabel, 1);

            // Two Auto columns place the icon (column 0 by default) before the time label (column
            // 1).
            var bubbleContent = new Grid
            {
                Padding = new Thickness(12, 4, 12, 4),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            bubbleContent.Children.Add(eventIcon);
            bubbleContent.Children.Add(eventTimeLabel);

            // The stroke uses the accent color at zero thickness, so no outline shows around the
            // bubble.
            var bubble = new Border
            {
                BackgroundColor = AccentColor,
                StrokeThickness = 0,
                Stroke = new SolidColorBrush(AccentColor),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20) },
                Content = bubbleContent
            };
            bubbleHost.Children.Add(bubble);
            center.Children.Add(bubbleHost);

            root.Children.Add(center);

            // Right side: share button and timestamp
            var rightSide = new Grid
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
            Grid.SetColumn(rightSide, 2);
            rightSide.SetBinding(VisualElement.IsVisibleProperty, new Binding("RightSideViewEnable", BindingMode.OneTime));

            var rightShareButton = CreateShareButton("HasRightShareButton");
            rightSide.Children.Add(rightShareButton);

            var rightTimeStamp = new Label
            {
                FontSize = 11,
                TextColor = Colors.Black
            };
            Grid.SetRow(rightTimeStamp, 2);
            // This binding uses the default mode, so unlike the left timestamp it follows later
            // IsPeer changes. It has no converter, so it shows exactly for peer items.
            rightTimeStamp.SetBinding(VisualElement.IsVisibleProperty, "IsPeer");
            rightTimeStamp.SetBinding(Label.TextProperty, new Binding("TimeStamp", BindingMode.OneWay));
            rightSide.Children.Add(rightTimeStamp);

            root.Children.Add(rightSide);

            return root;
        }

        /// <summary>
        /// Static because it uses no instance state. The caller passes the path of the bool
        /// property that controls visibility, so one builder serves both sides. The button sends
        /// ShareCommandParamData to the same MDXItemCommand the bubble uses.
        /// </summary>
        private static SfButton CreateShareButton(string visibilityPath)
        {
            var button = new SfButton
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
                BackgroundColor = AccentColor,
                Background = new SolidColorBrush(AccentColor),
                EnableRippleEffect = true,
                ImageSize = 24
            };
            button.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            button.SetBinding(SfButton.CommandProperty, "MDXItemCommand");
            button.SetBinding(SfButton.CommandParameterProperty, "ShareCommandParamData");
            return button;
        }

        /// <summary>
        /// Searches the owning dictionary first, so the owner wins when both dictionaries define
        /// the key. It returns null when neither has the key. A value found in the owner that is
        /// not an IValueConverter also yields null, without falling through to the application
        /// resources.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (owner != null && owner.TryGetValue(key, out var value))
            {
                return value as IValueConverter;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }

            return null;
        }
    }
}
