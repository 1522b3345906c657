// Stand-in for the Unity engine (namespace UnityEngine): only the members the game's scripts use, plain,
// so that they run under .NET. The host (example/ or a test) plays Unity's part: it sets the platform and
// the persistent-data folder, and calls a MonoBehaviour's Start, Update and OnApplicationPause by name.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		/// <summary>
		/// Does nothing in this stub; Unity keeps the object alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad (Object target)
		{
		}
	}

	public class MonoBehaviour : Object
	{
		/// <summary>
		/// This stub calls the method on this object only and throws when it is missing, unlike
		/// Unity, which sends to every component of the GameObject and logs an error when there is
		/// no receiver.
		/// </summary>
		public void SendMessage (string methodName, object value = null)
		{
			MethodInfo method = GetType ().GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			method.Invoke (this, value == null ? null : new object[] { value });
		}
	}

	public static class Debug
	{
		public static void Log (object message)
		{
			Console.WriteLine (message);
		}

		public static void LogError (object message)
		{
			Console.Error.WriteLine (message);
		}
	}

	public enum RuntimePlatform
	{
		LinuxPlayer,
		Android,
		IPhonePlayer,
		WindowsPlayer,
		WindowsEditor
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum SystemLanguage
	{
		English,
		Unknown
	}

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static string persistentDataPath = Directory.GetCurrentDirectory ();
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static string openedURL;

		public static SystemLanguage systemLanguage {
			get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en" ? SystemLanguage.English : SystemLanguage.Unknown; }
		}

		public static void OpenURL (string url)
		{
			openedURL = url;
			Console.WriteLine ("Opening URL: " + url);
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier {
			get { return Environment.MachineName; }
		}
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live only in memory for one run, unlike Unity, which keeps them across runs.
		/// </summary>
		private static Dictionary<string, int> ints = new Dictionary<string, int> ();

		public static int GetInt (string key, int defaultValue)
		{
			int value;
			return ints.TryGetValue (key, out value) ? value : defaultValue;
		}

		public static void SetInt (string key, int value)
		{
			ints [key] = value;
		}
	}

	public static class Time
	{
		private static Stopwatch clock = Stopwatch.StartNew ();

		public static float fixedTime {
			get { return (float)clock.Elapsed.TotalSeconds; }
		}
	}

	public static class Random
	{
		private static System.Random random = new System.Random ();

		public static int Range (int min, int max)
		{
			return random.Next (min, max);
		}
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2 (float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static bool operator == (Vector2 a, Vector2 b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator != (Vector2 a, Vector2 b)
		{
			return !(a == b);
		}

		public override bool Equals (object other)
		{
			return other is Vector2 && this == (Vector2)other;
		}

		public override int GetHashCode ()
		{
			return x.GetHashCode () ^ y.GetHashCode ();
		}
	}

	public class TextAsset : Object
	{
		public readonly string text;

		public TextAsset (string text)
		{
			this.text = text;
		}
	}

	public static class Resources
	{
		/// <summary>
		/// Unity packs the project's Resources folders into the player; here the folder is copied beside
		/// the program. The name is the file's name without its extension.
		/// </summary>
		public static Object Load (string path, Type systemTypeInstance)
		{
			string folder = Path.Combine (AppContext.BaseDirectory, "Resources");
			if (systemTypeInstance != typeof(TextAsset) || !Directory.Exists (folder)) {
				return null;
			}
			foreach (string file in Directory.GetFiles (folder)) {
				if (Path.GetFileNameWithoutExtension (file) == path) {
					return new TextAsset (File.ReadAllText (file));
				}
			}
			return null;
		}
	}
}
