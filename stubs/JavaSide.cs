// Stand-ins for the game's Java side on Android (com/tordavex/muneris/unity/), with the device and the ad,
// offer and billing networks behind it. AndroidJNI reaches these static methods by class path, name and
// signature, and prints every call. They keep the state that the calls themselves imply. What the outside
// world decides (an ad loaded, failed or closed, a video finished, points earned, the option or offer a
// person picks, a purchase paid) is a public static value whose default says "nothing yet"; only a test's
// own call sets it. Billing answers every purchase unpaid unless a test says it was paid.
using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;

namespace com.tordavex.muneris.unity
{
	public static class NativeInterface
	{
		public static int alertIndex = -1;

		public static string getNativeDeviceLanguage () { return CultureInfo.CurrentCulture.TwoLetterISOLanguageName; }

		public static string getNativeDeviceID () { return Environment.MachineName; }

		public static string getNativeMACAddress ()
		{
			NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces ().FirstOrDefault (n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
			return nic == null ? "" : nic.GetPhysicalAddress ().ToString ();
		}

		public static string getNativeDeviceCountry () { return RegionInfo.CurrentRegion.TwoLetterISORegionName; }

		public static void displayNativeMessage (string title, string message, string options) { alertIndex = -1; }

		public static int getAlertIndex () { return alertIndex; }
	}

	/// <summary>Status 1 loading, 0 closed; the network answers 2 (loaded) or 3 (failed).</summary>
	public static class AdmobInterface
	{
		public static int status;

		public static void loadAd (int alignment, string appId) { status = 1; }

		public static int getStatus () { return status; }

		public static void closeAds () { status = 0; }
	}

	/// <summary>Status 1 loading, 0 closed; the network answers 2 (loaded) or 3 (failed).</summary>
	public static class MopubInterface
	{
		public static int status;

		public static void loadAd (int alignment, string appId) { status = 1; }

		public static int getStatus () { return status; }

		public static void closeAds () { status = 0; }
	}

	public static class AdcolonyInterface
	{
		public static string appId, appVersion, zones;
		public static int points;
		public static bool videoReady;
		public static bool videoOpen;

		public static void initialize (string appId, string appVersion, string zones)
		{
			AdcolonyInterface.appId = appId;
			AdcolonyInterface.appVersion = appVersion;
			AdcolonyInterface.zones = zones;
		}

		public static int getPoints () { return points; }

		public static void resetPoints () { points = 0; }

		public static bool isVideoOpen () { return videoOpen; }

		public static bool isVideoReady (string zone) { return videoReady; }

		public static bool playVideo (string zone)
		{
			videoOpen = videoReady;
			videoReady = false;
			return videoOpen;
		}
	}

	/// <summary>Status 1 loading, 0 showing; the network answers 2 (loaded) or 3 (failed), a person 4 (closed).</summary>
	public static class ChartboostInterface
	{
		public static string appId, appSecret;
		public static int status;

		public static void initialize (string appId, string appSecret)
		{
			ChartboostInterface.appId = appId;
			ChartboostInterface.appSecret = appSecret;
		}

		public static void loadMoreApps () { status = 1; }

		public static void loadInterstitial () { status = 1; }

		public static int getStatus () { return status; }

		public static void showTakeover () { status = 0; }
	}

	/// <summary>Statuses as Chartboost's; the points query is 1 while asked, then 2 (answered) or 3 (failed).</summary>
	public static class W3iInterface
	{
		public static string name, advertiserId, appId;
		public static int points;
		public static int pointStatus;
		public static int takeoverStatus;

		public static void initialize (string name, string advertiserId, string appId)
		{
			W3iInterface.name = name;
			W3iInterface.advertiserId = advertiserId;
			W3iInterface.appId = appId;
		}

		public static void getPoints () { pointStatus = 1; }

		public static int getPointStatus () { return pointStatus; }

		public static int queryPoints () { return points; }

		public static void loadOffers () { takeoverStatus = 1; }

		public static void loadFeatured () { takeoverStatus = 1; }

		public static int getTakeoverStatus () { return takeoverStatus; }

		public static void displayTakeover () { takeoverStatus = 0; }
	}

	public static class WasabiInterface
	{
		public static bool ready;

		public static void initialize () { }

		public static bool isReady () { return ready; }

		public static void show () { ready = false; }
	}

	public static class TapjoyInterface
	{
		public static string appId, secretKey;
		public static bool ready;
		public static int points;

		public static void initialize (string appId, string secretKey)
		{
			TapjoyInterface.appId = appId;
			TapjoyInterface.secretKey = secretKey;
		}

		public static bool isReady (string zone) { return ready; }

		public static void show (string zone) { ready = false; }

		public static int getPoints () { return points; }

		public static void resetPoints () { points = 0; }
	}

	public static class OffersInterface
	{
		public static string zone = "";

		public static void showOfferWall (string title, string description, string error, string offers) { zone = ""; }

		public static string getZone () { return zone; }
	}

	public static class FlurryInterface
	{
		public static string apiKey, appVersion;

		public static void initialize (string apiKey, string appVersion)
		{
			FlurryInterface.apiKey = apiKey;
			FlurryInterface.appVersion = appVersion;
		}

		public static void logEvent (string name, string parameters, bool timed, bool end) { }

		public static void beginSession () { }

		public static void endSession () { }

		public static void loadInterstitial (string zone) { }
	}

	/// <summary>Status 1 paid, 2 failed: unpaid unless a test sets paid.</summary>
	public static class AndroidInAppBillingInterface
	{
		public static string publisherKey;
		public static bool paid;

		public static void initialize (string publisherKey) { AndroidInAppBillingInterface.publisherKey = publisherKey; }

		public static bool purchaseItem (string sku) { return true; }

		public static int getStatus () { return paid ? 1 : 2; }
	}
}
