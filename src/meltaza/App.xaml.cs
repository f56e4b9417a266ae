/*
 * Keeps the app-wide sign-in state in static members: the LDAP connection, the login view model
 * kept for signing in again, the signed-in profile and the purchase and demo flags. At start a
 * loading page is shown, purchases are restored, and then the login page or the computers page is
 * chosen by whether the connection is open. On resume, a dropped connection is signed in again
 * from the saved view model. Logout closes the connection, clears the state and returns to the
 * login page.
 */
using Acr.UserDialogs;

using LdapAuthentication;

using meltaza.Models;
using meltaza.Views;

using PurchaseVerification;

using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace meltaza
{
    public partial class App : Application
    {
        public static Novell.Directory.Ldap.LdapConnection Connection { get; set; }
        public static adsignify.ViewModels.LoginViewModel LoginViewModel { get; set; }
        public static ProfileModel ProfileLoggedIn;
        public static int MaxPageSize { get; set; } = 0;
        public static string isPurchased = "";
        public static string isPurchasedComplete = "";
        public static bool demoVersion = false;

        public App()
        {
            InitializeComponent();
            Device.SetFlags(new[] { "Shapes_Experimental", "IndicatorView_Experimental" });

            VersionTracking.Track();
            // The loading page stays until OnStart has awaited the purchase restore and replaced
            // MainPage.
            MainPage = new LoadingPage();
        }

        protected override async void OnStart()
        {
            await PurchaseManager.RestorePurchasesAsync("PLACEHOLDER_1", "PLACEHOLDER_2");
            if (!IsUserLoggedIn())
            {
                MainPage = new NavigationPage(new LoginPage());
            }
            else
            {
                MainPage = new NavigationPage(new Views.Computers.ComputersPage());
            }
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            // Only signs in again when a view model from an earlier sign-in exists; without one,
            // the current page stays as it is.
            if (!IsUserLoggedIn() && LoginViewModel != null)
            {
                Login();
            }
        }

        public static bool IsUserLoggedIn()
        {
            bool isLoggedIn = false;
            // A connection object that exists but reports not connected counts as logged out, so a
            // dropped connection triggers a new sign-in on resume.
            if (Connection != null && Connection.Connected)
            {
                isLoggedIn = true;
            }
            return isLoggedIn;
        }
        public static void Logout()
        {
            try
            {
                if (Connection != null)
                {
                    if(LoginViewModel.DigestMD5_IsSSL)
                    {
                        Connection.StopTls();
                    }
                    Connection.Disconnect();
                }
            }
            catch (Exception ex)
            {

            }
            // These resets sit after the try, so they run and the login page is shown even when
            // StopTls or Disconnect throws.
            Connection = null;
            demoVersion = false;
            ProfileLoggedIn = null;
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }

        public async static void Login()
        {
            try
            {
                using (var progress = UserDialogs.Instance.Loading("", null, null, true))
                {
                    // The short delay lets the loading dialog appear before LdapLogin.Login runs,
                    // since that call is not awaited.
                    await Task.Delay(100);
                    if (LoginViewModel != null)
                    {
                        LdapLogin.Login(LoginViewModel);
                    }
                }
            }
            catch (Exception ex)
            {
                // Without a connection the computer pages can't search, so the login page is shown
                // with the reason, as a failed sign-in there shows it.
                Logout();
                await Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
            }
        }

    }
}
