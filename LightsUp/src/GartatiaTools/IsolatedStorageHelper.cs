using System.IO.IsolatedStorage;

namespace GartatiaTools
{
    /// <summary>
    /// Reads and writes the application settings; every write is saved at once, so a value
    /// survives even if the app is ended without closing.
    /// </summary>
    public static class IsolatedStorageHelper
    {
        /// <summary>
        /// Stores the value under the key as it is (null included), then saves the settings.
        /// </summary>
        public static void SetSetting(string key, object value)
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            settings[key] = value;
            settings.Save();
        }

        /// <summary>
        /// The value stored under the key, or null when there is none.
        /// </summary>
        public static object GetSetting(string key)
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains(key))
            {
                return settings[key];
            }
            return null;
        }
    }
}
