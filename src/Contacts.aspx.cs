/*
 * Lists the entries of one address-book folder as a three-column HTML grid and prepares the
 * session state the edit pages read. On load it creates the per-session contact source if needed
 * and reads the folder id from the cf query value. It fetches and sorts that folder's entries, or
 * the public ones for non-positive ids, and stores them, the folder id and the folder list in the
 * session. The folder's access level decides whether the add buttons show and whether each cell
 * links to editing, deletion, both or neither. The two button handlers clear the current entry so
 * the next page starts a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Text;
using ComponentArt.Web.UI;
using Priveren.Web.Resources;

using Priveren.Web.Mail;
using Priveren.Web.Common;

namespace Priveren.Web.Client {
  /// <summary>
  /// Lists contacts of the current folder
  /// </summary>
  [Localize(ResourceBaseName="Priveren.Web.Resources.Strings")]
  public partial class Contacts : System.Web.UI.Page {

    /// <summary>
    /// Page_Load
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">arguments</param>
    protected void Page_Load(object sender, EventArgs e) {
      // The source is built once per session from the signed-in user's data and reused on later
      // loads.
      if(Session["contactSource"]==null) {
        if(Session["User"] == null) {
          Server.Transfer("Logout.aspx");
        }
  
        IMailAPI_NET.UserData user = (IMailAPI_NET.UserData)Session["User"];

        IContactSource contactSource = new WgsContactSource(user);
        Session["contactSource"] = contactSource;      
      }
      
      // Prevent caching
      Response.Cache.SetCacheability(HttpCacheability.NoCache);
      Response.AddHeader("Pragma", "no-cache");
      Response.Expires = -1;
      
      lnkNewGroup.Text = ResourceText.GetString("lnkNewGroup");
      lnkNewGroup.ToolTip = ResourceText.GetString("lnkNewGroup");
      lnkNewContact.Text = ResourceText.GetString("lnkNewContact");
      lnkNewContact.ToolTip = ResourceText.GetString("lnkNewContact");
      // Request.UrlReferrer is null when the request has no Referer header.
      String refUrl = Request.UrlReferrer != null ? Request.UrlReferrer.AbsoluteUri : null;
      // Overwritten on every load of this list, so it always reflects the most recent referrer.
      Session["contactUrl"] = refUrl;

      IContactSource contactSource_ = (IContactSource)Session["contactSource"];


      if(contactSource_ == null) {
        Server.Transfer("logout.aspx");
      }

      string fid = Request["cf"];

	  // The cleaned value, not the raw query value, is what the session and the parse below use.
	  fid = Utility.RemoveEmailNode(fid, "contacts/");

      // This is stored before the null check, so the session holds null when cf is absent. The
      // edit page builds its return link from this value.
      Session["folderId"] = fid;

      if(fid == null) {
        Server.Transfer("logout.aspx");
      }

      int folderId = Int32.Parse(fid);

      ArrayList lstContacts = null;

      // Positive ids load that folder's entries; zero and negative ids load the public entries.
      if(folderId > 0) {
        lstContacts = contactSource_.getContacts(folderId);
      } else {
        lstContacts = contactSource_.getPublicContacts();
      }
      // The list is sorted before it is stored, so the grid order matches the list the edit page
      // searches by id.
      IComparer ic = new WgsContactSortDisplay();
      
      lstContacts.Sort(ic);
      lstContacts.TrimToSize();
      Session["contacts"] = lstContacts;
      
      int accessLevel = 0;
      ArrayList folders = null;
      // The folder list is fetched from the source once, then reused from the session on later
      // loads.
      if(Session["contactfolders"] != null) {
      folders = (ArrayList)Session["contactfolders"];
      } else {
      folders = contactSource_.getFolders();
      Session["contactfolders"] = folders;
      }

      // When no folder matches the id, the access level stays 0 and the heading text is not set
      // here.
      foreach(IContactFolder folder in folders) {
        if(folder.Id == folderId) {
          accessLevel = folder.AccessLevel;
          lblContacts.Text = folder.Name;
          break;
        }
      }

      // Negative ids show the public heading and hide both add buttons, whatever the access level.
      if(folderId < 0) {
        lnkNewContact.Enabled = lnkNewContact.Visible = false;
        lnkNewGroup.Enabled = lnkNewGroup.Visible = false;
        lblContacts.Text = ResourceText.GetString("PublicContactsText");
      } else {
        // A folder named contacts, in any letter case and with any surrounding spaces, gets the
        // localized heading instead.
        if(lblContacts.Text.ToLower().Trim() == "contacts") {
            lblContacts.Text = ResourceText.GetString("Contacts");
        }
        // Below level 2 the add buttons are hidden. At level 2 they stay visible, but cells still
        // show plain names, since links start at level 3.
        if(accessLevel < 2) {
          lnkNewContact.Enabled = lnkNewContact.Visible = false;
          lnkNewGroup.Enabled = lnkNewGroup.Visible = false;
        } 
      }

      StringBuilder sb = new StringBuilder("");
      sb.Append("<table width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\">");

      if(lstContacts.Count > 0) {

        // Counts the empty columns in the last row. Seven entries give 7 % 3 = 1, so remain is 2
        // and one cell spanning two columns closes the row; six entries give 0.
        int remain = 0;
        if(lstContacts.Count % 3 != 0)
          remain = 3 - (lstContacts.Count % 3);

        for(int i=0;i<lstContacts.Count;i++) {
          IContact curContact = (IContact)lstContacts[i];
          // Null entries are skipped but still use an index, so row breaks follow the list index
          // rather than the number of cells drawn.
          if(curContact == null)
            continue;

          // Every third index closes the previous row and opens a new one; index 0 only opens a
          // row.
          if(i%3==0) {
            if(i!=0)
              sb.Append("</tr>");
            sb.Append("<tr>");
          }


          // Group entries link to the group page at level 3 or 4, and level 4 adds a delete link.
          // Lower levels show the name only.
          if(curContact.DistributionList) {
			
            // distribution list
            if(accessLevel==4) {
              sb.Append("<td class=\"contactCell\" valign=\"top\" width=\"30%\">");
              sb.AppendFormat("<div id=\"contactGroupLinkCell\"><a href=\"ContactGroup.aspx?id=" +
							  curContact.Id + "\">" +
							  HttpUtility.HtmlEncode(curContact.DisplayName) + " {0}</a>",
							  ResourceText.GetString("ContactGroupText"));
              sb.Append("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;");
              sb.Append("<a runat=\"server\" href=\"ConfirmDelete.aspx?id=" + curContact.Id + "\">");
              sb.Append("<img align=\"absmiddle\" alt=\"" + ResourceText.GetString("DeleteAltText") + " ");
              sb.Append(HttpUtility.HtmlEncode(curContact.DisplayName) + "\" runat=\"server\" border=\"0\" src=\"images/icn_delete_small.gif\"></a></div>");
            } else if(accessLevel==3) {
              sb.Append("<td class=\"contactCell\" valign=\"top\" width=\"30%\">");
              sb.AppendFormat("<div id=\"contactGroupLinkCell\"><a href=\"ContactGroup.aspx?id=" +
							  curContact.Id + "\">" +
							  HttpUtility.HtmlEncode(curContact.DisplayName) + " {0}</a></div>",
							  ResourceText.GetString("ContactGroupText"));
            } else {
              sb.Append("<td class=\"contactCell\" valign=\"top\" width=\"30%\">");
              sb.AppendFormat("<div id=\"contactGroupLinkCell\">" +
							  HttpUtility.HtmlEncode(curContact.DisplayName) + " {0}</div>",
							  ResourceText.GetString("ContactGroupText"));
            }

            // Shows the member count and at most two addresses. With five members the cell lists
            // two and then an ellipsis; with exactly two, no ellipsis is added. Any failure
            // reading the members is ignored, and the cell then omits them.
            try {
              ArrayList members = curContact.Recipients;
              sb.AppendFormat("<b>{0}</b> {1}<br>", ResourceText.GetString("TotalGroupMembers"),
                members.Count);
              int i1=0;
              foreach(WgsRecipient curRecip in members) {
                if(i1==2) {
                  sb.Append("...");
                break;
                }
                sb.AppendFormat("{0}<br>", HttpUtility.HtmlEncode(curRecip.Address));
                i1++;
              }
            } catch {}
          } else if(folderId > 0) {
            // regular contact
            if(accessLevel==4) {
              // At level 4 the name links to the edit page by id, with a delete confirmation link
              // beside it.
              sb.Append("<td class=\"contactCell\" valign=\"top\" width=\"30%\">");
              sb.Append("<div id=\"contactNameLinkCell\"><a href=\"ContactAdd.aspx?id=" +
						curContact.Id + "\">" +
                HttpUtility.HtmlEncode(curContact.DisplayName) + "</a>");
              sb.Append("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;");
              sb.Append("<a runat=\"server\" href=\"ConfirmDelete.aspx?id=" + curContact.Id + "\">");
              sb.Append("<img align=\"absmiddle\" alt=\"" + ResourceText.GetString("DeleteAltText") + " ");
              sb.Append(HttpUtility.HtmlEncode(curContact.DisplayName) + "\" runat=\"server\" border=\"0\" src=\"images/icn_delete_small.gif\"></a></div>");
            } else if(accessLevel==3) {
              sb.Append("<td class=\"contactCell\" valign=\"top\" width=\"30%\">");
              sb.Append("<div id=\"contactNameLinkCell\"><a href=\"ContactAdd.aspx?id=" +
						curContact.Id + "\">" +
                HttpUtility.HtmlEncode(curContact.DisplayName) + "</a></div>");
            } else {
              sb.Append("<td class=\"contactCell\" valign=\"top\" width=\"30%\">");
              sb.Append("<div id=\"contactNameLinkCell\"><b>" + HttpUtility.HtmlEncode(curContact.DisplayName) + "</b></div>");
            }

          } else {
            // Ordinary entries in folders with id 0 or below are never linked.
            sb.Append("<td class=\"contactCell\" valign=\"top\" width=\"30%\">");
            sb.Append("<div id=\"contactNameLinkCell\"><b>" + HttpUtility.HtmlEncode(curContact.DisplayName) + "</b></div>");
          }

          // Each detail line is added only when it is non-empty, and every value is HTML-encoded
          // first. The email line is left out for groups.
          if(curContact.CompanyName != "") {
            sb.AppendFormat("<b>{0} </b> {1}<br>", ResourceText.GetString("ContactsCompanyText"), HttpUtility.HtmlEncode(curContact.CompanyName));
          }

          if(curContact.EmailAddress != "" && !curContact.DistributionList) {
            sb.AppendFormat("<b>{0} </b> {1}<br>", ResourceText.GetString("ContactsEmailText"), HttpUtility.HtmlEncode(Utility.RefineEmailAddress(curContact.EmailAddress)));
          }

          IPhoneNumber pn = curContact.getPhoneNumber("Home-Phone");
          // A phone line needs both a stored number and non-empty number text.
          if(pn != null && pn.Number.Length > 0) {
            sb.AppendFormat("<b>{0} </b> {1}<br>", ResourceText.GetString("ContactsHomePhoneText"), HttpUtility.HtmlEncode(curContact.getPhoneNumber("Home-Phone").Number));
          }

          pn = curContact.getPhoneNumber("Mobile-Phone");
          if(pn != null && pn.Number.Length > 0) {
            sb.AppendFormat("<b>{0} </b> {1}<br>", ResourceText.GetString("ContactsMobilePhoneText"), HttpUtility.HtmlEncode(curContact.getPhoneNumber("Mobile-Phone").Number));
          }

          pn = curContact.getPhoneNumber("Business-Phone");
          if(pn != null && pn.Number.Length > 0) {
            sb.AppendFormat("<b>{0} </b> {1}<br>", ResourceText.GetString("ContactsBusinessPhoneText"), HttpUtility.HtmlEncode(curContact.getPhoneNumber("Business-Phone").Number));
          }

          sb.Append("</td>");
        
        }

        // Pads the last row when the entry count is not a multiple of three.
        if(remain!=0) {
          sb.Append("<td colspan="+remain+">&nbsp;</td>");
        }
        sb.Append("</tr>");
      }
      sb.Append("</table>");

      // The whole grid is written as one literal; an empty list yields an empty table.
      litTable.Text = sb.ToString();
      BrandSettings.BrandPage(this);

    }
    /// <summary>
    /// New Contact button handler
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">arguments</param>
    protected void lnkNewContact_Click(object sender, EventArgs e) {

      // Clearing the current entry makes the edit page's save handler take its create branch.
      Session["currContact"] = null;

      Response.Redirect("ContactAdd.aspx");
    }
    /// <summary>
    /// New Group button handler
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">arguments</param>
    protected void lnkNewGroup_Click(object sender, EventArgs e) {

      // The same reset is done before opening the group page.
      Session["currContact"] = null;

      Response.Redirect("ContactGroup.aspx");
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      base.OnInit(e);
    }
    
    /// <summary>
    ///		Required method for Designer support - do not modify
    ///		the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {    

    }
    #endregion
  }
}
