using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using LdapAuthentication;
using Xamarin.Forms;

namespace adsignify.ViewModels
{
    /// <summary>
    /// The login page's entries and bind mode, and the sign-in itself. LdapLogin sets BaseDomain
    /// and BaseSchema and publishes this model on App, where a resume signs in with it again.
    /// </summary>
    public class LoginViewModel : INotifyPropertyChanged
    {
        string _Username;
        string _Password;
        string _Host;
        bool _Simple_IsPlain;
        bool _Simple_IsSSL;
        bool _DigestMD5_IsPlain;
        bool _DigestMD5_IsSSL;

        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => { };

        public LoginViewModel()
        {
            LoginCommand = new Command(OnLogin);
        }

        public string Username { get => _Username; set { _Username = value; PropertyChanged(this, new PropertyChangedEventArgs("Username")); } }
        public string Password { get => _Password; set { _Password = value; PropertyChanged(this, new PropertyChangedEventArgs("Password")); } }
        public string Host { get => _Host; set { _Host = value; PropertyChanged(this, new PropertyChangedEventArgs("Host")); } }
        public bool Simple_IsPlain { get => _Simple_IsPlain; set { _Simple_IsPlain = value; PropertyChanged(this, new PropertyChangedEventArgs("Simple_IsPlain")); } }
        public bool Simple_IsSSL { get => _Simple_IsSSL; set { _Simple_IsSSL = value; PropertyChanged(this, new PropertyChangedEventArgs("Simple_IsSSL")); } }
        public bool DigestMD5_IsPlain { get => _DigestMD5_IsPlain; set { _DigestMD5_IsPlain = value; PropertyChanged(this, new PropertyChangedEventArgs("DigestMD5_IsPlain")); } }
        public bool DigestMD5_IsSSL { get => _DigestMD5_IsSSL; set { _DigestMD5_IsSSL = value; PropertyChanged(this, new PropertyChangedEventArgs("DigestMD5_IsSSL")); } }

        public string BaseDomain { get; set; }

        public string BaseSchema { get; set; }

        public ICommand LoginCommand { get; }

        /// <summary>
        /// Signs in under a loading dialog, as App.Login does, then opens the computers page as
        /// App.OnStart does for a signed-in user. A failed sign-in shows its message and the login
        /// page stays.
        /// </summary>
        async void OnLogin()
        {
            try
            {
                using (var progress = UserDialogs.Instance.Loading("", null, null, true))
                {
                    await Task.Delay(100);
                    LdapLogin.Login(this);
                }
                Application.Current.MainPage = new NavigationPage(new meltaza.Views.Computers.ComputersPage());
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
            }
        }
    }
}
