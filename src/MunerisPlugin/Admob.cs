/*
 * Loads AdMob banners through a Java wrapper and reports the result asynchronously. LoadAds starts
 * a load and stores the delegate, and Synchronize polls the wrapper's status until it reports done
 * or error, then calls the delegate and clears it. Only one load may be pending at a time.
 */
using Muneris;
using System;
using UnityEngine;

namespace MunerisPlugin
{
	public class Admob : BannerAdsPlugin, Plugin, SynchronizePlugin
	{
		private static string AdMobClassPath = "com/tordavex/muneris/unity/AdmobInterface";

		private static int STATUS_LOADING = 1;

		private static int STATUS_DONE = 2;

		private static int STATUS_ERROR = 3;

		private BannerAdsDelegate pending;

		private string appId;

		/// <summary>
		/// Returns STATUS_LOADING after starting a load on Android and 0 on every other platform,
		/// which LoadAds treats as failure.
		/// </summary>
		private int DisplayAdMob(int alignment, string appId)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return 0;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Admob.AdMobClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "loadAd", "(ILjava/lang/String;)V");
				jvalue[] args = new jvalue[2];
				args[0].i = alignment;
				args[1].l = new AndroidJavaObject("java.lang.String", appId).GetRawObject();
				AndroidJNI.CallStaticVoidMethod(cls, methodId, args);
				return Admob.STATUS_LOADING;
			}
			return 0;
		}

		private int GetAdMobStatus()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return 0;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Admob.AdMobClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "getStatus", "()I");
				return AndroidJNI.CallStaticIntMethod(cls, methodId, new jvalue[0]);
			}
			return 0;
		}

		private void CloseAdMob()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Admob.AdMobClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "closeAds", "()V");
				AndroidJNI.CallStaticVoidMethod(cls, methodId, new jvalue[0]);
			}
		}

		public void Initialize(VariableProvider data)
		{
			this.appId = data.Get("appId").ToString();
		}

		public void Reconfigure(VariableProvider data)
		{
			this.appId = data.Get("appId").ToString();
		}

		public void LoadAds(BannerAdOptions options, BannerAdsDelegate del)
		{
			// A load that is already pending makes this request fail right away; the pending one
			// is unaffected.
			if (this.pending != null)
			{
				del.FailedAds();
				return;
			}
			// The enum value of the banner orientation is passed as the native alignment argument.
			if (this.DisplayAdMob((int)options.orientation, this.appId) == 0)
			{
				del.FailedAds();
				return;
			}
			this.pending = del;
		}

		/// <summary>
		/// Closes only the native banner; a pending load delegate stays set.
		/// </summary>
		public void CloseAds()
		{
			this.CloseAdMob();
		}

		public void Synchronize(float delta)
		{
			if (this.pending != null)
			{
				int adMobStatus = this.GetAdMobStatus();
				// Any status other than error or done, including loading, leaves the delegate
				// pending for the next poll.
				if (adMobStatus == Admob.STATUS_ERROR)
				{
					Manager.Log("AdMob ad loading failed");
					this.pending.FailedAds();
					this.pending = null;
				}
				else if (adMobStatus == Admob.STATUS_DONE)
				{
					Manager.Log("Finished loading AdMob ad");
					this.pending.ReceivedAds();
					this.pending = null;
				}
			}
		}
	}
}
