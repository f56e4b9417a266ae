/*
 * Edits one saved profile: the constructor fills the form cells and radio buttons from the given
 * ProfileModel, and SaveButton_Click reads them back into a new ProfileModel. Saving checks the
 * required fields, rejects a title already used by another profile, and swaps the new model in for
 * the stored entry whose name matches the original profile's name. The original model's Name is
 * the shared state that links the two steps.
 */
using meltaza.Models;
using meltaza.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace meltaza.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProfilePage : ContentPage
    {
        /// <summary>
        /// Kept from construction; its Name finds the entry that save replaces, even after the
        /// title cell is changed.
        /// </summary>
        private ProfileModel ProfileModel;

        public EditProfilePage(ProfileModel pm)
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Dark-theme backgrounds are set only on iOS.
                if (Application.Current.RequestedTheme == OSAppTheme.Dark)
                {
                    this.BackgroundColor = Color.Black;
                    TableViewOfDetails.BackgroundColor = Color.Black;
                }
            }
            ProfileModel = pm;
            CellTitle.Text = pm.Name;
            CellHost.Text = pm.Host;
            if (String.IsNullOrEmpty(pm.Password))
                CellPassword.Text = "";
            else
                CellPassword.Text = pm.Password;
            CellPassword.Text = pm.Password;
            CellUserName.Text = pm.UserName;
            // Each known BindDigest string checks one radio button; any other value checks none
            // here.
            if (pm.BindDigest == "DIGEST-MD5-PLAIN")
                RadioButtonRSA.IsChecked = true;
            else if (pm.BindDigest== "DIGEST-MD5-SSL")
                RadioButtonMD5.IsChecked = true;
            else if (pm.BindDigest == "SIMPLE-PLAIN")
                RadioButtonNone.IsChecked = true;
            else if (pm.BindDigest == "SIMPLE-SSL")
                RadioButtonSSL.IsChecked = true;
        }

        private bool HasSameTitle(ProfileModel a)
        {
            // Trimmed, to match how SaveButton_Click stores Name.
            return a.Name == CellTitle.Text.Trim();
        }

        private bool IsEditedProfile(ProfileModel a)
        {
            return a.Name == ProfileModel.Name;
        }

        async void SaveButton_Click(object sender, EventArgs e)
        {
            // Checks run in order and the first empty field stops the save.
            if (string.IsNullOrEmpty(CellTitle.Text))
            {
                await DisplayAlert("Error", "Please enter a title", "OK");
                return;
            }
            if (string.IsNullOrEmpty(CellUserName.Text))
            {
                await DisplayAlert("Error", "Please enter a user name", "OK");
                return;
            }
            if (string.IsNullOrEmpty(CellHost.Text))
            {
                await DisplayAlert("Error", "Please enter a host name or IP address", "OK");
                return;
            }
            var pm = new ProfileModel();
            pm.Name = CellTitle.Text.Trim();
            pm.UserName = CellUserName.Text.Trim();
            pm.Host = CellHost.Text.Trim();
            if (string.IsNullOrEmpty(CellPassword.Text))
                pm.Password = "";
            else
                pm.Password = CellPassword.Text.Trim();
            // With no radio checked, BindDigest is not assigned here.
            if (RadioButtonRSA.IsChecked == true)
                pm.BindDigest = "DIGEST-MD5-PLAIN";
            else if (RadioButtonMD5.IsChecked == true)
                pm.BindDigest = "DIGEST-MD5-SSL";
            else if (RadioButtonNone.IsChecked == true)
                pm.BindDigest = "SIMPLE-PLAIN";
            else if (RadioButtonSSL.IsChecked == true)
                pm.BindDigest = "SIMPLE-SSL";

            try
            {
                var apvm = new AddProfileViewModel();
                // getProfiles fills TheProfiles before it is searched.
                apvm.getProfiles();

                // Renaming "A" to "B" when "B" exists is rejected; keeping "A" matches its own
                // entry but passes, since the name is unchanged.
                if (apvm.TheProfiles.Where(HasSameTitle).ToList().Count >= 1 && (ProfileModel.Name != pm.Name))
                {
                    await DisplayAlert("Error", "There is already a profile with that name, pick another name", "OK");
                    return;
                }

                // Replaces the stored entry named like the original profile, so a rename keeps its
                // position.
                apvm.TheProfiles[apvm.TheProfiles.IndexOf(apvm.TheProfiles.Where(IsEditedProfile).FirstOrDefault())] = pm;
                // Only runs after the replacement succeeded.
                apvm.saveProfiles();
                Acr.UserDialogs.UserDialogs.Instance.Toast("Changes saved");
            }
            catch (Exception)
            {
            }
        }
    }
}
