/*
 * Provides the mobile search bar of the PDF viewer, with a back button and a text entry leading,
 * and a busy indicator, clear button, separator, previous/next buttons and a more-option button
 * trailing. Pressing Completed in the entry calls SearchText, which either starts a new
 * asynchronous search through SfPdfViewer.SearchTextAsync or, for text already searched, steps to
 * the next match. Search progress events store the TextSearchResult, hide the busy indicator, show
 * the navigation buttons and post toasts, with UI work dispatched onto the toolbar. The three flag
 * setters all pass through OnPropertyChanged, which re-applies the visibility of the clear and
 * navigation items from IsTextEntered. currentSearchText and SearchResult are shared between the
 * entry, tap and progress handlers.
 */
using System.Collections.ObjectModel;
using Syncfusion.Maui.Core.Internals;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Buttons;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Implements INotifyPropertyChanged itself, so its flags notify listeners and also resync
    /// trailing item visibility through OnPropertyChanged.
    /// </summary>
    internal class SearchToolbar : Toolbar, INotifyPropertyChanged
    {
#region Fields

        /// <summary>
        /// Information about the pdf viewer
        /// </summary>
        private SfPdfViewer pdfViewer;

        /// <summary>
        /// Represents the icon view
        /// </summary>
        private View? iconView;

        /// <summary>
        /// Represents the search entry.
        /// </summary>
        internal CustomizedEntry? searchEntry;

        /// <summary>
        /// Represent the busy indicator for search process.
        /// </summary>
        private ActivityIndicator SearchBusyIndicator;

        /// <summary>
        /// Last text passed to Search; SearchText compares against it to choose between a new
        /// search and stepping to the next match. Back, clear and a match-case change reset it so
        /// the same text gets searched afresh.
        /// </summary>
        private string currentSearchText = "";

        /// <summary>
        /// Search text info.
        /// </summary>
        private TextSearchResult SearchResult;

        /// <summary>
        /// Indicates whether the search is case sensitive or not.
        /// </summary>
        private bool isMatchCase = false;

        /// <summary>
        /// Indicates whether the more options are visible or not.
        /// </summary>
        private bool _isMoreOptionsVisible = false;

        /// <summary>
        /// Indicates whether the text is entered or not.
        /// </summary>
        private bool isTextEntered = false;

#endregion

#region Property

        /// <summary>
        /// Gets or sets a value indicating whether the more options are visible or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if the more options are visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsMoreOptionsVisible
        {
            get
            {
                return _isMoreOptionsVisible;
            }

            set
            {
                this._isMoreOptionsVisible = value;
                // Going through OnPropertyChanged also re-applies the clear/previous/next
                // visibility from IsTextEntered, whatever the new value is.
                this.OnPropertyChanged(nameof(this.IsMoreOptionsVisible));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the text is entered or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if the text is entered; otherwise, <c>false</c>.
        /// </value>
        public bool IsTextEntered
        {
            get
            {
                return this.isTextEntered;
            }

            set
            {
                this.isTextEntered = value;
                // When false, OnPropertyChanged hides clear, separator, previous and next; when
                // true it shows only clear and separator, leaving previous/next to the search
                // flow.
                this.OnPropertyChanged(nameof(this.IsTextEntered));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the match case option is enabled or not.
        /// </summary>
        /// <value>
        /// true if the match case option is enabled; otherwise, false.
        /// </value>
        public bool IsMatchCase
        {
            get
            {
                return this.isMatchCase;
            }

            set
            {
                // Only a real change resets the cached text and reruns the search; setting the
                // same value just raises the notification.
                if (this.isMatchCase != value)
                {
                    this.isMatchCase = value;
                    // Emptying the cached text makes SearchText treat the entry text as new, so it
                    // calls Search with the new options instead of stepping to the next match.
                    this.currentSearchText = "";
                    // An empty or null entry text makes SearchText return without searching.
                    if (this.searchEntry != null)
                        this.SearchText(this.searchEntry.Text);
                }

                // Raised even when the value did not change; OnPropertyChanged then closes the
                // more-options state for this property name.
                this.OnPropertyChanged(nameof(this.IsMatchCase));
            }
        }

#endregion

#region Event

        /// <summary>
        /// This event is triggered when the value of property is changed.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

#endregion

#region CONSTRUCTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="Syncfusion.Maui.PdfViewer.SearchToolbar"/> class.
        /// </summary>
        /// <param name="pdfviewer">Instance of the PDF viewer.</param>
        public SearchToolbar(SfPdfViewer pdfviewer)
        {
            this.pdfViewer = pdfviewer;
            this.Name = "SearchToolbar";
            // Both collections must exist before AddItems runs, because it appends through
            // null-conditional calls on them and would otherwise add nothing.
            if (this.ScrollableToolbar != null)
            {
                this.ScrollableToolbar.TrailingItems = new ObservableCollection<SfToolbarItem>();
                this.ScrollableToolbar.LeadingItems = new ObservableCollection<SfToolbarItem>();
            }

            // The key becomes the item name that the tap handler and SetTrailingItemVisibility
            // look up; Item1 is either an icon glyph or a marker string such as "SearchEntry" that
            // AddItems turns into a special view; Item2 is the icon color, null here.
            Dictionary<string, (string, Color?)> ToolbarIconsLeadingItems = new Dictionary<string, (string, Color?)>
            {
                { "SearchBackIcon", (ToolbarMaterialFontName.BackIcon, null)},
                { "SearchEntry", ("SearchEntry", null)}
            };

            // Adding the leading items creates searchEntry, which later handlers rely on.
            this.AddItems(ToolbarIconsLeadingItems, true);

            Dictionary<string, (string, Color?)> ToolbarIconsTrailingItems = new Dictionary<string, (string, Color?)>();
            // Assigned before the trailing items are added, so AddItems registers each trailing
            // item in this collection.
            this.Items = new ToolbarItemCollection(this);
            // Entries are added in display order and AddItems enumerates the dictionary to append
            // them: busy indicator, clear, separator, previous, next, more option.
            ToolbarIconsTrailingItems.Add("SearchBusyIndicator", ("SearchBusyIndicator", null));
            ToolbarIconsTrailingItems.Add("ClearSearch", (ToolbarMaterialFontName.Close, null));
            ToolbarIconsTrailingItems.Add("ClearSeparator", ("Separator", null));
            ToolbarIconsTrailingItems.Add("PreviousSearch", (ToolbarMaterialFontName.LeftArrow, null));
            ToolbarIconsTrailingItems.Add("NextSearch", (ToolbarMaterialFontName.RightArrow, null));
            ToolbarIconsTrailingItems.Add("MoreOption", (ToolbarMaterialFontName.MoreOption, null));
            // AddItems hides every trailing item except MoreOption, so the bar starts with only
            // that button on the right.
            this.AddItems(ToolbarIconsTrailingItems, false);

            if (this.ScrollableToolbar != null)
            {
                this.ScrollableToolbar.Background = this.pdfViewer.MobileToolbarBackgroundColor;
                // Taps run the button actions, touches paint press feedback, and a visibility
                // change resets the trailing items.
                this.ScrollableToolbar.Tapped += this.Toolbar_Tapped;
                this.ScrollableToolbar.Touch += this.Toolbar_Touch;
                this.ScrollableToolbar.LongPressed += this.Toolbar_LongPressed;
                this.ScrollableToolbar.PropertyChanged += this.Toolbar_PropertyChanged;
            }
        }
#endregion

#region Event Handler
        /// <summary>
        /// Raises the property changed event and updates the visibility of the search items.
        /// </summary>
        /// <param name="name">Name of the changed property.</param>
        protected void OnPropertyChanged(string name)
        {
            // Listeners are notified first; the visibility rules below then run whichever property
            // changed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // For example, typing sets IsTextEntered true and shows clear and separator, while
            // previous/next stay as the last search left them.
            if (this.IsTextEntered)
            {
                this.SetTrailingItemVisibility("ClearSearch", true);
                this.SetTrailingItemVisibility("ClearSeparator", true);
            }
            else
            {
                // With no text entered, the navigation buttons are hidden as well, since there is
                // nothing to step through.
                this.SetTrailingItemVisibility("ClearSearch", false);
                this.SetTrailingItemVisibility("ClearSeparator", false);
                this.SetTrailingItemVisibility("PreviousSearch", false);
                this.SetTrailingItemVisibility("NextSearch", false);
            }

            // Setting IsMoreOptionsVisible re-enters OnPropertyChanged with a different name, so
            // the recursion stops after one level.
            if (name.Equals("IsMatchCase") && this.IsMoreOptionsVisible)
                this.IsMoreOptionsVisible = false;
        }

        /// <summary>
        /// Toolbar property changed
        /// </summary>
        /// <param name="sender">PropertyChanged Sender</param>
        /// <param name="e">PropertyChangedEventArgs</param>
        private void Toolbar_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsVisible":
                    // When the bar becomes visible it starts with clear, separator and navigation
                    // hidden even if the entry still holds text; the busy indicator is not
                    // touched.
                    if (this.ScrollableToolbar != null && this.ScrollableToolbar.IsVisible && this.searchEntry != null)
                    {
                        this.SetTrailingItemVisibility("ClearSearch", false);
                        this.SetTrailingItemVisibility("ClearSeparator", false);
                        this.SetTrailingItemVisibility("PreviousSearch", false);
                        this.SetTrailingItemVisibility("NextSearch", false);
                    }
                    break;
            };
        }

        /// <summary>
        /// Focus on the search entry.
        /// </summary>
        internal void FocusEntry()
        {
            this.searchEntry?.Focus();
        }

        /// <summary>
        /// Unfocus on the search entry.
        /// </summary>
        internal void UnfocusEntry()
        {
            this.searchEntry?.Unfocus();
        }

        /// <summary>
        /// Toolbar long pressed event.
        /// </summary>
        /// <param name="sender">Toolbar long pressed sender.</param>
        /// <param name="e">Toolbar long pressed event args.</param>
        private void Toolbar_LongPressed(object? sender, ToolbarLongPressEventArgs e)
        {
        }

        /// <summary>
        /// Toolbar touch event.
        /// </summary>
        /// <param name="sender">Toolbar touch sender</param>
        /// <param name="e">Toolbar touch event args</param>
        private void Toolbar_Touch(object? sender, ToolbarTouchEventArgs e)
        {
            // Resets the previously touched icon first, so only one icon is highlighted across
            // successive touch events.
            if (this.iconView != null)
            {
                this.iconView.BackgroundColor = Colors.Transparent;
            }

            // A touch on an item without a view leaves iconView null, so nothing is painted.
            this.iconView = e?.ToolbarItem?.View != null ? e?.ToolbarItem?.View : null;
            if (this.iconView != null && e != null && e.PointerAction == PointerActions.Pressed)
            {
                // The highlight lasts only while pressed; any other pointer action resets the icon
                // to transparent.
                this.iconView.BackgroundColor = this.pdfViewer != null ? this.pdfViewer.MobileToolbarIconIsPressedColor : Colors.Transparent;
            }
            else if (this.iconView != null)
            {
                this.iconView.BackgroundColor = Colors.Transparent;
            }
        }

        /// <summary>
        /// Toolbar selection changed event.
        /// </summary>
        /// <param name="sender">Toolbar selection changed sender.</param>
        /// <param name="e">Toolbar selection changed args.</param>
        private void Toolbar_Tapped(object? sender, ToolbarTappedEventArgs e)
        {
            // The name is the dictionary key given in AddItems, for example "NextSearch".
            string? toolbarIconName = e.NewToolbarItem?.Name;
            if (toolbarIconName != null && this.pdfViewer != null && e.NewToolbarItem != null)
            {
                if (e.NewToolbarItem.View != null)
                {
                    e.NewToolbarItem.View.SetAccessibility(toolbarIconName, "");
                }

                // Back leaves search mode: drops the annotation selection and mode, clears results
                // and entry text, hides the keyboard, closes both popups and the slider view, and
                // hides this bar.
                if (toolbarIconName.Equals("SearchBackIcon") && this.searchEntry != null)
                {
                    this.pdfViewer.DeselectAnnotation(this.pdfViewer.SelectedAnnotation);
                    this.pdfViewer.AnnotationMode = AnnotationMode.None;
                    this.SearchResult?.Clear();
                    // Emptying non-empty text raises TextChanged, which sets IsTextEntered false
                    // and hides the clear and navigation items.
                    this.searchEntry.Text = string.Empty;
                    // Resetting the cache means searching the same text after reopening starts a
                    // new search instead of stepping.
                    this.currentSearchText = "";
                    this.searchEntry.HideKeyboard();
                    if (this.pdfViewer.MoreOptionToolbarLayoutViewMobile != null)
                        this.pdfViewer.MoreOptionToolbarLayoutViewMobile.IsVisible = false;

                    if (this.pdfViewer.MatchCaseToolbarLayoutMobile != null)
                        this.pdfViewer.MatchCaseToolbarLayoutMobile.IsVisible = false;

                    if (this.pdfViewer.SliderToolbarViewMobile?.FixedToolbarView != null)
                    {
                        this.pdfViewer.SliderToolbarViewMobile.FixedToolbarView.IsVisible = false;
                    }

                    // Hiding the bar does not run the reset in Toolbar_PropertyChanged, which only
                    // acts when the bar becomes visible.
                    if (this.ScrollableToolbar != null && this.ScrollableToolbar.IsVisible)
                    {
                        this.ScrollableToolbar.IsVisible = false;
                    }
                }
                // Clear empties the entry but keeps SearchResult; setting IsTextEntered explicitly
                // hides the clear and navigation items even when TextChanged does not fire.
                if (toolbarIconName.Equals("ClearSearch") && this.searchEntry?.Text != null)
                {
                    this.currentSearchText = string.Empty;
                    this.searchEntry.Text = string.Empty;
                    this.IsTextEntered = false;
                    // Refocusing lets the user type new text straight away.
                    this.searchEntry.Focus();
                }
                // Names are unique, so at most one of these branches acts on a tap.
                if (toolbarIconName.Equals("PreviousSearch"))
                {
                    this.GoToPreviousMatch();
                }
                if (toolbarIconName.Equals("NextSearch"))
                {
                    this.GoToNextMatch();
                }
                // The first tap creates the match-case popup and adds it to the grid; later taps
                // only toggle its visibility.
                if (toolbarIconName.Equals("MoreOption"))
                {
                    if (this.pdfViewer.MatchCaseToolbarLayoutMobile == null)
                    {
                        this.pdfViewer.MatchCaseToolbarLayoutMobile = new MoreOptionToolbarLayout();
                        this.pdfViewer.MatchCaseToolbarLayoutMobile.Content = new MatchCaseToolbar(this.pdfViewer);
                        this.pdfViewer.MatchCaseToolbarLayoutMobile.HeightRequest = ToolbarConstants.MatchCaseMenuHeight;
                        this.pdfViewer.MatchCaseToolbarLayoutMobile.VerticalOptions = LayoutOptions.Start;
                        // The left margin is the tapped button's X plus half its width, e.g. X 300
                        // and width 48 give 324, so the popup starts at the button's center.
                        if (e != null && e.NewToolbarItem != null && e.NewToolbarItem.View != null)
                            this.pdfViewer.MatchCaseToolbarLayoutMobile.Margin = new Thickness(e.NewToolbarItem.View.X + (e.NewToolbarItem.View.Width / 2), ToolbarConstants.MoreOptionToolbarTopMargin, 0, 0);

                        // Added to the grid only once, when created; later taps reuse the same
                        // instance.
                        this.pdfViewer?.ToolbarGridView?.Children.Add(this.pdfViewer.MatchCaseToolbarLayoutMobile);
                    }
                    else
                    {
                        this.pdfViewer.MatchCaseToolbarLayoutMobile.IsVisible = !this.pdfViewer.MatchCaseToolbarLayoutMobile.IsVisible;
                    }
                }
            }
        }
#endregion
#region Methods
        /// <summary>
        /// Add items in the searchToolbar.
        /// </summary>
        /// <param name="ToolbarIconsItems">The search toolbar item</param>
        /// <param name="isLeadingItems">Indicates whether the items is leading items or not </param>
        internal void AddItems(Dictionary<string, (string, Color?)> ToolbarIconsItems, bool isLeadingItems)
        {
            // Each entry becomes one view chosen by Item1 and one item named by the key; the loop
            // variable is named leadingItems for trailing entries too.
            foreach (KeyValuePair<string, (string, Color?)> leadingItems in ToolbarIconsItems)
            {
                View view;
               // The marker strings "Separator", "SearchEntry" and "SearchBusyIndicator" select
               // special views; any other Item1 is treated as an icon glyph.
               if (leadingItems.Value.Item1.Equals("Separator"))
                {
                    view = new SeparatorView(true)
                    {
                        Background = this.pdfViewer.MobileSeparatorColor,
                        Margin = new(0, 20.5, 0, 20.5)
                    };
                }
                else if (leadingItems.Value.Item1.Equals("SearchEntry"))
                {
                    // searchEntry is replaced whenever a "SearchEntry" marker appears; the
                    // constructor supplies one.
                    this.searchEntry = new CustomizedEntry();
                    this.searchEntry.HandlerChanged += this.SearchEntry_HandlerChanged;
                    this.searchEntry.Margin = new(0d, 13d, 8d, 12d);
                    this.searchEntry.TextColor = this.pdfViewer.MobileToolbarTextColor;
                    this.searchEntry.IsTextPredictionEnabled = false;
                    this.searchEntry.FontSize = 16d;
                    this.searchEntry.BackgroundColor = Colors.Transparent;
                    // TextChanged only tracks whether text exists and Completed starts the search,
                    // so typing alone never searches.
                    this.searchEntry.TextChanged += this.SearchEntry_TextChanged;
                    this.searchEntry.Completed += this.SearchEntry_Completed;
                    this.searchEntry.Placeholder = SfPdfViewerResources.GetLocalizedString("SearchPlaceholder");
                    this.searchEntry.FontAutoScalingEnabled = false;
                    this.searchEntry.PlaceholderColor = this.pdfViewer.MobileToolbarTextColor;
                    this.searchEntry.SetAccessibility("", "Enter search text here");
                    view = this.searchEntry;
                }
                else if (leadingItems.Value.Item1.Equals("SearchBusyIndicator"))
                {
                    // Created running, but hidden below until Search shows it.
                    this.SearchBusyIndicator = new()
                    {
                        IsRunning = true,
                        Color = this.pdfViewer.MobileSearchBusyIndicatorColor,
                        WidthRequest = 20,
                        HeightRequest = 20,
                    };

                    view = SearchBusyIndicator;
                }
                else
                {
                    // A glyph button with the entry's optional color.
                    view = new ToolbarButtonIcon(leadingItems.Value.Item1, leadingItems.Value.Item2, null)
                    {
                        Margin = new(4, 12, 4, 12),
                    };
                }

                if (isLeadingItems)
                {
                    this.ScrollableToolbar?.LeadingItems?.Add(new SfToolbarItem { View = view, Name = leadingItems.Key });
                    if (leadingItems.Key.Equals("SearchBackIcon"))
                    {
                        // In right-to-left layout only the back arrow is turned 180 degrees, so it
                        // points the other way.
                        if (this.pdfViewer.FlowDirection == FlowDirection.RightToLeft)
                        {
                            view.Rotation = 180;
                        }
                    }
                }
                else
                {
                    this.ScrollableToolbar?.TrailingItems?.Add(new SfToolbarItem { View = view, Name = leadingItems.Key });
                    // Everything except MoreOption starts hidden; these appear through
                    // IsTextEntered and the search progress handler.
                    if (leadingItems.Key.Equals("SearchBusyIndicator") || leadingItems.Key.Equals("ClearSearch") || leadingItems.Key.Equals("ClearSeparator") || leadingItems.Key.Equals("PreviousSearch") || leadingItems.Key.Equals("NextSearch"))
                    {
                        view.IsVisible = false;
                    }
                }

                // Each view is also registered in the Items collection; Items may be null, in
                // which case the call does nothing.
                ToolbarItem toolbarItem = new ToolbarItem(view, leadingItems.Key);
                this.Items?.AddExistingItem(toolbarItem);
            }
        }

        /// <summary>
        /// Sets the visibility of the trailing toolbar item with the given name.
        /// </summary>
        /// <param name="name">Name of the trailing toolbar item.</param>
        /// <param name="isVisible">Indicates whether the item is visible or not.</param>
        private void SetTrailingItemVisibility(string name, bool isVisible)
        {
            // Looks only among trailing items and takes the first with the name; an unknown name
            // or a missing view makes this a no-op.
            View? view = this.ScrollableToolbar?.TrailingItems?.FirstOrDefault(i => i.Name == name)?.View;
            if (view != null)
                view.IsVisible = isVisible;
        }

        /// <summary>
        /// Search Entry HandlerChange Event
        /// </summary>
        /// <param name="sender"> Sender between Search Entry and changed handler </param>
        /// <param name="e"> ChangedEventArgs </param>
        private void SearchEntry_HandlerChanged(object? sender, EventArgs e)
        {
        }

        /// <summary>
        /// Search Entry Completed Event
        /// </summary>
        /// <param name="sender"> Sender between Search Entry and changed Completed </param>
        /// <param name="e"> ChangedEventArgs </param>
        private void SearchEntry_Completed(object? sender, EventArgs e)
        {
            // The search starts only on Completed, such as when the return key is pressed.
            if (sender is CustomizedEntry searchEntry)
                this.SearchText(searchEntry.Text);
        }

        /// <summary>
        /// Search Entry TextChanged Event
        /// </summary>
        /// <param name="sender"> Sender between Search Entry and changed handler </param>
        /// <param name="e"> TextChangedEventArgs </param>
        private void SearchEntry_TextChanged(object? sender, TextChangedEventArgs e)
        {
            // Only a change from non-empty to empty clears the flag; every other change sets it,
            // e.g. "ab" to "a" gives true, "a" to "" gives false, "" to "" gives true.
            if (!string.IsNullOrEmpty(e.OldTextValue) && string.IsNullOrEmpty(e.NewTextValue))
            {
                this.IsTextEntered = false;
            }
            else
            {
                this.IsTextEntered = true;
            }
        }

        /// <summary>
        /// Initiates text search
        /// </summary>
        /// <param name="text">Text to search in the PDF</param>
        private void SearchText(string text)
        {
            // Null or empty text is ignored: no search, no toast, no step.
            if (!string.IsNullOrEmpty(text))
            {
                // New text starts a search; the same text acts like pressing next.
                if (this.currentSearchText != text)
                {
                    this.Search(text);
                    this.currentSearchText = text;
                }
                else
                {
                    // Because both were just shown, the check below reduces to whether the stored
                    // result has zero matches; a null SearchResult makes the comparison false, so
                    // no toast.
                    this.SetTrailingItemVisibility("PreviousSearch", true);
                    this.SetTrailingItemVisibility("NextSearch", true);
                    if (this.ScrollableToolbar?.TrailingItems?.FirstOrDefault(i => i.Name == "PreviousSearch")?.View is View previousSearch && this.ScrollableToolbar?.TrailingItems?.FirstOrDefault(i => i.Name == "NextSearch")?.View is View nextSearch && previousSearch.IsVisible && nextSearch.IsVisible && this.SearchResult?.TotalMatchesCount == 0)
                    {
                        this.pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("NoMatchesWereFoundToastMessage"), LayoutOptions.End);
                        // With no matches the navigation is hidden again after the toast.
                        previousSearch.IsVisible = false;
                        nextSearch.IsVisible = false;
                    }
                    // Steps even when the result has zero matches or is null.
                    this.GoToNextMatch();
                }
            }
        }

        /// <summary>
        /// Goes to next matched occurrence of searched text
        /// </summary>
        private void GoToNextMatch()
        {
            // Moves the result to the next match, then shows the "current / total" counter.
            this.SearchResult?.GoToNextMatch();
            this.ToastMessage();
            // CurrentMatchIndex is zero-based: with 5 matches, reaching index 4 gives 4 + 1 == 5
            // and adds the "no more matches" toast after the counter.
            if (this.SearchResult != null && this.SearchResult.CurrentMatchIndex + 1 == this.SearchResult.TotalMatchesCount)
            {
                this.pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("NoMoreMatchesWereFoundToastMessage"), LayoutOptions.End);
            }
        }

        /// <summary>
        /// Goes to previous matched occurrence of searched text
        /// </summary>
        private void GoToPreviousMatch()
        {
            this.SearchResult?.GoToPreviousMatch();
            this.ToastMessage();
            // Stepping back onto index 0, the first match, adds the "no more matches" toast.
            if (this.SearchResult != null && this.SearchResult.CurrentMatchIndex == 0)
            {
                this.pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("NoMoreMatchesWereFoundToastMessage"), LayoutOptions.End);
            }
        }

        /// <summary>
        /// Method handles search query and starts the search operation
        /// </summary>
        /// <param name="text">Text to search in the PDF</param>
        private async void Search(string text)
        {
            // As an async void method it returns to SearchText at the first pending await, so
            // currentSearchText is set while the search is still running.
            if (this.ScrollableToolbar != null)
            {
                // Keyboard, focus and busy indicator changes are dispatched onto the toolbar's
                // dispatcher.
                DispatcherUtils.Dispatch(this.ScrollableToolbar, () =>
                {
                    this.searchEntry?.HideKeyboard();
                    this.searchEntry?.Unfocus();
                    this.ShowBusyIndicator();
                });
            }

            // MatchCase is used only when IsMatchCase is set; otherwise no options.
            TextSearchOptions searchOptions = TextSearchOptions.None;
            if (this.IsMatchCase)
                searchOptions = TextSearchOptions.MatchCase;
            if (this.pdfViewer != null)
            {
                // The handler is added for each search and removed in the handler when the last
                // page is reported.
                this.pdfViewer.TextSearchProgress += this.SearchHelperTextSearchProgress;
                await this.pdfViewer.SearchTextAsync(text, searchOptions);
            }
        }

        /// <summary>
        /// Search Progress changed event.
        /// </summary>
        /// <param name="sender">Search progress changed sender.</param>
        /// <param name="e">Search Progress changed event args</param>
        private void SearchHelperTextSearchProgress(object? sender, TextSearchProgressEventArgs e)
        {
            if (e == null)
                return;

            // Taken from the event's own result rather than the stored field.
            int matchesCount = e.SearchResult.TotalMatchesCount;
            // SearchResult is replaced only on the event for the first searched page; the checks
            // below that use matchesCount read it from each event.
            if (e.TotalPagesSearched == 1)
            {
                this.SearchResult = e.SearchResult;
            }

            // The busy indicator hides as soon as the stored result holds at least one match,
            // before the search finishes.
            if (this.SearchResult != null && this.SearchResult.TotalMatchesCount >= 1 && this.ScrollableToolbar != null)
            {
                DispatcherUtils.Dispatch(this.ScrollableToolbar, () =>
                {
                    this.HideBusyIndicator();
                });
            }

            // Reporting as many pages as the document has marks the end of the search: the handler
            // is removed and, with zero matches, the indicator hides and a no-matches toast
            // appears.
            if (this.pdfViewer != null && e.TotalPagesSearched == this.pdfViewer.PageCount)
            {
                this.pdfViewer.TextSearchProgress -= this.SearchHelperTextSearchProgress;
                if (matchesCount == 0 && this.ScrollableToolbar != null)
                {
                    DispatcherUtils.Dispatch(this.ScrollableToolbar, () =>
                    {
                        this.HideBusyIndicator();
                        this.pdfViewer.ShowToast(SfPdfViewerResources.GetLocalizedString("NoMatchesWereFoundToastMessage"), LayoutOptions.End);
                    });
                }
            }

            // Navigation is shown only for more than one match, so a single match leaves
            // previous/next hidden and gets no counter here; this runs on every qualifying
            // progress event, so the counter toast can repeat while pages are searched.
            if (matchesCount > 1 && this.ScrollableToolbar != null)
            {
                DispatcherUtils.Dispatch(this.ScrollableToolbar, () =>
                {
                    this.SetTrailingItemVisibility("PreviousSearch", true);
                    this.SetTrailingItemVisibility("NextSearch", true);
                    this.ToastMessage();
                });
            }
        }

        /// <summary>
        /// Method shows toast data and updates the match index information
        /// </summary>
        private void ToastMessage()
        {
            // A null result or zero matches makes the lifted comparison false, so no toast.
            if (this.SearchResult?.TotalMatchesCount > 0)
            {
                // The zero-based index is shown one-based, e.g. index 2 of 7 shows "3 / 7".
                this.pdfViewer.ShowToast((this.SearchResult?.CurrentMatchIndex + 1) + " / " + this.SearchResult?.TotalMatchesCount, LayoutOptions.End);
            }
        }

        /// <summary>
        /// Method shows busy indicator
        /// </summary>
        private void ShowBusyIndicator()
        {
            // The field is set only when AddItems meets the busy indicator marker.
            if (this.SearchBusyIndicator != null)
            {
                this.SearchBusyIndicator.IsVisible = true;
                this.SearchBusyIndicator.IsRunning = true;
            }
        }

        /// <summary>
        /// Method hides busy indicator
        /// </summary>
        private void HideBusyIndicator()
        {
            if (this.SearchBusyIndicator != null)
            {
                this.SearchBusyIndicator.IsRunning = false;
                this.SearchBusyIndicator.IsVisible = false;
            }
        }

        /// <summary>
        /// Change toolbar visibility.
        /// </summary>
        /// <param name="isVisible">Indicate whether toolbar is visible or not.</param>
        internal override void ChangeVisibility(bool isVisible)
        {
            if (this.ScrollableToolbar != null)
                this.ScrollableToolbar.IsVisible = isVisible;

            // Hiding also removes the bar from the grid; showing it again here only sets
            // IsVisible.
            if (this.pdfViewer?.ToolbarGridView != null && !isVisible)
            {
                this.pdfViewer.ToolbarGridView.Children.Remove(this.ScrollableToolbar);
            }
        }

        /// <summary>
        /// Adds item to the toolbarItem
        /// </summary>
        /// <param name="toolbarItem">toolbarItem to be added</param>
        /// <param name="i">index value represent either it's leading or trailing item</param>
        internal override void AddItemInToolbar(ToolbarItem toolbarItem, int i)
        {
            // i is a flat index across leading items, middle Items and trailing items; a negative
            // i appends to the trailing items.
            if (i >= 0)
            {
                // For example, with 2 leading and 3 middle items: i = 1 inserts into leading at 1,
                // i = 4 into Items at 4 - 2 = 2, and i = 6 into trailing at 6 - 2 - 3 = 1.
                if (this.ScrollableToolbar?.LeadingItems != null && this.ScrollableToolbar.LeadingItems.Count > i)
                {
                    (this.ScrollableToolbar?.LeadingItems as ObservableCollection<SfToolbarItem>)?.Insert(i, new SfToolbarItem { View = toolbarItem.View, Name = toolbarItem.Name });
                }
                else if (this.ScrollableToolbar?.Items != null && this.ScrollableToolbar?.LeadingItems != null && this.ScrollableToolbar.LeadingItems.Count + this.ScrollableToolbar.Items.Count > i)
                {
                    (this.ScrollableToolbar?.Items as ObservableCollection<SfToolbarItem>)?.Insert(int.Abs(i - this.ScrollableToolbar.LeadingItems.Count), new SfToolbarItem { View = toolbarItem.View, Name = toolbarItem.Name });
                }
                else
                {
                    // All three collections must exist for the offset to be computed; otherwise
                    // nothing is inserted.
                    if (this.ScrollableToolbar?.Items != null && this.ScrollableToolbar?.LeadingItems != null && this.ScrollableToolbar?.TrailingItems != null)
                    {
                        (this.ScrollableToolbar.TrailingItems as ObservableCollection<SfToolbarItem>)?.Insert(int.Abs(i - this.ScrollableToolbar.LeadingItems.Count - this.ScrollableToolbar.Items.Count), new SfToolbarItem { View = toolbarItem.View, Name = toolbarItem.Name });
                    }
                }
            }
            else
            {
                // Negative indexes append at the end of the trailing items.
                this.ScrollableToolbar?.TrailingItems?.Add(new SfToolbarItem { View = toolbarItem.View, Name = toolbarItem.Name });
            }
        }
#endregion
    }
}
