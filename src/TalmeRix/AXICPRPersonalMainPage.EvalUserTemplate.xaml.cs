/*
 * Builds in code the view for one user card: a gray rounded border with a padded two-row grid on
 * top, holding a fixed user icon above a centered label. The label text comes from bindings, so it
 * resolves against whatever BindingContext the card receives, which needs EvalUserNameValue and
 * UserDescription properties.
 */
using Microsoft.Maui.Controls.Shapes;
using System.Runtime.CompilerServices;

namespace TalmeRix;

public partial class AXICPRPersonalMainPage : ContentPage
{
    /// <summary>
    /// Each call creates a new set of views, so no instance is shared between cards.
    /// </summary>
    private static object LoadEvalUserDataTemplate()
    {
        var cCRiAXICPRPersonalMainPage = new RoundRectangle
        {
            CornerRadius = new(2),
        };

        var userNameSpan = new Span
        {
            FontSize = 16,
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold
        };
        // The binding path is a plain string, so a misspelled property name is not caught at
        // compile time.
        userNameSpan.SetBinding(Span.TextProperty, "EvalUserNameValue");

        var userDescriptionSpan = new Span
        {
            FontSize = 10,
            TextColor = Colors.Black
        };
        userDescriptionSpan.SetBinding(Span.TextProperty, "UserDescription");

        var labelGrid = new Grid
        {
            Children =
            {
                new Label
                {
                    // CharacterWrap lets long names break mid-word instead of overflowing the
                    // 100-unit-wide card.
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    FormattedText = new()
                    {
                        Spans =
                        {
                            userNameSpan,

                            new Span {Text=Environment.NewLine},

                            userDescriptionSpan
                        }
                    },
                }
            }
        };
        // Puts the label in the Auto-height row under the image, which stays in the default row 0.
        Grid.SetRow(labelGrid, 1);

        // Border and inner grid share one cell; the border comes first in Children, so it is drawn
        // behind.
        return new Grid
        {
            WidthRequest = 100,
            Children =
            {
                new Border
                {
                    Stroke = Brush.DarkGray,
                    Margin = new(2),
                    StrokeThickness = 1,
                    BackgroundColor = Colors.WhiteSmoke,
                    StrokeShape = cCRiAXICPRPersonalMainPage
                },

                new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    RowSpacing = 12,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new(9),
                    Children =
                    {

                        new Image
                        {
                            // The icon is always the same file, whatever the bound user is.
                            Source = ImageSource.FromFile("user_l.png"),
                            WidthRequest = 64
                        },

                        labelGrid,

                    }
                },
            }
        };
    }
}
