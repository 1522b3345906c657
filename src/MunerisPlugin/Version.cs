using System;
using Muneris;

namespace MunerisPlugin
{
	/// <summary>
	/// Compares the app's version with the newest one named in the settings ("latest").
	/// </summary>
	public class Version : Plugin, VersionPlugin
	{
		private VariableProvider config;

		public void Initialize (VariableProvider data)
		{
			config = data;
		}

		public void Reconfigure (VariableProvider data)
		{
			config = data;
		}

		public void CheckVersion (VersionDelegate callback)
		{
			string latest = config.Get ("latest").ToString ();
			if (IsNewer (latest, Manager.GetApplicationVersion ())) {
				callback.NewVersionAvailable (latest, config.Get ("url").ToString ());
			} else {
				callback.VersionUpToDate ();
			}
		}

		/// <summary>
		/// Part by part as numbers, so 1.10 is newer than 1.9; a missing part counts as 0.
		/// </summary>
		private static bool IsNewer (string latest, string current)
		{
			string[] a = latest.Split ('.');
			string[] b = current.Split ('.');
			for (int i = 0; i < Math.Max (a.Length, b.Length); i++) {
				int x = i < a.Length ? int.Parse (a [i]) : 0;
				int y = i < b.Length ? int.Parse (b [i]) : 0;
				if (x != y) {
					return x > y;
				}
			}
			return false;
		}
	}
}
