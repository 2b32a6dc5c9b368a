/*
 * Provides a pop-up list of sticky note icons for the desktop PDF viewer toolbar and applies
 * whichever icon the user taps. The constructor loads theme resources, builds a bordered
 * SfListView with one row per icon, and watches its own IsVisible property. A tap goes to
 * SfListView_ItemTapped. That method matches the row's localized name to a StickyNoteIcon value
 * and sets it on the selected sticky note, or on the default for new sticky notes when no sticky
 * note is selected. It then hides the list. Showing or hiding the list turns the toolbar's sticky
 * note icon button highlight on or off.
 */
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Themes;

namespace Syncfusion.Maui.PdfViewer
{
    internal class StickyNoteIconListView : ContentView, IThemeElement
    {
        #region Bindable Properties

        /// <summary>
        /// TwoWay default binding, with literal fallback colors that stay in effect until
        /// OnControlThemeChanged points this property at a theme resource key.
        /// </summary>
        private static readonly BindableProperty StickyNoteIconListViewBackgroundColorProperty = BindableProperty.Create(nameof(StickyNoteIconListViewBackgroundColor), typeof(Color), typeof(StickyNoteIconListView), Color.FromArgb("#EEE8F4"), BindingMode.TwoWay);

        private static readonly BindableProperty StickyNoteIconListViewTextColorProperty = BindableProperty.Create(nameof(StickyNoteIconListViewTextColor), typeof(Color), typeof(StickyNoteIconListView), Color.FromArgb("#49454F"), BindingMode.TwoWay);

        private static readonly BindableProperty StickyNoteIconListViewHoverColorProperty = BindableProperty.Create(nameof(StickyNoteIconListViewHoverColor), typeof(Color), typeof(StickyNoteIconListView), Color.FromArgb("#141C1B1F"), BindingMode.TwoWay);

        private static readonly BindableProperty StickyNoteIconListViewPressedColorProperty = BindableProperty.Create(nameof(StickyNoteIconListViewPressedColor), typeof(Color), typeof(StickyNoteIconListView), Color.FromArgb("#EADDFF"), BindingMode.TwoWay);

        #endregion

        #region Fields

        /// <summary>
        /// Root visual assigned to Content; it hosts sfListView.
        /// </summary>
        private Border border;

        private SfListView sfListView;

        /// <summary>
        /// Supplies the selected annotation, the default sticky note settings and the toolbar
        /// button whose background follows this view's visibility.
        /// </summary>
        private SfPdfViewer pdfViewer;

        #endregion

        #region Properties

        internal bool IsAddedInView { get; set; } = false;

