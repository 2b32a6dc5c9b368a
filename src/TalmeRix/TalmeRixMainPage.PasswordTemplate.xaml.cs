/*
 * Builds in code the visual tree for a password prompt: a centered label in the first grid row and
 * a filled, rounded Syncfusion input wrapping a masked Entry in the second. The Entry's text is
 * two-way bound to a Password property of whatever binding context the tree inherits. A name scope
 * on the root grid lets the Entry be found by the name "editEnterPassword".
 */
using Microsoft.Maui.Controls.Internals;
using Syncfusion.Maui.Core;

namespace TalmeRix;

public partial class TalmeRixMainPage : ContentPage
{
    #region // Password entry template
    private sealed partial class EnterPasswordTemplate
    {
        internal object LoadDataTemplate()
        {
            var promptLabel = new Label
            {
                FontSize = 28d,
                Text = "암호를 입력하세요",
                TextColor = Colors.Black
            };

            var promptGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center
            };
            promptGrid.Children.Add(promptLabel);

            var editEnterPassword = new Entry
            {
                StyleId = "editEnterPassword",
                FontAutoScalingEnabled = true,
                FontSize = 24d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsPassword = true,
                IsTextPredictionEnabled = false,
                TextColor = Colors.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center
            };
            // The binding has no source, so it resolves against the inherited BindingContext, and
            // TwoWay writes typed text back to Password.
            editEnterPassword.SetBinding(Entry.TextProperty, new Binding("Password", BindingMode.TwoWay));

            var passwordInputLayout = new SfTextInputLayout
            {
                Margin = new Thickness(18d),
                Padding = new Thickness(0d),
                BackgroundColor = Colors.Transparent,
                ContainerBackground = Brush.White,
                ContainerType = ContainerType.Filled,
                InputViewPadding = new Thickness(16d, 0d, 16d, 0d),
                OutlineCornerRadius = 12d,
                ReserveSpaceForAssistiveLabels = false,
                ShowHelperText = false,
                ShowHint = false,
                Stroke = Colors.DarkGray,
                TrailingViewPosition = ViewPosition.Outside,
                UnfocusedStrokeThickness = 1d,
                Content = editEnterPassword
            };
            // Row 1 is the star row, so the input takes the remaining height while row 0 sizes to
            // the prompt.
            Grid.SetRow(passwordInputLayout, 1);

            var rootGrid = new Grid
            {
                Padding = new Thickness(32d),
                RowDefinitions = new RowDefinitionCollection(
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star))
            };

            // Each call makes a fresh scope, so registering the same name in every built tree
            // never hits a duplicate within one scope.
            var nameScope = new NameScope();
            NameScope.SetNameScope(rootGrid, nameScope);
            ((INameScope)nameScope).RegisterName("editEnterPassword", editEnterPassword);

            // promptGrid has no row set, so it defaults to row 0 above the input.
            rootGrid.Children.Add(promptGrid);
            rootGrid.Children.Add(passwordInputLayout);

            return rootGrid;
        }
    }
    #endregion
}
