// Stand-in for the maker's application library (Lorsalix.App.Common.Configurations): reads and
// stores values in the appSettings of the program's app.config.
namespace Lorsalix.App.Common.Configurations
{
    using System;
    using System.Configuration;
    using System.Globalization;

    public class ConfigurationManagerService
    {
        private static readonly ConfigurationManagerService _DefaultService = new ConfigurationManagerService();

        public static ConfigurationManagerService DefaultService
        {
            get { return _DefaultService; }
        }

        /// <summary>The value stored under the key; null when there is none.</summary>
        public string GetValueFromConfiguration(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>The value stored under the key as a T; null when there is none or it is no T.</summary>
        public T? GetValueFromConfiguration<T>(string key) where T : struct
        {
            string value = GetValueFromConfiguration(key);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>Stores the value under the key in the program's app.config file.</summary>
        public void StoreValueToConfiguration(string key, string value)
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            KeyValueConfigurationCollection settings = configuration.AppSettings.Settings;
            if (settings[key] == null)
            {
                settings.Add(key, value);
            }
            else
            {
                settings[key].Value = value;
            }
            configuration.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        public void StoreValueToConfiguration<T>(string key, T value) where T : struct
        {
            StoreValueToConfiguration(key, Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
