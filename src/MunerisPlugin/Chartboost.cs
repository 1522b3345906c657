/*
 * Shows Chartboost interstitials or a more-apps page as takeovers through a Java wrapper, driven
 * by polling. LoadTakeover starts a native load, stores the delegate and sets loading. Synchronize
 * reads the wrapper's status and handles three outcomes: when loading finishes it asks the
 * delegate whether to show, an error reports a failed load, and a closed status reports the
 * finish. The delegate slot is cleared at each end, which is what lets a new load start.
 */
using Muneris;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MunerisPlugin
{
	public class Chartboost : Plugin, SynchronizePlugin, TakeoverPlugin
	{
		private static int STATUS_LOADING = 1;

		private static int STATUS_DONE = 2;

		private static int STATUS_ERROR = 3;

		private static int STATUS_CLOSED = 4;

		private static string ChartboostClassPath = "com/tordavex/muneris/unity/ChartboostInterface";

		private string appId;

		private string appSecret;

		/// <summary>
		/// Delegate of the one takeover in progress, held from load through display until close or
		/// error.
		/// </summary>
		private TakeoverDelegate pending;

		/// <summary>
		/// True from the start of a load until the done status is first seen, so
		/// TakeoverLoadCompleted is asked only once per load.
		/// </summary>
		private bool loading;

		private void InitChartBoost(string appId, string appSecret)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Chartboost.ChartboostClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "initialize", "(Ljava/lang/String;Ljava/lang/String;)V");
				jvalue[] args = new jvalue[2];
				args[0].l = new AndroidJavaObject("java.lang.String", appId).GetRawObject();
				args[1].l = new AndroidJavaObject("java.lang.String", appSecret).GetRawObject();
				AndroidJNI.CallStaticVoidMethod(cls, methodId, args);
			}
		}

		private void LoadChartBoostMoreApps()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Chartboost.ChartboostClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "loadMoreApps", "()V");
				AndroidJNI.CallStaticVoidMethod(cls, methodId, new jvalue[0]);
			}
		}

		private void LoadChartBoostInterstitial()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Chartboost.ChartboostClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "loadInterstitial", "()V");
				AndroidJNI.CallStaticVoidMethod(cls, methodId, new jvalue[0]);
			}
		}

		private int GetChartBoostStatus()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return 0;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Chartboost.ChartboostClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "getStatus", "()I");
				return AndroidJNI.CallStaticIntMethod(cls, methodId, new jvalue[0]);
			}
			return 0;
		}

		private void ShowChartBoost()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Chartboost.ChartboostClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "showTakeover", "()V");
				AndroidJNI.CallStaticVoidMethod(cls, methodId, new jvalue[0]);
			}
		}

		public void Initialize(VariableProvider data)
		{
			this.appId = data.Get("appId").ToString();
			this.appSecret = data.Get("appSecret").ToString();
			this.InitChartBoost(this.appId, this.appSecret);
		}

		/// <summary>
		/// Does nothing; credentials are taken only in Initialize.
		/// </summary>
		public void Reconfigure(VariableProvider data)
		{
		}

		public void LoadTakeover(string zone, TakeoverDelegate callback)
		{
			if (this.pending != null)
			{
				callback.TakeoverLoadFailed();
				return;
			}
			// The zone "moreApps" loads the more-apps page; every other zone name loads an
			// interstitial.
			if (zone == "moreApps")
			{
				this.LoadChartBoostMoreApps();
			}
			else
			{
				this.LoadChartBoostInterstitial();
			}
			this.pending = callback;
			this.loading = true;
		}

		public void Synchronize(float delta)
		{
			if (this.pending != null)
			{
				int chartBoostStatus = this.GetChartBoostStatus();
				if (this.loading && chartBoostStatus == Chartboost.STATUS_DONE)
				{
					Manager.Log("ChartBoost takeover done loading");
					this.loading = false;
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					dictionary["plugin"] = this;
					// If the delegate accepts, the takeover is shown and the delegate stays
					// pending until the closed status. If it declines, the slot is cleared and
					// nothing is shown.
					if (this.pending.TakeoverLoadCompleted(dictionary))
					{
						this.ShowChartBoost();
					}
					else
					{
						this.pending = null;
					}
				}
				else if (chartBoostStatus == Chartboost.STATUS_ERROR)
				{
					// An error status fails the takeover whether it arrives while loading or after
					// showing.
					Manager.Log("ChartBoost takeover error");
					this.pending.TakeoverLoadFailed();
					this.pending = null;
				}
				else if (chartBoostStatus == Chartboost.STATUS_CLOSED)
				{
					// A closed status reports TakeoverFinished with this plugin in the info
					// dictionary.
					Manager.Log("ChartBoost takeover closed");
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					dictionary["plugin"] = this;
					this.pending.TakeoverFinished(dictionary);
					this.pending = null;
				}
			}
		}
	}
}
