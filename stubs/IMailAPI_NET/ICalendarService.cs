// Stand-in for the mail server's .NET API (IMailAPI_NET): not the real server's code.
// The calendar service's state and ports, as the settings CalendarIsRunning, CalendarPort,
// CalendarSSLPort, CalendarEnableSSL and CalendarForceSSL give them.
namespace IMailAPI_NET
{
	public class ICalendarService
	{
		public bool IsRunning { get { return Flag("CalendarIsRunning"); } }
		public int Port { get { return Number("CalendarPort"); } }
		public int SSLPort { get { return Number("CalendarSSLPort"); } }
		public bool EnableSSL { get { return Flag("CalendarEnableSSL"); } }
		public bool ForceSSL { get { return Flag("CalendarForceSSL"); } }

		private static bool Flag(string key)
		{
			bool value;
			return bool.TryParse(MailStore.Setting(key), out value) && value;
		}

		private static int Number(string key)
		{
			int value;
			return int.TryParse(MailStore.Setting(key), out value) ? value : 0;
		}
	}
}
