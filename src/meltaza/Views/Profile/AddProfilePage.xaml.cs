/*
 * Collects a new connection profile from entry fields, validates it and adds it to the saved
 * profile list. On the add button, name, username and host are checked in turn. A view model then
 * loads the existing profiles, and HasSameName rejects a duplicate name. Otherwise the new profile
 * and its chosen bind method are added, saved and the page is popped.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using meltaza.Models;
using meltaza.ViewModels;

namespace meltaza.Views.Profile {
	/// <summary>
	/// Add profile page
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddProfilePage : ContentPage {
		/// <summary>
		/// Constructor
		/// </summary>
		public AddProfilePage ()
		{
			InitializeComponent ();

			// Only iOS in dark theme gets a black page and table background.
			if(Device.RuntimePlatform == "iOS" && Application.Current.RequestedTheme == OSAppTheme.Dark) {
                this.BackgroundColor = Color.Black;
				TheTable.BackgroundColor = Color.Black;
			}
		}

		/// <summary>
		/// Add profile
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event.</param>
		async void AddButton_Clicked(System.Object sender, System.EventArgs e)
        {
			// Checks stop at the first empty field, so one click shows at most one alert.
			if (string.IsNullOrEmpty (PName.Text)) {
				await DisplayAlert ("Error", "Please type a profile name.", "Okay");
			} else if (string.IsNullOrEmpty (PUserName.Text)) {
				await DisplayAlert ("Error", "Please type a username.", "Okay");
			} else if (string.IsNullOrEmpty (PHost.Text)) {
				await DisplayAlert ("Error", "Please type a host address.", "Okay");
			} else {
				AddProfileViewModel viewModel = new AddProfileViewModel ();
				// getProfiles must run before the name check, which searches TheProfiles.
				viewModel.getProfiles ();
                // Ensures the the profile name is unique
				if (viewModel.TheProfiles.IndexOf (viewModel.TheProfiles.Where (HasSameName).FirstOrDefault ()) >= 0) {
					await DisplayAlert ("Error", "The profile name already exists.", "Okay");
				} else {
					ProfileModel profile = new ProfileModel ();
					profile.Name = PName.Text.Trim ();
					profile.UserName = PUserName.Text.Trim ();
					profile.Host = PHost.Text.Trim ();
					// An empty or null password is stored as an empty string.
					if (string.IsNullOrEmpty (PPassword.Text)) {
						profile.Password = "";
					} else {
						profile.Password = PPassword.Text.Trim ();
					}
					// All four buttons share one group, so at most one is checked. rbSimplePlain
					// starts checked, which gives "SIMPLE-PLAIN" as the default.
					if (rbDigestPlain.IsChecked) {
						profile.BindDigest = "DIGEST-MD5-PLAIN";
					} else if (rbDigestSSL.IsChecked) {
						profile.BindDigest = "DIGEST-MD5-SSL";
					} else if(rbSimplePlain.IsChecked) {
						profile.BindDigest = "SIMPLE-PLAIN";
					} else if(rbSimpleSSL.IsChecked) {
						profile.BindDigest = "SIMPLE-SSL";
					}
					viewModel.TheProfiles.Add (profile);
					// saveProfiles runs after Add so the new entry is included; PopAsync is not
					// awaited.
					viewModel.saveProfiles ();

					Navigation.PopAsync ();
				}
			}
        }


        bool HasSameName(ProfileModel profile)
        {
            // The comparison uses the trimmed name, the same form stored as the profile name, and
            // is case-sensitive. For example, " Home " matches an existing "Home", but "home" does
            // not.
            return profile.Name == PName.Text.Trim();
        }
    }
}
