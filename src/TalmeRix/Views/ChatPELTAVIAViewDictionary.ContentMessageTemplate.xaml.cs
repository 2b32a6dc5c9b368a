/*
 * Builds, in code, the visual tree for one chat message whose content is an image. The tree is a
 * three-column grid: a left side column with avatar, share button and timestamp; a middle column
 * with the sender name above a rounded bubble holding the image; and a right side column with a
 * share button and timestamp. Most properties are bound to the item's binding context in OneTime
 * mode, so they are read once when the context is applied; TimeStamp is OneWay and a few bindings
 * use the default mode. Taps, long presses and both share buttons all invoke MDXItemCommand, each
 * with its own parameter property.
 */
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace TalmeRix.Views;

public partial class ChatPELTAVIAViewDictionary : global::Microsoft.Maui.Controls.ResourceDictionary
{
    private sealed partial class bqy
    {
        // The XAML parents (this dictionary) whose resources FindConverter searches.
        readonly object[] parentValues;
        /// <summary>
        /// The parents are stored as given; with params, a call with no arguments yields an empty
        /// array rather than null.
        /// </summary>
        internal bqy(params object[] parents) => parentValues = parents;

        /// <summary>
        /// Each call builds a new Grid tree and returns it as object, so no element instance is
        /// shared between the trees it produces.
        /// </summary>
        internal object LoadDataTemplate()
        {
            Grid itemGrid = new Grid();
            itemGrid.SetBinding(View.MarginProperty, new Binding("CurrentMargin", BindingMode.OneTime));
            itemGrid.SetValue(Layout.PaddingProperty, new Thickness(4d));
            itemGrid.SetBinding(View.HorizontalOptionsProperty, new Binding("HorMode", BindingMode.OneTime));
            itemGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            // The Auto side columns size to their content and the Star middle column takes
            // whatever width remains.
            itemGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)));

            Grid leftGrid = new Grid();
            leftGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("LeftSideViewEnable", BindingMode.OneTime));
            leftGrid.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
            leftGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            // Four rows: the avatar sits in row 0 by default, the share button in the Star row 1,
            // row 2 stays empty, and the timestamp goes in row 3.
            leftGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            leftGrid.RowDefinitions.Add(new RowDefinition());
            leftGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            leftGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            Border avatarBorder = new Border();
            // The avatar is shown only when IsPeer is true, matching the user name label in the
            // middle column.
            avatarBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime));
            avatarBorder.SetValue(VisualElement.BackgroundColorProperty, Colors.WhiteSmoke);
            avatarBorder.SetValue(Border.PaddingProperty, new Thickness(0d));
            avatarBorder.SetValue(Border.StrokeThicknessProperty, 1d);
            avatarBorder.SetValue(Border.StrokeProperty, Brush.LightGray);
            avatarBorder.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            avatarBorder.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
            RoundRectangle avatarShape = new RoundRectangle();
            avatarShape.SetValue(RoundRectangle.CornerRadiusProperty, new CornerRadius(12d));
            avatarBorder.SetValue(Border.StrokeShapeProperty, avatarShape);

            Image avatarImage = new Image();
            avatarImage.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            avatarImage.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
            avatarImage.SetValue(Image.AspectProperty, Aspect.AspectFill);
            // This binding uses the default mode rather than OneTime, so a change notification for
            // UserTImage updates the image.
            avatarImage.SetBinding(Image.SourceProperty, new Binding("UserTImage"));
            avatarImage.SetValue(VisualElement.WidthRequestProperty, 32d);
            avatarImage.SetValue(VisualElement.HeightRequestProperty, 32d);
            avatarBorder.SetValue(Border.ContentProperty, avatarImage);
            leftGrid.Children.Add(avatarBorder);

            SfButton leftShareButton = CreateShareButton();
            leftShareButton.SetValue(Grid.RowProperty, 1);
            leftShareButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasLeftShareButton", BindingMode.OneTime));
            leftShareButton.SetBinding(ButtonBase.CommandProperty, new Binding("MDXItemCommand", BindingMode.OneTime));
            leftShareButton.SetBinding(ButtonBase.CommandParameterProperty, new Binding("ShareCommandParamData", BindingMode.OneTime));
            leftShareButton.SetValue(ButtonBase.ImageSizeProperty, 24d);
            leftGrid.Children.Add(leftShareButton);

            Label leftTimeLabel = new Label();
            leftTimeLabel.SetValue(Grid.RowProperty, 3);
            // The inverted converter makes this label show when IsPeer is false, while the right
            // column's label shows when IsPeer is true, so only one timestamp is visible per item.
            // If FindConverter returns null, this binding has no converter and follows IsPeer
            // directly.
            leftTimeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime, FindConverter("InvertedBoolConverter")));
            leftTimeLabel.SetBinding(Label.TextProperty, new Binding("TimeStamp", BindingMode.OneWay));
            leftTimeLabel.SetValue(Label.FontSizeProperty, 11d);
            leftTimeLabel.SetValue(Label.TextColorProperty, Colors.Black);
            leftGrid.Children.Add(leftTimeLabel);
            itemGrid.Children.Add(leftGrid);

            Grid contentGrid = new Grid();
            contentGrid.SetValue(Grid.ColumnProperty, 1);
            contentGrid.SetValue(View.MarginProperty, new Thickness(4d, 0d, 4d, 0d));
            contentGrid.SetBinding(View.HorizontalOptionsProperty, new Binding("HorMode", BindingMode.OneTime));
            contentGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            Label userNameLabel = new Label();
            userNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime));
            userNameLabel.SetBinding(Label.TextProperty, new Binding("UserName"));
            userNameLabel.SetValue(Label.FontSizeProperty, 14d);
            userNameLabel.SetValue(Label.TextColorProperty, Colors.Black);
            contentGrid.Children.Add(userNameLabel);

            // The touch target is row 1 of the content grid, under the user name in row 0.
            Grid touchGrid = new Grid();
            touchGrid.SetValue(Grid.RowProperty, 1);
            TouchBehavior touchBehavior = new TouchBehavior();
            // A long press of 1000 milliseconds sends LongPressMenuCommandParamData to
            // MDXItemCommand. A plain tap sends MenuCommandParamData to the same command, so the
            // parameter tells the command which gesture occurred.
            touchBehavior.SetBinding(TouchBehavior.LongPressCommandProperty, new Binding("MDXItemCommand"));
            touchBehavior.SetBinding(TouchBehavior.LongPressCommandParameterProperty, new Binding("LongPressMenuCommandParamData"));
            touchBehavior.SetBinding(TouchBehavior.CommandProperty, new Binding("MDXItemCommand"));
            touchBehavior.SetBinding(TouchBehavior.CommandParameterProperty, new Binding("MenuCommandParamData"));
            touchBehavior.SetValue(TouchBehavior.LongPressDurationProperty, 1000);
            touchGrid.Behaviors.Add(touchBehavior);

            Grid bubbleGrid = new Grid();
            // The bubble aligns by PeerMode, while the surrounding content grid and the item grid
            // align by HorMode.
            bubbleGrid.SetBinding(View.HorizontalOptionsProperty, new Binding("PeerMode", BindingMode.OneTime));
            bubbleGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);

            // The border has no content of its own; it sits in the same cell as the image and is
            // added first, so it is drawn behind the image as the bubble background.
            Border bubbleBorder = new Border();
            bubbleBorder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("TalkBackgroundColor", BindingMode.OneTime));
            bubbleBorder.SetValue(Border.StrokeThicknessProperty, 0d);
            bubbleBorder.SetValue(Border.StrokeProperty, Brush.Transparent);
            bubbleBorder.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            bubbleBorder.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            RoundRectangle bubbleShape = new RoundRectangle();
            bubbleShape.SetBinding(RoundRectangle.CornerRadiusProperty, new Binding("CurrentCornerRadius", BindingMode.OneTime));
            bubbleBorder.SetValue(Border.StrokeShapeProperty, bubbleShape);
            bubbleGrid.Children.Add(bubbleBorder);

            Image contentImage = new Image();
            contentImage.SetBinding(Image.SourceProperty, new Binding("Content"));
            // Only the width is requested; the height is left to the image source and the Auto row
            // it sits in.
            contentImage.SetValue(VisualElement.WidthRequestProperty, 500d);
            bubbleGrid.Children.Add(contentImage);
            touchGrid.Children.Add(bubbleGrid);
            contentGrid.Children.Add(touchGrid);
            itemGrid.Children.Add(contentGrid);

            Grid rightGrid = new Grid();
            rightGrid.SetValue(Grid.ColumnProperty, 2);
            rightGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("RightSideViewEnable", BindingMode.OneTime));
            rightGrid.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
            rightGrid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            // Rows here: the share button fills the Star row 0 by default, row 1 stays empty, and
            // the timestamp is in row 2.
            rightGrid.RowDefinitions.Add(new RowDefinition());
            rightGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            rightGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            SfButton rightShareButton = CreateShareButton();
            rightShareButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasRightShareButton", BindingMode.OneTime));
            // Unlike the left button, these command bindings use the default mode instead of
            // OneTime, so later changes to MDXItemCommand or ShareCommandParamData reach this
            // button.
            rightShareButton.SetBinding(ButtonBase.CommandProperty, new Binding("MDXItemCommand"));
            rightShareButton.SetBinding(ButtonBase.CommandParameterProperty, new Binding("ShareCommandParamData"));
            rightShareButton.SetValue(ButtonBase.ImageSizeProperty, 24d);
            rightGrid.Children.Add(rightShareButton);

            Label rightTimeLabel = new Label();
            rightTimeLabel.SetValue(Grid.RowProperty, 2);
            rightTimeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPeer", BindingMode.OneTime));
            rightTimeLabel.SetBinding(Label.TextProperty, new Binding("TimeStamp", BindingMode.OneWay));
            rightTimeLabel.SetValue(Label.FontSizeProperty, 11d);
            rightTimeLabel.SetValue(Label.TextColorProperty, Colors.Black);
            rightGrid.Children.Add(rightTimeLabel);
            itemGrid.Children.Add(rightGrid);

            return itemGrid;
        }

        /// <summary>
        /// Sets the appearance shared by both share buttons. Callers set visibility, command,
        /// command parameter, image size and, on the left, the grid row.
        /// </summary>
        private static SfButton CreateShareButton()
        {
            SfButton button = new SfButton();
            button.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            button.SetValue(ButtonBase.ImageAlignmentProperty, (Alignment)6);
            button.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            button.SetValue(ButtonBase.ShowIconProperty, true);
            button.SetValue(View.MarginProperty, new Thickness(0d));
            button.SetValue(SfButton.TextColorProperty, Colors.Black);
            // A new file image source is created on every call, so each button gets its own
            // instance.
            button.SetValue(ButtonBase.ImageSourceProperty, ImageSource.FromFile("talk_w_24.png"));
            button.SetValue(SfButton.CornerRadiusProperty, new CornerRadius(16d));
            button.SetValue(VisualElement.WidthRequestProperty, 32d);
            button.SetValue(VisualElement.HeightRequestProperty, 32d);
            // The same color is set both as BackgroundColor and as a solid Background brush.
            button.SetValue(VisualElement.BackgroundColorProperty, Color.FromArgb("#6FA7B7"));
            button.SetValue(SfButton.BackgroundProperty, new SolidColorBrush(Color.FromArgb("#6FA7B7")));
            button.SetValue(ButtonBase.EnableRippleEffectProperty, true);
            return button;
        }

        /// <summary>
        /// Searches the stored parents in order. For each parent it checks a visual element's
        /// Resources, then a resource dictionary directly, and falls back to the application's
        /// resources. The first key match ends the search, so a match whose value is not an
        /// IValueConverter returns null without trying later sources.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (parentValues != null)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out object elementValue))
                        return elementValue as IValueConverter;
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out object dictionaryValue))
                        return dictionaryValue as IValueConverter;
                }
            }
            // This fallback is skipped when there is no current application; the method then
            // returns null.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                return applicationValue as IValueConverter;
            return null;
        }
    }
}
