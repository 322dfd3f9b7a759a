using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;

namespace Priveren.Web.Resources
{
    /// <summary>The languages the user interface has texts for.</summary>
    public class ResourcePage
    {
        /// <summary>
        /// The culture names whose strings are present: "en-US" (the neutral English strings) and each
        /// culture with a satellite assembly beside the library (bin/&lt;culture&gt;/Priveren.Web.resources.dll).
        /// Key and value are both the culture name.
        /// </summary>
        public NameValueCollection GetSupportedLanguages()
        {
            NameValueCollection languages = new NameValueCollection();
            languages.Add("en-US", "en-US");

            // CodeBase names the original file, not a shadow copy, so the satellite folders are beside it.
            string assemblyPath = new Uri(typeof(ResourcePage).Assembly.CodeBase).LocalPath;
            string satelliteFile = Path.GetFileNameWithoutExtension(assemblyPath) + ".resources.dll";
            foreach (string folder in Directory.GetDirectories(Path.GetDirectoryName(assemblyPath)))
            {
                if (!File.Exists(Path.Combine(folder, satelliteFile)))
                {
                    continue;
                }
                string name;
                try
                {
                    name = CultureInfo.GetCultureInfo(Path.GetFileName(folder)).Name;
                }
                catch (CultureNotFoundException)
                {
                    continue;
                }
                if (languages[name] != null)
                {
                    continue;
                }
                languages.Add(name, name);
            }
            return languages;
        }
    }
}
