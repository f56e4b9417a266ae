/*
 * Splash page shown while the app starts; on iOS in dark mode its background becomes black, and
 * other platforms and themes keep the background set in XAML.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace meltaza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        public LoadingPage()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (Application.Current.RequestedTheme == OSAppTheme.Dark)
                {
                    BackgroundColor = Color.Black;
                }
            }
        }
    }
}
