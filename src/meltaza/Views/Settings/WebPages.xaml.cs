/*
 * Shows the given URL in a web view page, with a black background when the platform matches a
 * table string and the theme is dark.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace meltaza.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebPages : ContentPage
    {
        public WebPages(string url)
        {
            InitializeComponent();
            if (Device.RuntimePlatform == ResourceHost.StringTable.GetString(1044) && Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                BackgroundColor = Color.Black;
            }
            // Assigning the string converts it to a web view source, which starts loading the
            // page.
            _webView.Source = url;
        }
    }
}
