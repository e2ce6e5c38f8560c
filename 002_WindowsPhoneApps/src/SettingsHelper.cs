using System;
using System.IO.IsolatedStorage;

namespace Windows.Phone.Apps
{
    /// <summary>
    /// Thin wrapper over the application settings store that never throws; callers must treat a
    /// null result as "unset" and assume a write may silently fail.
    /// </summary>
    internal static class SettingsHelper
    {
        /// <summary>
        /// Serializes a key and value onto the IsolatedStorageSettings Collection on the 
        /// Phone.
        /// </summary>
        /// <param name="key">the key for the setting</param>
        /// <param name="value">the object to be serialized as the setting value</param>
        public static void Set(string key, object value)
        {
            // Any storage failure is swallowed, so a failed Save leaves no trace and the next Get
            // may return the old value or null.
            try
            {
                var settings = IsolatedStorageSettings.ApplicationSettings;
                settings[key] = value;
                settings.Save();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deserializes and returns the the object with the given key
        /// from the IsolatedStorageSettings Collection on the Phone.
        /// </summary>
        /// <param name="key">the key for the setting</param>
        public static object Get(string key)
        {
            // Reading a missing key throws inside the indexer; the catch turns that into a null
            // return.
            try
            {
                return IsolatedStorageSettings.ApplicationSettings[key];

            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
