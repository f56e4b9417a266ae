using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using meltaza.Models;
using Meltaza.ComputerSearch;

namespace meltaza.Views.Computers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComputersPage : ContentPage
    {
        /// <summary>
        /// Backs the page's bindings; the code-behind writes Computers, HasNoRecords and
        /// FilterSelected on it directly as well as through the bindings.
        /// </summary>
        private ComputerSearchViewModel viewModel;

        public ComputersPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS && Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                BackgroundColor = Color.Black;
            }

            // ViewModel
            viewModel = new ComputerSearchViewModel();
            // Starts with an empty list so the ListView binds to a non-null source before any
            // search has run.
            viewModel.Computers = new List<ComputerModel>();
            viewModel.HasNoRecords = false;
            BindingContext = viewModel;

            // Events
            SegmentControl.ValueChanged += SegmentControl_ValueChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reset selected item so that items can be selected again after
            // returning to this page.
            ComputersListView.SelectedItem = new ComputerModel();

            if (!string.IsNullOrEmpty(SearchBar.Text))
            {
                viewModel.RunSearch(SearchBar.Text);
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            ComputerModel obj = (ComputerModel)args.SelectedItem;
            // Skips the placeholder item set in OnAppearing and deselection events, which carry no
            // DistinguishedName.
            if (obj != null && obj.DistinguishedName != null)
            {
                var computersTabPage = new ComputersTabPage(obj);
                // Re-runs the search when the detail page is closed, so edits made there show up
                // in this list.
                computersTabPage.Disappearing += ComputersTabPage_Disappearing;
                await Navigation.PushAsync(computersTabPage);
            }
        }

        private void ComputersTabPage_Disappearing(object sender, EventArgs args)
        {
            // After returning from the computers tab page, the search query should
            // be made again because some data in this view might have changed.
            viewModel.RunSearch(SearchBar.Text);
        }

        private void SearchBar_TextChanged(object sender, EventArgs args)
        {
            SearchBar searchBar = (SearchBar)sender;
            // Any text change hides the "No records." label until the next search result sets it
            // again.
            viewModel.HasNoRecords = false;
            // If the search bar is empty after a search action, the last
            // computers list should be cleared.
            if (string.IsNullOrEmpty(searchBar.Text))
            {
                viewModel.Computers = new List<ComputerModel>();
            }
        }

        private void OnOut(object sender, EventArgs args)
        {
            App.Logout();
        }


        private void SegmentControl_ValueChanged(object sender, SegmentedControl.FormsPlugin.Abstractions.ValueChangedEventArgs e)
        {
            int index = e.NewValue;
            // Set before searching so the new search uses the newly chosen filter.
            viewModel.FilterSelected = index;
            if (!string.IsNullOrEmpty(SearchBar.Text))
            {
                // Re search when filter option has been changed.
                viewModel.RunSearch(SearchBar.Text);
            }
        }
    }
}
