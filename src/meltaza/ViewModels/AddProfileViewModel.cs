using meltaza.Models;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Essentials;

namespace meltaza.ViewModels
{
    public class AddProfileViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        ObservableCollection<ProfileModel> _profiles;
        /// <summary>
        /// The change notification names "Profiles", not this property's name, and this class does
        /// not implement INotifyPropertyChanged.
        /// </summary>
        public ObservableCollection<ProfileModel> TheProfiles
        {
            get
            {
                return _profiles;
            }
            set
            {
                _profiles = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Profiles"));
            }
        }

        public AddProfileViewModel()
        {
            _profiles = new ObservableCollection<ProfileModel>();
        }

        /// <summary>
        /// async void: callers cannot await completion, so _profiles may still hold the empty list
        /// right after the call returns.
        /// </summary>
        async public void getProfiles()
        {
            try
            {
                var savedProfiles = await SecureStorage.GetAsync("profiles");
                // With nothing stored, the empty collection from the constructor stays in place.
                if (savedProfiles != null)
                {
                    var profiles = JsonConvert.DeserializeObject<ObservableCollection<ProfileModel>>(savedProfiles);
                    // Assigns the field directly, so no change notification fires and the
                    // collection instance is replaced rather than filled.
                    _profiles = profiles;
                }

            }
            catch(Exception e)
            {

            }
        }

        /// <summary>
        /// Writes the whole list as one JSON string under the same "profiles" key getProfiles
        /// reads.
        /// </summary>
        async public void saveProfiles()
        {
            var jsonString = JsonConvert.SerializeObject(_profiles);
            try
            {
                await SecureStorage.SetAsync("profiles", jsonString);
            }
            catch (Exception ex)
            {

            }
        }
    }
}
