/*
 * Shows the saved profiles in a list and lets the user add one, or delete, edit or promote one to
 * default. Each time the page appears, the view model reloads the profiles, the list is bound to
 * that collection, and the collection is trimmed to the cap. The button handlers change that same
 * collection, and the action-sheet handler saves it afterwards unless the user cancels.
 */
using meltaza.Views.Profile;
using meltaza.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace meltaza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        /// <summary>
        /// The cap is used by both the trim and the add check; the alert text repeats the number.
        /// </summary>
        const int MaxProfiles = 10;
        public AddProfileViewModel profileVM;
        public ProfilePage()
        {
            profileVM = new AddProfileViewModel();
            InitializeComponent();
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark)
                {
                    this.BackgroundColor = Color.Black;
                }
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            profileVM.getProfiles();
            profilesLV.ItemsSource = profileVM.TheProfiles;
            // Removes entries from the end until the cap remains, so twelve loaded profiles lose
            // the last two; the trim is saved only when a later action saves.
            while (profileVM.TheProfiles.Count > MaxProfiles)
            {
                profileVM.TheProfiles.RemoveAt(profileVM.TheProfiles.Count-1);
            }
        }
        private void addProfileBtn_Clicked(object sender, EventArgs e)
        {
            // Only an exact count of ten blocks adding, which holds because the trim on appearing
            // keeps the count at or below ten.
            if(profileVM.TheProfiles.Count == MaxProfiles)
            {
                DisplayAlert("", "Only 10 profiles at the moment, want more? Mail us :)", "Okay");
            }
            else
            {
                Navigation.PushAsync(new AddProfilePage());
            }
        }
        private async void profileBtn_Clicked(object sender, EventArgs e)
        {
            var profile = ((Button)sender).CommandParameter as Models.ProfileModel;
            // A result that matches none of the labels skips every branch but still reaches the
            // save.
            var action = await DisplayActionSheet("Manage profile", "Cancel", "Delete", "Edit", "Set as default");
            if (action == "Cancel")
            {
                return;
            }
            else if (action == "Delete")
            {
                profileVM.TheProfiles.Remove(profile);
            }
            else if(action == "Edit")
            {
                // The await covers only the page push, not the edit itself, so the save below runs
                // as soon as the page opens.
                await Navigation.PushAsync(new EditProfilePage(profile));
            }
            else if(action == "Set as default")
            {
                // Swaps the chosen profile with the one at index 0, since the first entry counts
                // as the default. The match is the tapped row's own entry, so a duplicate name
                // swaps the right one.
                var defaultProfile = profileVM.TheProfiles[0];
                var currFav = profileVM.TheProfiles.Where(p => p == profile).FirstOrDefault();
                // For [A, B, C] with C chosen, index 2 takes A and index 0 takes C, giving [C, B,
                // A].
                profileVM.TheProfiles[profileVM.TheProfiles.IndexOf(currFav)] = defaultProfile;
                profileVM.TheProfiles[0] = profile;
            }
            profileVM.saveProfiles();
        }
        private void closeBtn_Clicked(object sender, EventArgs e)
        {
            // Closes the page through the modal stack, while the other buttons push onto the
            // navigation stack.
            Navigation.PopModalAsync();
        }
    }
}
