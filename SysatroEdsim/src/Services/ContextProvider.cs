/*
 * Static shortcuts that fetch Host's current session, and that session's settings, again on every
 * call.
 */
using FileLib;
using ImpXls;

namespace Services
{
	internal static class ContextProvider
	{
		public static SessionState GetCurrentSession()
		{
			return Host.GetSession();
		}

		public static SettingsStore GetCurrentSettings()
		{
			return Host.GetSession().GetSettings();
		}
	}
}
