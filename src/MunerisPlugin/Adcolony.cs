/*
 * Connects the AdColony video SDK through a Java wrapper class, serving video takeovers and
 * turning earned points into credit messages. Initialize passes the app id, app version and a zone
 * string to the wrapper. LoadTakeover plays a ready video and keeps the delegate while the video
 * is open. When polled, Synchronize reports TakeoverFinished once the video closes, which frees
 * the plugin for the next load. RequestMessages drains accumulated points into one credit message.
 * Off Android the native helpers return false or 0, or do nothing.
 */
using LitJson;
using Muneris;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using UnityEngine;

namespace MunerisPlugin
{
	public class Adcolony : MessagePlugin, Plugin, SynchronizePlugin, TakeoverPlugin
	{
		private static string AdcolonyClassPath = "com/tordavex/muneris/unity/AdcolonyInterface";

		private VariableProvider config;

		/// <summary>
		/// Non-null while a played video is being tracked; it blocks new takeover loads until
		/// Synchronize clears it.
		/// </summary>
		private TakeoverDelegate takeoverDelegate;

		/// <summary>
		/// Counter for credit message ids; it starts at 0 and rises by one per message.
		/// </summary>
		private int msgId;

		private void InitializeAdColony(string appId, string appVersion, string zoneData)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Adcolony.AdcolonyClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "initialize", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
				jvalue[] args = new jvalue[3];
				args[0].l = new AndroidJavaObject("java.lang.String", appId).GetRawObject();
				args[1].l = new AndroidJavaObject("java.lang.String", appVersion).GetRawObject();
				args[2].l = new AndroidJavaObject("java.lang.String", zoneData).GetRawObject();
				AndroidJNI.CallStaticVoidMethod(cls, methodId, args);
			}
		}

		private int GetAdColonyPoints()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return 0;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Adcolony.AdcolonyClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "getPoints", "()I");
				return AndroidJNI.CallStaticIntMethod(cls, methodId, new jvalue[0]);
			}
			return 0;
		}

		private void ResetAdColonyPoints()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Adcolony.AdcolonyClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "resetPoints", "()V");
				AndroidJNI.CallStaticVoidMethod(cls, methodId, new jvalue[0]);
			}
		}

		private bool IsAdColonyOpen()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return false;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Adcolony.AdcolonyClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "isVideoOpen", "()Z");
				return AndroidJNI.CallStaticBooleanMethod(cls, methodId, new jvalue[0]);
			}
			return false;
		}

		private bool IsAdColonyReady(string zone)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return false;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Adcolony.AdcolonyClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "isVideoReady", "(Ljava/lang/String;)Z");
				jvalue[] args = new jvalue[1];
				args[0].l = new AndroidJavaObject("java.lang.String", zone).GetRawObject();
				return AndroidJNI.CallStaticBooleanMethod(cls, methodId, args);
			}
			return false;
		}

		private void PlayAdColony(string zone)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(Adcolony.AdcolonyClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "playVideo", "(Ljava/lang/String;)Z");
				jvalue[] args = new jvalue[1];
				args[0].l = new AndroidJavaObject("java.lang.String", zone).GetRawObject();
				AndroidJNI.CallStaticBooleanMethod(cls, methodId, args);
			}
		}

		public void Initialize(VariableProvider data)
		{
			this.config = data;
			JsonData zones = (JsonData)data.Get("zones");
			StringBuilder stringBuilder = new StringBuilder();
			// Each entry appends its key, a semicolon and its value, e.g. a zones object with the
			// single entry "main": "z1" gives "main;z1".
			foreach (DictionaryEntry zone in (IDictionary)zones)
			{
				stringBuilder.Append(zone.Key);
				stringBuilder.Append(";");
				stringBuilder.Append(zone.Value);
			}
			Manager.Log(stringBuilder.ToString());
			this.InitializeAdColony(data.Get("appId").ToString(), Manager.GetApplicationVersion(), stringBuilder.ToString());
		}

		public void Reconfigure(VariableProvider data)
		{
			this.config = data;
			// Initialize sets config again and re-sends the configuration to the native SDK.
			this.Initialize(data);
		}

		public void LoadTakeover(string zone, TakeoverDelegate callback)
		{
			Manager.Log("Loading AdColony takeover for zone: " + zone);
			// A second load while a video is tracked, or a zone with no ready video, fails
			// immediately.
			if (this.takeoverDelegate != null || !this.IsAdColonyReady(zone))
			{
				callback.TakeoverLoadFailed();
				return;
			}
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["plugin"] = this;
			// The video plays only if the delegate accepts the load; if the delegate declines,
			// nothing is shown and no delegate is kept.
			if (callback.TakeoverLoadCompleted(dictionary))
			{
				this.PlayAdColony(zone);
				// If the video is not open right after playVideo, the load is reported as failed
				// and nothing is tracked.
				if (!this.IsAdColonyOpen())
				{
					callback.TakeoverLoadFailed();
					return;
				}
				this.takeoverDelegate = callback;
			}
		}

		public void RequestMessages(MessageRequest inbox)
		{
			int adColonyPoints = this.GetAdColonyPoints();
			// Zero or negative points produce no message.
			if (adColonyPoints <= 0)
			{
				return;
			}
			JsonData body = new JsonData();
			// e.g. 25 points on the first call give a message with id "ADCOLONY_MSG_0" and amount
			// 25.
			MunerisMessage msg = new MunerisMessage("ADCOLONY_MSG_" + this.msgId++, MessageTypes.MUNERIS_MESSAGE_CREDIT, body, "AdColony", adColonyPoints);
			inbox.Append(msg);
			// Points are reset after being appended, so the same points are not credited again on
			// the next request.
			this.ResetAdColonyPoints();
		}

		public void MarkUnread(ReadOnlyCollection<Message> messages)
		{
		}

		public void Synchronize(float delta)
		{
			// Finished is reported on the first poll after the video is no longer open, and the
			// slot is then cleared for a new load.
			if (this.takeoverDelegate != null && !this.IsAdColonyOpen())
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary["plugin"] = this;
				this.takeoverDelegate.TakeoverFinished(dictionary);
				this.takeoverDelegate = null;
			}
		}
	}
}
