/*
 * Builds the card template for an item list, where each card's controls get their data from the
 * item it shows. The factory lambda builds a fresh set of controls for each card and binds them by
 * property name to that item: a tap command and its parameter, an icon, a name and description,
 * and a ready-made evaluation view. The card layers a bordered background under a three-row
 * content grid. The evaluation view does not react to touch, so a tap anywhere on the card goes to
 * the item's command.
 */
namespace TalmeRix;


using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;

using Syncfusion.Maui.Core;
using Syncfusion.Maui.DataForm;

using System;

public partial class TalmeRixMainPage : ContentPage
{
    /// <summary>
    /// Builds the card shown for each item: a tappable frame with icon, logo,
    /// name and description, a divider line and the item's evaluation panel.
    /// </summary>
    private DataTemplate CreateItemCardTemplate()
    {
        // The lambda runs each time the template is used for an item, so controls are never shared
        // between cards. The bindings resolve against whatever item becomes that card's binding
        // context.
        return new DataTemplate(() =>
        {
            var cardGrid = new Grid();

            // The tap gesture is on the outermost grid, so it covers the whole card. Both the
            // command and its parameter come from the item, so each card fires its own item's
            // command.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "MDXItemCommand");
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "CurrentCommandParamData");
            cardGrid.GestureRecognizers.Add(tapGesture);

            // The border has no row or column set, so it shares the single cell with contentGrid.
            // Because it is added first, it draws underneath as the card background.
            cardGrid.Children.Add(new Border
            {
                Margin = new Thickness(2),
                BackgroundColor = Colors.White,
                Stroke = Brush.DarkGray,
                StrokeThickness = 2,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) }
            });

            // Header and divider rows size to their content, and the star row gives all remaining
            // height to the evaluation panel.
            var contentGrid = new Grid
            {
                Margin = new Thickness(12),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            // The middle column is star-sized, so the title takes the width left over after the
            // icons and wraps instead of pushing them aside.
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var iconGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var iconImage = new Image
            {
                HeightRequest = 26,
                WidthRequest = 26
            };
            iconImage.SetBinding(Image.SourceProperty, "Icon");

            iconGrid.Children.Add(new Border
            {
                BackgroundColor = Colors.White,
                HorizontalOptions = LayoutOptions.Center,
                Stroke = Brush.Black,
                StrokeThickness = 1,
                VerticalOptions = LayoutOptions.Center,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(24) },
                Content = iconImage
            });

            // The logo loads from a fixed file rather than a binding, so every card shows the same
            // image next to the item's own icon.
            var logoImage = new Image
            {
                HeightRequest = 32,
                Source = ImageSource.FromFile("cpr_logo.png"),
                WidthRequest = 32
            };
            Grid.SetColumn(logoImage, 1);
            iconGrid.Children.Add(logoImage);

            headerGrid.Children.Add(iconGrid);

            var nameSpan = new Span
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                TextColor = Colors.Black
            };
            nameSpan.SetBinding(Span.TextProperty, "Name");

            var descriptionSpan = new Span
            {
                FontSize = 14,
                TextColor = Colors.Black
            };
            descriptionSpan.SetBinding(Span.TextProperty, "Description");

            // Name and description share one label as spans, and the newline span puts the
            // description on its own line. Each span keeps its own binding and font.
            var formattedText = new FormattedString();
            formattedText.Spans.Add(nameSpan);
            formattedText.Spans.Add(new Span { Text = Environment.NewLine });
            formattedText.Spans.Add(descriptionSpan);

            // CharacterWrap can break inside a word, so long unbroken text still fits in the star
            // column.
            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.CharacterWrap,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FormattedText = formattedText
            };
            Grid.SetColumn(titleLabel, 1);
            headerGrid.Children.Add(titleLabel);

            contentGrid.Children.Add(headerGrid);

            var divider = new BoxView
            {
                Margin = new Thickness(4),
                BackgroundColor = Colors.DarkGray,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The divider goes in the middle auto row, whose height is its 1-unit request plus its
            // 4-unit margin on each side.
            Grid.SetRow(divider, 1);
            contentGrid.Children.Add(divider);

            var panelHost = new Grid();
            Grid.SetRow(panelHost, 2);

            var panelGrid = new Grid();
            // InputTransparent lets touches on the bound panel pass through it, so they reach the
            // card's tap gesture.
            var evalPanelView = new ContentView
            {
                InputTransparent = true
            };
            evalPanelView.SetBinding(ContentView.ContentProperty, "CPREvalPanelContent");
            panelGrid.Children.Add(evalPanelView);
            panelHost.Children.Add(panelGrid);

            contentGrid.Children.Add(panelHost);

            cardGrid.Children.Add(contentGrid);
            return cardGrid;
        });
    }
}
