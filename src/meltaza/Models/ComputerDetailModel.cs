/*
 * Holds the display fields of one computer entry as settable properties, using strings for
 * directory values and Xamarin.Forms ImageSource for two images. Nothing here fills, validates or
 * converts the values.
 */
using System;
using Xamarin.Forms;

namespace meltaza.Models
{
    public class ComputerDetailModel
    {
        /// <summary>
        /// Each backing field is read and written only through its property, and there is no change
        /// notification, so a view bound to an instance won't see a set made after binding.
        /// </summary>
        string name;
        string dnsHostName;
        string distName;
        /// <summary>
        /// UserAccountControl and its Binary counterpart are separate strings, so setting one does
        /// not update the other.
        /// </summary>
        string userAccountControl;
        string userAccountControlBinary;
        string dcType;
        string description;
        string operatingSystem;
        string operatingSystemVersion;
        string operatingSystemServicePack;
        string whenCreated;
        string whenChanged;
        string sid;
        string msmcsAdmpwd;
        string msmcsAdmpwdExpirationTime;
        string passwordLastSet;
        string lastLogOff;
        string lastLogOn;
        /// <summary>
        /// This field and computerTypeImage hold images rather than text, which is why the file
        /// needs Xamarin.Forms.
        /// </summary>
        ImageSource accountIsEnabledDisabled;
        string canonicalName;
        bool showActionOption;
        ImageSource computerTypeImage;
        bool isDeleted;

        public string Name { get => name; set => name = value; }
        public string DNSHostName { get => dnsHostName; set => dnsHostName = value; }
        /// <summary>
        /// Exposed as DistinguishedName, though its backing field is distName.
        /// </summary>
        public string DistinguishedName { get => distName; set => distName = value; }
        public string UserAccountControl { get => userAccountControl; set => userAccountControl = value; }
        public string UserAccountControlBinary { get => userAccountControlBinary; set => userAccountControlBinary = value; }
        public string DCType { get => dcType; set => dcType = value; }
        public string Description { get => description; set => description = value; }
        public string OperatingSystem { get => operatingSystem; set => operatingSystem = value; }
        public string OperatingSystemVersion { get => operatingSystemVersion; set => operatingSystemVersion = value; }
        public string OperatingSystemServicePack { get => operatingSystemServicePack; set => operatingSystemServicePack = value; }
        public string WhenCreated { get => whenCreated; set => whenCreated = value; }
        public string WhenChanged { get => whenChanged; set => whenChanged = value; }
        public string SID { get => sid; set => sid = value; }
        /// <summary>
        /// These two keep lowercase underscored names, so any binding path or lookup by name must
        /// spell them exactly.
        /// </summary>
        public string ms_mcs_admpwd { get => msmcsAdmpwd; set => msmcsAdmpwd = value; }
        public string ms_mcs_admpwdexpirationtime { get => msmcsAdmpwdExpirationTime; set => msmcsAdmpwdExpirationTime = value; }
        public string PasswordLastSet { get => passwordLastSet; set => passwordLastSet = value; }
        public string LastLogOff { get => lastLogOff; set => lastLogOff = value; }
        public string LastLogOn { get => lastLogOn; set => lastLogOn = value; }
        public ImageSource AccountIsEnabledDisabled { get => accountIsEnabledDisabled; set => accountIsEnabledDisabled = value; }
        public string CanonicalName { get => canonicalName; set => canonicalName = value; }
        /// <summary>
        /// ShowActionOption and IsDeleted stay false until they are set.
        /// </summary>
        public bool ShowActionOption { get => showActionOption; set => showActionOption = value; }
        public ImageSource ComputerTypeImage { get => computerTypeImage; set => computerTypeImage = value; }
        public bool IsDeleted { get => isDeleted; set => isDeleted = value; }
    }
}
