/*
 * Builds, in code, the visual tree for a cycle block: a two-row grid whose top row holds a small
 * icon and a bold label reading the bound Cycle value followed by " Cycle", and whose bottom row
 * hosts a bound Content view. Both bindings resolve against the BindingContext of wherever the
 * returned tree is placed.
 */
using System;
using System.ComponentModel;
using Azure.Data.Tables;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json.Linq;
using Plugin.BLE;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Contracts;
using Syncfusion.Maui.ProgressBar;
using TalmeRix.AXIUI.AXIUIComponents;

namespace TalmeRix;

public partial class TalmeRixMainPage : ContentPage
{
	#region Class Level Properties
	#endregion
	#region Embedded Properties
	#endregion
	#region Bindable Properties
	#endregion
	#region Properties
	#endregion

	#region Templates
	/// <summary>
	/// Builds the cycle block: a header with the cycle icon and name, above the hosted content.
	/// </summary>
	private sealed class CycleBlockTemplateLoader
	{
		internal object LoadDataTemplate()
		{
			// The Auto row sizes to the header, and the Star row gives the content host whatever
			// height is left.
			var rootGrid = new Grid
			{
				RowDefinitions = new RowDefinitionCollection(
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Star))
			};

			var headerGrid = new Grid
			{
				Margin = new Thickness(12, 0, 0, 0),
				ColumnDefinitions = new ColumnDefinitionCollection(
					new ColumnDefinition(GridLength.Auto),
					new ColumnDefinition(GridLength.Star))
			};

			var cycleIcon = new Image
			{
				Source = ImageSource.FromFile("cycle_100.png"),
				WidthRequest = 16
			};
			headerGrid.Children.Add(cycleIcon);

			var cycleNameSpan = new Span
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = 12
			};
			// The name comes from the "Cycle" path on the binding context; a value of "Wash"
			// renders as "Wash Cycle" once the suffix span follows.
			cycleNameSpan.SetBinding(Span.TextProperty, new Binding("Cycle"));
			cycleNameSpan.TextColor = Colors.Black;

			var cycleSuffixSpan = new Span
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = 12,
				Text = " Cycle",
				TextColor = Colors.Black
			};

			var cycleText = new FormattedString();
			cycleText.Spans.Add(cycleNameSpan);
			cycleText.Spans.Add(cycleSuffixSpan);

			var cycleLabel = new Label
			{
				Margin = new Thickness(6),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				FormattedText = cycleText
			};
			// Column 1 is the Star column, so the label takes the width after the icon, which
			// stays in column 0 by default.
			Grid.SetColumn(cycleLabel, 1);
			headerGrid.Children.Add(cycleLabel);

			rootGrid.Children.Add(headerGrid);

			var contentHost = new ContentView();
			Grid.SetRow(contentHost, 1);
			// The hosted view comes from the "Content" path, and the 200 height request sets how
			// tall that row asks to be.
			contentHost.SetBinding(ContentView.ContentProperty, new Binding("Content"));
			contentHost.HeightRequest = 200;
			rootGrid.Children.Add(contentHost);

			return rootGrid;
		}
	}
	#endregion

    #region Widget Events
    #endregion
}
