// A small stand-in for a browser, for page tests against the started host (HostFixture). It keeps
// cookies, follows redirects, and posts a page's form back the way ASP.NET's script does.
//
//   var b = new Browser(host.BaseUrl);
//   b.SignIn();                                  // demo / demo through Login.aspx; b.Url is then default.aspx
//   string html = b.Get("Home.aspx");            // b.Html, b.Url (after redirects) and b.Status hold the result
//   b.Submit(new Dictionary<string, string> { { "txtName", "x" }, { "btnSave", "Save" } });
//                                                // posts the last page's form with its fields (hidden and
//                                                // text inputs, checked boxes, selects, textareas) as the
//                                                // page rendered them, replaced or added to by the given ones;
//                                                // a null value leaves a field out (an unticked box);
//                                                // name a submit button as a field to click it; the
//                                                // page's address goes as the Referer, as browsers send it
//   b.Upload(fields, "htmlInputFile", "a.txt", bytes);  // Submit as multipart/form-data with one file
//   b.Get("Contacts.aspx?cf=1", "FolderList.aspx");  // a GET with a Referer (relative to the last page)
//   b.Submit(null, "toolbar$lnkLogOut");         // a LinkButton: __EVENTTARGET (and __EVENTARGUMENT)
//   string xml = b.Ajax("FolderAction.aspx", "folderlist.aspx", new Dictionary<string, string> { { "action", "checknewmail" } });
//                                                // POST with Referer <base>/folderlist.aspx and the session's
//                                                // sectoken (the last one a page emitted; else read from FolderList.aspx)
//   Browser.Field(html, "txtName"), Browser.Text(html, "lblStatus") read an input's value or an element's text.
// Decode and encode HTML with System.Net.WebUtility, not System.Web.HttpUtility: under Mono, HttpUtility switches
// the test process to the web configuration, and App.config's appSettings are gone for the tests that follow.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Priveren.Web.Tests.Pages
{
	public class Browser
	{
		private static readonly Regex TagRegex = new Regex(@"<(input|select|textarea|option)\b((?:[^>""']|""[^""]*""|'[^']*')*)>", RegexOptions.IgnoreCase);
		private static readonly Regex AttributeRegex = new Regex(@"([\w:$-]+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))");
		private static readonly Regex SecTokenRegex = new Regex(@"sectoken=([0-9a-fA-F-]{36})");
		private const string UserAgent = "Mozilla/5.0 (X11; Linux x86_64; rv:115.0) Gecko/20100101 Firefox/115.0";
		private readonly HttpClient client;
		private Tuple<string, string, byte[]> upload;

		public Browser(Uri baseUrl)
		{
			BaseUrl = baseUrl;
			Cookies = new CookieContainer();
			HttpClientHandler handler = new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false };
			client = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(3) };
			client.DefaultRequestHeaders.UserAgent.ParseAdd(UserAgent);
		}

		public Uri BaseUrl { get; private set; }

		public CookieContainer Cookies { get; private set; }

		/// <summary>The address of the last page, after redirects.</summary>
		public Uri Url { get; private set; }

		public string Html { get; private set; }

		public HttpStatusCode Status { get; private set; }

		/// <summary>The last sectoken a page emitted.</summary>
		public string SecToken { get; private set; }

		/// <summary>A GET; with a referer (relative to the last page), as a followed link sends it.</summary>
		public string Get(string path, string referer = null)
		{
			return Send(HttpMethod.Get, new Uri(Url ?? BaseUrl, path), null, referer == null ? null : new Uri(Url ?? BaseUrl, referer));
		}

		/// <summary>Signs in through Login.aspx; returns the page it ends on.</summary>
		public string SignIn(string user = "demo", string password = "demo")
		{
			Get(new Uri(BaseUrl, "Login.aspx").ToString());
			return Submit(new Dictionary<string, string> { { "txtUsername", user }, { "txtPassword", password }, { "hdnPwdChanged", "yes" }, { "btnLogin", "Log in" } });
		}

		/// <summary>Posts the last page's (first) form back, as ASP.NET's __doPostBack does.</summary>
		public string Submit(IDictionary<string, string> fields, string eventTarget = null, string eventArgument = "")
		{
			Match form = Regex.Match(Html, @"<form\b([^>]*)>([\s\S]*?)</form>", RegexOptions.IgnoreCase);
			if (!form.Success)
			{
				throw new InvalidOperationException("No form on " + Url);
			}
			Dictionary<string, string> values = FormValues(form.Groups[2].Value);
			if (eventTarget != null)
			{
				values["__EVENTTARGET"] = eventTarget;
				values["__EVENTARGUMENT"] = eventArgument;
			}
			if (fields != null)
			{
				foreach (KeyValuePair<string, string> field in fields)
				{
					if (field.Value == null)
					{
						values.Remove(field.Key);
					}
					else
					{
						values[field.Key] = field.Value;
					}
				}
			}
			string action;
			Attributes(form.Groups[1].Value).TryGetValue("action", out action);
			return Send(HttpMethod.Post, new Uri(Url, string.IsNullOrEmpty(action) ? Url.AbsolutePath : action), values, Url);
		}

		/// <summary>Submit as multipart/form-data with one file in the file input fileField, as a browser sends a form with a file.</summary>
		public string Upload(IDictionary<string, string> fields, string fileField, string fileName, byte[] content)
		{
			upload = Tuple.Create(fileField, fileName, content);
			try
			{
				return Submit(fields);
			}
			finally
			{
				upload = null;
			}
		}

		/// <summary>An AJAX POST as the pages' script sends it, with a Referer and the session's sectoken.</summary>
		public string Ajax(string page, string referer, IDictionary<string, string> fields)
		{
			if (SecToken == null)
			{
				Get(new Uri(BaseUrl, "FolderList.aspx").ToString());
			}
			Dictionary<string, string> values = new Dictionary<string, string>(fields);
			if (!values.ContainsKey("sectoken"))
			{
				values["sectoken"] = SecToken;
			}
			return Send(HttpMethod.Post, new Uri(BaseUrl, page), values, referer == null ? null : new Uri(BaseUrl, referer));
		}

		/// <summary>The value of the input named name in html, or null.</summary>
		public static string Field(string html, string name)
		{
			foreach (Match tag in TagRegex.Matches(html))
			{
				Dictionary<string, string> a = Attributes(tag.Groups[2].Value);
				string n;
				if (a.TryGetValue("name", out n) && n == name)
				{
					string v;
					return a.TryGetValue("value", out v) ? v : "";
				}
			}
			return null;
		}

		/// <summary>The decoded text inside the element with id (no nested element of the same tag), or null.</summary>
		public static string Text(string html, string id)
		{
			Match m = Regex.Match(html, @"<(\w+)\b[^>]*\bid=""" + Regex.Escape(id) + @"""[^>]*>([\s\S]*?)</\1>");
			return m.Success ? WebUtility.HtmlDecode(m.Groups[2].Value) : null;
		}

		private string Send(HttpMethod method, Uri url, Dictionary<string, string> form, Uri referer)
		{
			for (int hop = 0; hop < 10; hop++)
			{
				HttpRequestMessage request = new HttpRequestMessage(method, url);
				if (form != null)
				{
					request.Content = upload == null ? (HttpContent)new FormUrlEncodedContent(form) : Multipart(form);
				}
				if (referer != null)
				{
					request.Headers.Referrer = referer;
				}
				using (HttpResponseMessage response = client.SendAsync(request).Result)
				{
					Status = response.StatusCode;
					Url = url;
					Html = response.Content.ReadAsStringAsync().Result;
					int code = (int)response.StatusCode;
					if (code < 300 || code >= 400 || response.Headers.Location == null)
					{
						Match token = SecTokenRegex.Match(Html);
						if (token.Success)
						{
							SecToken = token.Groups[1].Value;
						}
						return Html;
					}
					referer = url;
					url = new Uri(url, response.Headers.Location);
					method = HttpMethod.Get;
					form = null;
				}
			}
			throw new InvalidOperationException("Too many redirects at " + url);
		}

		private HttpContent Multipart(Dictionary<string, string> form)
		{
			MultipartFormDataContent content = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> field in form)
			{
				content.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(field.Value)), "\"" + field.Key + "\"");
			}
			ByteArrayContent file = new ByteArrayContent(upload.Item3);
			file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
			content.Add(file, "\"" + upload.Item1 + "\"", "\"" + upload.Item2 + "\"");
			return content;
		}

		private static Dictionary<string, string> FormValues(string formHtml)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			string select = null;
			foreach (Match tag in TagRegex.Matches(formHtml))
			{
				string kind = tag.Groups[1].Value.ToLowerInvariant();
				Dictionary<string, string> a = Attributes(tag.Groups[2].Value);
				string name, type, value;
				a.TryGetValue("name", out name);
				a.TryGetValue("value", out value);
				if (kind == "select")
				{
					select = name;
				}
				else if (kind == "option")
				{
					if (select != null && (a.ContainsKey("selected") || !values.ContainsKey(select)))
					{
						values[select] = value ?? "";
					}
				}
				else if (name != null && kind == "textarea")
				{
					Match text = Regex.Match(formHtml.Substring(tag.Index + tag.Length), @"^([\s\S]*?)</textarea>", RegexOptions.IgnoreCase);
					values[name] = WebUtility.HtmlDecode(text.Groups[1].Value);
				}
				else if (name != null)
				{
					a.TryGetValue("type", out type);
					type = (type ?? "text").ToLowerInvariant();
					if (type == "submit" || type == "button" || type == "image" || type == "file" || type == "reset")
					{
						continue;
					}
					if (a.ContainsKey("disabled") || ((type == "checkbox" || type == "radio") && !a.ContainsKey("checked")))
					{
						continue;
					}
					values[name] = value ?? (type == "checkbox" || type == "radio" ? "on" : "");
				}
			}
			return values;
		}

		private static Dictionary<string, string> Attributes(string tagText)
		{
			Dictionary<string, string> a = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (Match m in AttributeRegex.Matches(tagText))
			{
				string v = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value;
				a[m.Groups[1].Value] = WebUtility.HtmlDecode(v);
			}
			foreach (Match m in Regex.Matches(tagText, @"\s(checked|selected)(?=[\s/>]|$)", RegexOptions.IgnoreCase))
			{
				if (!a.ContainsKey(m.Groups[1].Value))
				{
					a[m.Groups[1].Value] = m.Groups[1].Value;
				}
			}
			return a;
		}
	}
}
