namespace ASP
{
	using System;
	using System.Web;
	using Priveren.Web.Common;

	/// <summary>
	/// The application class the pages reach through Context.ApplicationInstance. Global.asax
	/// inherits it under another class name, so the runtime's generated class does not clash with it.
	/// </summary>
	public class global_asax : System.Web.HttpApplication
	{
		/// <summary>
		/// Mono names the charset in Content-Type only once Response.Charset has been set or read;
		/// without it browsers read the pages, and post their forms, as windows-1252.
		/// </summary>
		protected void Application_BeginRequest(object sender, EventArgs e)
		{
			Response.Charset = Response.ContentEncoding.WebName;
		}

		/// <summary>
		/// Keeps the last error in Session["LastException"] for error.aspx; customErrors then
		/// redirects there.
		/// </summary>
		protected void Application_Error(object sender, EventArgs e)
		{
			Exception error = Server.GetLastError();
			if (error == null || Context.Session == null)
			{
				return;
			}
			if (error is HttpUnhandledException && error.InnerException != null)
			{
				error = error.InnerException;
			}
			CustomException custom = error as CustomException;
			Context.Session["LastException"] = custom != null ? custom : new CustomException(error.Message);
		}
	}
}
