/*
 * Sets up a purchase page: once the XAML loads, the button, section titles and labels take their
 * text from the string table by numeric ID, and tapping the button starts a purchase with two
 * table strings.
 */
using System;
using PurchaseVerification;
using ResourceHost;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace meltaza.Views.Settings {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class standardYearPage : ContentPage {
		public standardYearPage() {
			InitializeComponent();
			// Must follow InitializeComponent, which creates the named controls that get their
			// text here.
			ApplyStrings();
			// Black replaces the XAML colors only when the platform matches and the theme is dark.
			if (Device.RuntimePlatform == StringTable.GetString(1044) && Application.Current.RequestedTheme == OSAppTheme.Dark) {
				BackgroundColor = Color.Black;
				featuresTable.BackgroundColor = Color.Black;
			}
		}

		private void ApplyStrings() {
			subscribeButton.Text = StringTable.GetString(4884);
			subscribeButton.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString(StringTable.GetString(1772));
			// The table string is a resource key, and a missing key throws.
			subscribeButton.BackgroundColor = (Color)Application.Current.Resources[StringTable.GetString(666)];

			firstSection.Title = StringTable.GetString(4902);
			firstLabel1.Text = StringTable.GetString(6638);
			firstLabel2.Text = StringTable.GetString(5006);
			firstLabel3.Text = StringTable.GetString(6722);
			firstLabel4.Text = StringTable.GetString(6776);

			secondSection.Title = StringTable.GetString(5226);
			secondLabel1.Text = StringTable.GetString(5240);
			secondLabel2.Text = StringTable.GetString(5382);
			secondLabel3.Text = StringTable.GetString(5626);
			secondLabel4.Text = StringTable.GetString(5886);
			secondLabel5.Text = StringTable.GetString(6150);
		}

		private void OnSubscribeClicked(object sender, EventArgs e) {
			// The purchase is started without await, so the handler returns at once.
			PurchaseManager.PurchaseProductAsync(StringTable.GetString(6452), StringTable.GetString(978));
		}
	}
}
