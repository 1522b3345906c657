/*
 * Base harness every test class inherits. The constructor resets the Android player settings, the
 * persistent-data files and the static fields, then starts a GameServer on a free loopback port.
 * Start writes plugin settings and runs MunerisBehaviour's Start, Frames and FramesUntil pump
 * Update messages, and Recorder turns delegate answers into strings. Tests run one at a time
 * because the folder, the statics and WWW_BASE_URL are shared by all of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using LitJson;
using Muneris;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// Plays Unity's part for one test: an Android player with a fresh persistent-data folder, the
/// server stand-in on a free port, and the static state of Manager and the Java side as at start.
/// </summary>
public class Game : IDisposable
{
	protected GameServer server;
	protected MunerisBehaviour behaviour;
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own empty Recorder.
	/// </summary>
	protected Recorder recorder = new Recorder ();

	/// <summary>
	/// One temporary folder serves the whole run; it is emptied in the constructor rather than made
	/// anew.
	/// </summary>
	private static string folder = Directory.CreateTempSubdirectory ().FullName;
	/// <summary>
	/// Snapshot of every non-constant static field of the listed types, taken on the first
	/// construction and restored on every later one.
	/// </summary>
	private static Dictionary<FieldInfo, object> initial;

	public Game ()
	{
		Application.platform = RuntimePlatform.Android;
		Application.persistentDataPath = folder;
		// Only top-level files are removed, which covers envars.json, spool files and
		// server-events.json left by an earlier test.
		foreach (string file in Directory.GetFiles (folder)) {
			File.Delete (file);
		}
		if (initial == null) {
			// Java-side types are found by namespace inside the assembly of the Java
			// NativeInterface, so a new public type there is reset as well.
			IEnumerable<Type> java = typeof(com.tordavex.muneris.unity.NativeInterface).Assembly.GetTypes ().Where (t => t.IsPublic && t.Namespace == "com.tordavex.muneris.unity");
			// Constants are skipped because SetValue cannot write a literal field.
			initial = java.Concat (new[] { typeof(Manager), typeof(Muneris.NativeInterface), typeof(MessageImpl), typeof(TakeoverImpl) })
				.SelectMany (t => t.GetFields (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).Where (f => !f.IsLiteral)
				.ToDictionary (f => f, f => f.GetValue (null));
		}
		// The snapshot holds the same list objects the code mutates, so restoring the reference
		// alone would keep old entries; each list is therefore also emptied.
		foreach (KeyValuePair<FieldInfo, object> field in initial) {
			field.Key.SetValue (null, field.Value);
			(field.Value as IList)?.Clear ();
		}
		AndroidJNI.calls.Clear ();
		// Ads start enabled; a test that wants them disabled sets this preference before calling
		// Start.
		PlayerPrefs.SetInt ("adsDisabled", 0);
		// Binding to port 0 lets the OS choose a free port; the listener is stopped at once so
		// GameServer can bind that port.
		TcpListener probe = new TcpListener (IPAddress.Loopback, 0);
		probe.Start ();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop ();
		JsonData data = JsonMapper.ToObject (File.ReadAllText (Path.Combine (AppContext.BaseDirectory, "data.json")));
		server = new GameServer (port, data, Path.Combine (Application.persistentDataPath, "server-events.json"));
		// WWW_BASE_URL is pointed at the chosen loopback port.
		Environment.SetEnvironmentVariable ("WWW_BASE_URL", "http://127.0.0.1:" + port);
	}

	public void Dispose ()
	{
		server.Stop ();
	}

	/// <summary>
	/// Starts the game as Unity does. Plugins, given as the JSON inside muneris.plugins (single
	/// quotes for double), are saved as envars.json first and so replace the shipped asset.
	/// </summary>
	protected void Start (string plugins = null, bool debug = false, string appVersion = "1.9")
	{
		if (plugins != null) {
			// Every single quote becomes a double quote, so plugin values cannot contain an
			// apostrophe.
			File.WriteAllText (Path.Combine (Application.persistentDataPath, "envars.json"), ("{'muneris': {'plugins': {" + plugins + "}}}").Replace ('\'', '"'));
		}
		behaviour = new MunerisBehaviour ();
		behaviour.androidPackageName = "com.example.game";
		behaviour.androidAppKey = "app-key";
		behaviour.appVersion = appVersion;
		behaviour.debug = debug;
		behaviour.SendMessage ("Start");
		// Runs after Start, so a test that needs a delivery rate sets it after Start, as the
		// frame-sync test does.
		Manager.SetSynchronizationRate (0);
	}

	/// <summary>Runs frames until the condition holds, for five seconds at most.</summary>
	protected void FramesUntil (Func<bool> done)
	{
		Stopwatch clock = Stopwatch.StartNew ();
		// The condition is checked before each frame, so one already true runs no frame; the final
		// assert re-checks it so a five-second timeout fails the test.
		while (!done () && clock.Elapsed.TotalSeconds < 5) {
			behaviour.SendMessage ("Update");
			Thread.Sleep (5);
		}
		Assert.True (done ());
	}

	protected void Frames (int count)
	{
		for (int i = 0; i < count; i++) {
			// The 5 ms sleep gives other threads, such as the server's, time to progress between
			// frames.
			behaviour.SendMessage ("Update");
			Thread.Sleep (5);
		}
	}

	protected string[] SpoolFiles ()
	{
		return Directory.GetFiles (Application.persistentDataPath, "*.muneris-events");
	}
}

/// <summary>What the game's delegates hear, one line an answer.</summary>
public class Recorder : TakeoverDelegate, BannerAdsDelegate, PurchaseDelegate, VersionDelegate, ContentDelegate, AlertDelegate, MessageDelegate
{
	/// <summary>
	/// Answers are kept in arrival order because tests compare whole sequences.
	/// </summary>
	public List<string> heard = new List<string> ();

	public bool TakeoverLoadCompleted (Dictionary<string, object> info) { heard.Add ("TakeoverLoadCompleted"); return true; }
	public void TakeoverFinished (Dictionary<string, object> info) { heard.Add ("TakeoverFinished"); }
	public void TakeoverLoadFailed () { heard.Add ("TakeoverLoadFailed"); }
	public void ReceivedAds () { heard.Add ("ReceivedAds"); }
	public void FailedAds () { heard.Add ("FailedAds"); }
	public void PurchaseSucceeded (string itemName) { heard.Add ("PurchaseSucceeded " + itemName); }
	public void PurchaseFailed (string itemName) { heard.Add ("PurchaseFailed " + itemName); }
	public void NewVersionAvailable (string version, string url) { heard.Add ("NewVersionAvailable " + version + " " + url); }
	public void VersionUpToDate () { heard.Add ("VersionUpToDate"); }
	public void ContentDownloaded (string contentID, JsonData content) { heard.Add ("ContentDownloaded " + contentID + " " + content.ToJson ()); }
	public void ContentDownloadFailed (string contentID) { heard.Add ("ContentDownloadFailed " + contentID); }
	public void AlertClosed (string option) { heard.Add ("AlertClosed " + option); }
	public void ReceivedMessages (ReadOnlyCollection<Message> messages) { heard.Add ("ReceivedMessages " + messages.Count); }
}
