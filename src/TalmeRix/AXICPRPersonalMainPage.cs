/*
 * Builds in code the item template for a list of CPR evaluation entries. Each realized item gets a
 * bordered card whose controls bind by property name to that item's binding context. The card is a
 * three-row grid. The first row is a header with a badge, the item's name and description, and
 * pill-shaped tags for mode, status, version and the evaluating user. The second is a one-pixel
 * divider, and the third is an evaluation area. Taps on the card and presses of both buttons all
 * go to the bound MDXItemCommand, differing only in the parameter they send.
 */
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Buttons;

namespace TalmeRix;
public partial class AXICPRPersonalMainPage : ContentPage
{

    /// <summary>
    /// Returns a template whose factory builds a new, independent visual tree for every item it
    /// realizes, so none of the controls below are shared between rows. None of the bindings set a
    /// Source, so every path resolves against the item's BindingContext. A misspelled or missing
    /// property silently leaves the control at its default value rather than throwing.
    /// </summary>
    DataTemplate LoadDataTemplate()
    {
        return new DataTemplate(() =>
        {

            // Outer card grid with a single cell, so the border below and the inner frame added at
            // the end overlap. The border is added first, which keeps it drawn behind the content.
            var grid_main = new Grid { };
            // Tapping anywhere on the card runs the item's MDXItemCommand with
            // CurrentCommandParamData. The results button in the evaluation area binds the same
            // pair, so both routes reach the handler with identical arguments.
            var grid_main_tap = new TapGestureRecognizer();
            grid_main_tap.SetBinding(TapGestureRecognizer.CommandProperty, "MDXItemCommand");
            grid_main_tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "CurrentCommandParamData");
            grid_main.GestureRecognizers.Add(grid_main_tap);
            // 하이라이트 바
            var highlight_bar = new Border
            {
                StrokeThickness = 1,
                Stroke = Colors.DarkGray,
                BackgroundColor = Colors.White,
                Margin = new Thickness(2),
                StrokeShape = new RoundRectangle { CornerRadius = 4 }
            };
            // Margin 2 on the border against margin 12 on the inner frame leaves a 10-unit gap
            // between the drawn outline and the content.
            grid_main.Children.Add(highlight_bar);


            // Row 0 holds the header and row 1 the divider. Both size to their content, so the
            // star row 2 gets whatever height the card has left.
            var row_def_1 = new RowDefinition { Height = GridLength.Auto };
            var row_def_2 = new RowDefinition { Height = GridLength.Auto };
            // CPR 평가 진행칸
            var row_def_3 = new RowDefinition { Height = GridLength.Star };

            // Definitions 1 to 3 become the header's columns: the icon group, the star-width title
            // and the tag strip. Definitions 4 and 5 are the two columns of the icon group.
            var col_def_1 = new ColumnDefinition { Width = GridLength.Auto };
            var col_def_2 = new ColumnDefinition();
            var col_def_3 = new ColumnDefinition { Width = GridLength.Auto };
            var col_def_4 = new ColumnDefinition { Width = GridLength.Auto };
            var col_def_5 = new ColumnDefinition { Width = GridLength.Auto };


            // Inner frame carrying the three rows. Children are placed with Grid.SetRow, and
            // anything left unset lands in row 0.
            var grid_inner_frame = new Grid
            {
                Margin = new Thickness(12),
            };

            grid_inner_frame.RowDefinitions.Add(row_def_1); 
            grid_inner_frame.RowDefinitions.Add(row_def_2);
            grid_inner_frame.RowDefinitions.Add(row_def_3);
            
            col_def_3.Width = col_def_4.Width = col_def_5.Width = GridLength.Auto;

            // 컬럼 정의
            var header_grid = new Grid();
            header_grid.ColumnDefinitions.Add(col_def_1);
            header_grid.ColumnDefinitions.Add(col_def_2);
            header_grid.ColumnDefinitions.Add(col_def_3);

            // Nested in header column 0. Because every column involved is Auto, the group is only
            // as wide as the visible icons.
            var icon_grid = new Grid();
            icon_grid.ColumnDefinitions.Add(col_def_4);
            icon_grid.ColumnDefinitions.Add(col_def_5);

            // 인디케이터 이미지 프레임
            var indicator_image_border_frame = new Border
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Colors.White,
                Stroke = Colors.Black,
                StrokeThickness = 1,
                StrokeShape = new RoundRectangle { CornerRadius = 24 }
            };
            var ind_image = new Image
            {
                WidthRequest = 26,
                HeightRequest = 26
            };
            ind_image.SetBinding(Image.SourceProperty, "Icon");
            indicator_image_border_frame.Content = ind_image;
            icon_grid.Children.Add(indicator_image_border_frame);

            // Fixed badge in icon column 1, shown for every item regardless of its data.
            var en_badge = new Image
            {
                Source = "cpr_logo.png",
                WidthRequest = 24,
                HeightRequest = 24
            };
            Grid.SetColumn(en_badge, 1);
            icon_grid.Children.Add(en_badge);
            header_grid.Children.Add(icon_grid);

            // 제목 및 설명 레이블
            var title_lbl = new Label
            {
                LineBreakMode = LineBreakMode.CharacterWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(title_lbl, 1);
            var title_name_span = new Span { FontSize = 14, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold };
            title_name_span.SetBinding(Span.TextProperty, "Name");
            var title_desc_span = new Span { FontSize = 11, TextColor = Colors.Black };
            title_desc_span.SetBinding(Span.TextProperty, "Description");
            // Name and description share one label as bold 14 and regular 11 spans, separated by a
            // newline span, so they wrap as a single block.
            title_lbl.FormattedText = new FormattedString();
            title_lbl.FormattedText.Spans.Add(title_name_span);
            title_lbl.FormattedText.Spans.Add(new Span { Text = Environment.NewLine });
            title_lbl.FormattedText.Spans.Add(title_desc_span);
            header_grid.Children.Add(title_lbl);

            // Tag strip in header column 2 with four Auto columns: mode in 0, status in 1, version
            // in 2 and the user pill in 3. Hidden tags collapse to zero width, but the 2-unit
            // column spacing still applies between columns.
            var tag_grid = new Grid
            {
                ColumnSpacing = 2,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            Grid.SetColumn(tag_grid, 2);


            // 아이콘 및 모드 레이블 프레임
            var mode_grid_border = new Border
            {
                IsVisible = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.FromArgb("#E1F5FE"),
                Stroke = Colors.DarkGray,
                StrokeThickness = 1,
                StrokeShape = new RoundRectangle { CornerRadius = 24 }
            };
            // Icon in the Auto column and text in the star column. The 12/4 margin gives the pill
            // its horizontal padding inside the rounded border.
            var mode_grid = new Grid
            {

                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                Margin = new Thickness(12, 4, 12, 4)
            };
            var mode_grid_icon = new Image
            {
                Source = "cprcoach_o_64.png",
                WidthRequest = 26,
                HeightRequest = 26,
            };
            mode_grid.Children.Add(mode_grid_icon);

            var mode_lbl = new Label
            {
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(mode_lbl, 1);
            mode_lbl.SetBinding(Label.TextProperty, "Mode");
            mode_lbl.FontSize = 16;
            mode_lbl.FontAttributes = FontAttributes.Bold;
            mode_grid.Children.Add(mode_lbl);

            mode_grid_border.Content = mode_grid;
            tag_grid.Children.Add(mode_grid_border);

            // 평가 상태 표시 프레임
            var stat_grid_border = new Border
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.FromArgb("#E1F5FE"), 
                Stroke = Colors.DarkGray,
                StrokeThickness = 1,
                StrokeShape = new RoundRectangle { CornerRadius = 24 }
            };
            Grid.SetColumn(stat_grid_border, 1);
            var stat_grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                Margin = new Thickness(12, 4, 12, 4)
            };
            var stat_grid_icon = new Image
            {
                Source = "write_96.png",
                WidthRequest = 24,
                HeightRequest = 24,
            };
            stat_grid.Children.Add(stat_grid_icon);

            var stat_lbl = new Label
            {
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(stat_lbl, 1);
            stat_lbl.SetBinding(Label.TextProperty, "EvalStatus");
            stat_lbl.FontSize = 16;
            stat_lbl.FontAttributes = FontAttributes.Bold;
            stat_grid.Children.Add(stat_lbl);

            stat_grid_border.Content = stat_grid;
            tag_grid.Children.Add(stat_grid_border);

            // Version tag in column 2, bound to Version. Like the status tag it starts hidden.
            var na_grid_border = new Border
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.FromArgb("#E1F5FE"),
                Stroke = Colors.DarkGray,
                StrokeThickness = 1,
                StrokeShape = new RoundRectangle { CornerRadius = 24 }
            };
            Grid.SetColumn(na_grid_border, 2);

            var na_grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                Margin = new Thickness(12, 4, 12, 4)
            };
            var na_grid_icon = new Image
            {
                Source = "cpr_device.png",
                WidthRequest = 26,
                HeightRequest = 26,
            };
            na_grid.Children.Add(na_grid_icon);

            var na_lbl = new Label
            {
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(na_lbl, 1);
            na_lbl.SetBinding(Label.TextProperty, "Version");
            na_lbl.FontSize = 16;
            na_lbl.FontAttributes = FontAttributes.Bold;
            na_grid.Children.Add(na_lbl);

            na_grid_border.Content = na_grid;
            tag_grid.Children.Add(na_grid_border);

            // 사용자 정보 및 선택 색상

            var selected_color_grid_border = new Border
            {
                Margin = new Thickness(2),
                WidthRequest = 110,
                HeightRequest = 38,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Stroke = Colors.DarkGray,
                StrokeThickness = 1,
                StrokeShape = new RoundRectangle { CornerRadius = 24 }
            }; selected_color_grid_border.SetBinding(BackgroundColorProperty, "SelectedColor");
            Grid.SetColumn(selected_color_grid_border, 3);

            // The user icon has no size request, so the Auto column sizes it from the image itself
            // within the pill's fixed 38 height.
            var selected_color_grid_border_grid = new Grid
            {
                Margin = new Thickness(12, 2),
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                }
            };

            var selected_color_grid_user_ioc = new Image
            {
                Source = "user_96.png",
            };
            selected_color_grid_border_grid.Children.Add(selected_color_grid_user_ioc);

            var selected_color_grid_user_tlb = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
            };
            Grid.SetColumn(selected_color_grid_user_tlb, 1);
            selected_color_grid_user_tlb.SetBinding(Label.TextProperty, "EvalUserName");
            selected_color_grid_user_tlb.FontSize = 16;
            selected_color_grid_user_tlb.FontAttributes = FontAttributes.Bold;
            selected_color_grid_border_grid.Children.Add(selected_color_grid_user_tlb);

