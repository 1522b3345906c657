/*
 * Routes analytics, session, reward-message, banner and takeover calls to a Java class through
 * JNI. Native calls run only on Android; elsewhere events and sessions do nothing. Initialize
 * reads the API key and the per-source reward settings, falling back to defaults, and keeps the
 * config so LoadTakeover can map zones. Event parameters are flattened into alternating key/value
 * arrays and joined into one "k=v;k=v" string for the Java side. takeoverDelegate holds at most
 * one pending non-Android takeover until Synchronize sees it closed and reports it finished.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using Muneris;
using UnityEngine;

namespace MunerisPlugin
{
	public class Flurry : AnalyticsPlugin, BannerAdsPlugin, MessagePlugin, Plugin, SynchronizePlugin, SessionPlugin, TakeoverPlugin
	{
		// class to interface with flurry library
		private static string FlurryClassPath = "com/tordavex/muneris/unity/FlurryInterface";

		// plugin configuration
		private int msgId = 0;
		private TakeoverDelegate takeoverDelegate = null;
		private BannerAdsDelegate adsDelegate = null;
		private string clipsCurrency = string.Empty;
		private string circleCurrency = string.Empty;
		private VariableProvider config = null;
		
		private bool playing = false;
		private bool IsFlurryVideoAvailable(string zone)
		{
			Manager.Log("Loading flurry video.");
			return false;
		}
		
		private void LoadFlurryTakeover(string zone)
		{
			Manager.Log("Loading flurry takeover.");
		}
		
		private bool IsFlurryTakeoverClosed()
		{
			return true;
		} 
		
		private bool IsFlurryAppAdAvailable(string zone)
		{
			return false;
		}
		
		private bool ShowFlurryBannerAds(int alignment)
		{
			return false;
		}
		
		private void CloseFlurryBannerAds()
		{
		}

		/// <summary>
		/// parameters holds alternating key and value entries as built by GetParamArray, and pcount
		/// is their total, so it must be even; for ["a","1","b","2"] the string is "a=1;b=2", and
		/// for pcount 0 it is empty.
		/// </summary>
		private void LogFlurryEvent(string name, string[] parameters, int pcount, bool timed, bool end)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(FlurryClassPath);
				// The JNI signature is two strings and two booleans with a void return; the jvalue
				// array below must follow the same order.
				IntPtr mid = AndroidJNI.GetStaticMethodID(cls, "logEvent", "(Ljava/lang/String;Ljava/lang/String;ZZ)V");
				
				StringBuilder builder = new StringBuilder();
				for (int i=0; i<pcount; i += 2)
				{
					builder.Append(parameters[i]);
					builder.Append("=");
					builder.Append(parameters[i+1]);
					// Skips the separator after the last pair: with pcount 4, the pair at i = 2 is
					// the last, so no trailing ";" is added.
					if (i != pcount-2)
						builder.Append(";");
				}
				
				
				AndroidJavaObject str = new AndroidJavaObject("java.lang.String", name);
				AndroidJavaObject paramStr = new AndroidJavaObject("java.lang.String", builder.ToString());
				
				jvalue[] values = new jvalue[4];
				values[0].l = str.GetRawObject();
				values[1].l = paramStr.GetRawObject();
				values[2].z = timed;
				values[3].z = end;
				
				AndroidJNI.CallStaticVoidMethod(cls, mid, values);
				
			}
		}

		/// <summary>
		/// On Android this calls the Java initialize(String, String) with the API key and the
		/// application version.
		/// </summary>
		private void InitializeFlurry(string apiKey, string appVersion, string clipsCurrency, string clipsImage, int clipsReward, string circleCurrency, string circleImage, int circleReward, bool enableVideo) {
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(FlurryClassPath);
				IntPtr mid = AndroidJNI.GetStaticMethodID(cls, "initialize", "(Ljava/lang/String;Ljava/lang/String;)V");
				
				AndroidJavaObject apiKeyStr = new AndroidJavaObject("java.lang.String", apiKey);
				AndroidJavaObject appVersionStr = new AndroidJavaObject("java.lang.String", appVersion);
				
				jvalue[] parameters = new jvalue[2];
				parameters[0].l = apiKeyStr.GetRawObject();
				parameters[1].l = appVersionStr.GetRawObject();
				
				AndroidJNI.CallStaticVoidMethod(cls, mid, parameters);
			}
		}
		
		private void PlayFlurryVideo(string zone) {
			Manager.Log("Playing flurry video.");
		}
		
		private int GetFlurryCircleReward() {
			return 0;
		}
		
		private int GetFlurryClipsReward() {
			return 0;
		}
		
		private void ResetFlurryRewards() {
		}
		
		private void BeginFlurrySession() {
			Manager.Log("Beginning Flurry session...");
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(FlurryClassPath);
				IntPtr mid = AndroidJNI.GetStaticMethodID(cls, "beginSession", "()V");
				AndroidJNI.CallStaticVoidMethod(cls, mid, new jvalue[0]);
			}
		}
		
		private void EndFlurrySession() {
			Manager.Log("Ending Flurry session...");
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(FlurryClassPath);
				IntPtr mid = AndroidJNI.GetStaticMethodID(cls, "endSession", "()V");
				AndroidJNI.CallStaticVoidMethod(cls, mid, new jvalue[0]);
			}
		}
		
		/// <summary>
		/// data.Get("apiKey") must return a value, or ToString throws. Each reward source uses its
		/// own "points", "currency" and "image" when present and the "default" block's values
		/// otherwise. Example: rewards {"default":{"points":5},"clips":{"currency":"Gems"}} gives
		/// clips 5 Gems and appCircle 5 Points. Without "rewards", both rewards stay 0 and both
		/// currencies stay "Points".
		/// </summary>
		public void Initialize(VariableProvider data)
		{
			config = data;
			
			string apiKey = data.Get("apiKey").ToString();
			Manager.Log("Flurry API Key: " + apiKey);
			
			int clipsRewards = 0;
			int circleRewards = 0;
			
			bool enableVideo = false; // legacy, not in use anymore
			bool enableAppAds = false; // legacy, not in use anymore
			
			int defltRewards = 0;
			string defltCurrency = "Points";
			
			string defltImage = string.Empty;
			
			string clipsImage = defltImage;
			string circleImage = defltImage;
			
			clipsCurrency = defltCurrency;
			circleCurrency = defltCurrency;
			
			
			if (data.Get("rewards") != null)
			{
				JsonData rewards = (JsonData)data.Get("rewards");
				if (rewards.HasKey("default"))
				{
					JsonData dflt = rewards["default"];
					// The int cast expects an integer JSON value for "points".
					if (dflt.HasKey("points")) defltRewards = (int)dflt["points"];
					if (dflt.HasKey("currency")) defltCurrency = dflt["currency"].ToString();
					if (dflt.HasKey("image")) defltImage = dflt["image"].ToString();
				}
				
				if (rewards.HasKey("clips"))
				{
					JsonData clips = rewards["clips"];
					clipsRewards = clips.HasKey("points") ? (int)clips["points"] : defltRewards;
					clipsCurrency = clips.HasKey("currency") ? clips["currency"].ToString() : defltCurrency;
					clipsImage = clips.HasKey("image") ? clips["image"].ToString() : defltImage;
				}
				else
				{
					clipsRewards = defltRewards;
					clipsCurrency = defltCurrency;
					clipsImage = defltImage;
				}
				
				if (rewards.HasKey("appCircle"))
				{
					JsonData circle = rewards["appCircle"];
					circleRewards = circle.HasKey("points") ? (int)circle["points"] : defltRewards;
					circleCurrency = circle.HasKey("currency") ? circle["currency"].ToString() : defltCurrency;
					circleImage = circle.HasKey("image") ? circle["image"].ToString() : defltImage;
				}
				else
				{
					circleRewards = defltRewards;
					circleCurrency = defltCurrency;
					circleImage = defltImage;
				}
			}
			
			Debug.Log("Flurry clips reward: " + clipsRewards);
			Debug.Log("Flurry circle reward: " + circleRewards);
			
			// enable video
			bool enable_video = (data.Get("videoEnabled") != null) ? ((JsonData)data.Get("videoEnabled")).GetBoolean() : true;
			
			InitializeFlurry(apiKey, Manager.GetApplicationVersion(), clipsCurrency, clipsImage, clipsRewards, 
			                 circleCurrency, circleImage, circleRewards, enable_video);
		}
		
		/// <summary>
		/// Each positive reward becomes one credit message whose id comes from the running msgId
		/// counter, so two rewards in one call get consecutive ids such as FLURRY_MSG_0 and
		/// FLURRY_MSG_1. Rewards are reset after both have been appended.
		/// </summary>
		public void RequestMessages(MessageRequest inbox)
		{
			// get rewards
			int clipsReward = GetFlurryClipsReward();
			int circleReward = GetFlurryCircleReward();
			
			if (clipsReward > 0)
			{
				JsonData body = new JsonData();
				MunerisMessage msg = new MunerisMessage("FLURRY_MSG_" + (msgId++), MessageTypes.MUNERIS_MESSAGE_CREDIT, body, 
				                                        clipsCurrency, clipsReward);
				inbox.Append(msg);
			}
			if (circleReward > 0)
			{
				JsonData body = new JsonData();
				MunerisMessage msg = new MunerisMessage("FLURRY_MSG_" + (msgId++), MessageTypes.MUNERIS_MESSAGE_CREDIT, body, 
				                                        circleCurrency, circleReward);
				inbox.Append(msg);
			}
			
			// clear rewards
			ResetFlurryRewards();
		}
		
		
		public void MarkUnread(System.Collections.ObjectModel.ReadOnlyCollection<Message> messages)
		{
			// do nothing, ignore messages
		}

		public void Reconfigure(VariableProvider config)
		{
			this.config = config;
			Initialize(config);
		}
		
		public void LoadTakeover(string zone, TakeoverDelegate callback) {
			// Only one takeover can be pending at a time; while takeoverDelegate is set, every new
			// request fails at once.
			if (takeoverDelegate != null)
			{
				// another ad is already pending
				callback.TakeoverLoadFailed();
				return;
			}
			
			string mappedZone = zone; // by default the plugin is mapped to the same zone name
			
			// config must already be set by Initialize. The "takeovers" entry's "zones" object
			// renames the requested zone; for example {"zones":{"level_end":"featured"}} turns
			// "level_end" into "featured", and any zone not listed keeps its own name.
			JsonData takeovers = (JsonData)config.Get("takeovers");
			if (takeovers != null) {
				JsonData zones = takeovers["zones"];
				if (zones != null && zones.HasKey(zone) ) { // manual zone mapping for videos
					mappedZone = zones[zone].ToString();
				}
			}
			
			// On Android the load is reported complete before the interstitial is requested, and
			// TakeoverFinished follows right after the JNI call, so takeoverDelegate is never set
			// on this path. If the delegate returns false from TakeoverLoadCompleted, nothing is
			// shown and nothing further is reported.
			if (Application.platform == RuntimePlatform.Android) // flurry interstitial
			{
				Dictionary<string, object> d = new Dictionary<string, object>();
				d["plugin"] = this;
				if (callback.TakeoverLoadCompleted(d))
				{
					Manager.Log("Showing flurry interstitial...");
					IntPtr cls = AndroidJNI.FindClass(FlurryClassPath);
					IntPtr mid = AndroidJNI.GetStaticMethodID(cls, "loadInterstitial", "(Ljava/lang/String;)V");
					
					AndroidJavaObject zoneStr = new AndroidJavaObject("java.lang.String", mappedZone);
					
					jvalue[] parameters = new jvalue[1];
					parameters[0].l = zoneStr.GetRawObject();
					
					AndroidJNI.CallStaticVoidMethod(cls, mid, parameters);
					callback.TakeoverFinished(d);
				}
				
			}
			else
			{
				// Off Android only "featured" and "offers" are handled, and every other zone
				// fails. When content is available the delegate is stored even if it declined the
				// load, so Synchronize still reports it finished later.
				if (mappedZone == "featured") // videos
				{
					Dictionary<string, object> d = new Dictionary<string, object>();
					d["plugin"] = this;
					if (IsFlurryVideoAvailable(mappedZone))
					{
						if (callback.TakeoverLoadCompleted(d))
						{
							PlayFlurryVideo(mappedZone);
						}
						takeoverDelegate = callback;
					}
					else
					{
						callback.TakeoverLoadFailed();
					}
				}
				else if (mappedZone == "offers") // appads
				{
					Dictionary<string, object> d = new Dictionary<string, object>();
					d["plugin"] = this;
					if (IsFlurryAppAdAvailable(mappedZone))
					{
						if (callback.TakeoverLoadCompleted(d))
						{
							LoadFlurryTakeover(mappedZone);
						}
						takeoverDelegate = callback;
					}
					else
					{
						callback.TakeoverLoadFailed();
					}
				}
				else
				{
					callback.TakeoverLoadFailed();
				}
			}
		}
		
		/// <summary>
		/// Polled on each call. Once the native takeover is closed, it reports the stored delegate
		/// finished and clears the slot, which lets LoadTakeover accept a new request.
		/// </summary>
		public void Synchronize(float delta)
		{
			if (takeoverDelegate != null && IsFlurryTakeoverClosed())
			{
				Dictionary<string, object> d = new Dictionary<string, object>();
				d["plugin"] = this;
				takeoverDelegate.TakeoverFinished(d);
				takeoverDelegate = null;
			}
		}
		
		#region banner ads
		
		/// <summary>
		/// Flattens the dictionary into [key0, value0, key1, value1, ...]; for example {"level":3}
		/// becomes ["level","3"]. A null dictionary yields an empty array, and a null value throws
		/// when ToString is called on it.
		/// </summary>
		private string[] GetParamArray(Dictionary<string, object> parameters)
		{
			if (parameters == null)
				return new string[0];
			
			string[] output = new string[parameters.Count * 2];
			int i=0;
			foreach (KeyValuePair<string, object> kvp in parameters)
			{
				output[i] = kvp.Key;
				output[i+1] = kvp.Value.ToString();
				i += 2;
			}
			return output;
		}
		
		public void LoadAds(BannerAdOptions options, BannerAdsDelegate del)
		{
			// The banner orientation is passed to the native side as its integer alignment value.
			if (ShowFlurryBannerAds((int)options.orientation))
			{
				del.ReceivedAds();
			}
			else
			{
				del.FailedAds();
			}
			
		}
		
		public void CloseAds()
		{
			CloseFlurryBannerAds();
			adsDelegate = null;
		}
		
		#endregion
		
		#region Analytics Plugin Implementation
		
		public void LogEvent(string name, Dictionary<string, object> parameters)
		{
			string[] array = GetParamArray(parameters);
			// The three logging methods differ only in the flags passed: a plain event sets
			// neither, LogStartEvent sets timed, and LogEndEvent sets end.
			LogFlurryEvent(name, array, array.Length, false, false);
		}
		
		public void LogStartEvent(string name, Dictionary<string, object> parameters)
		{
			string[] array = GetParamArray(parameters);
			LogFlurryEvent(name, array, array.Length, true, false);
		}
		
		public void LogEndEvent(string name, Dictionary<string, object> parameters)
		{
			string[] array = GetParamArray(parameters);
			LogFlurryEvent(name, array, array.Length, false, true);
		}
		#endregion
		
		#region SessionPlugin
		public void BeginSession()
		{
			BeginFlurrySession();
		}
		
		public void EndSession()
		{
			EndFlurrySession();
		}
		#endregion
	}	
}
