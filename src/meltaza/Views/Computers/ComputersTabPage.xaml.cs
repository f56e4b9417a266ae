/*
 * Builds a two-tab page for one computer: a password tab wrapped in its own NavigationPage and an
 * attributes tab. Both tabs are passed this page so they can call back into it. Switching tabs
 * shows the navigation bar again, and GoBack pops this page from the enclosing navigation stack.
 */
using System;
using Xamarin.Forms;
using meltaza.Models;
using meltaza.Localizations;
using Xamarin.Forms.Xaml;

namespace meltaza.Views.Computers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComputersTabPage : TabbedPage
    {
        ComputerModel _computer;
        public ComputersTabPage(ComputerModel computer)
        {
            InitializeComponent();

            // The black background is applied only on Android in dark theme, and other platforms
            // keep the default.
            if (Device.RuntimePlatform == Device.Android && Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                BackgroundColor = Color.Black;
            }

            _computer = computer;

            var tab1 = new ComputersListDetailPage(computer, this);
            var tab2 = new ComputerAttributesPage(computer, this);

            tab2.Title = AppResources.Attributes;
            tab2.IconImageSource = ImageSource.FromFile("ic_assignment_white.png");

            var navigationPage = new NavigationPage(tab1);
            navigationPage.Title = AppResources.Password;
            navigationPage.IconImageSource = ImageSource.FromFile("ic_lock_white.png");

            this.Children.Add(navigationPage);
            this.Children.Add(tab2);

            this.CurrentPageChanged += TabPageChanged;

            this.Title = _computer.Name;
        }

        /// <summary>
        /// Any tab switch restores the navigation bar.
        /// </summary>
        void TabPageChanged(object sender, EventArgs e)
        {
            ShowHideNavigationPage(true);
        }

        public void ShowHideNavigationPage(bool value)
        {
            // This targets the tabbed page itself, not the inner NavigationPage, so it toggles the
            // bar of the stack that holds this page.
            NavigationPage.SetHasNavigationBar(this, value);
        }

        async public void GoBack()
        {
            await this.Navigation.PopAsync(true);
        }
    }
}
