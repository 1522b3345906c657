/*
 * Holds one shared Manager that loads JSON settings, sets up plugins and routes app calls to the
 * plugins that implement the matching interface. Initialize builds the instance. The constructor
 * sets the static singleton first, then loads the bundled resource and any saved copy into envars,
 * and drops plugins that lack settings or throw. Most static methods read singleton without a null
 * check, so they need Initialize first. Server calls are queued by Request and finished only
 * inside Synchronize, which the app must call repeatedly. Ad and takeover loads pick a provider by
 * weighted random mediation from the settings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Text;
using System;
using MunerisPlugin;
using LitJson;

namespace Muneris
{
	public class Manager
	{
		/// <summary>
		/// Set by the constructor and never cleared; Initialize tests it so only the first call
		/// builds a Manager.
		/// </summary>
		private static Manager singleton= null;
	
		/// <summary>
		/// Name of the Resources text asset holding the JSON settings; the constructor replaces it
		/// with the bundle id, so the asset must be named after the bundle.
		/// </summary>
		private static string resourceFile = "envars";
	
		private static string versionString="2.0.0";
		private string appVersion;
		private string appBundleId;
	
		/// <summary>
		/// Replaced by the app key from InitializeInfo; Request sends it as the password half of
		/// Basic authorization.
		/// </summary>
		private static string authenticationPassword = "hello";
	
		/*
	 * The muneris URL
	 */
		private static string munerisURL = "https://muneris.example/api/";
	
		/// <summary>
		/// Sent as the "api" field of every request body.
		/// </summary>
		private string apiVersion = "2.0.0";
		/// <summary>
		/// Path segment between the base URL and "/commands/"; debug mode switches it to "test".
		/// </summary>
		private string commandNamespace = "pelmevel";
	
		/// <summary>
		/// Checked by LoadTakeover (unless forced) and LoadBannerAds; when false they return
		/// without loading anything.
		/// </summary>
		private bool adsEnabled = true;
	
		/// <summary>
		/// Header from the last successful response that carried one; until then each Request
		/// builds a fresh header.
		/// </summary>
		private JsonData storedHeader;
	
		/// <summary>
		/// Only plugins that initialized with settings; entries are removed when initialization or
		/// reconfiguration fails, and the list order is the order every broadcast method visits
		/// them.
		/// </summary>
		private List<Plugin> plugins = new List<Plugin> ();
	
		/// <summary>
		/// Settings tree read by every JsonProvider built without its own data; replaced by Update
		/// and refilled in place by LoadVariables.
		/// </summary>
		private JsonData envars = new JsonData ();
	
		/// <summary>
		/// Root provider, created with no data so each read sees the current envars.
		/// </summary>
		private JsonProvider dataProvider;
	
		private Thread queueThread;
	
		/// <summary>
		/// Saved settings copy, written by SaveVariables and read back at startup by LoadVariables.
		/// </summary>
		private static string envarsPath = Application.persistentDataPath + "/envars.json";
	
		/// <summary>
		/// Time of the last full Synchronize pass; 0 means no pass has been recorded yet.
		/// </summary>
		private static float lastSync = 0;
	
		/// <summary>
		/// Minimum seconds between full Synchronize passes; changed by SetSynchronizationRate.
		/// </summary>
		private static float syncRate = 0.25f;

		/// <summary>
		/// Reads the singleton, so before Initialize it throws a NullReferenceException.
		/// </summary>
		public static string GetApplicationVersion(){
			return singleton.appVersion;
		}
		public static string GetBundleId(){
			return singleton.appBundleId;
		}

		/// <summary>
		/// Sets singleton before BeginInitialize because loading the saved settings and looking up
		/// plugin settings both go through the static singleton.
		/// </summary>
		public Manager (InitializeInfo data)
		{
			if (data.debug) {
				commandNamespace = "test";
			}
			singleton = this;
			authenticationPassword = data.appKey;
			appBundleId = data.bundleId;
			appVersion = data.appVersion;
			resourceFile = data.bundleId;
			adsEnabled = data.adsEnabled;
			BeginInitialize ();
		}

		/// <summary>
		/// Turns each key under muneris.plugins, except "mediation", into a type name by
		/// upper-casing its first letter, e.g. "admob" becomes "MunerisPlugin.Admob". Returns an
		/// empty array when that section is missing.
		/// </summary>
		private string[] GetPluginList ()
		{
			List<string> list = new List<string> ();
			JsonData data = (JsonData)dataProvider.Get ("muneris");
			if (data != null && data.HasKey ("plugins")) {
				data = data ["plugins"];
				foreach (DictionaryEntry entry in (IDictionary)data) {
					if (entry.Key.ToString () == "mediation") {
						continue;
					}
					
					string fullname = entry.Key.ToString ().Remove (1).ToUpper () + entry.Key.ToString ().Substring (1);
					string pluginName = "MunerisPlugin." + fullname;
					list.Add (pluginName);
				}
			}
			
			return list.ToArray ();
		}
	
		/// <summary>
		/// Lowercases the name, looks for a top-level settings entry first and falls back to
		/// muneris.plugins. For example, "Admob" tries "admob" and then muneris.plugins.admob.
		/// Returns null when neither exists, which the plugin loops treat as a reason to drop the
		/// plugin.
		/// </summary>
		public static VariableProvider GetPluginConfig (string name)
		{
			name = name.ToLower ();
			JsonData data = (JsonData)singleton.dataProvider.Get (name);
			if (data == null) {
				JsonData mdata = (JsonData)singleton.dataProvider.Get ("muneris");
				if (mdata != null && mdata.HasKey ("plugins")) {
					JsonData plugins = mdata ["plugins"];
					if (plugins.HasKey (name)) {
						data = plugins [name];
					}
				}
			}
			if (data == null) {
				return null;
			}
			
			return new JsonProvider (data);
		}

		/// <summary>
		/// Plugins are created in a fixed order, each is given its own settings, and any that has
		/// none or throws is removed before initialization is reported complete.
		/// </summary>
		private void BeginInitialize ()
		{
			Log ("INITIALIZATION BEGIN");
			Log ("Performing native initialization");
			NativeInterface.Initialize ();

			Log ("Loading config file resource: " + resourceFile);
			TextAsset textAsset = (TextAsset)Resources.Load (resourceFile, typeof(TextAsset));	
			// Returning here leaves the settings and the plugin list empty, so later calls that
			// read settings find nothing.
			if (textAsset == null) {
				LogError ("MUNERIS: Unable to load envars json config file: " + resourceFile);
				dataProvider = new JsonProvider ();
				return;
			}

	
			envars = JsonMapper.ToObject (textAsset.text);
			Debug.Log (JsonMapper.ToJson(envars));

			// Must follow the envars assignment: when a saved copy is readable it clears envars
			// and copies in the saved keys, so saved values win over the bundled resource.
			LoadVariables ();

			// Has no data of its own, so reads go to envars as it stands at each call.
			dataProvider = new JsonProvider ();

	
			plugins.Add(new MunerisPlugin.Admob());
			plugins.Add(new MunerisPlugin.Analytics());
			plugins.Add(new MunerisPlugin.Chartboost());
			plugins.Add(new MunerisPlugin.Envars());
			plugins.Add(new MunerisPlugin.Flurry());
			plugins.Add(new MunerisPlugin.Iad());
			plugins.Add(new MunerisPlugin.Inbox());
			plugins.Add(new MunerisPlugin.Mopub());
			plugins.Add(new MunerisPlugin.Moreapps());
			plugins.Add(new MunerisPlugin.Offers());
			plugins.Add(new MunerisPlugin.Tapjoy());
			plugins.Add(new MunerisPlugin.W3i());
			plugins.Add(new MunerisPlugin.Adcolony());
			plugins.Add(new MunerisPlugin.Version());
			plugins.Add(new MunerisPlugin.None());
			plugins.Add(new MunerisPlugin.Androidmarket());
			plugins.Add(new MunerisPlugin.Testmarket());
			plugins.Add(new MunerisPlugin.Wasabi());
			plugins.Add(new MunerisPlugin.Content());
			// Failed plugins are collected and removed after the loop, because removing from
			// plugins while enumerating it would throw.
			List<Plugin> removeList = new List<Plugin> ();
			foreach (Plugin plugin in plugins) {
				string plugName = plugin.GetType ().Name;
				Log ("Initializing plugin " + plugName);
				try {
					// Uses the class name, so a plugin's settings key is its class name in lower
					// case.
					VariableProvider plugConfig = GetPluginConfig (plugName);
					if (plugConfig == null) {
						LogError ("No configuration present for plugin " + plugName + ", removing from plugin list.");
						removeList.Add (plugin);
						continue;
					}
					plugin.Initialize (plugConfig);
				} catch (Exception e) {
					LogError (e.ToString ());
					removeList.Add (plugin);
				}
			}
			foreach (Plugin plugin in removeList) {	
				LogError ("Removing plugin " + plugin.GetType ().Name + " because it errored during initialization...");
				plugins.Remove (plugin);
			}
			Log ("INITIALIZATION COMPLETE");
		}

		/// <summary>
		/// Each message plugin receives the same request. Plugins that answer later mark themselves
		/// pending, and the request calls the delegate from Completed. If none is pending once all
		/// have been asked, the delegate runs here. With no Manager, the delegate gets an empty
		/// inbox.
		/// </summary>
		public static void GetMessages (MessageDelegate del, GetMessageOptions options)
		{
			MessageRequestImpl req = new MessageRequestImpl (del, options);
			if (singleton == null) {
				req.CallDelegate ();
				return;
			}
			foreach (Plugin plugin in singleton.plugins) {
				MessagePlugin msgPlug = plugin as MessagePlugin;
				if (msgPlug == null) {
					continue;
				}
				msgPlug.RequestMessages (req);
			}
			if (req.IsCompleted ()) {
				req.CallDelegate ();
			}
		}

		public static void GetMessages (MessageDelegate del)
		{
			GetMessageOptions options = new GetMessageOptions ();
			GetMessages (del, options);
		}
	
		/// <summary>
		/// Top-level settings value for the key, or null if it is absent.
		/// </summary>
		public static System.Object GetVariable (string key)
		{
			return singleton.dataProvider.Get (key);
		}
	
		public static Manager GetSingleton ()
		{
			return singleton;
		}

		public static void Log (string data)
		{
			Debug.Log ("*** MUNERIS LOG: " + data);
		}

		public static void LogError (string data)
		{
			Debug.LogError ("*** MUNERIS ERROR: " + data);
		}

		/// <summary>
		/// Later calls return at once, even with different data, because the singleton already
		/// exists.
		/// </summary>
		public static void Initialize (InitializeInfo data)
		{
			if (singleton != null) {
				//We don't have to initialize ourselves as already done.
				return;
			}
			new Manager (data);
			// Runs after construction, so only plugins that survived initialization get
			// BeginSession.
			BeginSession ();
		}

		public static string GetVersion ()
		{
			return versionString;
		}

		/// <summary>
		/// Builds a body of method, api, header and optional params and posts it as JSON with Basic
		/// authorization of bundle id and app key. The request is queued, and its callback runs
		/// only in a later Synchronize pass. In debug mode the URL ends in "test/commands/".
		/// </summary>
		public static void Request (string method, Dictionary<string,object> parameters, RequestCallback cb)
		{
			Dictionary<string, object> requestJson = new Dictionary<string, object> ();
			requestJson ["method"] = method;
			requestJson ["api"] = singleton.apiVersion;
			if (singleton.storedHeader != null) {
				requestJson ["header"] = singleton.storedHeader;
			} else {
				requestJson ["header"] = JSONHeader.BuildHeader ();
			}
			if (parameters != null) {
				requestJson ["params"] = parameters;
			}
			
			JsonWriter writer = new JsonWriter ();
			JsonMapper.ToJson (requestJson, writer);
			string data = writer.ToString ();
			Log ("POST data is: " + data);
			// ASCII encoding turns any character outside that range into a question mark.
			byte[] dataBytes = ASCIIEncoding.ASCII.GetBytes (data);
			Hashtable headers = new Hashtable ();
			headers ["Authorization"] = "Basic " + Manager.Base64Encode (GetBundleId () + ":" + Manager.authenticationPassword);
			headers ["Content-Type"] = "application/json";
			string url = Manager.munerisURL + singleton.commandNamespace + "/commands/";
			Log ("Making request to: " + url + ", method: " + method);
			WWW www = new WWW (url, dataBytes, headers);
			// Goes into the new list rather than the pending one, so a Request made from inside a
			// callback does not alter the list ProcessPendingWWWRequests is enumerating.
			singleton.newWWWRequests.Add (new PendingWWWRequest (method, www, cb));
		}
		
		public static void Request (string method, RequestCallback cb)
		{
			Request (method, null, cb);
		}
		
		private static string Base64Encode (string input)
		{
			byte[] encodedBytes = System.Text.ASCIIEncoding.ASCII.GetBytes (input);
			return Convert.ToBase64String (encodedBytes);
		}
		
		/// <summary>
		/// Keeps an in-flight WWW together with its method name and callback until a Synchronize
		/// pass sees it finish.
		/// </summary>
		private class PendingWWWRequest
		{
			public WWW request;
			public RequestCallback cb;
			public string method;
			
			public PendingWWWRequest (string method, WWW r, RequestCallback c)
			{
				this.method = method;
				request = r;
				cb = c;
			}
		}
		
		private List<PendingWWWRequest> pendingWWWRequests = new List<PendingWWWRequest> ();
		private List<PendingWWWRequest> newWWWRequests = new List<PendingWWWRequest> ();
		
		/// <summary>
		/// Moves newly queued requests into the pending list, then handles each finished one once
		/// and drops it. A transport error calls RequestError. Otherwise the body is parsed, and
		/// RequestComplete gets its params (or null) and the stored header. Parse or callback
		/// exceptions are logged and the request is still dropped; with a null callback the result
		/// is only logged.
		/// </summary>
		private void ProcessPendingWWWRequests ()
		{
			foreach (PendingWWWRequest w in newWWWRequests) {
				pendingWWWRequests.Add (w);
			}
			newWWWRequests.Clear ();
			List<PendingWWWRequest> toRemove = new List<PendingWWWRequest> ();
			foreach (PendingWWWRequest w in pendingWWWRequests) {
				if (w.request.isDone) {
					Log ("Request completed: " + w.request.url + ", method: " + w.method);
					Log (w.request.text);
					if (w.request.error == null && w.cb != null) {
						JsonData obj = null;
						try {
							obj = JsonMapper.ToObject (w.request.text.Trim ());
							// A successful response that carries a header replaces the stored one,
							// which later requests then send.
							if (obj.HasKey ("header")) {
								storedHeader = obj ["header"];
							}
							w.cb.RequestComplete (w.request, obj.HasKey ("params") ? obj ["params"] : null, storedHeader);
						} catch (Exception e) {
							LogError (e.ToString ());
						}
					} else if (w.cb != null) {
						w.cb.RequestError (w.request);
					}
					// Removal is deferred to the loop below because the list is being enumerated
					// here.
					toRemove.Add (w);
				}
			}
			foreach (PendingWWWRequest w in toRemove) {
				pendingWWWRequests.Remove (w);
			}
		}

		/// <summary>
		/// Every version plugin is asked with the same callback; with none, the callback is never
		/// called.
		/// </summary>
		public static void CheckAppVersion (VersionDelegate callback)
		{
			foreach (Plugin plug in singleton.plugins) {
				VersionPlugin verPlugin = plug as VersionPlugin;
				if (verPlugin != null) {
					verPlugin.CheckVersion (callback);
				}
			}
		}

		public static void LogEvent (string name)
		{
			LogEvent (name, new Dictionary<string, object> ());
		}

		/// <summary>
		/// Forwards to every analytics plugin; with none, the event goes nowhere. The start and end
		/// variants below follow the same pattern.
		/// </summary>
		public static void LogEvent (string name, Dictionary<string, object> parameters)
		{
			foreach (Plugin plug in singleton.plugins) {
				AnalyticsPlugin anaPlug = plug as AnalyticsPlugin;
				if (anaPlug != null) {
					anaPlug.LogEvent (name, parameters);
				}
			}
		}

		public static void LogStartEvent (string name)
		{
			LogStartEvent (name, new Dictionary<string, object> ());
		}

		public static void LogStartEvent (string name, Dictionary<string, object> parameters)
		{
			foreach (Plugin plug in singleton.plugins) {
				AnalyticsPlugin anaPlug = plug as AnalyticsPlugin;
				if (anaPlug != null) {
					anaPlug.LogStartEvent (name, parameters);
				}
			}
		}

		public static void LogEndEvent (string name)
		{
			LogEndEvent (name, new Dictionary<string, object> ());
		}

		public static void LogEndEvent (string name, Dictionary<string, object> parameters)
		{
			foreach (Plugin plug in singleton.plugins) {
				AnalyticsPlugin anaPlug = plug as AnalyticsPlugin;
				if (anaPlug != null) {
					anaPlug.LogEndEvent (name, parameters);
				}
			}
		}

		/// <summary>
		/// Upper-cases the first letter to match a class name, so mediation key "chartboost" finds
		/// the Chartboost instance. Returns null if that plugin was removed or never created.
		/// </summary>
		private Plugin GetPlugin (string name)
		{
			string fullname = name.Remove (1).ToUpper () + name.Substring (1);
			foreach (Plugin plug in singleton.plugins) {
				if (plug.GetType ().Name == fullname) {
					return plug;
				}
			}
			return null;
		}
	
		/// <summary>
		/// Unlike most broadcast methods, this and the session methods return quietly before
		/// Initialize.
		/// </summary>
		public static void GetEnvars ()
		{
			if (singleton == null) {
				return;
			}
			foreach (Plugin plug in singleton.plugins) {
				EnvarsPlugin envPlugin = plug as EnvarsPlugin;
				if (envPlugin != null) {
					envPlugin.GetEnvars ();
				}
			}
		}

		public static void BeginSession ()
		{
			if (singleton == null) {
				return;
			}
			Log ("Beginning session...");
			foreach (Plugin plug in singleton.plugins) {
				SessionPlugin sessionPlugin = plug as SessionPlugin;
				if (sessionPlugin != null) {
					sessionPlugin.BeginSession ();
				}
			}
		}
	
		public static void EndSession ()
		{
			if (singleton == null) {
				return;
			}
			Log ("Ending session...");
			foreach (Plugin plug in singleton.plugins) {
				SessionPlugin sessionPlugin = plug as SessionPlugin;
				if (sessionPlugin != null) {
					sessionPlugin.EndSession ();
				}
			}
		}

		/// <summary>
		/// The caller's callback is wrapped so its exceptions are logged instead of reaching plugin
		/// code. Every purchase plugin gets the request; if there is none, the failure is reported
		/// at once.
		/// </summary>
		public static void PurchaseItem (string itemName, PurchaseDelegate callback)
		{
			callback = new SafePurchaseDelegate (callback);
			bool found = false;
			foreach (Plugin plug in singleton.plugins) {
				PurchasePlugin purchasePlugin = plug as PurchasePlugin;
				if (purchasePlugin != null) {
					purchasePlugin.PurchaseItem (itemName, callback);
					found = true;
				}
			}
			if (!found) {
				callback.PurchaseFailed (itemName);
			}
		}
	
		public static void LoadTakeover (string zone)
		{
			LoadTakeover (zone, null, null);
		}
	
		public static void LoadTakeover (string zone, TakeoverDelegate callback)
		{
			LoadTakeover (zone, callback, null);
		}
	
		public static void LoadTakeover (string zone, TakeoverDelegate callback, List<string> mediationExclusions)
		{
			LoadTakeover (zone, callback, mediationExclusions, false);
		}
	
		/// <summary>
		/// force skips the adsEnabled check. Missing mediation settings, a missing plugin or a
		/// plugin without the takeover interface throw here, and an all-excluded zone throws from
		/// PerformMediation.
		/// </summary>
		public static void LoadTakeover (string zone, TakeoverDelegate callback, List<string> mediationExclusions, bool force)
		{
			if (!force && !singleton.adsEnabled) {
				return;
			}
			
			string pluginName = PerformMediation (MediationType.MEDIATION_TAKEOVER, zone, mediationExclusions);
			if (pluginName == null) {
				throw new Exception ("Unable to perform Takeover mediation for zone: " + zone);
			}

			Log ("Loading Takeover from " + pluginName);
		
			Plugin plugin = singleton.GetPlugin (pluginName);
			if (plugin == null) {
				throw new Exception ("Unable to find Takeover plugin: " + pluginName);
			}
			TakeoverPlugin takeover = plugin as TakeoverPlugin;
			if (takeover == null) {
				throw new Exception ("Plugin does not implement Takeover interface: " + pluginName);
			}

			// A callback that is already a PendingTakeoverRequest marks a further attempt: it is
			// pointed at the newly chosen plugin instead of being wrapped again, so a retry keeps
			// one wrapper around the original delegate.
			PendingTakeoverRequest pendReq = callback as PendingTakeoverRequest;
			if (pendReq == null) {
				callback = new PendingTakeoverRequest (takeover, callback, zone, mediationExclusions);
			} else {
				pendReq.NextAttempt (takeover);
			}
		
			takeover.LoadTakeover (zone, callback);
		}
	
		/// <summary>
		/// Same mediation and retry scheme as LoadTakeover, but with no force flag, so nothing
		/// loads while ads are disabled.
		/// </summary>
		public static void LoadBannerAds (string zone, BannerAdOptions options, BannerAdsDelegate del, List<string> mediationExclusions)
		{
			if (!singleton.adsEnabled) {
				return;
			}
			string pluginName = PerformMediation (MediationType.MEDIATION_ADS, zone, mediationExclusions);
			if (pluginName == null) {
				throw new Exception ("Unable to perform Ad mediation for zone: " + zone);
			}
			
			Log ("Loading Banner Ads from " + pluginName);
			
			Plugin plugin = singleton.GetPlugin (pluginName);
			if (plugin == null) {
				throw new Exception ("Unable to find BannerAd plugin: " + pluginName);
			}
			BannerAdsPlugin ads = plugin as BannerAdsPlugin;
			if (ads == null) {
				throw new Exception ("Plugin does not implement BannerAds interface: " + pluginName);
			}
			
			PendingBannerAdRequest pendReq = del as PendingBannerAdRequest;
			if (pendReq == null) {
				del = new PendingBannerAdRequest (ads, options, del, zone, mediationExclusions);
			} else {
				pendReq.NextAttempt (ads);
			}
			
			ads.LoadAds (options, del);
		}
		
		public static void LoadBannerAds (string zone, BannerAdOptions options, BannerAdsDelegate del)
		{
			LoadBannerAds (zone, options, del, null);
		}
		
		public static void LoadBannerAds (string zone, BannerAdOptions options)
		{
			LoadBannerAds (zone, options, null, null);
		}
	
		/// <summary>
		/// Closes ads on every banner plugin, not only the one last chosen by mediation.
		/// </summary>
		public static void CloseBannerAds ()
		{
			foreach (Plugin plug in singleton.plugins) {
				BannerAdsPlugin adPlug = plug as BannerAdsPlugin;
				if (adPlug != null) {
					adPlug.CloseAds ();
				}
			}
		}
	
		public static void ShowOfferWall (TakeoverDelegate del)
		{
			foreach (Plugin plug in singleton.plugins) {
				OfferWallPlugin owPlug = plug as OfferWallPlugin;
				if (owPlug != null) {
					owPlug.ShowOfferWall (del);
				}
			}
		}

		public static void SetAdsEnabled (bool enabled)
		{
			singleton.adsEnabled = enabled;
		}

		/// <summary>
		/// Sums offers over all offer-wall plugins; returns 0 when there are none.
		/// </summary>
		public static int GetOfferCount ()
		{
			int counted = 0;
			foreach (Plugin plug in singleton.plugins) {
				OfferWallPlugin owPlug = plug as OfferWallPlugin;
				if (owPlug != null) {
					counted += owPlug.GetOfferCount ();
				}
			}
			return counted;
		}

		/// <summary>
		/// Overwrites the whole file with the current envars. It always returns true; file errors
		/// are not caught here and reach the caller.
		/// </summary>
		public static bool SaveVariables ()
		{
			Log ("Saving envar copy to: " + envarsPath);
			string output = JsonMapper.ToJson (singleton.envars);
			Log ("Built output string: " + output);
			StreamWriter writer = new StreamWriter (envarsPath);
			writer.Write (output);
			writer.Flush ();
			writer.Close ();
			return true;
		}
	
		/// <summary>
		/// A read or parse failure is logged and returns false before envars is cleared, leaving
		/// the current settings in place. On success, the top-level keys are copied into the
		/// existing envars object rather than replacing it.
		/// </summary>
		public static bool LoadVariables ()
		{
			Log ("Loading envars copy from: " + envarsPath);
			try {
				StreamReader reader = new StreamReader (envarsPath);
				string json = reader.ReadToEnd ();
				Debug.Log ("LOADING DATA: " + json);
				reader.Close ();
				JsonData newJson = JsonMapper.ToObject (json);
				singleton.envars.Clear ();
				foreach (DictionaryEntry entry in (IDictionary)newJson) {
					singleton.envars [entry.Key.ToString ()] = (JsonData)entry.Value;
				}
			} catch (Exception e) {
				LogError (e.ToString ());
				return false;
			}
			return true;
		}

		class MediationEntry
		{
			public string name;
			public float val;
			
			public MediationEntry (string n, float v)
			{
				name = n;
				val = v;
			}
		}

		/// <summary>
		/// Picks a provider at random in proportion to its weight. Each weight's share of the list
		/// follows its relative rate, counted in hundredths, so weights {a:3, b:1} give a 3-in-4
		/// chance of a and {a:0.7, b:0.3} a 7-in-10 chance. Excluded keys and an all-excluded zone
		/// end in an exception.
		/// </summary>
		public static string PerformMediation (MediationType type, string zone, List<string> exclusions)
		{
			// Settings come from a top-level "mediation" entry or muneris.plugins.mediation,
			// holding "takeovers" or "ads" maps keyed by zone; each zone maps provider keys to
			// weights.
			VariableProvider mConfig = GetPluginConfig ("mediation");
			if (mConfig == null) {
				LogError ("No mediation data available");
				return null;
			}
			JsonData mediation = (JsonData)mConfig.Get (type == MediationType.MEDIATION_TAKEOVER ? "takeovers" : "ads");
			if (mediation == null) {
				LogError ("No mediation type data available: " + type);
				return null;
			}
			JsonData mediationType = null;
			if (mediation.HasKey (zone)) {
				mediationType = mediation [zone];
			} else {
				LogError ("No mediation zone available: " + zone);
				return null;
			}
			if (!mediationType.IsObject) {
				LogError ("Mediation data is not a map");
				return null;
			}
			if (mediationType.Count == 0) {
				LogError ("No mediation entries available");
				return null;
			}
			// Total weight of the providers not excluded.
			float totalValue = 0;
			foreach (DictionaryEntry entry in (IDictionary)mediationType) {
				if (exclusions != null && exclusions.Contains (entry.Key.ToString ())) {
					continue;
				}
				totalValue += ((JsonData)entry.Value).ToFloat ();
			}
			List<string> group = new List<string> ();
			foreach (DictionaryEntry entry in (IDictionary)mediationType) {
				if (exclusions != null && exclusions.Contains (entry.Key.ToString ())) {
					continue;
				}
				float value = ((JsonData)entry.Value).ToFloat ();
				float relativeRate = value / totalValue;
				// relativeRate * totalValue is the weight itself, so each provider gets
				// round(weight * 100) slots; a weight below 0.005 gets none and can never be
				// picked.
				int numEntries = (int)Math.Round (relativeRate * totalValue * 100);
				for (int i = 0; i < numEntries; ++i) {
					group.Add ((string)entry.Key);
				}
			}
		
			if (group.Count == 0) {
				throw new Exception ("No services available to mediate from");
			}

			// Random.Range with int arguments excludes the upper bound, so the index always falls
			// inside the list.
			return group [UnityEngine.Random.Range (0, group.Count)];
		}

		/// <summary>
		/// Takes effect from the next Synchronize call; a rate of 0 or less lets every call do a
		/// full pass.
		/// </summary>
		public static void SetSynchronizationRate (float rate)
		{
			syncRate = rate;
		}
	
		/// <summary>
		/// Every content plugin is asked for the same content id with the same delegate.
		/// </summary>
		public static void DownloadContent (string contentID, ContentDelegate del)
		{
			foreach (Plugin plug in singleton.plugins) {
				ContentPlugin contentPlugin = plug as ContentPlugin;
				if (contentPlugin != null) {
					contentPlugin.RetrieveContent (contentID, del);
				}
			}
		}

		/// <summary>
		/// Re-reads each plugin's settings and drops plugins that now have none or throw; a dropped
		/// plugin is not added back later.
		/// </summary>
		public static void ReconfigurePlugins ()
		{
			List<Plugin> removeList = new List<Plugin> ();
			foreach (Plugin plug in singleton.plugins) {
				string name = plug.GetType ().Name;
				Log ("Reconfiguring plugin " + name);
				try {
					VariableProvider plugConfig = GetPluginConfig (name);
					if (plugConfig == null) {
						LogError ("No configuration present for plugin " + name + ", removing from plugin list.");
						removeList.Add (plug);
						continue;
					}
					plug.Reconfigure (plugConfig);
				} catch (Exception e) {
					removeList.Add (plug);
					LogError (e.ToString ());
				}
			}
			foreach (Plugin plugin in removeList) {	
				LogError ("Removing plugin " + plugin.GetType ().Name + " because it errored during reconfiguration...");
				singleton.plugins.Remove (plugin);
			}
		}
		
		/// <summary>
		/// Native synchronization and alert checks run on every call; the rest is throttled by
		/// fixedTime. With rate 0.25, a first call at 1.0 records 1.0 and stops (delta 0), and a
		/// call at 1.1 stops. A call at 1.3 records 1.3, finishes queued requests and passes 0.3 to
		/// each synchronize plugin.
		/// </summary>
		public static void Synchronize ()
		{
			NativeInterface.Synchronize ();
			NativeInterface.CheckAlert ();
			// A fixedTime of 0 on the first call leaves lastSync at 0, so the next call records
			// its own time again.
			if (lastSync == 0) {
				lastSync = Time.fixedTime;
			}
			float deltaTime = Time.fixedTime - lastSync;
			if (deltaTime < syncRate) {
				return;
			}
			lastSync = Time.fixedTime;
			singleton.ProcessPendingWWWRequests ();
			foreach (Plugin plug in singleton.plugins) {
				SynchronizePlugin sync = plug as SynchronizePlugin;
				if (sync != null) {
					sync.Synchronize (deltaTime);
				}
			}
		}

		/// <summary>
		/// Reads settings either from its own subtree or, when built with no data, from whatever
		/// envars currently holds.
		/// </summary>
		private class JsonProvider : VariableProvider
		{
			private JsonData data;

			public JsonProvider (JsonData data)
			{
				this.data = data;
			}
			
			public JsonProvider ()
			{
			}

			/// <summary>
			/// Ignores this provider's own data, replaces the shared envars and writes it to disk;
			/// every provider without data then sees the new tree.
			/// </summary>
			public void Update (JsonData data)
			{
				Manager.singleton.envars = data;
				Manager.SaveVariables ();
			}
		
			/// <summary>
			/// Returns null when the key is absent.
			/// </summary>
			public System.Object Get (string name)
			{
				JsonData basedata = data == null ? Manager.singleton.envars : data;
				if (basedata.HasKey (name)) {
					return basedata [name];
				}
				return null;
			}
		}

		/// <summary>
		/// Wraps a purchase callback so exceptions thrown by it are logged and do not propagate
		/// into the purchase plugin.
		/// </summary>
		private class SafePurchaseDelegate : PurchaseDelegate
		{
			PurchaseDelegate callback;

			public SafePurchaseDelegate (PurchaseDelegate callback)
			{
				this.callback = callback;
			}

			public void PurchaseSucceeded (string itemName)
			{
				try {
					callback.PurchaseSucceeded (itemName);
				} catch (Exception e) {
					Manager.LogError ("Error handling PurchaseSucceeded callback: " + e.ToString ());
				}
			}

			public void PurchaseFailed (string itemName)
			{
				try {
					callback.PurchaseFailed (itemName);
				} catch (Exception e) {
					Manager.LogError ("Error handling PurchaseFailed callback: " + e.ToString ());
				}
			}
		}
	}
}
