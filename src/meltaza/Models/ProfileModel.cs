/*
 * Holds a connection profile (user name, display name, password, host and bind setting) and raises
 * PropertyChanged on each set so that bound views refresh. Every setter fires the event even when
 * the new value equals the old one.
 */
using System.ComponentModel;

namespace meltaza.Models
{
    public class ProfileModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ProfileModel()
        {
            // A no-op handler is subscribed at construction, so the setters can raise the event
            // without a null check. Outside code cannot remove this handler because it has no
            // reference to it, so it stays for the object's lifetime.
            PropertyChanged = (sender, args) => { };
        }
        string userName;
        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                PropertyChanged(this, new PropertyChangedEventArgs("UserName"));

            }
        }
        string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Name"));

            }
        }
        string password;
        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Password"));
            }
        }
        string host;
        public string Host
        {
            get { return host; }
            set
            {
                host = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Host"));
            }
        }
        string bindDigest;
        public string BindDigest
        {
            get { return bindDigest; }
            set
            {
                bindDigest = value;
                PropertyChanged(this, new PropertyChangedEventArgs("BindDigest"));
            }

        }
    }
}
