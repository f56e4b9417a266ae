/*
 * Login screen whose entries and bind-mode radio buttons are bound to a login view model and can
 * be filled from a saved profile. Each time the page appears it reloads the profiles into a picker
 * and selects the first one. Selecting a profile copies its host, credentials and bind mode into
 * the view model and records it in App.ProfileLoggedIn. Typing in the username or host entry
 * clears the selection, which clears App.ProfileLoggedIn. Buttons push the settings, profile and
 * license pages.
 */
using System;
using meltaza.Models;
using meltaza.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;



namespace meltaza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {

        /// <summary>
        /// profilesViewModel supplies the saved profiles; vmodel is the binding context behind the
        /// entries, radio buttons and LoginCommand.
        /// </summary>
        AddProfileViewModel profilesViewModel;
        adsignify.ViewModels.LoginViewModel vmodel;
        public LoginPage()
        {
            profilesViewModel = new AddProfileViewModel();

            InitializeComponent();

            if (Device.RuntimePlatform == Device.UWP && Application.Current.RequestedTheme == OSAppTheme.Dark)
            { 
                this.BackgroundColor = Color.Black;
            }    

            NavigationPage.SetHasNavigationBar(this, false);

            vmodel = new adsignify.ViewModels.LoginViewModel();
            // The defaults leave exactly one of the four bind-mode flags set, Simple plain, before
            // any profile is chosen.
            vmodel.Simple_IsPlain = true;
            vmodel.Simple_IsSSL = false;
            vmodel.DigestMD5_IsSSL = false;
            vmodel.DigestMD5_IsPlain = false;
            BindingContext = vmodel;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Detached during the reload and attached again before the first profile is selected:
            // profilesPicker_SelectedIndexChanged detaches it while it fills the fields, so it is
            // attached once and filling them does not reset the picker.
            this.txtUsername.TextChanged -= Txt_TextChanged;
            this.txtHost.TextChanged -= Txt_TextChanged;
            profilesViewModel.getProfiles();
            profilesPicker.ItemsSource = profilesViewModel.TheProfiles;
            this.txtUsername.TextChanged += Txt_TextChanged;
            this.txtHost.TextChanged += Txt_TextChanged;
            if (profilesPicker.ItemsSource.Count > 0)
            {
                // Setting the index raises SelectedIndexChanged, which fills the entries from the
                // first profile.
                profilesPicker.SelectedIndex = 0;
            }
            if (profilesPicker.ItemsSource.Count == 0)
            {
                UserDialogs.Instance.Toast("There are no profiles yet.");
            }
        }
        void SettingsPage_Clicked(object a, EventArgs p)
        {
            Navigation.PushAsync(new Views.Settings.SettingsPage());
        }

        void profilesPicker_SelectedIndexChanged(object a, EventArgs p)
        {

            // Assigning vmodel.Host and Username updates the bound entries, which would raise
            // Txt_TextChanged and reset the picker to -1 halfway through filling them.
            this.txtUsername.TextChanged -= Txt_TextChanged;
            this.txtHost.TextChanged -= Txt_TextChanged;
            ProfileModel profile = new ProfileModel();
            if (profilesPicker.SelectedIndex < 0)
            {
                // An index of -1 comes from Txt_TextChanged after a manual edit, so no saved
                // profile applies any longer.
                App.ProfileLoggedIn = null;
                return;
            }

            else

            {
                profile = profilesViewModel.TheProfiles[profilesPicker.SelectedIndex];
            }

            vmodel.Host = profile.Host;
            vmodel.Username = profile.UserName;
            vmodel.Password = profile.Password;
            // All four flags are cleared first so that at most one is true afterwards; a
            // BindDigest that matches none of the four strings leaves all of them false.
            vmodel.DigestMD5_IsPlain = false;
            vmodel.DigestMD5_IsSSL = false;
            vmodel.Simple_IsPlain = false;
            vmodel.Simple_IsSSL = false;


            if (profile.BindDigest == "DIGEST-MD5-PLAIN")
            {
                vmodel.DigestMD5_IsPlain = true;
            }
            else if (profile.BindDigest == "DIGEST-MD5-SSL")

            {
                vmodel.DigestMD5_IsSSL = true;

            }
            else if (profile.BindDigest == "SIMPLE-PLAIN")

            {
                vmodel.Simple_IsPlain = true;

            }
            else if (profile.BindDigest == "SIMPLE-SSL")

            {
                vmodel.Simple_IsSSL = true;
            }

            // The profile is recorded only after the view model holds its values.
            App.ProfileLoggedIn = profile;
            this.txtUsername.TextChanged += Txt_TextChanged;
            this.txtHost.TextChanged += Txt_TextChanged;
        }
        void ProfilesPage_Clicked(object a, EventArgs p)
        {
            Navigation.PushAsync(new ProfilePage());
        }
        void Txt_TextChanged(object a, TextChangedEventArgs p)
        {
            // Editing either field means the entries may no longer match the saved profile, so the
            // selection is dropped.
            profilesPicker.SelectedIndex = -1;
        }
        void LicenseButton_Clicked(object a, EventArgs p)
        {
            Navigation.PushAsync(new Views.Settings.WebPages("LICENSE"));
        }
    }
}
