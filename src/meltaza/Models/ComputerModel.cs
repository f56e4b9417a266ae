/*
 * Holds the display fields of one computer account as plain properties with no change
 * notification, so a view bound to them does not see later updates. The enabled state is kept as
 * an image rather than a flag, ready to show in a Xamarin.Forms view.
 */
using Xamarin.Forms;

namespace meltaza.Models
{
    public class ComputerModel
    {
        
        public ComputerModel()
        {

        }
        string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        string distinguishedName;
        public string DistinguishedName
        {
            get { return distinguishedName; }
            set { distinguishedName = value; }
        }

        string dNSHostName;
        public string DNSHostName
        {
            get { return dNSHostName; }
            set { dNSHostName = value; }
        }
        string samAccountName;
        public string SamAccountName
        {
            get { return samAccountName; }
            set { samAccountName = value; }
        }
        string canonicalName;
        public string CanonicalName
        {
            get { return canonicalName; }
            set { canonicalName = value; }
        }
        /// <summary>
        /// Stores whichever picture the caller chooses for the enabled or disabled state; nothing
        /// here derives it from the account.
        /// </summary>
        ImageSource accountIsEnabledDisabled;
        public ImageSource AccountIsEnabledDisabled
        {
            get { return accountIsEnabledDisabled; }
            set { accountIsEnabledDisabled = value; }
        }
    }
}
