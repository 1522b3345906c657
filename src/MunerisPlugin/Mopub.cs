/*
 * Shows banner ads through a Java class over JNI and learns the outcome by polling. LoadAds starts
 * a load and stores the delegate in pending. Each Synchronize call then asks the Java side for its
 * status and, on done or error, notifies the delegate and clears pending. Only one load can be
 * outstanding at a time, and off Android DisplayMoPub returns 0, so the load fails immediately.
 * Initialize or Reconfigure must set appId before LoadAds.
 */
using System;
using LitJson;
using Muneris;
using UnityEngine;

namespace MunerisPlugin
{
	public class Mopub : BannerAdsPlugin, Plugin, SynchronizePlugin
	{
		// class to interface with MoPub library
		private static string MoPubClassPath = "com/tordavex/muneris/unity/MopubInterface";

		// plugin configuration
		private BannerAdsDelegate pending = null;
		private string appId;

		// constants
		private static int STATUS_LOADING = 1;
		private static int STATUS_DONE = 2;
		private static int STATUS_ERROR = 3;
		
		private int DisplayMoPub(int alignment, string appId)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(MoPubClassPath);
				IntPtr mid = AndroidJNI.GetStaticMethodID(cls, "loadAd", "(ILjava/lang/String;)V");
				jvalue[] parameters = new jvalue[2];
				parameters[0].i = alignment;
				// The order matches the signature (int, String): the alignment first, then the app
				// id.
				parameters[1].l = new AndroidJavaObject("java.lang.String", appId).GetRawObject();
				AndroidJNI.CallStaticVoidMethod(cls, mid, parameters);
				return STATUS_LOADING;
			}
			return 0;
		}
		
		private int GetMoPubStatus()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(MoPubClassPath);
				IntPtr mid = AndroidJNI.GetStaticMethodID(cls, "getStatus", "()I");
				return AndroidJNI.CallStaticIntMethod(cls, mid, new jvalue[0]);
			}
			return 0;
		}
		
		private void CloseMoPub()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(MoPubClassPath);
				IntPtr mid = AndroidJNI.GetStaticMethodID(cls, "closeAds", "()V");
				AndroidJNI.CallStaticVoidMethod(cls, mid, new jvalue[0]);
			}
		}

		#region Plugin Interface
		public void Initialize(VariableProvider data)
		{
			// "appId" must be present, or ToString throws.
			appId = data.Get("appId").ToString();
		}
		public void Reconfigure(VariableProvider data)
		{
			appId = data.Get("appId").ToString();
		}
		#endregion

		#region BannerAdsPlugin Implementation
		public void LoadAds(BannerAdOptions options, BannerAdsDelegate del)
		{
			// A second LoadAds while one is outstanding fails only the new caller; the first
			// delegate keeps waiting.
			if (pending != null)
			{
				del.FailedAds();
				return;
			}
			
			int status = DisplayMoPub((int)options.orientation, appId);
			if (status == 0)
				del.FailedAds();
			else
				pending = del;
		}
		
		public void CloseAds()
		{
			CloseMoPub();
		}
		#endregion
		
		#region SynchronizePlugin Implementation
		public void Synchronize(float delta)
		{
			if (pending != null)
			{
				int status = GetMoPubStatus();
				if (status == STATUS_ERROR)
				{
					Manager.Log("MoPub ad loading failed");
					pending.FailedAds();
					pending = null; // for banner ad this means fail to load ad
				}
				else if (status == STATUS_DONE)
				{
					Manager.Log("Finished loading MoPub ad");
					pending.ReceivedAds();
					pending = null;
				}
				// else wait for it done
			}
		}
		#endregion
	}
}
