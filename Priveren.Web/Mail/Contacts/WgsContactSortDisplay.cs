using System;
using System.Collections;

namespace Priveren.Web.Mail
{
    /// <summary>
    /// Orders contacts (IContact) by display name, ignoring case.
    /// </summary>
    public class WgsContactSortDisplay : IComparer
    {
        public int Compare(object x, object y)
        {
            return String.Compare(((IContact)x).DisplayName, ((IContact)y).DisplayName, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