        /// <summary>
        /// Gets or sets the background color of the <see cref="StickyNoteIconListView"/>.
        /// </summary>
        internal Color StickyNoteIconListViewBackgroundColor
        {
            get { return (Color)GetValue(StickyNoteIconListViewBackgroundColorProperty); }
            set { SetValue(StickyNoteIconListViewBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text color of the <see cref="StickyNoteIconListView"/>.
        /// </summary>
        internal Color StickyNoteIconListViewTextColor
        {
            get { return (Color)GetValue(StickyNoteIconListViewTextColorProperty); }
            set { SetValue(StickyNoteIconListViewTextColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the hover color of the <see cref="StickyNoteIconListView"/>.
        /// </summary>
        internal Color StickyNoteIconListViewHoverColor
        {
            get { return (Color)GetValue(StickyNoteIconListViewHoverColorProperty); }
            set { SetValue(StickyNoteIconListViewHoverColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the pressed color of the <see cref="StickyNoteIconListView"/>.
        /// </summary>
        internal Color StickyNoteIconListViewPressedColor
        {
            get { return (Color)GetValue(StickyNoteIconListViewPressedColorProperty); }
            set { SetValue(StickyNoteIconListViewPressedColorProperty, value); }
        }

        #endregion

        #region Constructor

        internal StickyNoteIconListView(SfPdfViewer pdfviewer)
        {
            // Theme resources are initialized before InitializeComponent, which reads the color
            // properties into the border, the selection background and each templated row.
            ApplyDynamicStyles();
            pdfViewer = pdfviewer;
            this.InitializeComponent();
            if (this.sfListView != null)
            {
                // IconName holds localized text, and SfListView_ItemTapped uses it as the only way
                // to map a row back to a StickyNoteIcon. These resource keys must stay the same as
                // the keys used there.
                sfListView.ItemsSource = new List<AnnotationButtonItem>()
                {
                    new AnnotationButtonItem(){ Icon = "\uE775", IconName=SfPdfViewerResources.GetLocalizedString("Note")},
                    new AnnotationButtonItem(){ Icon = "\uE779", IconName=SfPdfViewerResources.GetLocalizedString("Insert")},
                    new AnnotationButtonItem(){ Icon = "\uE711", IconName=SfPdfViewerResources.GetLocalizedString("Comment")},
                    new AnnotationButtonItem(){ Icon = "\uE777", IconName=SfPdfViewerResources.GetLocalizedString("Key")},
                    new AnnotationButtonItem(){ Icon = "\uE778", IconName=SfPdfViewerResources.GetLocalizedString("Help")},
                    new AnnotationButtonItem(){ Icon = "\uE776", IconName=SfPdfViewerResources.GetLocalizedString("Paragraph")},
                    new AnnotationButtonItem(){ Icon = "\uE77A", IconName=SfPdfViewerResources.GetLocalizedString("NewParagraph")},
                };
            }

            this.Content = border;
            // Subscribed after construction, so only later visibility changes, such as the hide
            // after a tap, update the toolbar button.
            this.PropertyChanged += StickyNoteIconListView_PropertyChanged;
        }

        #endregion

        #region Override Methods

        private void StickyNoteIconListView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only visibility matters here; all other property changes are ignored.
            if (e.PropertyName == "IsVisible")
            {
                if (this.IsVisible)
                {
                    if (pdfViewer != null && pdfViewer.StickyNoteSecondaryAnnotationToolbarViewDesktop != null && pdfViewer.StickyNoteSecondaryAnnotationToolbarViewDesktop.StickyNoteIconsButton != null)
                    {
                        // While the list is showing, the toolbar button that opened it keeps the
                        // pressed color as a visual link to the open menu.
                        pdfViewer.StickyNoteSecondaryAnnotationToolbarViewDesktop.StickyNoteIconsButton.Background = (Brush)pdfViewer.DesktopToolbarIconIsPressedColor;
                    }
                }
                else
                {
                    if (pdfViewer != null && pdfViewer.StickyNoteSecondaryAnnotationToolbarViewDesktop != null && pdfViewer.StickyNoteSecondaryAnnotationToolbarViewDesktop.StickyNoteIconsButton != null)
                    {
                        // Hiding the list clears the highlight, including the hide that every
                        // matched tap in SfListView_ItemTapped performs.
                        pdfViewer.StickyNoteSecondaryAnnotationToolbarViewDesktop.StickyNoteIconsButton.Background = Colors.Transparent;
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The border height fits the seven rows exactly. Seven rows at ItemSize 40 give 280, and
        /// the 8 top and 8 bottom padding make 296.
        /// </summary>
        private void InitializeComponent()
        {
            this.border = new Border()
            {
                WidthRequest = 177,
                HeightRequest = 296,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 8, 0, 8),
                BackgroundColor = StickyNoteIconListViewBackgroundColor,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = 4 },
                IsVisible = true,
                Shadow = new Shadow()
                {
                    Brush = Colors.Black,
                    Offset = new Point(0f, 0f),
                    Radius = 4,
                    Opacity = 0.3f,
                },
            };

            this.sfListView = new SfListView() { ItemSize = 40, };

            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                Grid gridLayout = new Grid();
                VisualStateManager.SetVisualStateGroups(gridLayout, new VisualStateGroupList
{
    new VisualStateGroup
    {
        Name = "CommonStates",
        States =
        {
            new VisualState { Name = "Normal" },
            new VisualState { Name = "PointerOver", Setters = { new Setter { Property= VisualElement.BackgroundColorProperty, Value = this.StickyNoteIconListViewHoverColor } } }
        }
    }
});
                ColumnDefinition columnDefinition = new ColumnDefinition();
                gridLayout.ColumnDefinitions.Add(columnDefinition);

                HorizontalStackLayout stackLayout = new HorizontalStackLayout();

                var glyphText = new Label()
                {
                    HeightRequest = 18,
                    Padding = new Thickness(16, 0, 8, 0),
                    FontSize = 18,
                    TextColor = StickyNoteIconListViewTextColor,
                    FontFamily = "MauiMaterialAssets",
                    VerticalOptions = LayoutOptions.Center,
                    FontAutoScalingEnabled = false
                };

                glyphText.SetBinding(Label.TextProperty, "Icon");

                var listViewItemText = new Label()
                {
                    WidthRequest = ToolbarConstants.StickyNoteIconListViewLabelItemsWidthRequest,
                    Padding = new Thickness(8, 0, 0, 0),
                    FontSize = 16,
                    FontAutoScalingEnabled = false,
                    FontFamily = "Roboto",
                    TextColor = StickyNoteIconListViewTextColor,
                    VerticalOptions = LayoutOptions.Center,
                };

                listViewItemText.SetBinding(Label.TextProperty, "IconName");

                stackLayout.Children.Add(glyphText);
                stackLayout.Children.Add(listViewItemText);

                gridLayout.Add(stackLayout);

                return gridLayout;
            });

            this.sfListView.ItemTapped += this.SfListView_ItemTapped;

            this.sfListView.ItemTemplate = dataTemplate;

            this.sfListView.SelectionBackground = StickyNoteIconListViewPressedColor;

            this.border.Content = sfListView;
        }

        /// <summary>
        /// The selected annotation is checked on every tap. If it is a StickyNoteAnnotation, only
        /// that note changes. Otherwise the icon is stored in AnnotationSettings.StickyNote and
        /// applies to notes created later. For example, tapping the Key row with no note selected
        /// sets the default to StickyNoteIcon.Key and hides the list, and the handler then resets
        /// the toolbar button background.
        /// </summary>
        private void SfListView_ItemTapped(object sender, Maui.ListView.ItemTappedEventArgs e)
        {
            if (this.pdfViewer != null && e.DataItem is AnnotationButtonItem item)
            {
                // The fallbacks apply only when a lookup returns null. The lookups use the same
                // keys as the constructor, so the tapped IconName equals one of these strings.
                string noteString = SfPdfViewerResources.GetLocalizedString("Note") ?? "Note";
                string keyString = SfPdfViewerResources.GetLocalizedString("Key") ?? "Key";
                string insertString = SfPdfViewerResources.GetLocalizedString("Insert") ?? "Insert";
                string paragraphString = SfPdfViewerResources.GetLocalizedString("Paragraph") ?? "Paragraph";
                string commentString = SfPdfViewerResources.GetLocalizedString("Comment") ?? "Comment";
                string newParagraphString = SfPdfViewerResources.GetLocalizedString("NewParagraph") ?? "New Paragraph";
                string helpString = SfPdfViewerResources.GetLocalizedString("Help") ?? "Help";

                if (this.pdfViewer.SelectedAnnotation is StickyNoteAnnotation selectedAnnotation)
                {
                    // The cases are tested in order. If two localized names were ever equal, the
                    // first matching case would win. A name that matches no case changes nothing
                    // and leaves the list open.
                    switch (item.IconName)
                    {
                        case var n when n == noteString:
                            selectedAnnotation.Icon = StickyNoteIcon.Note;
                            this.IsVisible = false;
                            break;
                        case var k when k == keyString:
                            selectedAnnotation.Icon = StickyNoteIcon.Key;
                            this.IsVisible = false;
                            break;
                        case var i when i == insertString:
                            selectedAnnotation.Icon = StickyNoteIcon.Insert;
                            this.IsVisible = false;
                            break;
                        case var p when p == paragraphString:
                            selectedAnnotation.Icon = StickyNoteIcon.Paragraph;
                            this.IsVisible = false;
                            break;
                        case var h when h == helpString:
                            selectedAnnotation.Icon = StickyNoteIcon.Help;
                            this.IsVisible = false;
                            break;
                        case var np when np == newParagraphString:
                            selectedAnnotation.Icon = StickyNoteIcon.NewParagraph;
                            this.IsVisible = false;
                            break;
                        case var c when c == commentString:
                            selectedAnnotation.Icon = StickyNoteIcon.Comment;
                            this.IsVisible = false;
                            break;
                    }
                }
                else
                {
                    // This switch mirrors the switch for a selected note, but it writes the
                    // viewer-wide default.
                    switch (item.IconName)
                    {
                        case var n when n == noteString:
                            pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.Note;
                            this.IsVisible = false;
                            break;
                        case var k when k == keyString:
                            pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.Key;
                            this.IsVisible = false;
                            break;
                        case var i when i == insertString:
                            pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.Insert;
                            this.IsVisible = false;
                            break;
                        case var p when p == paragraphString:
                            pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.Paragraph;
                            this.IsVisible = false;
                            break;
                        case var h when h == helpString:
                            pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.Help;
                            this.IsVisible = false;
                            break;
                        case var np when np == newParagraphString:
                            pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.NewParagraph;
                            this.IsVisible = false;
                            break;
                        case var c when c == commentString:
                            pdfViewer.AnnotationSettings.StickyNote.Icon = StickyNoteIcon.Comment;
                            this.IsVisible = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clearing SelectedItem removes the SelectionBackground highlight, so the last tapped row
        /// is not shown as selected the next time the list opens.
        /// </summary>
        internal void DisappearHighlight()
        {
            if (this.sfListView != null)
            {
                this.sfListView.SelectedItem = null;
            }
        }

        void ApplyDynamicStyles()
        {
            // Registers this element with the named theme resource set, so the theme callbacks
            // below can supply colors.
            ThemeElement.InitializeThemeResources(this, "SfPdfViewerTheme");
        }

        /// <summary>
        /// SetDynamicResource binds each color property to a resource key, so the value follows the
        /// current theme dictionary instead of the literal defaults.
        /// </summary>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            this.SetDynamicResource(StickyNoteIconListViewBackgroundColorProperty, "SfPdfViewerStickyNoteIconListViewBackgroundColor");
            this.SetDynamicResource(StickyNoteIconListViewTextColorProperty, "SfPdfViewerStickyNoteIconListViewTextColor");
            this.SetDynamicResource(StickyNoteIconListViewHoverColorProperty, "SfPdfViewerStickyNoteIconListViewHoverColor");
            this.SetDynamicResource(StickyNoteIconListViewPressedColorProperty, "SfPdfViewerStickyNoteIconListViewPressedColor");
        }

        /// <summary>
        /// IThemeElement requires this member; this view responds only to control theme changes.
        /// </summary>
        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {
        }

        #endregion
    }
}
