/*
 * Builds a reusable card template whose controls take their content from the bound item's
 * CoverImage, MicroQRCode, TitleText, AbstractText and MicroCode properties. The card is a
 * bordered, shadowed frame holding a three-row grid. The top row layers a QR code over a cover
 * picture, the middle row shows the title and abstract as one label, and the bottom row holds a
 * rounded badge with an icon and the code text.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Barcode;
using Color = Microsoft.Maui.Graphics.Color;
using Label = Microsoft.Maui.Controls.Label;
using Point = Microsoft.Maui.Graphics.Point;
using TextAlignment = Microsoft.Maui.TextAlignment;



namespace TalmeRix;

public partial class TalmeRixMainPage
{
    private DataTemplate LoadDataTemplate()
	{
		// The factory lambda runs once per card, so each card gets its own controls, and its
		// bindings resolve against that card's BindingContext.
		return new DataTemplate(() =>
		{
			var coverImage = new Image
			{
				Aspect = Aspect.AspectFill,
			};
			coverImage.SetBinding(Image.SourceProperty, new Binding("CoverImage"));

			// The QR code shares a grid cell with the cover image, so its end alignment pins the
			// 64x64 code to the image's bottom-right corner.
			var qrCodeGenerator = new SfBarcodeGenerator
			{
				Margin = new Thickness(12),
				BackgroundColor = Colors.White,
				ForegroundColor = Colors.Black,
				HeightRequest=64,
				HorizontalOptions=LayoutOptions.EndAndExpand,
				VerticalOptions=LayoutOptions.EndAndExpand,
				WidthRequest=64,
				Symbology=new QRCode()
			};
			// If the MicroQRCode path can't be resolved, FallbackValue still gives the generator a
			// value to encode.
			qrCodeGenerator.SetBinding(SfBarcodeGenerator.ValueProperty, new Binding("MicroQRCode") { FallbackValue = "http://www.sample.example" });

			var titleSpan = new Span
			{
				FontAttributes=FontAttributes.Bold,
				FontSize=20,
				TextColor=Colors.Black,
			};
			titleSpan.SetBinding(Span.TextProperty, new Binding("TitleText"));

			var abstractSpan = new Span
			{
				FontAttributes=FontAttributes.Italic,
				FontSize=10,
				TextColor=Colors.Black,
			};
			abstractSpan.SetBinding(Span.TextProperty, new Binding("AbstractText"));

			// The title and abstract share one label, with a newline span between them;
			// CharacterWrap lets long words break mid-word instead of overflowing.
			var titleLabel = new Label
			{
				 Margin= new Thickness(4),
				 HorizontalOptions=LayoutOptions.StartAndExpand,
				 HorizontalTextAlignment=TextAlignment.Start,
				 LineBreakMode=LineBreakMode.CharacterWrap,
				 VerticalOptions=LayoutOptions.Start,
				  FormattedText=new FormattedString
				  {
					 Spans=
					 {
						 titleSpan,
						 new Span { Text=Environment.NewLine },
						 abstractSpan
					 }
				  }
			};
			// The title goes in row 1, which has a fixed height of 64.
			Grid.SetRow(titleLabel, 1);

			var microCodeLabel = new Label
			{
				Margin=2,
				FontAttributes=FontAttributes.Bold,
				FontSize=11,
				HorizontalOptions=LayoutOptions.CenterAndExpand,
				TextColor=Colors.White,
				VerticalOptions=LayoutOptions.Center,
			};
			// The code text sits in column 1 of the badge's inner grid; column 0 is Auto-sized to
			// the 16-wide icon.
			Grid.SetColumn(microCodeLabel, 1);
			microCodeLabel.SetBinding(Label.TextProperty, new Binding("MicroCode"));

			var codeBadgeGrid = new Grid
			{
				ColumnDefinitions=
				{
					new ColumnDefinition { },
					new ColumnDefinition { },

				},
				Children=
				{
					new Border
					{
						 BackgroundColor=Colors.DarkBlue,
						 HorizontalOptions=LayoutOptions.Center,
						 Stroke=Brush.Black,
						 StrokeShape=new Microsoft.Maui.Controls.Shapes.RoundRectangle
						 {
							CornerRadius= new Microsoft.Maui.CornerRadius( 32,32,32,32 ),
						 },
						 StrokeThickness=0,
						 VerticalOptions=LayoutOptions.Center,
						 Content=
						 new Grid
						 {
							Margin=new Thickness{ Left = 6, Top = 2, Right = 6, Bottom = 2 },
							ColumnDefinitions=
							{
								new ColumnDefinition{ Width=GridLength.Auto },
								new ColumnDefinition { },
							},
							Children=
							{
								new Image
								{
									Source=ImageSource.FromFile("numbers_96_o.png"),
									WidthRequest=16,
								},
								microCodeLabel
							}
						 }
					}
				}
			};
			// The badge goes in row 2, which has a fixed height of 48.
			Grid.SetRow(codeBadgeGrid, 2);

			return new Grid
			{
				Children =
				{
					new Border
					{
						 Margin = new Thickness(2),
						 BackgroundColor = Colors.White,
						 Stroke = Brush.Beige,
						 StrokeThickness = 4,
						 Shadow= new Shadow { Brush = Brush.DarkGray, Opacity = 0.8f, Radius = 4f, Offset=new Point(2,2) },
						 StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
						 {
							CornerRadius = new Microsoft.Maui.CornerRadius(4)
						 },

						 Content=
						 new Grid
						 {
							 Margin= new Thickness(0),
							 BackgroundColor=Colors.White,
							 HorizontalOptions=LayoutOptions.FillAndExpand,
							 VerticalOptions= LayoutOptions.FillAndExpand,

							 Children=
							 {
								new Grid
								{
									// The star row takes whatever height the two fixed rows leave:
									// a 300-unit card gives the cover area 300 - 64 - 48 = 188.
									RowDefinitions =
									{
										new RowDefinition {  },
										new RowDefinition { Height = 64 },
										new RowDefinition { Height = 48 },
									},
									Children=
									{
										new Grid
										{
											// The cover and QR code are in one cell and are drawn
											// in child order, so the QR code renders on top.
											Children=
											{
												coverImage,
												qrCodeGenerator
											}
										},

										titleLabel,

										codeBadgeGrid
									}
								}
							 }


						}
					}
				}
			};
		});
	}
};
