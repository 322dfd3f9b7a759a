using System.Globalization;
using System.Resources;

[assembly: NeutralResourcesLanguage("en-US")]

namespace Priveren.Web.Resources
{
    /// <summary>
    /// The user-interface texts, from the embedded Strings.resx (English, the neutral culture) and any
    /// satellite assemblies, for the current UI culture. A key that has no text gives the key itself.
    /// </summary>
    public static class ResourceText
    {
        private static readonly ResourceManager Strings = new ResourceManager("Priveren.Web.Resources.Strings", typeof(ResourceText).Assembly);

        /// <summary>The text for the current UI culture, or the key when there is none.</summary>
        public static string GetString(string key)
        {
            return Strings.GetString(key) ?? key;
        }

        /// <summary>The text in the named culture (e.g. "en-US"), or the key when there is none.</summary>
        public static string GetStringUsingCharSet(string key, string culture)
        {
            return Strings.GetString(key, CultureInfo.GetCultureInfo(culture)) ?? key;
        }

        /// <summary>
        /// The localized name of the inbox ("inbox", "main"), Drafts, Sent and Deleted, whatever their case;
        /// any other folder name unchanged.
        /// </summary>
        public static string GetSpecialFolderName(string folderName)
        {
            switch (folderName.ToLowerInvariant())
            {
                case "inbox":
                case "main":
                    return GetString("InboxFolderName");
                case "drafts":
                    return GetString("DraftFolderName");
                case "sent":
                    return GetString("SentFolderName");
                case "deleted":
                    return GetString("DeletedFolderName");
                default:
                    return folderName;
            }
        }
    }
}
