// Plays Unity's part for one run of the game on an Android player: the scene's MunerisBehaviour is
// created and started, updated frame after frame, paused and resumed.
using System;
using System.IO;
using System.Threading;
using Muneris;
using UnityEngine;

public static class Program
{
	private static MunerisBehaviour behaviour = new MunerisBehaviour ();

	public static void Main ()
	{
		Application.platform = RuntimePlatform.Android;
		Application.persistentDataPath = Path.Combine (Path.GetTempPath (), "muneris-example-" + Guid.NewGuid ());
		Directory.CreateDirectory (Application.persistentDataPath);

		behaviour.androidPackageName = "com.example.game";
		behaviour.androidAppKey = "example-app-key";
		behaviour.appVersion = "1.0";
		behaviour.debug = true;
		behaviour.SendMessage ("Start");
		// The game's one call: an event for the next session to upload.
		Manager.LogEvent ("level_started");
		Frames (3);
		behaviour.SendMessage ("OnApplicationPause", true);
		behaviour.SendMessage ("OnApplicationPause", false);
		Frames (2);
	}

	private static void Frames (double seconds)
	{
		DateTime end = DateTime.Now.AddSeconds (seconds);
		while (DateTime.Now < end) {
			behaviour.SendMessage ("Update");
			Thread.Sleep (16);
		}
	}
}
