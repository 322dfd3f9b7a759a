// The real host for page tests: start.sh on free ports of 127.0.0.1 (HttpPort, SmtpPort; test runs may
// overlap) with a fresh temporary data folder, stopped with "start.sh stop" at the end. start.sh is run with
// PRIVEREN_NO_BUILD=1: building the test project builds the web project too.
// Use: put [Collection(HostCollection.Name)] on a test class and take a HostFixture in its constructor;
// the host starts once for all those classes. See Browser for sending requests.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Priveren.Web.Tests.Pages
{
	[CollectionDefinition(Name)]
	public class HostCollection : ICollectionFixture<HostFixture>
	{
		public const string Name = "Host";
	}

	public class HostFixture : IDisposable
	{
		public HostFixture()
		{
			RepoRoot = FindRepoRoot();
			DataFolder = Path.Combine(Path.GetTempPath(), "priveren-pages-" + Guid.NewGuid().ToString("N"));
			HttpPort = FreePort();
			FcgiPort = FreePort();
			SmtpPort = FreePort();
			BaseUrl = new Uri("http://127.0.0.1:" + HttpPort + "/");
			string output;
			if (RunStart("", out output) != 0)
			{
				Dispose();
				throw new InvalidOperationException("start.sh failed:\n" + output);
			}
		}

		public int HttpPort { get; private set; }

		public int FcgiPort { get; private set; }

		/// <summary>The SMTP stand-in's port: mail sent there to demo@example.com lands in the inbox.</summary>
		public int SmtpPort { get; private set; }

		/// <summary>The site's address, http://127.0.0.1:18080/.</summary>
		public Uri BaseUrl { get; private set; }

		/// <summary>The host's PRIVEREN_DATA: mail root in mail/, contacts.db, priveren.log.</summary>
		public string DataFolder { get; private set; }

		public string MailRoot
		{
			get { return Path.Combine(DataFolder, "mail"); }
		}

		public string RepoRoot { get; private set; }

		public void Dispose()
		{
			RunStart("stop", out _);
			try
			{
				Directory.Delete(DataFolder, true);
			}
			catch (IOException)
			{
			}
		}

		private int RunStart(string argument, out string output)
		{
			ProcessStartInfo info = new ProcessStartInfo("bash", "start.sh " + argument);
			info.WorkingDirectory = RepoRoot;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.EnvironmentVariables["PRIVEREN_DATA"] = DataFolder;
			info.EnvironmentVariables["PRIVEREN_HTTP_PORT"] = HttpPort.ToString();
			info.EnvironmentVariables["PRIVEREN_FCGI_PORT"] = FcgiPort.ToString();
			info.EnvironmentVariables["PRIVEREN_SMTP_PORT"] = SmtpPort.ToString();
			info.EnvironmentVariables["PRIVEREN_NO_BUILD"] = "1";
			using (Process process = Process.Start(info))
			{
				string error = null;
				process.ErrorDataReceived += (s, e) => { if (e.Data != null) error += e.Data + "\n"; };
				process.BeginErrorReadLine();
				output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				output += error;
				return process.ExitCode;
			}
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static string FindRepoRoot()
		{
			DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (dir != null && !File.Exists(Path.Combine(dir.FullName, "start.sh")))
			{
				dir = dir.Parent;
			}
			if (dir == null)
			{
				throw new InvalidOperationException("start.sh not found above " + AppDomain.CurrentDomain.BaseDirectory);
			}
			return dir.FullName;
		}
	}
}
