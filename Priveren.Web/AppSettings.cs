using System;
using System.Configuration;

namespace Priveren.Web
{
    /// <summary>
    /// The application's appSettings, with %NAME% environment variables expanded. In namespace
    /// Priveren.Web (not Priveren.Web.Common) so that pages in Priveren.Web.Client see it without a using.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>The setting's value, or "" when the key is not set.</summary>
        public static string GetSetting(string key)
        {
            return GetSetting(key, string.Empty);
        }

        /// <summary>The setting's value, or defaultValue when the key is not set.</summary>
        public static string GetSetting(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return value == null ? defaultValue : Environment.ExpandEnvironmentVariables(value);
        }
    }
}
