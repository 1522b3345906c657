/*
 * Plain settings record: bundle id, app key, version, debug and ads switches.
 */
namespace Muneris
{
	public class InitializeInfo
	{
		public string bundleId;
		public string appKey;
		public string appVersion;
		public bool debug;
		public bool adsEnabled;
	}
}
