/*
 * Opens a "more apps" page as a takeover. A configured "url" replaces the built-in address;
 * otherwise the address is built from the base URL, a platform path segment, and the device and
 * bundle IDs as query parameters. If the network is unreachable, the load fails at once.
 */
using System.Collections.Generic;
using LitJson;
using Muneris;
using UnityEngine;

namespace MunerisPlugin
{
	public class Moreapps : Plugin, TakeoverPlugin
	{
		private const string MOREAPPS_URL = "https://muneris.example/moreapps";
		private const string ANDROID_URL = "/android/";
		private const string IOS_URL = "/ios/";

		// plugin configuration
		private string overrideURL;

		#region Plugin interface impl
		public void Initialize(VariableProvider data)
		{
			// An empty "url" string is kept here, but LoadTakeover treats it the same as no
			// override.
			overrideURL = (data.Get("url") != null) ? data.Get("url").ToString() : null;
		}
		
		public void Reconfigure(VariableProvider config)
		{
			Initialize(config);
		}
		
		public void LoadTakeover(string zone, TakeoverDelegate callback)
		{
			string deviceId = NativeInterface.GetDeviceID();
			string bundleId = Manager.GetBundleId();
			
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				if (callback != null) callback.TakeoverLoadFailed();
				return;
			}
			Dictionary<string,object> d = new Dictionary<string, object>();
			d["plugin"] = this;
			// A null callback skips the handshake and opens the page directly. A callback that
			// returns false from TakeoverLoadCompleted stops it. TakeoverFinished is never sent
			// from here.
			if (callback == null || callback.TakeoverLoadCompleted(d))
			{
				if (overrideURL == null || overrideURL.Length == 0)
				{
					// Every platform other than Android gets the iOS path segment.
					string type = (Application.platform == RuntimePlatform.Android)
					                    ? ANDROID_URL
					                    : IOS_URL;
					NativeInterface.DisplayURL(MOREAPPS_URL + type + "?device="+deviceId+"&app="+bundleId);
				}
				else
					NativeInterface.DisplayURL(overrideURL);
			}
		}
		#endregion
	}
}
