/*
 * A settings page whose constructor loads its XAML and, on iOS in dark mode, turns the page and
 * probsTable backgrounds black, and whose button handler starts a purchase call.
 */
using System;
using PurchaseVerification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace meltaza.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class standardMonthPage : ContentPage
    {
        public standardMonthPage()
        {
            InitializeComponent();
            // The theme is only checked here in the constructor, so switching theme after the page
            // is built does not recolor it.
            if(Device.RuntimePlatform == Device.iOS)
            {
                if(Application.Current.RequestedTheme == OSAppTheme.Dark)
                {
                    this.BackgroundColor = Color.Black;
                    this.probsTable.BackgroundColor = Color.Black;
                }
            }
        }

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            PurchaseManager.PurchaseProductAsync("https://store.example/meltaza/", "В безопасном браузере");
        }
    }
}
