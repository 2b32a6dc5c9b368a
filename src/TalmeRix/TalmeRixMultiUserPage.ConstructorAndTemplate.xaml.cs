/*
 * Builds the multi-user page by subscribing to Bluetooth and serial device events and to
 * connectivity changes, running InitPage, assigning item templates to two collection views, and
 * creating three dispatcher timers. The evaluation-user card template is built in code as a
 * bordered grid holding an image above a two-span label bound to EvalUserNameValue and
 * UserDescription.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{
	public TalmeRixMultiUserPage()
	{
		InitializeComponent();

		// Wiring as in AXICPRPersonalMainPage: BLE manikins, serial manikins, network icon, commands.
		DeviceService.BluetoothDeviceServiceManager.Instance.DeviceFound += Instance_DeviceFound;
		DeviceService.BluetoothDeviceServiceManager.Instance.DeviceConnected += Instance_DeviceConnected;
		DeviceService.BluetoothDeviceServiceManager.Instance.DeviceRead += Instance_DeviceRead;
		DeviceService.MAUISerialServiceManager.Instance.DeviceRead += OnMessageReceived;
		// Picks one of two icon file names by whether network access is Internet, then raises
		// PropertyChanged so bound views pick up the new icon.
		Connectivity.ConnectivityChanged += (sender, e) =>
		{
			InternetConnectionIocon = e.NetworkAccess == NetworkAccess.Internet ? "internet_connection.png" : "internet_connection_x.png";
			OnPropertyChanged(nameof(InternetConnectionIocon));
		};
		InitPage();
		// LoadDataTemplate's result is cast to View for the DataTemplate factory;
		// LoadEvalUserDataTemplate already returns View, so it is passed as a method group.
		cprEvalItemsView.ItemTemplate = new DataTemplate(() => (View)LoadDataTemplate());
		evalUserItemsListView.ItemTemplate = new DataTemplate(LoadEvalUserDataTemplate);

		timer = Dispatcher.CreateTimer();
		updatetimer = Dispatcher.CreateTimer();
		// 20 s without compressions ends the evaluation's recording and clears the cards.
		timerTimElpased = Dispatcher.CreateTimer();
		timerTimElpased.Interval = TimeSpan.FromSeconds(20);
		timerTimElpased.Tick += async (s, e) =>
		{
			// Stopping first makes each Start yield a single tick.
			timerTimElpased.Stop();
			// Recording is stopped only when a camera was detected and one is selected.
			if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
			{
				await cameraView.StopRecordingAsync();
				_isvideorecorderenable = false;
				recordStatus.Source = "stoprecord_64.png";
			}
			startEvalMessage.IsVisible = false;
			foreach (var item in CPREvalltems)
			{
				item.InitView();
			}
		};
	}

	/// <summary>
	/// Static, so it touches no page state; the bindings resolve against each item's
	/// BindingContext.
	/// </summary>
	private static View LoadEvalUserDataTemplate()
	{
		var itemGrid = new Grid
		{
			WidthRequest = 100
		};

		var cardBorder = new Border
		{
			Stroke = Brush.DarkGray,
			Margin = new Thickness(2),
			StrokeThickness = 1,
			BackgroundColor = Colors.WhiteSmoke,
			StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(2) }
		};
		itemGrid.Children.Add(cardBorder);

		var contentGrid = new Grid
		{
			RowDefinitions = new RowDefinitionCollection(
				new RowDefinition(GridLength.Star),
				new RowDefinition(GridLength.Auto)),
			RowSpacing = 12,
			VerticalOptions = LayoutOptions.StartAndExpand,
			Margin = new Thickness(9)
		};

		var userImage = new Image
		{
			Source = ImageSource.FromFile("user_l.png"),
			WidthRequest = 64
		};
		contentGrid.Children.Add(userImage);

		var textGrid = new Grid();
		// Row 1 is the Auto row, so the text sits under the image, which stays in the default Star
		// row 0.
		Grid.SetRow(textGrid, 1);

		var userLabel = new Label
		{
			LineBreakMode = LineBreakMode.CharacterWrap,
			HorizontalTextAlignment = TextAlignment.Center,
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand
		};

		var formattedText = new FormattedString();

		var nameSpan = new Span
		{
			FontSize = 16,
			TextColor = Colors.Black,
			FontAttributes = FontAttributes.Bold
		};
		nameSpan.SetBinding(Span.TextProperty, "EvalUserNameValue");
		formattedText.Spans.Add(nameSpan);

		// This span puts the description on its own line below the bold name.
		var lineBreakSpan = new Span
		{
			Text = System.Environment.NewLine
		};
		formattedText.Spans.Add(lineBreakSpan);

		var descriptionSpan = new Span
		{
			FontSize = 10,
			TextColor = Colors.Black
		};
		descriptionSpan.SetBinding(Span.TextProperty, "UserDescription");
		formattedText.Spans.Add(descriptionSpan);

		userLabel.FormattedText = formattedText;
		textGrid.Children.Add(userLabel);
		contentGrid.Children.Add(textGrid);
		// Added after cardBorder, so the content draws on top of the border in the same cell.
		itemGrid.Children.Add(contentGrid);

		return itemGrid;
	}
}
