/*
 * A detail page for one directory computer entry: it shows the entry's LAPS password and
 * expiration time, and lets the user change that expiration or pass the password on. The
 * constructor builds the menu and sets the binding context. OnAppearing fills the header labels
 * from ActiveDirectoryService and then calls refreshLayout, which loads the entry again and fills
 * the detail labels. The expiration actions write one attribute through App.Connection.Modify and
 * then call refreshLayout. The password actions read Vm.Detail, which refreshLayout keeps current,
 * and hand the password to the clipboard, the email composer or the SMS composer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Configuration;
using Meltaza.ComputerDetail;
using Meltaza.Ldap;
using Novell.Directory.Ldap;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using meltaza.Models;

namespace meltaza.Views.Computers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComputersListDetailPage : ContentPage
    {
        ComputersTabPage Tabpage;
        ComputerModel Computer;
        ComputerDetailViewModel Vm;
        ComputerDetailListList menuList;
        /// <summary>
        /// Set true at construction and false once the first OnAppearing has finished.
        /// </summary>
        bool firstInit;
        public ObservableCollection<ComputerDetailListList> listMenu { get; set; }

        public ComputersListDetailPage(ComputerModel computer, ComputersTabPage tabpage)
        {
            InitializeComponent();
            listMenu = new ObservableCollection<ComputerDetailListList>();
            firstInit = true;
            // The theme is checked only here, on iOS, so a theme change after the page is built is
            // not applied.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (Application.Current.RequestedTheme == OSAppTheme.Dark)
                {
                    BackgroundColor = Color.Black;
                    DetailsTable.BackgroundColor = Color.Black;
                }
            }

            // The menu is first built with no computer detail; refreshLayout rebuilds it from the
            // loaded detail when the page appears.
            menuList = new ComputerDetailListList();
            menuList.setMenuItems();
            listMenu = menuList.MenuItems;
            Computer = computer;
            Tabpage = tabpage;
            Vm = new ComputerDetailViewModel();
            // Bindings in the page's XAML resolve against the page itself, including listMenu.
            BindingContext = this;
        }

        /// <summary>
        /// Runs on every appearance, so the directory is queried again each time the page comes
        /// back into view.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage.SetHasNavigationBar(this, false);
            Tabpage.ShowHideNavigationPage(true);

            // The header labels below are set only here, so they keep their values after an
            // expiration change until the page appears again.
            var computerDetail = ActiveDirectoryService.FindComputerDetail(Computer.DistinguishedName);
            Vm.Detail = computerDetail;
            ImgComputerType.Source = computerDetail.ComputerTypeImage;
            LblComputerName.Text = computerDetail.Name;
            LblDcType.Text = computerDetail.DCType;
            LblDomainType.Text = computerDetail.CanonicalName;
            ImgAccountEnabledDisabled.Source = computerDetail.AccountIsEnabledDisabled;
            refreshLayout();
            firstInit = false;
        }

        void refreshLayout()
        {
            // This queries the directory again instead of reusing the result from OnAppearing, so
            // after a Modify the page shows fresh values. It also keeps Computer.DistinguishedName
            // and Vm.Detail, which the password actions read, in step with the directory.
            var computerDetail = ActiveDirectoryService.FindComputerDetail(Computer.DistinguishedName);
            Computer.DistinguishedName = computerDetail.DistinguishedName;
            Vm.Detail = computerDetail;

            // Rebuilds the menu from the fresh detail and points listMenu at the rebuilt items
            // before the binding context is assigned again.
            menuList.setMenuItems(computerDetail);
            listMenu = menuList.MenuItems;
            BindingContext = this;

            //Details
            LblLapPWExpired.Text = computerDetail.ms_mcs_admpwdexpirationtime;
            LblLapPassword.Text = computerDetail.ms_mcs_admpwd;
            LblDNSName.Text = computerDetail.DNSHostName;
            LblComputerDescription.Text = computerDetail.Description;
            LblOSName.Text = computerDetail.OperatingSystem;
            LblOSVersion.Text = computerDetail.OperatingSystemVersion;
            LblOSServicePack.Text = computerDetail.OperatingSystemServicePack;
        }

        async void MoreButton_Clicked(object a, EventArgs p)
        {
            // The actions run only when App.isPurchased differs from the empty string or
            // App.demoVersion is true; otherwise only a toast is shown.
            if (App.isPurchased != "" || App.demoVersion == true)
            {
                // DisplayActionSheet returns the text of the tapped button, so each case must
                // match its button string exactly; cancelling falls through to default.
                var actionSheetMenu = await DisplayActionSheet("Mehr Aktionen", "Abbrechen", null, "Ablaufdatum entfernen", "Ablaufdatum in 30 Min setzen", "Ablaufdatum in 60 Min setzen", "Ablaufdatum in 2 Stunden setzen", "Ablaufdatum in 24 Stunden setzen", "Ablaufdatum in 3 Tagen setzen", "Ablaufdatum in 7 Tagen setzen");
                switch (actionSheetMenu)
                {
                    case "Ablaufdatum entfernen":
                        var confirmed = await DisplayAlert("Mehr Aktionen", "Möchten Sie das LAPS-Ablaufdatum wirklich ändern?", "Ja", "Nein");

                        if (confirmed)
                        {
                            try
                            {
                                // This option writes the current moment as the expiration time
                                // rather than clearing the attribute.
                                var attributeName = ConfigurationValues.GetLapsExpirationTimeAttribute();
                                var attributeDate = DateTime.Now;
                                // ToFileTimeUtc converts the local time to UTC and counts
                                // 100-nanosecond intervals since 1601-01-01, and that number is
                                // stored as its decimal string.
                                var attributeLDAP = attributeDate.ToFileTimeUtc();

                                var newAttribute = new LdapAttribute(attributeName, attributeLDAP.ToString());
                                var newattributeReplace = new LdapModification(LdapModification.Replace, newAttribute);
                                // Replace overwrites every existing value of the attribute on the
                                // entry. If Modify throws, refreshLayout is skipped and an error
                                // alert is shown instead.
                                App.Connection.Modify(Vm.Detail.DistinguishedName, newattributeReplace);
                                refreshLayout();
                            }
                            catch (Exception e)
                            {
                                await DisplayAlert("Fehler", "Beim Ändern des Ablaufdatum ist ein Fehler aufgetreten", "ok");
                            }
                        }
                        break;
                    case "Ablaufdatum in 30 Min setzen":
                        // The argument is in hours, so 0.5 is 30 minutes, 72 is three days and 168
                        // is seven days.
                        await ExtendLaps(0.5);
                        break;
                    case "Ablaufdatum in 60 Min setzen":
                        await ExtendLaps(1);
                        break;
                    case "Ablaufdatum in 2 Stunden setzen":
                        await ExtendLaps(2);
                        break;
                    case "Ablaufdatum in 24 Stunden setzen":
                        await ExtendLaps(24);
                        break;
                    case "Ablaufdatum in 3 Tagen setzen":
                        await ExtendLaps(72);
                        break;
                    case "Ablaufdatum in 7 Tagen setzen":
                        await ExtendLaps(168);
                        break;
                    default:
                        break;
                }

                // The local function is shared by the six timed options and asks for the same
                // confirmation as the option above.
                async Task ExtendLaps(double hours)
                {
                    var confirmed = await DisplayAlert("Mehr Aktionen", "Möchten Sie das LAPS-Ablaufdatum wirklich ändern?", "Ja", "Nein");

                    if (confirmed)
                    {
                        try
                        {
                            var attributeName = ConfigurationValues.GetLapsExpirationTimeAttribute();
                            var attributeDate = DateTime.Now;
                            // Example: at 14:00 local time with hours 0.5, the expiration becomes
                            // 14:30 local, which is then converted to a UTC file time.
                            attributeDate = attributeDate.AddHours(hours);
                            var attributeLDAP = attributeDate.ToFileTimeUtc();

                            var newAttribute = new LdapAttribute(attributeName, attributeLDAP.ToString());
                            var newattributeReplace = new LdapModification(LdapModification.Replace, newAttribute);
                            // The target entry comes from Vm.Detail.DistinguishedName, which the
                            // last refreshLayout set from the directory.
                            App.Connection.Modify(Vm.Detail.DistinguishedName, newattributeReplace);
                            refreshLayout();
                        }
                        catch (Exception e)
                        {
                            await DisplayAlert("Fehler", "Beim Ändern des Ablaufdatum ist ein Fehler aufgetreten", "ok");
                        }
                    }
                }
            }
            else
            {
                UserDialogs.Instance.Toast("Bestellen Sie die App, um mehr Aktionen freizuschalten");
            }
        }

        async void btnChangePassword_Clicked(object sender, EventArgs e)
        {

            // Same gate as in MoreButton_Clicked.
            if (App.isPurchased != "" || App.demoVersion == true)
            {
                //Copy Password
                var actionSheetMenu = await DisplayActionSheet("Passwort Aktionen", "Abbrechen", null, "LAPS Password kopieren", "LAPS PASSWORD per E-Mail versenden", "LAPS PASSWORD per SMS versenden");
                switch (actionSheetMenu)
                {
                    case "LAPS Password kopieren":

                        // This copies the password from what refreshLayout last read.
                        await Clipboard.SetTextAsync(Vm.Detail.ms_mcs_admpwd);
                        UserDialogs.Instance.Toast("Password in Zwischenablage kopiert!");
                        break;

                    case "LAPS PASSWORD per E-Mail versenden":

                        // The recipient list holds one entry, an empty string.
                        var recipients = new List<string>();
                        recipients.Add("");
                        // The body carries the password and its expiration text exactly as
                        // refreshLayout last read them.
                        var body = "LAPS-PWD: " + Vm.Detail.ms_mcs_admpwd + "\n" +
                           "LAPS-Expires: " + Vm.Detail.ms_mcs_admpwdexpirationtime + "\n" +
                           "---------------------------------\n" +
                           "Email made with AD-LAPS-Inspect";
                        await SendEmail("LAPS Password", body, recipients);
                        break;
                    case "LAPS PASSWORD per SMS versenden":
                        // SendSms already catches its own exceptions; anything else thrown while
                        // building the text is discarded here as well.
                        try
                        {
                            var smsBody = "LAPS-PWD: " + Vm.Detail.ms_mcs_admpwd + "\n" +
                           "LAPS-Expires: " + Vm.Detail.ms_mcs_admpwdexpirationtime + "\n" +
                           "---------------------------------\n" +
                           "Email made with AD-LAPS-Inspect";
                            await SendSms(smsBody, "");
                        }
                        catch (Exception u)
                        {

                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                UserDialogs.Instance.Toast("Bestellen Sie die App, um mehr Aktionen freizuschalten");
            }


        }

        /// <summary>
        /// Opens the platform email composer with the given fields; the message is only sent if the
        /// user sends it there.
        /// </summary>
        public async Task SendEmail(string subject, string body, List<string> recipients)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients,
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
            }
            catch (Exception ex)
            {
                // Some other exception occurred
            }
        }

        /// <summary>
        /// Opens the platform SMS composer with the text and a single recipient; as in SendEmail,
        /// every exception is caught and discarded.
        /// </summary>
        public async Task SendSms(string messageText, string recipient)
        {
            try
            {
                await Sms.ComposeAsync(new SmsMessage(messageText, new[] { recipient }));
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Sms is not supported on this device
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }
        }
    }
}