            selected_color_grid_border.Content = selected_color_grid_border_grid;
            tag_grid.Children.Add(selected_color_grid_border);

            header_grid.Children.Add(tag_grid);
            grid_inner_frame.Children.Add(header_grid);

            // One-pixel grey divider placed in row 1 between the header and the evaluation area.
            var frame_3 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Colors.DarkGray,
                HeightRequest = 1,
                Margin = new Thickness(4)
            };
            Grid.SetRow(frame_3, 1);
            grid_inner_frame.Children.Add(frame_3);


            // Single-cell container in row 2 that stacks the evaluation area and the status board.
            // The board is added second, so it is drawn on top.
            var eval_outer_grid = new Grid();
            Grid.SetRow(eval_outer_grid, 2);

            // Button in the Auto row 0 and hosted panel in the star row 1. When the button is
            // hidden, row 0 collapses and the panel takes the full height.
            var eval_area_grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star),
                }
            };

            // 평가결과보기 버튼
            var start_cpr_eval_btn = new SfButton
            {
                Margin = new Thickness(2),
                ImageAlignment = Syncfusion.Maui.Core.Alignment.Left,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                ShowIcon = false,
                StrokeThickness = 1,
                HeightRequest = 48,
                Stroke = Colors.DarkGray,
                TextColor = Colors.White,
                Text = "평가결과보기",
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                ImageSource = "cprcoach_b_64.png",
                BackgroundColor = Colors.White,
                Background = Brush.Blue,
                EnableRippleEffect = true,
                ImageSize = 36
            };
            Grid.SetRow(start_cpr_eval_btn, 0);
            // Binds the same command and parameter as the card tap, so pressing this button sends
            // the handler the same arguments as tapping the card.
            start_cpr_eval_btn.SetBinding(SfButton.CommandProperty, "MDXItemCommand");
            start_cpr_eval_btn.SetBinding(SfButton.CommandParameterProperty, "CurrentCommandParamData");
            start_cpr_eval_btn.SetBinding(VisualElement.IsVisibleProperty, "IsEvalCompleted");
            eval_area_grid.Children.Add(start_cpr_eval_btn);


            // CPR PANEL 이미지 보여주기
            var start_cpr_eval_panel = new ContentView
            {
                InputTransparent = true,
            };
            Grid.SetRow(start_cpr_eval_panel, 1);
            start_cpr_eval_panel.SetBinding(ContentView.ContentProperty, "CPREvalPanelContent");
            eval_area_grid.Children.Add(start_cpr_eval_panel);

            eval_outer_grid.Children.Add(eval_area_grid);

            // White overlay shown when IsEvalStata is true. Because it fills the same cell on top
            // of the evaluation area, it hides both the results button and the panel while
            // visible.
            var eval_stat_board_grid = new Grid
            {
                 Background = Brush.White
            };
            eval_stat_board_grid.SetBinding(Grid.IsVisibleProperty, "IsEvalStata");

            // Three Auto rows with 12-unit spacing: row 0 is left empty, the message goes in row 1
            // and the start button in row 2.
            var eval_stat_board_sub_grid = new Grid
            {
                 HorizontalOptions = LayoutOptions.Center,
                 VerticalOptions = LayoutOptions.StartAndExpand, 
                 RowDefinitions = new RowDefinitionCollection
                 {
                     new RowDefinition(GridLength.Auto),
                     new RowDefinition(GridLength.Auto),
                     new RowDefinition(GridLength.Auto)
                 },
                 RowSpacing = 12
            };

            var eval_stat_title = new Label
            {
                 LineBreakMode = LineBreakMode.CharacterWrap,
                 HorizontalTextAlignment = TextAlignment.Center,
                 HorizontalOptions = LayoutOptions.FillAndExpand,
                 VerticalOptions = LayoutOptions.CenterAndExpand,
                 Margin = new Thickness(4)
            };
            Grid.SetRow(eval_stat_title, 1);
            // Fixed two-line message that tells the user this is CPR training mode and to press
            // the button below to start the evaluation. Only the text colour is set, so it does
            // not change with the item.
            eval_stat_title.FormattedText = new FormattedString
            {
                Spans = { 
                    new Span { Text = "CPR 훈련 모드입니다.", FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = Colors.Black },
                    new Span { Text = Environment.NewLine },
                    new Span { Text = "CPR 평가를 아래 평가 시작하기 버튼을 클릭하세요", TextColor = Colors.Black, FontSize = 16}
                }
            };
            eval_stat_board_sub_grid.Children.Add(eval_stat_title);

            // Round 160 by 160 start button. Its CommandParameter is the literal string
            // RestartCPREval rather than the item's CurrentCommandParamData. The shared
            // MDXItemCommand handler therefore has to tell this press apart from the card tap by
            // the parameter alone.
            var restart_cpr_eval_btn_inner = new SfButton
            {
                 ImageAlignment = Syncfusion.Maui.Core.Alignment.VerticalCenter,
                 HorizontalOptions = LayoutOptions.Center,
                 VerticalOptions = LayoutOptions.Center,
                 ShowIcon = true,
                 StrokeThickness = 4,
                 HeightRequest = 160,
                 WidthRequest = 160,
                 CornerRadius = 100,
                 Stroke = Colors.DarkGray,
                 TextColor = Colors.Blue,
                 Text = "CPR 평가시작하기",
                 HorizontalTextAlignment = TextAlignment.Center,
                 ImageSource = "cprcoach_b_64.png",
                 BackgroundColor = Colors.White,
                 Background = Brush.White,
                 EnableRippleEffect = true,
                 VerticalTextAlignment = TextAlignment.Start,
                 CommandParameter = "RestartCPREval",
                 ImageSize = 64
            };
            Grid.SetRow(restart_cpr_eval_btn_inner, 2);
            restart_cpr_eval_btn_inner.SetBinding(SfButton.CommandProperty, "MDXItemCommand");

            eval_stat_board_sub_grid.Children.Add(restart_cpr_eval_btn_inner);

            eval_stat_board_grid.Children.Add(eval_stat_board_sub_grid);

            eval_outer_grid.Children.Add(eval_stat_board_grid);

            // Adding the evaluation container last places it in row 2 beneath the header and
            // divider. The outer card grid then receives the inner frame on top of its border.
            grid_inner_frame.Children.Add(eval_outer_grid);

            grid_main.Children.Add(grid_inner_frame);

            return grid_main;
        });
    }

}
