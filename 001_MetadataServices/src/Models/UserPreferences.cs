/*
 * Keeps one user's preferences by key in a private dictionary that callers read only through a
 * read-only wrapper, so AddOrUpdatePreference is the one way to change them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MetadataServices.Models
{
    public class UserPreferences
    {
        public string UserName { get; set; }
        private readonly Dictionary<string, Preference> _preferences;
        public IReadOnlyDictionary<string, Preference> Preferences { get; private set; }

        public UserPreferences()
        {
            _preferences = new Dictionary<string, Preference>();
            // The wrapper is a live view over _preferences, so later additions show through it
            // without rebuilding it.
            Preferences  = new ReadOnlyDictionary<string, Preference>(_preferences);
        }

        /// <summary>
        /// A new key gets a new Preference; an existing key has its stored Preference's Value
        /// overwritten in place. Both paths return true, and a null key throws from the dictionary
        /// lookup.
        /// </summary>
        public bool AddOrUpdatePreference(string key, string value)
        {
            bool result = false;
            Preference preference = null;
            if (!_preferences.TryGetValue(key, out preference))
            {
                preference = new Preference(key, value);
                _preferences.Add(key, preference);
                result = true;
            }
            else
            {
                preference.Value = value;
                result           = true;
            }

            return result;
        }
    }
}
