/*
 * Accepts banner and takeover requests without showing anything. Banners always report received,
 * and a takeover is finished immediately if the delegate accepts the load.
 */
using System.Collections.Generic;
using Muneris;

namespace MunerisPlugin
{
	public class None : BannerAdsPlugin, Plugin, TakeoverPlugin
	{
		public None ()
		{
		}
#region Plugin Interface
		public void Initialize(VariableProvider data)
		{
			// not supported
		}
		public void Reconfigure(VariableProvider data)
		{
			// not supported
		}
#endregion
		
#region TakeoverPlugin Interface
		public void LoadTakeover(string zone, TakeoverDelegate callback)
		{
			// Unlike the other plugins, the dictionary carries no "plugin" entry.
			Dictionary<string, object> d = new Dictionary<string, object>();
			
			if (callback.TakeoverLoadCompleted(d))
			{
				// the user never get the chance to deny it
				callback.TakeoverFinished(d);
			}
		}
		#endregion

#region BannerAdsPlugin Interface
		public void LoadAds(BannerAdOptions options, BannerAdsDelegate del)
		{
			del.ReceivedAds();
		}
		
		public void CloseAds()
		{
			// do nothing
		}
#endregion
	}
}
