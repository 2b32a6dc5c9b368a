/*
 * Builds, entirely in code, one 400×400 card view whose text, colours, visibility and commands all
 * come from bindings to properties of whatever object becomes its binding context. Two static
 * helpers let bindings and grid cells be set inline, so the whole tree can be written as one
 * nested initializer inside LoadDataTemplate. The card stacks a header, a separator, a body,
 * another separator and a footer of badges. In the body, several layers share one cell, and
 * boolean bindings decide which layer is visible. Taps on the card and its buttons all go to
 * MDXItemCommand, each with a different bound parameter. After building the tree, the method gives
 * the root its own name scope and registers the shimmer in it before returning the root.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;


namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{

    /// <summary>
    /// Calls SetBinding for each (property, path) pair on target and returns that same instance, so
    /// a control can be created, configured and bound within one expression inside an object or
    /// collection initializer. Each path is resolved against the target's BindingContext, which
    /// children inherit from their parent, so every path used below names a property of the card's
    /// context object. An empty bindings array leaves target unchanged. If the same property is
    /// given twice, the later call replaces the earlier binding.
    /// </summary>
    private static T WithBindings<T>(T target, params (BindableProperty Property, string Path)[] bindings) where T : BindableObject
    {
        // Pairs are applied in array order, which only matters when a property appears more than
        // once.
        foreach (var (property, path) in bindings)
        {
            // No source is given, so the binding reads from the BindingContext inherited by target
            // rather than from a fixed object.
            target.SetBinding(property, path);
        }
        // Returning the argument typed as T keeps the caller's concrete type, so the result can be
        // assigned directly to typed slots such as Content, Spans or a Children entry.
        return target;
    }

    /// <summary>
    /// Sets the Grid.Row and Grid.Column attached properties on view and returns it, so a child's
    /// cell can be stated where the child is added. An omitted argument means 0, which is also the
    /// cell a Grid uses for children that never had these properties set, so children added without
    /// InCell land in the first row and column. The values only affect layout when the view's
    /// parent is a Grid.
    /// </summary>
    private static T InCell<T>(T view, int row = 0, int column = 0) where T : BindableObject
    {
        // Indices are zero-based into the parent's RowDefinitions; for example, row: 2 in the
        // five-row card body grid below puts the view in the third, star-sized row.
        Grid.SetRow(view, row);
        // Column index works the same way against ColumnDefinitions, so column: 3 in the footer
        // grid selects its fourth Auto column.
        Grid.SetColumn(view, column);
        // Returned unchanged so the call can wrap a constructor expression, as in InCell(new Label
        // { ... }, column: 1).
        return view;
    }

    /// <summary>
    /// Creates a new, independent view tree on each call, so no control instance is shared between
    /// cards. Its object return type fits the Func&lt;object&gt; shape that the DataTemplate
    /// constructor accepts. Nothing is bound to a specific object here: all values arrive once a
    /// BindingContext is set on the returned root, which then flows down to every nested element.
    /// </summary>
    private object LoadDataTemplate()
    {
        // The shimmer is built before the main tree because the same instance must be both placed
        // in the body and registered by name at the end. While IsWaitingResponse is true,
        // SfShimmer shows its animated Shopping-style placeholder; when it is false, it shows
        // Content. Content is a ContentView whose own Content is bound to CPREvalPanelContent, so
        // the context object supplies the actual panel view. InputTransparent keeps that panel
        // from handling touches itself.
        var shimmer = WithBindings(new Syncfusion.Maui.Shimmer.SfShimmer
        {
            StyleId = "shimmer",
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Type = Syncfusion.Maui.Shimmer.ShimmerType.Shopping,
            Content = WithBindings(new ContentView
            {
                InputTransparent = true,
                BackgroundColor = new Color(0.8117647f, 0.84705883f, 0.8627451f, 1.0f),
            }, (ContentView.ContentProperty, "CPREvalPanelContent")),
        }, (Syncfusion.Maui.Shimmer.SfShimmer.IsActiveProperty, "IsWaitingResponse"));

        // Root of the card, fixed at 400×400. The tap recognizer sends CurrentCommandParamData to
        // MDXItemCommand, so a tap anywhere on the card runs the same command that the buttons
        // use, with the buttons passing their own parameters. The root has no row or column
        // definitions, so the frame Border and the content Grid both sit in its single cell. The
        // Border is added first and is therefore drawn underneath. Its stroke colour comes from
        // SelectedColor, and the content Grid's 12-unit margin keeps content inside the 2-unit
        // margin plus 4-unit stroke. Of the five content rows, only row 2 is star-sized, so the
        // body receives whatever height remains from 400 − 2×12 = 376 after the header, the two
        // 1-unit separators with 4-unit margins, and the footer.
        var template = new Grid
        {
            WidthRequest = 400,
            HeightRequest = 400,
            GestureRecognizers =     {
                   WithBindings(new TapGestureRecognizer(),
                                     (TapGestureRecognizer.CommandProperty, "MDXItemCommand"),
                                     (TapGestureRecognizer.CommandParameterProperty, "CurrentCommandParamData")),
                  },
            Children =
            {
                WithBindings(new Border
                {
                    Margin = new Thickness(2),
                    Shadow = new Shadow
                    {
                        Brush = Brush.DarkGray,
                        Offset = new Point(8, 8),
                        Radius = 2.0F,
                        Opacity = 0.8F,
                    },

                    StrokeThickness = 4,
                    BackgroundColor = Colors.White,
                    StrokeShape = new RoundRectangle()
                    {
                        CornerRadius=14.0,
                    }
                }, (Border.StrokeProperty, "SelectedColor")),

                new Grid
                {
                    Margin = new Thickness(12),
                    RowDefinitions =
                    {
                        new RowDefinition (GridLength.Auto),
                        new RowDefinition (GridLength.Auto),
                        new RowDefinition (GridLength.Star),
                        new RowDefinition (GridLength.Auto),
                        new RowDefinition (GridLength.Auto),

                    },
                    Children =
                    {
                        new Grid
                        {
                            // Header block placed in the card's row 0. Its only child goes in row
                            // 0 because it has no InCell, and an Auto row with no children takes
                            // no height.
                            RowDefinitions =
                            {
                                new RowDefinition (GridLength.Auto),
                                new RowDefinition (GridLength.Auto),

                            },
                            Children =
                            {
                                new Grid
                                {
                                    // Splits the header into an icon group in Auto column 0 and
                                    // the name/description label in Auto column 1.
                                    ColumnDefinitions =
                                    {
                                        new ColumnDefinition (GridLength.Auto),
                                        new ColumnDefinition (GridLength.Auto),

                                    },
                                    Children =
                                    {
                                        new Grid
                                        {
                                            // Icon group with 4 units between its two Auto
                                            // columns; the fixed 32×32 image is placed in column 1
                                            // with InCell.
                                            ColumnDefinitions =
                                            {
                                                new ColumnDefinition (GridLength.Auto),
                                                new ColumnDefinition (GridLength.Auto),

                                            },
                                            ColumnSpacing = 4.0,
                                            Children =
                                            {
                                                new Border
                                                {
                                                    VerticalOptions = LayoutOptions.Center,
                                                    IsVisible = false,
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    BackgroundColor = Colors.White,
                                                    Stroke = Brush.Black,
                                                    StrokeThickness = 1.0,
                                                    StrokeShape = new RoundRectangle()
                                                        {
                                                            CornerRadius = 24.0,
                                                        },
                                                    Content = WithBindings(new Image
                                                    {
                                                        WidthRequest = 26,
                                                        HeightRequest = 26
                                                    }, (Image.SourceProperty, "Icon")),
                                                },
                                                InCell(new Image
                                                {
                                                    Source = ImageSource.FromFile("cprm.png"),
                                                    WidthRequest = 32,
                                                    HeightRequest = 32,
                                                }, column: 1)

                                            },
                                        },
                                        InCell(new Label
                                        {
                                            LineBreakMode = LineBreakMode.CharacterWrap,
                                            HorizontalTextAlignment = TextAlignment.Start,
                                            HorizontalOptions = LayoutOptions.StartAndExpand,
                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                            FormattedText = new FormattedString()
                                            {

                                                Spans =
                                                {
                                                    WithBindings(new Span()
                                                    {
                                                        FontSize = 14.0,
                                                        TextColor = Colors.Black,
                                                        FontAttributes = FontAttributes.Bold,
                                                    }, (Span.TextProperty, "Name")),
                                                    new Span()
                                                    {
                                                        Text = Environment.NewLine
                                                    },

                                                    WithBindings(new Span
                                                    {
                                                        FontSize = 11.0,
                                                        TextColor = Colors.Black,
                                                    }, (Span.TextProperty, "Description"))
                                                }
                                            }
                                        }, column: 1)
                                    }
                                }
                            }
                        },


                        InCell(new BoxView
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Colors.WhiteSmoke,
                            HeightRequest = 1.0,
                            Margin = new Thickness(4),
                        }, row: 1),

                        InCell(new Grid
                        {
                            Children =
                            {
                                new Grid
                                {
                                    // First and bottom layer of the body. Both the shimmer and the
                                    // details-button grid omit InCell, so they share row 0 (the
                                    // star row) and the small grid overlays the shimmer, anchored
                                    // top-right with a 12-unit right margin. The button grid
                                    // appears only when IsEvalCompleted is true, and its button
                                    // passes CurrentCommandParamDataEvalDetails to MDXItemCommand.
                                    // The next two siblings occupy the same body cell and are
                                    // added later, so when they are visible their white
                                    // backgrounds cover this layer.
                                    RowDefinitions = 
                                    {
                                        new RowDefinition(GridLength.Star),
                                        new RowDefinition(GridLength.Auto),
                                    },
                                    Children =
                                    {
                                        shimmer,
                                        WithBindings(new Grid  
                                        {
                                            VerticalOptions = LayoutOptions.Start,
                                            HorizontalOptions = LayoutOptions.End,
                                            Margin = new Thickness(0,0,12,0),
                                            Children =
                                            {
                                                WithBindings(new Syncfusion.Maui.Buttons.SfButton
                                                {
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    ShowIcon = true,
                                                    StrokeThickness = 0,
                                                    CornerRadius = 100.0,
                                                    Stroke = Brush.DarkGray,
                                                    TextColor = Colors.White,
                                                    Text = "자세히",
                                                    FontSize = 11.0,
                                                    HorizontalTextAlignment = TextAlignment.Start,
                                                    ImageSource= ImageSource.FromFile("collection_64.png"),
                                                    BackgroundColor = Colors.Blue,
                                                    Background = Brush.Blue,
                                                    EnableRippleEffect = true,
                                                    VerticalTextAlignment= TextAlignment.Center,
                                                    ImageSize = 16.0
                                                },
                                                (Syncfusion.Maui.Buttons.SfButton.CommandProperty, "MDXItemCommand"),
                                                (Syncfusion.Maui.Buttons.SfButton.CommandParameterProperty, "CurrentCommandParamDataEvalDetails"))
                                            }
                                        }, (VisualElement.IsVisibleProperty, "IsEvalCompleted")),


                                    }
                                },

                                WithBindings(new Grid
                                {
                                    Background = Brush.White,
                                    Children =
                                    {

                                        new Grid
                                        {
                                            // Centred column of Auto rows 12 units apart. The logo
                                            // goes in row 0 by default and the label in row 1. The
                                            // enclosing Grid is shown only when HasEvalMessageView
                                            // is true.
                                            HorizontalOptions = LayoutOptions.Center,
                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                        RowDefinitions =
                                        {
                                            new RowDefinition (GridLength.Auto),
                                            new RowDefinition (GridLength.Auto),
                                            new RowDefinition (GridLength.Auto),

                                        },
                                        RowSpacing = 12.0,
                                        Children =
                                        {
                                            new Image 
                                            {
                                                // A fixed 64×64 logo with no InCell, so it sits in
                                                // row 0 above the message label.
                                                WidthRequest = 64, 
                                                HeightRequest = 64, 
                                                Source = ImageSource.FromFile("cpr_logo.png"),
                                            },

                                            InCell(new Label
                                            {
                                                Margin = new Thickness(4),
                                                LineBreakMode = LineBreakMode.CharacterWrap,
                                                HorizontalTextAlignment = TextAlignment.Center,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                FormattedText = new FormattedString()
                                                {

                                                    Spans =
                                                    {
                                                        new Span()
                                                        {
                                                            // A fixed bold heading, then a newline span, then
                                                            // EvalMessageViewText, which is the only bound part
                                                            // of this message. Only that last span changes from
                                                            // card to card.
                                                            Text= "CPR 평가 모드입니다.",
                                                            FontSize = 15.0,
                                                            FontAttributes = FontAttributes.Bold,
                                                            TextColor = Colors.Black,
                                                        },
                                                        new Span()
                                                        {
                                                            Text = Environment.NewLine
                                                        },

                                                        WithBindings(new Span
                                                        {
                                                            TextColor = Colors.Black,
                                                            FontSize = 15.0,
                                                        }, (Span.TextProperty, "EvalMessageViewText"))
                                                    }
                                                }
                                            }, row: 1)

                                        }
                                        }
                                    }
                                }, (VisualElement.IsVisibleProperty, "HasEvalMessageView")),

                                WithBindings(new Grid  
                                {
                                        BackgroundColor = Colors.White,
                                        Children =
                                        {

                                            new Grid
                                            {
                                                // Top layer of the body, shown only while
                                                // IsDeviceDisconnected is true. Because it is the
                                                // last child in the shared cell, it is drawn above
                                                // the message layer and the shimmer layer when more
                                                // than one is visible. The label goes in row 1 and
                                                // the reconnect button in row 2, with 12 units
                                                // between rows.
                                                HorizontalOptions = LayoutOptions.Center,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                            RowDefinitions =
                                            {
                                                new RowDefinition (GridLength.Auto),
                                                new RowDefinition (GridLength.Auto),
                                                new RowDefinition (GridLength.Auto),

                                            },
                                            RowSpacing = 12.0,
                                            Children =
                                            {
                                                    InCell(new Label
                                                    {
                                                        Margin = new Thickness(4),
                                                        LineBreakMode = LineBreakMode.CharacterWrap,
                                                        HorizontalTextAlignment = TextAlignment.Center,
                                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                                        FormattedText = new FormattedString()
                                                        {

                                                            Spans =
                                                            {
                                                                new Span()
                                                                {
                                                                    // Heading and body text are literal strings with no
                                                                    // bindings, so every disconnected card shows the
                                                                    // same wording. CharacterWrap on the label lets the
                                                                    // long second span break at any character within the
                                                                    // available width.
                                                                    Text= "CPR 마네킹연결하기",
                                                                    FontSize = 14.0,
                                                                    FontAttributes = FontAttributes.Bold,
                                                                    TextColor = Colors.Black,
                                                                },
                                                                new Span()
                                                                {
                                                                    Text = Environment.NewLine
                                                                },

                                                                new Span
                                                                {
                                                                    Text = "CPR 평가를 위해 현재 마네킹이 연결되지 않았습니다. 마네킹이 전원을 확인하고 다시 연결을 시도해 주세요",
                                                                    TextColor = Colors.Black,
                                                                    FontSize = 11.0,
                                                                }

                                                        }
                                                        }
                                                    }, row: 1),

                                                    InCell(new Grid
                                                    {
                                                        Children =
                                                        {
                                                            WithBindings(new Syncfusion.Maui.Buttons.SfButton
                                                            {
                                                                ImageAlignment = Syncfusion.Maui.Core.Alignment.Top,
                                                                HorizontalOptions = LayoutOptions.Center,
                                                                VerticalOptions = LayoutOptions.Center,
                                                                ShowIcon = true,
                                                                StrokeThickness = 2,
                                                                HeightRequest = 120,
                                                                WidthRequest = 120,
                                                                CornerRadius = 12.0,
                                                                Stroke = Brush.Blue,
                                                                TextColor = Colors.Blue,
                                                                Text = "다시 연결",
                                                                HorizontalTextAlignment = TextAlignment.Center,
                                                                ImageSource= ImageSource.FromFile("cprm.png"),
                                                                Background = Brush.WhiteSmoke,
                                                                EnableRippleEffect = true,
                                                                VerticalTextAlignment= TextAlignment.Center,
                                                                ImageSize = 62.0
                                                            },
                                                            (Syncfusion.Maui.Buttons.SfButton.CommandProperty, "MDXItemCommand"),
                                                            (Syncfusion.Maui.Buttons.SfButton.CommandParameterProperty, "CurrentCommandParamDataReconnect"))

                                                        },
                                                    }, row: 2)


                                            }
                                        }
                                    }
                                }, (VisualElement.IsVisibleProperty, "IsDeviceDisconnected"))
                            }
                        }, row: 2),

                        InCell(new BoxView
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Colors.LightGray,
                            HeightRequest = 1.0,
                            Margin = new Thickness(4),
                        }, row: 3),

                        InCell(new Grid
                        {
                            ColumnSpacing= 6.0,
                            ColumnDefinitions =
                            {
                                new ColumnDefinition(GridLength.Auto),
                                new ColumnDefinition(GridLength.Auto),
                                new ColumnDefinition(GridLength.Auto),
                                new ColumnDefinition(GridLength.Auto),
                            },
                            Children =
                            {
                                new Border
                                {
                                        // Mode badge in footer column 0: a blue rounded Border
                                        // holding an icon in an Auto column and the Mode text in a
                                        // Star column. Footer columns are all Auto, so each badge
                                        // is only as wide as its content, except the last badge,
                                        // which has a fixed width. The four badges are separated
                                        // by 6 units.
                                        VerticalOptions = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.Start,
                                        BackgroundColor = Colors.Blue,
                                        Stroke = Brush.DarkGray,
                                        StrokeThickness = 1.0,
                                        StrokeShape = new RoundRectangle()
                                            {
                                                CornerRadius = 24.0,
                                            },
                                        
                                        Content = new Grid
                                        {
                                            ColumnDefinitions =
                                            {
                                                new ColumnDefinition(GridLength.Auto),
                                                new ColumnDefinition(GridLength.Star),
                                            },
                                            Margin = new Thickness (12,4,12,4),
                                            Children =
                                            {
                                                new Image 
                                                {
                                                    // A fixed 20×20 icon in badge column 0; the white
                                                    // Mode label sits in column 1, vertically centred
                                                    // against it.
                                                    Source = Microsoft.Maui.Controls.ImageSource.FromFile("cprcoach_o_64.png"),
                                                    WidthRequest = 20,
                                                    HeightRequest= 20,
                                                },
                                                InCell(WithBindings(new Label
                                                {
                                                        FontSize = 12,
                                                        VerticalTextAlignment = TextAlignment.Center,
                                                        TextColor = Colors.White,
                                                }, (Label.TextProperty, "Mode")), column: 1)
                                            }
                                        }
                                },

                                InCell(new Border
                                {
                                        VerticalOptions = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.Center,
                                        BackgroundColor = Colors.Blue,
                                        Stroke = Brush.DarkGray,
                                        StrokeThickness = 1.0,
                                        StrokeShape = new RoundRectangle()
                                            {
                                                CornerRadius = 24.0,
                                            },
                                        IsVisible= false,
                                        Content = new Grid
                                        {
                                            ColumnDefinitions =
                                            {
                                                new ColumnDefinition(GridLength.Auto),
                                                new ColumnDefinition(GridLength.Star),
                                            },
                                            Margin = new Thickness (12,4,12,4),
                                            Children =
                                            {
                                                new Image 
                                                {
                                                    // A fixed 20×20 icon in column 0 of the badge grid;
                                                    // the bold EvalStatus label is placed in column 1
                                                    // with InCell.
                                                    Source = Microsoft.Maui.Controls.ImageSource.FromFile("write_96.png"),
                                                    WidthRequest = 20,
                                                    HeightRequest= 20,
                                                },
                                                InCell(WithBindings(new Label
                                                {
                                                        FontSize = 12,
                                                        FontAttributes = FontAttributes.Bold,
                                                        VerticalTextAlignment = TextAlignment.Center,
                                                        TextColor = Colors.White,
                                                }, (Label.TextProperty, "EvalStatus")), column: 1)
                                            }
                                        }
                                }, column: 1),

                                InCell(new Border
                                {
                                        VerticalOptions = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.Center,
                                        BackgroundColor = Colors.Blue,
                                        Stroke = Brush.DarkGray,
                                        StrokeThickness = 1.0,
                                        StrokeShape = new RoundRectangle()
                                            {
                                                CornerRadius = 24.0,
                                            },
                                        Content = new Grid
                                        {
                                            ColumnDefinitions =
                                            {
                                                new ColumnDefinition(GridLength.Auto),
                                                new ColumnDefinition(GridLength.Star),
                                            },
                                            Margin = new Thickness (12,4,12,4),
                                            Children =
                                            {
                                                new Image 
                                                {
                                                    // The third badge, in footer column 2, shows the
                                                    // bound Version text next to a fixed 20×20 icon.
                                                    Source = Microsoft.Maui.Controls.ImageSource.FromFile("cpr_device.png"),
                                                    WidthRequest = 20,
                                                    HeightRequest= 20,
                                                },
                                                InCell(WithBindings(new Label
                                                {
                                                        FontSize = 12,
                                                        VerticalTextAlignment = TextAlignment.Center,
                                                        TextColor = Colors.White,
                                                }, (Label.TextProperty, "Version")), column: 1)
                                            }
                                        }
                                }, column: 2),

                                InCell(new Border
                                {
                                        Margin = new Thickness(2),
                                        VerticalOptions = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.Center,
                                        WidthRequest = 150,
                                        BackgroundColor = Colors.Blue,
                                        Stroke = Brush.DarkGray,
                                        StrokeThickness = 1.0,
                                        StrokeShape = new RoundRectangle()
                                            {
                                                CornerRadius = 24.0,
                                            },
                                        Content = new Grid
                                        {
                                            ColumnDefinitions =
                                            {
                                                new ColumnDefinition(GridLength.Auto),
                                                new ColumnDefinition(GridLength.Star),
                                            },
                                            Margin = new Thickness (12,4,16,4),
                                            ColumnSpacing = 4,
                                            Children =
                                            {
                                                new Image 
                                                {
                                                    // The name badge is fixed at 150 wide. After its 12
                                                    // + 16 horizontal padding, the 20-unit icon and the
                                                    // 4-unit column spacing, about 150 − 28 − 20 − 4 =
                                                    // 98 units remain for EvalUserName.
                                                    Source = Microsoft.Maui.Controls.ImageSource.FromFile("user_w_100.png"),
                                                    WidthRequest = 20,
                                                    HeightRequest= 20,
                                                },
                                                InCell(WithBindings(new Label
                                                {
                                                        FontSize = 12,
                                                        VerticalTextAlignment = TextAlignment.Center,
                                                        HorizontalOptions = LayoutOptions.Start,
                                                        HorizontalTextAlignment = TextAlignment.Start,
                                                        TextColor = Colors.White,
                                                        FontAttributes = FontAttributes.Bold,
                                                }, (Label.TextProperty, "EvalUserName")), column: 1)
                                            }
                                        }
                                }, column: 3),
                            }
                        }, row: 4)
                    }
                }
            }
        };

        // Gives this card root its own name scope, so each generated card has separate names and
        // the "shimmer" registration does not clash between cards.
        var nameScope = new NameScope();
        // The shimmer is registered under the same string as its StyleId, so a name lookup that
        // starts from this root resolves to the shimmer instance created above. RegisterName is
        // reached through an INameScope cast because NameScope exposes it through that interface.
        NameScope.SetNameScope(template, nameScope);
        ((INameScope)nameScope).RegisterName("shimmer", shimmer);

        // Returns the root Grid as object; its BindingContext is still unset, so every bound value
        // stays unresolved until a context is assigned.
        return template;
    }
}
