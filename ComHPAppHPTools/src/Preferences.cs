using System.Configuration;

namespace Com.HP.App.HPTools
{
    /// <summary>
    /// The running program's settings, from the appSettings of its configuration file.
    /// </summary>
    public static class Preferences
    {
        /// <returns>The setting, or null where it is not set.</returns>
        public static string GetValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
