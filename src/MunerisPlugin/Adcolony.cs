using LitJson;
using Muneris;
using System;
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

		private TakeoverDelegate takeoverDelegate;

		private int msgId;

		private void InitializeAdColony(string appId, string appVersion, string zoneData)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr intPtr = AndroidJNI.FindClass(Adcolony.AdcolonyClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(intPtr, "initialize", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
				AndroidJavaObject androidJavaObject = new AndroidJavaObject("java.lang.String", new object[]
				{
					appId
				});
				AndroidJavaObject androidJavaObject2 = new AndroidJavaObject("java.lang.String", new object[]
				{
					appVersion
				});
				AndroidJavaObject androidJavaObject3 = new AndroidJavaObject("java.lang.String", new object[]
				{
					zoneData
				});
				jvalue[] array = new jvalue[3];
				array[0].l = androidJavaObject.GetRawObject();
				array[1].l = androidJavaObject2.GetRawObject();
				array[2].l = androidJavaObject3.GetRawObject();
				AndroidJNI.CallStaticVoidMethod(intPtr, methodId, array);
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
				IntPtr intPtr = AndroidJNI.FindClass(Adcolony.AdcolonyClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(intPtr, "getPoints", "()I");
				return AndroidJNI.CallStaticIntMethod(intPtr, methodId, new jvalue[0]);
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
				IntPtr intPtr = AndroidJNI.FindClass(Adcolony.AdcolonyClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(intPtr, "resetPoints", "()V");
				AndroidJNI.CallStaticVoidMethod(intPtr, methodId, new jvalue[0]);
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
				IntPtr intPtr = AndroidJNI.FindClass(Adcolony.AdcolonyClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(intPtr, "isVideoOpen", "()Z");
				return AndroidJNI.CallStaticBooleanMethod(intPtr, methodId, new jvalue[0]);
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
				IntPtr intPtr = AndroidJNI.FindClass(Adcolony.AdcolonyClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(intPtr, "isVideoReady", "(Ljava/lang/String;)Z");
				AndroidJavaObject androidJavaObject = new AndroidJavaObject("java.lang.String", new object[]
				{
					zone
				});
				jvalue[] array = new jvalue[1];
				array[0].l = androidJavaObject.GetRawObject();
				return AndroidJNI.CallStaticBooleanMethod(intPtr, methodId, array);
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
				IntPtr intPtr = AndroidJNI.FindClass(Adcolony.AdcolonyClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(intPtr, "playVideo", "(Ljava/lang/String;)Z");
				AndroidJavaObject androidJavaObject = new AndroidJavaObject("java.lang.String", new object[]
				{
					zone
				});
				jvalue[] array = new jvalue[1];
				array[0].l = androidJavaObject.GetRawObject();
				AndroidJNI.CallStaticBooleanMethod(intPtr, methodId, array);
			}
		}

		public void Initialize(VariableProvider data)
		{
			this.config = data;
			JsonData jsonData = (JsonData)data.Get("zones");
			StringBuilder stringBuilder = new StringBuilder();
			foreach (System.Collections.DictionaryEntry dictionaryEntry in ((System.Collections.IDictionary)jsonData))
			{
				object key = dictionaryEntry.Key;
				object value = dictionaryEntry.Value;
				stringBuilder.Append(key);
				stringBuilder.Append(";");
				stringBuilder.Append(value);
			}
			Manager.Log(stringBuilder.ToString());
			this.InitializeAdColony(data.Get("appId").ToString(), Manager.GetApplicationVersion(), stringBuilder.ToString());
		}

		public void Reconfigure(VariableProvider data)
		{
			this.config = data;
			this.Initialize(data);
		}

		public void LoadTakeover(string zone, TakeoverDelegate callback)
		{
			Manager.Log("Loading AdColony takeover for zone: " + zone);
			if (this.takeoverDelegate != null || !this.IsAdColonyReady(zone))
			{
				callback.TakeoverLoadFailed();
				return;
			}
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["plugin"] = this;
			if (callback.TakeoverLoadCompleted(dictionary))
			{
				this.PlayAdColony(zone);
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
			if (adColonyPoints <= 0)
			{
				return;
			}
			JsonData jsonData = new JsonData();
			MunerisMessage msg = new MunerisMessage(string.Concat(new object[]
			{
				"ADCOLONY_MSG_",
				this.msgId++
			}), MessageTypes.MUNERIS_MESSAGE_CREDIT, jsonData, "AdColony", adColonyPoints);
			inbox.Append(msg);
			this.ResetAdColonyPoints();
		}

		public void MarkUnread(ReadOnlyCollection<Message> messages)
		{
		}

		public void Synchronize(float delta)
		{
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
