using System.Collections;
using System.Web.UI;

namespace Priveren.Web.Common
{
    /// <summary>The brand values (BrandTitle) from the settings, applied to the pages.</summary>
    public static class BrandSettings
    {
        private static Hashtable brandingTable;

        /// <summary>Loads the brand values from the settings, the first time only.</summary>
        public static void InitBrandingTable()
        {
            if (brandingTable != null)
            {
                return;
            }
            Hashtable table = new Hashtable();
            table["BrandTitle"] = AppSettings.GetSetting("BrandTitle");
            brandingTable = table;
        }

        /// <summary>Gives the page the brand title, when the page has a head and a brand title is set.</summary>
        public static void BrandPage(Page page)
        {
            InitBrandingTable();
            string title = (string)brandingTable["BrandTitle"];
            if (page.Header != null && title.Length > 0)
            {
                page.Title = title;
            }
        }
    }
}
