/*
 * Declares the contracts between the SDK and its plugins: each plugin is set up from a
 * VariableProvider through Initialize and Reconfigure, and then offers one or more capabilities
 * such as sessions, analytics, takeovers, ads, messages, purchases, versions or content. Results
 * come back through the matching delegate interface, which the caller passes in with each call.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LitJson;
using UnityEngine;

namespace Muneris
{
	/// <summary>
	/// A plugin's settings: Get returns the JSON value of a key, or null when it is absent.
	/// </summary>
	public interface VariableProvider
	{
		object Get (string name);

		void Update (JsonData data);
	}

	/// <summary>
	/// A plugin gets its settings through Initialize and again through Reconfigure; Tapjoy reruns
	/// its setup on Reconfigure, while Version only swaps in the new provider and reads it on each
	/// check.
	/// </summary>
	public interface Plugin
	{
		void Initialize (VariableProvider data);

		void Reconfigure (VariableProvider data);
	}

	public interface SynchronizePlugin : Plugin
	{
		void Synchronize (float delta);
	}

	public interface SessionPlugin : Plugin
	{
		void BeginSession ();

		void EndSession ();
	}

	public interface AnalyticsPlugin : Plugin
	{
		void LogEvent (string name, Dictionary<string, object> parameters);

		void LogStartEvent (string name, Dictionary<string, object> parameters);

		void LogEndEvent (string name, Dictionary<string, object> parameters);
	}

	public interface EnvarsPlugin : Plugin
	{
		void GetEnvars ();
	}

	public interface TakeoverDelegate
	{
		/// <summary>
		/// In Tapjoy a true result lets the takeover show, and TakeoverFinished then receives the
		/// same dictionary; false skips both.
		/// </summary>
		bool TakeoverLoadCompleted (Dictionary<string, object> info);

		void TakeoverFinished (Dictionary<string, object> info);

		void TakeoverLoadFailed ();
	}

	public interface TakeoverPlugin : Plugin
	{
		void LoadTakeover (string zone, TakeoverDelegate callback);
	}

	public interface BannerAdsDelegate
	{
		void ReceivedAds ();

		void FailedAds ();
	}

	public interface BannerAdsPlugin : Plugin
	{
		void LoadAds (BannerAdOptions options, BannerAdsDelegate del);

		void CloseAds ();
	}

	public interface MessagePlugin : Plugin
	{
		/// <summary>
		/// Tapjoy appends at most one credit message per call, only when its points are above zero,
		/// and then zeroes the points so that the next call does not report them again.
		/// </summary>
		void RequestMessages (MessageRequest request);

		void MarkUnread (ReadOnlyCollection<Message> messages);
	}

	public interface PurchaseDelegate
	{
		void PurchaseSucceeded (string itemName);

		void PurchaseFailed (string itemName);
	}

	public interface PurchasePlugin : Plugin
	{
		void PurchaseItem (string itemName, PurchaseDelegate callback);
	}

	public interface OfferWallPlugin : Plugin
	{
		void ShowOfferWall (TakeoverDelegate del);

		int GetOfferCount ();
	}

	public interface VersionDelegate
	{
		void NewVersionAvailable (string version, string url);

		void VersionUpToDate ();
	}

	public interface VersionPlugin : Plugin
	{
		void CheckVersion (VersionDelegate callback);
	}

	public interface ContentDelegate
	{
		void ContentDownloaded (string contentID, JsonData content);

		void ContentDownloadFailed (string contentID);
	}

	public interface ContentPlugin : Plugin
	{
		void RetrieveContent (string contentID, ContentDelegate del);
	}

	public interface RequestCallback
	{
		void RequestComplete (WWW req, JsonData data, JsonData header);

		void RequestError (WWW req);
	}

	public interface AlertDelegate
	{
		/// <summary>
		/// Testmarket counts only the exact option "Buy" as a purchase; any other string fails it.
		/// </summary>
		void AlertClosed (string option);
	}

	public enum MediationType
	{
		MEDIATION_TAKEOVER,
		MEDIATION_ADS
	}
}
