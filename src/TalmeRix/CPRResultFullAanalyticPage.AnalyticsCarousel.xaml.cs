/*
 * Binds the page to a CPRExtData collection and, on appearing with a suitable single CPRExtData as
 * context, focuses the carousel.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.ObjectModel;
namespace TalmeRix
{
    public partial class CPRResultFullAanalyticPage : ContentPage
    {
        /// <summary>
        /// Empty by default; the parameterless constructor binds the page to it.
        /// </summary>
        public ObservableCollection<CPRExtData>? _analyticsResults = [];
        public CPRResultFullAanalyticPage()
        {
            InitializeComponent();
            this.BindingContext = _analyticsResults;

        }

        public CPRResultFullAanalyticPage(ObservableCollection<CPRExtData> cprExtDatas)
        {
            InitializeComponent();
            this.BindingContext = cprExtDatas;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Requires one CPRExtData with Index of zero or more and a non-null, non-empty item
            // list.
            if(BindingContext is CPRExtData allExtData && allExtData.Index >= 0 && allExtData.CPRExtDataltems?.Count > 0)
            {
                // Focus is requested through the dispatcher and skipped if the carousel already
                // has it.
                await Dispatcher.DispatchAsync(() =>
                {
                    if(!MainCarouselView.IsFocused)
                        MainCarouselView.Focus();
                });


            }
        }
        public void Dispose()
        {
            // Clearing the context detaches the page's bindings from their source.
            BindingContext = null!;
        }
    }
}
