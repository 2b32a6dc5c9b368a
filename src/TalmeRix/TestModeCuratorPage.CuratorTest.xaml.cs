/*
 * Builds a test page that binds a new TestModeCuratorViewModel, has it load test items, and then
 * starts an async pass that reads the view model's CaseContent. For each content item, that pass
 * awaits the view model's summary lines and makes one black-text Label per line. Any exception in
 * the pass is caught and shown in an alert. A static factory builds a DataTemplate for a bordered
 * card with a fixed image, a bound Icon, and bound Name and Description text.
 */
using Microsoft.Maui.Controls.Shapes;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace TalmeRix
{
    /// <summary>
    /// Test page for the curator algorithm.
    /// Page accompanies the TestMode and TestModeCuratorViewModel classes.
    /// </summary>
    public partial class TestModeCuratorPage : ContentPage
    {
        private TestModeCuratorViewModel viewModel;

        /// <summary>
        /// Test Mode Curator Page      
        /// </summary>
        public TestModeCuratorPage()
        {
            // InitializeComponent loads the XAML-defined elements, so it runs before the binding
            // context is set for those elements to bind against.
            InitializeComponent();
            this.viewModel = new TestModeCuratorViewModel();
            this.BindingContext = this.viewModel;
            // Items must be loaded here, before GetCuratorJSONRequest starts, because that method
            // reads CaseContent as soon as it begins.
            this.viewModel.RetrieveTestItemsFromCaseObject();

            // A constructor cannot await, so the task is discarded; exceptions inside it are
            // caught by its own catch and shown as an alert.
            _ = GetCuratorJSONRequest();

        }

        #region Test Curator Algorithm
        
        /// <summary>
        /// Generates the case summary lines for each test mode content item.
        /// </summary>
        private async Task GetCuratorJSONRequest()
        {
            try
            {
                FrontEndCloudManager manager = new FrontEndCloudManager();

                StringBuilder responseFeedback = new StringBuilder();
                if (this.viewModel == null)
                {
                    //Just return for now, nothing to do.
                    return;
                }

                // Starting from an empty list means a null CaseContent gives zero loop passes
                // instead of an exception.
                List<TestModeCuratedContentItem> caseContent = new List<TestModeCuratedContentItem>();
                if (this.viewModel.CaseContent != null)
                {
                    // This takes the view model's own list reference, not a copy.
                    caseContent = this.viewModel.CaseContent;
                }

                
                System.Text.StringBuilder msgsb = new System.Text.StringBuilder();
                msgsb.AppendLine("Cases Content for the Case Id supplied.");

                #region Loop cases
                // Each item is awaited before the next one starts, so lines follow CaseContent
                // order; two items returning 3 and 2 lines give 5 labels.
                foreach (var ccontent in caseContent)
                {
                    // The element is already typed, so this cast returns the same reference, and a
                    // null element stays null.
                    TestModeCuratedContentItem tm = ccontent as TestModeCuratedContentItem;
                    List<string> strlc = await this.viewModel.GenerateCaseSummaryPerTestModeContent(tm);

                    // If the view model returns null here, foreach throws, and the catch below
                    // reports it.
                    foreach (var strByLine in strlc)
                    {
                        // Create a new C# label
                        var label = new Label
                        {
                            Text = strByLine,
                            TextColor = Colors.Black
                        };
                    }
                }


                #endregion
            }
            catch (Exception ex)
            {
                // The message and stack trace are joined with a newline into a single alert body.
                await this.DisplayAlert("Test Mode Curator Page", "Error calling backend for revised investigation: " + ex.Message + "\n" + ex.StackTrace, "OK");
            }
        }
        #endregion

        #region Item template

        /// <summary>
        /// Card template showing an item's icon, name and description.
        /// </summary>
        private static DataTemplate CreateCuratedItemTemplate()
        {
            // The factory lambda runs once per templated item, so each card gets its own view
            // tree.
            return new DataTemplate(() =>
            {
                // The Auto column sizes to the icon area, and the second column takes the
                // remaining width for the text.
                var layoutGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition()
                    }
                };

                var iconGrid = new Grid
                {
                    Margin = new Thickness(8)
                };
                // This 64x64 image from file is the same on every card, whatever the item is.
                iconGrid.Children.Add(new Image
                {
                    Source = ImageSource.FromFile("cprm.png"),
                    WidthRequest = 64,
                    HeightRequest = 64
                });

                var itemIcon = new Image
                {
                    WidthRequest = 24,
                    HeightRequest = 24,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(itemIcon, 1);
                // Icon is resolved from the BindingContext of the item the card is created for.
                itemIcon.SetBinding(Image.SourceProperty, "Icon");
                iconGrid.Children.Add(itemIcon);
                // iconGrid has no column set, so it sits in column 0, the Auto column.
                layoutGrid.Children.Add(iconGrid);

                var nameSpan = new Span
                {
                    FontSize = 28,
                    TextColor = Colors.Black,
                    FontAttributes = FontAttributes.Bold
                };
                nameSpan.SetBinding(Span.TextProperty, "Name");

                var descriptionSpan = new Span
                {
                    FontSize = 16,
                    TextColor = Colors.Black
                };
                descriptionSpan.SetBinding(Span.TextProperty, "Description");

                var formattedText = new FormattedString();
                formattedText.Spans.Add(nameSpan);
                // The newline span puts the description on the line below the bold name.
                formattedText.Spans.Add(new Span { Text = Environment.NewLine });
                formattedText.Spans.Add(descriptionSpan);

                // CharacterWrap lets long names or descriptions break at any character, not only
                // at word boundaries.
                var textLabel = new Label
                {
                    Margin = new Thickness(12, 0, 0, 0),
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FormattedText = formattedText
                };
                Grid.SetColumn(textLabel, 1);
                layoutGrid.Children.Add(textLabel);

                // The Border is the template's root, drawing a 2-unit dark-gray outline with
                // 8-unit rounded corners around the grid.
                return new Border
                {
                    Stroke = Brush.DarkGray,
                    Margin = new Thickness(2),
                    StrokeThickness = 2,
                    BackgroundColor = Colors.WhiteSmoke,
                    StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
                    Content = layoutGrid
                };
            });
        }

        #endregion
    }
}
