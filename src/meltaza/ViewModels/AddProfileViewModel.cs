/*
 * Keeps the saved profiles in one observable collection and moves them to and from SecureStorage
 * as JSON under the key "profiles". getProfiles replaces the collection's contents with the stored
 * list, and saveProfiles writes the current contents back. The instance created in the constructor
 * is reused throughout, so bindings to it stay valid.
 */
using meltaza.Models;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Essentials;

namespace meltaza.ViewModels
{
    public class AddProfileViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        ObservableCollection<ProfileModel> _profiles;
        public ObservableCollection<ProfileModel> TheProfiles
        {
            get
            {
                return _profiles;
            }
            set
            {
                _profiles = value;
                PropertyChanged(this, new PropertyChangedEventArgs("TheProfiles"));
            }
        }

        public AddProfileViewModel()
        {
            _profiles = new ObservableCollection<ProfileModel>();
        }

        /// <summary>
        /// async void: callers cannot await completion, so _profiles may still be empty right after
        /// the call returns; it is filled in place, so a view already showing it shows the profiles.
        /// </summary>
        async public void getProfiles()
        {
            try
            {
                var savedProfiles = await SecureStorage.GetAsync("profiles");
                // When nothing has been saved yet, the collection keeps whatever it already holds.
                if (savedProfiles != null)
                {
                    var profiles = JsonConvert.DeserializeObject<ObservableCollection<ProfileModel>>(savedProfiles);
                    // Clearing and adding raise CollectionChanged on the existing instance;
                    // assigning TheProfiles would raise PropertyChanged and swap the instance
                    // instead.
                    _profiles.Clear();
                    foreach (var profile in profiles)
                    {
                        _profiles.Add(profile);
                    }
                }

            }
            catch(Exception e)
            {

            }
        }

        async public void saveProfiles()
        {
            // The JSON is built before the await, so it captures the collection as it is when the
            // call starts.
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
