/*
 * Wraps a caller's takeover or banner-ad delegate so that a failed load can be retried before the
 * caller hears of it. Each pending request keeps the plugin now being tried, a list of excluded
 * plugin names and a budget of three retries. On failure it adds the current plugin's lowercase
 * type name to that list and asks Manager to load again, passing itself as the delegate. Success
 * and finish events pass straight to the caller's delegate, and any exception the delegate throws
 * is logged, not propagated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Muneris
{
	public class PendingTakeoverRequest : TakeoverDelegate
	{
		private List<string> exclusions;

		private TakeoverDelegate userDelegate;

		private TakeoverPlugin currentPlugin;

		private int retries = 3;

		private string zone;

		/// <summary>
		/// A null exclusions list becomes a new empty list, but a non-null one is kept as given, so
		/// failures add names to the caller's own list.
		/// </summary>
		public PendingTakeoverRequest(TakeoverPlugin plugin, TakeoverDelegate del, string zone, List<string> exclusions)
		{
			this.exclusions = ((exclusions == null) ? new List<string>() : exclusions);
			this.currentPlugin = plugin;
			this.userDelegate = del;
			this.zone = zone;
		}

		/// <summary>
		/// Returns the caller's answer, which Adcolony and Chartboost use to decide whether to show
		/// the takeover; with no caller delegate it returns true, and if the delegate throws it
		/// returns false.
		/// </summary>
		public bool TakeoverLoadCompleted(Dictionary<string, object> info)
		{
			if (this.userDelegate != null)
			{
				try
				{
					return this.userDelegate.TakeoverLoadCompleted(info);
				}
				catch (Exception ex)
				{
					Manager.LogError(ex.ToString());
					return false;
				}
			}
			return true;
		}

		public void TakeoverFinished(Dictionary<string, object> info)
		{
			if (this.userDelegate != null)
			{
				try
				{
					this.userDelegate.TakeoverFinished(info);
				}
				catch (Exception ex)
				{
					Manager.LogError(ex.ToString());
				}
			}
		}

		/// <summary>
		/// A later failure logs and excludes the type name of the plugin set here.
		/// </summary>
		public void NextAttempt(TakeoverPlugin plugin)
		{
			this.currentPlugin = plugin;
		}

		public void TakeoverLoadFailed()
		{
			// retries starts at 3, so failures one to three each trigger a reload (3 to 2, 1, 0),
			// and the fourth goes to the caller's TakeoverLoadFailed.
			if (this.retries > 0)
			{
				Manager.LogError("Loading of Takeover from plugin " + this.currentPlugin.GetType().Name + " failed. Retrying mediation...");
				this.retries--;
				this.exclusions.Add(this.currentPlugin.GetType().Name.ToLower());
				try
				{
					// If the reload itself throws, the caller is told of the failure at once and
					// no further retry is made.
					Manager.LoadTakeover(this.zone, this, this.exclusions);
					return;
				}
				catch (Exception ex)
				{
					Manager.LogError(ex.ToString());
					try
					{
						if (this.userDelegate != null)
						{
							this.userDelegate.TakeoverLoadFailed();
						}
						return;
					}
					catch (Exception ex2)
					{
						Manager.LogError(ex2.ToString());
						return;
					}
				}
			}
			try
			{
				if (this.userDelegate != null)
				{
					this.userDelegate.TakeoverLoadFailed();
				}
			}
			catch (Exception ex3)
			{
				Manager.LogError(ex3.ToString());
			}
		}
	}
	public class PendingBannerAdRequest : BannerAdsDelegate
	{
		private List<string> exclusions;

		private BannerAdsDelegate userDelegate;

		private BannerAdsPlugin currentPlugin;

		private int retries = 3;

		private BannerAdOptions options;

		private string zone;

		public PendingBannerAdRequest(BannerAdsPlugin plugin, BannerAdOptions options, BannerAdsDelegate del, string zone, List<string> exclusions)
		{
			this.exclusions = ((exclusions == null) ? new List<string>() : exclusions);
			this.options = options;
			this.currentPlugin = plugin;
			this.userDelegate = del;
			this.zone = zone;
		}

		public void NextAttempt(BannerAdsPlugin plugin)
		{
			this.currentPlugin = plugin;
		}

		public void ReceivedAds()
		{
			try
			{
				if (this.userDelegate != null)
				{
					this.userDelegate.ReceivedAds();
				}
			}
			catch (Exception ex)
			{
				Manager.LogError(ex.ToString());
			}
		}

		/// <summary>
		/// Same retry scheme as the takeover request: up to three reloads through
		/// Manager.LoadBannerAds with the same options and zone, each excluding the failing plugin,
		/// then FailedAds on the caller's delegate.
		/// </summary>
		public void FailedAds()
		{
			if (this.retries > 0)
			{
				Manager.LogError("Loading of Banner Ads from plugin " + this.currentPlugin.GetType().Name + " failed. Retrying mediation...");
				this.retries--;
				this.exclusions.Add(this.currentPlugin.GetType().Name.ToLower());
				try
				{
					Manager.LoadBannerAds(this.zone, this.options, this, this.exclusions);
					return;
				}
				catch (Exception ex)
				{
					Manager.LogError(ex.ToString());
					try
					{
						if (this.userDelegate != null)
						{
							this.userDelegate.FailedAds();
						}
						return;
					}
					catch (Exception ex2)
					{
						Manager.LogError(ex2.ToString());
						return;
					}
				}
			}
			try
			{
				if (this.userDelegate != null)
				{
					this.userDelegate.FailedAds();
				}
			}
			catch (Exception ex3)
			{
				Manager.LogError(ex3.ToString());
			}
		}
	}
}
