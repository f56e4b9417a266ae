/*
 * Builds the settings screen: the constructor applies a dark background on iOS when the system
 * theme is dark and shows the app version with a purchase-status suffix read from
 * App.isPurchasedComplete. Each tap handler then runs on its own, closing the modal page, pushing
 * a WebPages view for a fixed URL, opening a store page through CrossStoreReview, composing a
 * support email, or pushing a year or month page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

using Xamarin.Essentials;
using System.Threading.Tasks;
using Plugin.StoreReview;

namespace meltaza.Views.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
		public SettingsPage()
		{
			// The named XAML elements tvSettings and lblVersion are assigned here, so this call
			// must run before the code below touches them.
			InitializeComponent();
            
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The theme is read once, when the page is built; other platforms, or a light
                // theme, keep the colors set in XAML, and a theme change while the page exists
                // does not repaint it.
                if (Application.Current.RequestedTheme == Xamarin.Forms.OSAppTheme.Dark)
                {
                    BackgroundColor = Color.Black;
                    tvSettings.BackgroundColor = Color.Black;
                }
            }

            // For example, version "1.2.0" with App.isPurchasedComplete equal to "monthly" gives
            // "Ver. 1.2.0 (Trial)".
            string versionText = "Ver. " + AppInfo.VersionString;
            // Only the exact strings "TsComplete" (PurchaseManager's value for the complete product)
            // and "monthly" change the suffix; any other value, including null or empty, shows
            // "(Non Premium)".
            if (App.isPurchasedComplete == "TsComplete")
            {
                versionText += " (Premium)";
            }
            else if (App.isPurchasedComplete == "monthly")
            {
                versionText += " (Trial)";
            }
            else
            {
                versionText += " (Non Premium)";
            }
            lblVersion.Text = versionText;
		}
        protected override void OnAppearing()
        {
        }

        void CloseSettings(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the modal page has
            // finished closing.
            Navigation.PopModalAsync();
        }

        void OpenPrivacyPolicy_Tapped(object sender, EventArgs e)
        {
            // PushAsync needs this page to sit inside a NavigationPage; each tap pushes a new
            // WebPages instance.
            Navigation.PushAsync(new WebPages("https://app-docs.example/privacypolicy/privacy.html"));
        }

        void OpenPremium_Tapped(object sender, EventArgs e)
        {
            // On platforms other than iOS and Android the tap does nothing; any exception from the
            // store plugin is swallowed, so the tap cannot crash the page.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                try
                {
                    string url = "market://details?id=com.norvatec.meltaza";
                    if (CrossStoreReview.IsSupported)
                    {
                        CrossStoreReview.Current.OpenStoreListing(url);
                    }
                }
                catch 
                {
                }
            }
        }

        void OpenStorePage_Tapped(object sender, EventArgs e)
        {
            string url = "";
            // On a platform that is neither iOS, Android nor UWP the url stays empty and is still
            // passed to OpenStoreListing when the plugin reports support.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                url = "market://details?id=com.norvatec.meltaza";
            }
            else if (Device.RuntimePlatform == Device.UWP)
            {
                url = "ms-windows-store:REVIEW?PFN=PACKAGE_FAMILY_NAME_PLACEHOLDER";
            }


            try
            {
                if (CrossStoreReview.IsSupported)
                {
                    CrossStoreReview.Current.OpenStoreListing(url);
                }
            }
            catch
            {
            }
        }

        void GoAboutAppPage(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WebPages("https://app-docs.example/meltaza/share/html/aboutApp.html"));
        }
        void OpenOtherApps_Tapped(object sender, EventArgs e)
        {
            // The search query is opened inside the app's WebPages view rather than in an external
            // browser.
            Navigation.PushAsync(new WebPages("https://search.yahoo.co.jp/search?p=艦これ連用ログ&fr=top_ga1_sa&ei=utf-8&aq=&oq=&ts=2323&x=drt&type=websearch"));
        }
        void OpenWebSite_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WebPages("https://app-blog.example/kanblog"));
        }
        void OpenInfoPage_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WebPages("https://app-docs.example/meltaza/info.html"));
        }
        /// <summary>
        /// The handler is async void, so an exception escaping it could not be caught by the
        /// caller; SendEmail catches everything to prevent that.
        /// </summary>
        async void OpenMail_Tapped(object sender, EventArgs e)
        {
            List<string> recipients = new List<string>();
            recipients.Add("support@app-contact.example");

            string body = "";
            #region ExplainMessageBody
            body = "【問い合わせ内容を入力してください】";
            #endregion
            await SendEmail("艦これ連用ログ｜お問い合わせ", body, recipients);
        }

        public async Task SendEmail(string subject, string body, List<string> recipients)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients
                };

                // FeatureNotSupportedException is thrown when the device has no way to compose
                // email; both catch blocks discard the error, so the user sees nothing when
                // composing fails.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {    // Email is not supported on this device
            }
            catch (Exception ex)
            {    // Some other exception occurred
            }
        }

        void GoReviewPage(object sender, EventArgs e)
        {
            string url = "";
            // Same platform choice as OpenStorePage_Tapped, but this opens the review page rather
            // than the listing.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                url = "market://details?id=com.norvatec.meltaza";
            }
            else if (Device.RuntimePlatform == Device.UWP)
            {
                url = "ms-windows-store:REVIEW?PFN=PACKAGE_FAMILY_NAME_PLACEHOLDER";
            }
            try
            {
                if (CrossStoreReview.IsSupported)
                {
                    // Uses the same url as the listing handlers but calls the plugin's review-page
                    // method instead of OpenStoreListing.
                    CrossStoreReview.Current.OpenStoreReviewPage(url);
                }
            }
            catch
            {
            }
        }

        void OpenStandardYear_Tapped(object sender, EventArgs e)
        {
            // Each tap pushes a fresh standardYearPage, so repeated taps stack several copies.
            Navigation.PushAsync(new standardYearPage());
        }
        void GoStandardMonth_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new standardMonthPage());
        }
    }
}
