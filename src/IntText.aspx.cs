using System;
using Priveren.Web.Common;

namespace Priveren.Web.Client
{
	/// <summary>
	/// Returns javascript lines that can be called in the browser to write the appropriate localized text.
	/// </summary>
	public class IntText : System.Web.UI.Page
	{

		#region Standard Code
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Always refetch text values (eg. do not cache this page)
			Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
			Response.AddHeader("Pragma","no-cache");
			Response.Expires = -1;

			// Get string key from Query
			string sKey = Request["key"];
			
			// A missing or empty key produces an empty response body.
			if (sKey != null && sKey.Length > 0)
			{
				// Write lines to the browser output
				Response.Write(GetCorrectString(sKey));
			}
		}

		/// <summary>
		/// Gets the string in the resx from the key 
		/// </summary>
		/// <param name="sKey">the resx key</param>
		/// <returns>string from the resx</returns>
		public string GetCorrectString(string sKey)
		{
			// sKey must not be null. An empty key returns an empty string without a resource
			// lookup.
			if (sKey.Length > 0) 
			{
				return Priveren.Web.Resources.ResourceText.GetString(sKey);
			}
			else 
			{
				return "";
			}
		}

		#endregion

		#region Page Getter Properties

		/// <summary>
		/// Gets the user profile from HttpContext
		/// </summary>
		protected System.Web.Profile.DefaultProfile Profile
		{
			get { return (System.Web.Profile.DefaultProfile) Context.Profile; }
		}

		/// <summary>
		/// Gets the ApplicationInstance from Context
		/// </summary>
		protected ASP.global_asax ApplicationInstance
		{
			get { return (ASP.global_asax) Context.ApplicationInstance; }
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Raises the Init event for the page.
		/// <para>Required method for Designer support</para>
		/// </summary>
		/// <param name="e">An ventArgs containing event specific data</param>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{

		}
		#endregion
	}
}
