/*
 * Builds, in code, a single card view for one device entry. A fixed 64-unit emblem is overlaid
 * with a 24-unit icon bound to Icon, and a label next to them shows the bound Name and
 * Description. Everything sits inside a shadowed, rounded border, and the bindings resolve against
 * whatever BindingContext the returned view receives.
 */
using System.Diagnostics;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;

namespace TalmeRix;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AXICPRPersonalMainPage : ContentPage
{

	private sealed class CardTemplateLoader
	{
		/// <summary>
		/// Each call builds a fresh view tree and returns it typed as object, so no two cards share
		/// view instances.
		/// </summary>
		internal object LoadDataTemplate()
		{
			var emblem = new Image
			{
				Source = ImageSource.FromFile("cprm.png"),
				WidthRequest = 64,
				HeightRequest = 64
			};

			var icon = new Image
			{
				WidthRequest = 24,
				HeightRequest = 24,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetColumn(icon, 1);
			icon.SetBinding(Image.SourceProperty, "Icon");

			var imageGrid = new Grid
			{
				Margin = new Thickness(8)
			};
			// The icon is added after the emblem, so it is drawn on top of the emblem's top-left
			// corner.
			imageGrid.Children.Add(emblem);
			imageGrid.Children.Add(icon);

			var nameSpan = new Span
			{
				FontSize = 18,
				TextColor = Colors.Black,
				FontAttributes = FontAttributes.Bold
			};
			nameSpan.SetBinding(Span.TextProperty, "Name");

			// This span puts Description on its own line below Name, all within one Label.
			var lineBreakSpan = new Span
			{
				Text = Environment.NewLine
			};

			var descriptionSpan = new Span
			{
				FontSize = 12,
				TextColor = Colors.Black
			};
			descriptionSpan.SetBinding(Span.TextProperty, "Description");

			var formattedText = new FormattedString();
			formattedText.Spans.Add(nameSpan);
			formattedText.Spans.Add(lineBreakSpan);
			formattedText.Spans.Add(descriptionSpan);

			var label = new Label
			{
				Margin = new Thickness(12, 0, 0, 0),
				LineBreakMode = LineBreakMode.CharacterWrap,
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FormattedText = formattedText
			};
			Grid.SetColumn(label, 1);

			// The Auto column takes the image grid's width, and the label gets the remaining
			// width.
			var contentGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition()
				}
			};
			contentGrid.Children.Add(imageGrid);
			contentGrid.Children.Add(label);

			var border = new Border
			{
				Stroke = Brush.DarkGray,
				Margin = new Thickness(4),
				StrokeThickness = 1,
				BackgroundColor = Colors.WhiteSmoke,
				Shadow = new Shadow
				{
					Brush = Brush.Black,
					Offset = new Point(2, 2),
					Radius = 1,
					Opacity = 0.8f
				},
				StrokeShape = new RoundRectangle
				{
					CornerRadius = new CornerRadius(4)
				},
				Content = contentGrid
			};

			return border;
		}
	}
}
