using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LitJson;
using Muneris;
using UnityEngine;
using Xunit;

public class StartTests : Game
{
	[Fact]
	public void StartUpInitializesThePluginsOfTheShippedAsset ()
	{
		// No plugins argument, so no envars.json is written and the shipped asset's settings
		// apply.
		Start ();
		Assert.Contains ("ChartboostInterface.initialize(chartboost-app-id, chartboost-app-secret)", AndroidJNI.calls);
		Assert.Contains ("AdcolonyInterface.initialize(adcolony-app-id, 1.9, video;adcolony-zone-id)", AndroidJNI.calls);
		Assert.Contains ("FlurryInterface.beginSession()", AndroidJNI.calls);
	}

	[Fact]
	public void ExampleStartsThenPauseEndsTheSessionAndResumeBeginsANewOne ()
	{
		Program.Main ();
		Assert.Equal (2, server.requests.Count (r => (string)r ["body"] ["method"] == "getEnvars"));
		Assert.Equal ("level_started", (string)server.events.Single () ["ev"]);
		// Splitting on '.' and '(' leaves the method name at index 1, so X.beginSession() gives
		// beginSession.
		Assert.Equal (new[] { "beginSession", "endSession", "beginSession" }, AndroidJNI.calls.Where (c => c.EndsWith ("Session()")).Select (c => c.Split ('.', '(') [1]));
	}

	[Fact]
	public void OnIOSTheIOSBundleIdAndKeyAreUsed ()
	{
		Application.platform = RuntimePlatform.IPhonePlayer;
		// The Android name is set too, so the auth header shows that the iOS bundle id and key win
		// on this platform.
		behaviour = new MunerisBehaviour { androidPackageName = "com.example.android", iosBundleId = "com.example.game", iosAppKey = "ios-key" };
		behaviour.SendMessage ("Start");
		FramesUntil (() => server.requests.Count > 0);
		// Basic auth is the base64 of id:key.
		Assert.Equal ("Basic " + Convert.ToBase64String (Encoding.ASCII.GetBytes ("com.example.game:ios-key")), (string)server.requests [0] ["authorization"]);
	}

	[Fact]
	public void SavedEnvarsReplaceTheAssetAndUnconfiguredPluginsAreRemoved ()
	{
		Start ("'version': {'latest': '3.0', 'url': 'u'}");
		Manager.CheckAppVersion (recorder);
		Manager.PurchaseItem ("coins", recorder);
		// Only a version plugin is saved: the purchase fails, and no initialize call appears, so
		// plugins from the shipped asset are not set up.
		Assert.Equal (new[] { "NewVersionAvailable 3.0 u", "PurchaseFailed coins" }, recorder.heard);
		Assert.DoesNotContain (AndroidJNI.calls, c => c.Contains ("initialize"));
	}

	[Fact]
	public void AdsDisabledPreferenceStopsTakeoversAndBannersUntilAdsAreEnabled ()
	{
		PlayerPrefs.SetInt ("adsDisabled", 1);
		Start ("'admob': {'appId': 'admob-id'}, 'chartboost': {'appId': 'a', 'appSecret': 's'}, 'mediation': {'ads': {'banner': {'admob': 1}}, 'takeovers': {'default': {'chartboost': 1}}}");
		Manager.LoadTakeover ("default", recorder);
		Manager.LoadBannerAds ("banner", new BannerAdOptions (), recorder);
		// While ads are disabled, neither the takeover nor the banner should reach any load call.
		Assert.DoesNotContain (AndroidJNI.calls, c => c.Contains ("load"));
		Manager.SetAdsEnabled (true);
		Manager.LoadBannerAds ("banner", new BannerAdOptions (), recorder);
		// The first argument is 0 for default BannerAdOptions, against 1 for the BOTTOM
		// orientation in AdsTests.
		Assert.Contains ("AdmobInterface.loadAd(0, admob-id)", AndroidJNI.calls);
	}

	[Fact]
	public void FrameSyncDeliversAnswersOnlyThroughSynchronizeAtMostOncePerRate ()
	{
		Start ("'content': {}");
		Manager.SetSynchronizationRate (0.3f);
		Manager.DownloadContent ("level-2", recorder);
		// After 300 ms with no frames nothing is heard, so answers are delivered only during
		// Update.
		Thread.Sleep (300);
		Assert.Empty (recorder.heard);
		FramesUntil (() => recorder.heard.Count == 1);
		float first = Time.fixedTime;
		Manager.DownloadContent ("level-2", recorder);
		FramesUntil (() => recorder.heard.Count == 2);
		// The second answer must come at least 0.3 s of fixedTime after the first; 0.29 allows for
		// float rounding.
		Assert.True (Time.fixedTime - first >= 0.29f);
	}

	[Fact]
	public void RequestsCarryBasicAuthTheTestNamespaceAndTheHeaderTheServerSentBack ()
	{
		Start (debug: true);
		// Waiting for envars.json means the first reply has been saved; the platform is then
		// switched so the second request's header shows where the platform value comes from.
		FramesUntil (() => File.Exists (Path.Combine (Application.persistentDataPath, "envars.json")));
		Application.platform = RuntimePlatform.LinuxPlayer;
		Manager.GetEnvars ();
		FramesUntil (() => server.requests.Count == 2);
		// With debug on, the first request is expected on the test commands path.
		Assert.Equal ("/api/test/commands/", (string)server.requests [0] ["path"]);
		Assert.Equal ("Basic " + Convert.ToBase64String (Encoding.ASCII.GetBytes ("com.example.game:app-key")), (string)server.requests [0] ["authorization"]);
		Assert.Equal ("Android", (string)server.requests [1] ["body"] ["header"] ["platform"]);
	}

	[Fact]
	public void RemoteSettingsReplaceSaveAndReconfigure ()
	{
		Start ();
		Manager.CheckAppVersion (recorder);
		FramesUntil (() => File.Exists (Path.Combine (Application.persistentDataPath, "envars.json")));
		Manager.CheckAppVersion (recorder);
		// The first check uses the shipped asset and is up to date; after the server's settings
		// are saved, the second sees version 2.0.
		Assert.Equal (new[] { "VersionUpToDate", "NewVersionAvailable 2.0 https://example.com/game" }, recorder.heard);
		Assert.Equal ("Welcome back", (string)(JsonData)Manager.GetVariable ("greeting"));
		Assert.Contains ("Welcome back", File.ReadAllText (Path.Combine (Application.persistentDataPath, "envars.json")));
	}

	[Fact]
	public void DeviceFactsComeFromTheJavaSide ()
	{
		Start ();
		FramesUntil (() => server.requests.Count > 0);
		JsonData header = server.requests [0] ["body"] ["header"];
		// mac is expected from the Java side and deviceId from the machine name; the country and
		// language calls must also have been made.
		Assert.Equal (com.tordavex.muneris.unity.NativeInterface.getNativeMACAddress (), (string)header ["mac"]);
		Assert.Equal (Environment.MachineName, (string)header ["deviceId"]);
		Assert.Contains ("NativeInterface.getNativeDeviceCountry()", AndroidJNI.calls);
		Assert.Contains ("NativeInterface.getNativeDeviceLanguage()", AndroidJNI.calls);
		Muneris.NativeInterface.DisplayURL ("https://example.com/");
		Assert.Equal ("https://example.com/", Application.openedURL);
	}
}
