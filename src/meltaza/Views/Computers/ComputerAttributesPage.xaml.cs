/*
 * Displays attributes for one computer. The constructor keeps the computer and tab page and binds
 * the page to a new view model, and each time the page appears it queries attributes by the
 * computer's SamAccountName and assigns them to that view model.
 */
using meltaza.Models;
using Repositories;
using AttributeBindings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace meltaza.Views.Computers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComputerAttributesPage : ContentPage
    {
        private ComputersTabPage tabpage;
        private ComputerModel computer;
        private AttributesViewModel viewModel;
        public ComputerAttributesPage(ComputerModel computer, ComputersTabPage tabpage)
        {
            InitializeComponent();
            // Only iOS in dark theme gets a black background; otherwise it is left unchanged here.
            if (Device.RuntimePlatform == Device.iOS && Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                 BackgroundColor = Color.Black;
            }
            this.computer = computer;
            this.tabpage = tabpage;
            viewModel = new AttributesViewModel();
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so returning to the page queries again rather than
            // reusing the earlier result.
            var attributes = LdapAttributeReader.QueryAttributes(computer.SamAccountName);
            viewModel.Attributes = attributes;
        }
    }
}
