/*
 * Bridges Unity code to a Java helper class through raw JNI calls and handles native alert
 * dialogs. On Android the device queries call static Java string methods, and elsewhere they fall
 * back to Unity's own values or a fixed string. Alerts are shown one at a time: a non-null
 * alertOptions marks an alert as open, and further requests wait in pendingAlerts. CheckAlert must
 * be polled to read the chosen button, call the delegate and show the next queued alert.
 * PrepareJNI turns boxed string, int and bool arguments into a JNI argument array and a method
 * signature for the generic JNICall helpers.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Muneris
{
	public static class NativeInterface
	{
		/// <summary>
		/// Holds alerts requested while one is open; CheckAlert shows them first in, first out.
		/// </summary>
		private static List<AlertData> pendingAlerts = new List<AlertData>();
		private static AlertDelegate currentAlertDelegate = null;
		/// <summary>
		/// Options of the open alert. Non-null means an alert is open, and CheckAlert maps the
		/// returned index into this array.
		/// </summary>
		private static string[] alertOptions = null;
		private class AlertData
		{
			public string title;

			public string message;

			public string[] options;

			public AlertDelegate del;

			public AlertData(string title, string message, string[] options, AlertDelegate del)
			{
				this.title = title;
				this.message = message;
				this.options = options;
				this.del = del;
			}
		}

		public static string MunerisClassPath = "com/tordavex/muneris/unity/NativeInterface";

		public static string GetDeviceLanguage()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(NativeInterface.MunerisClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "getNativeDeviceLanguage", "()Ljava/lang/String;");
				return AndroidJNI.CallStaticStringMethod(cls, methodId, new jvalue[0]);
			}
			return Application.systemLanguage.ToString();
		}

		public static string GetDeviceID()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(NativeInterface.MunerisClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "getNativeDeviceID", "()Ljava/lang/String;");
				return AndroidJNI.CallStaticStringMethod(cls, methodId, new jvalue[0]);
			}
			return SystemInfo.deviceUniqueIdentifier;
		}

		public static string GetDeviceMACAddress()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(NativeInterface.MunerisClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "getNativeMACAddress", "()Ljava/lang/String;");
				return AndroidJNI.CallStaticStringMethod(cls, methodId, new jvalue[0]);
			}
			// Off Android this returns the same device identifier as GetDeviceID, not a hardware
			// address.
			return SystemInfo.deviceUniqueIdentifier;
		}

		public static string GetDeviceCountry()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(NativeInterface.MunerisClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "getNativeDeviceCountry", "()Ljava/lang/String;");
				return AndroidJNI.CallStaticStringMethod(cls, methodId, new jvalue[0]);
			}
			return "Unknown";
		}

		private static void DisplayNativeAlert(string title, string message, string[] options, AlertDelegate del)
		{
			// State is set before the platform checks, so the alert counts as open on every
			// platform, including those that show nothing.
			NativeInterface.currentAlertDelegate = del;
			NativeInterface.alertOptions = options;
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(NativeInterface.MunerisClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "displayNativeMessage", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
				StringBuilder stringBuilder = new StringBuilder();
				// The options are joined with semicolons into the single Java string argument,
				// e.g. {"Yes","No"} becomes "Yes;No".
				for (int i = 0; i < options.Length; i++)
				{
					stringBuilder.Append(options[i]);
					if (i != options.Length - 1)
					{
						stringBuilder.Append(";");
					}
				}
				jvalue[] args = new jvalue[3];
				args[0].l = new AndroidJavaObject("java.lang.String", title).GetRawObject();
				args[1].l = new AndroidJavaObject("java.lang.String", message).GetRawObject();
				args[2].l = new AndroidJavaObject("java.lang.String", stringBuilder.ToString()).GetRawObject();
				AndroidJNI.CallStaticVoidMethod(cls, methodId, args);
			}
		}

		/// <summary>
		/// Null options throw. If an alert is already open, the request is queued and no dialog is
		/// shown until CheckAlert closes the current one.
		/// </summary>
		public static void DisplayAlert(string title, string message, string[] options, AlertDelegate del)
		{
			if (options == null)
			{
				throw new Exception("No options provided for alert message");
			}
			if (NativeInterface.alertOptions != null)
			{
				NativeInterface.pendingAlerts.Add(new NativeInterface.AlertData(title, message, options, del));
				return;
			}
			NativeInterface.DisplayNativeAlert(title, message, options, del);
		}

		/// <summary>
		/// Meant to be polled; it returns at once while no alert is open.
		/// </summary>
		public static void CheckAlert()
		{
			if (NativeInterface.alertOptions == null)
			{
				return;
			}
			int index = -1;
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(NativeInterface.MunerisClassPath);
				IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, "getAlertIndex", "()I");
				index = AndroidJNI.CallStaticIntMethod(cls, methodId, new jvalue[0]);
			}
			else if (Application.platform == RuntimePlatform.WindowsPlayer)
			{
				return;
			}
			// -1 means no choice yet. Any other value indexes alertOptions to pick the option
			// string passed to AlertClosed.
			if (index != -1)
			{
				if (NativeInterface.currentAlertDelegate != null)
				{
					try
					{
						Manager.Log("Alert closed: " + NativeInterface.alertOptions[index]);
						NativeInterface.currentAlertDelegate.AlertClosed(NativeInterface.alertOptions[index]);
					}
					catch (Exception ex)
					{
						Manager.LogError(ex.ToString());
					}
				}
				// Cleared even if the delegate threw, so the next queued alert can still be shown.
				NativeInterface.currentAlertDelegate = null;
				NativeInterface.alertOptions = null;
				if (NativeInterface.pendingAlerts.Count > 0)
				{
					Manager.Log("Displaying pending alert message");
					NativeInterface.AlertData alertData = NativeInterface.pendingAlerts[0];
					NativeInterface.pendingAlerts.RemoveAt(0);
					NativeInterface.DisplayNativeAlert(alertData.title, alertData.message, alertData.options, alertData.del);
				}
			}
		}

		public static void Initialize()
		{
		}

		public static void Synchronize()
		{
		}

		/// <summary>
		/// Builds the JNI signature from the arguments' runtime types plus the return code, e.g.
		/// ("id", 5, true) with "V" gives "(Ljava/lang/String;IZ)V". Only string, int and bool are
		/// accepted; any other type throws, and a null element fails at GetType.
		/// </summary>
		private static void PrepareJNI(object[] input, out jvalue[] output, string ret, out string sig)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("(");
			output = new jvalue[input.Length];
			for (int i = 0; i < input.Length; i++)
			{
				object obj = input[i];
				if (obj.GetType() == typeof(string))
				{
					output[i].l = new AndroidJavaObject("java.lang.String", (string)obj).GetRawObject();
					stringBuilder.Append("Ljava/lang/String;");
				}
				else if (obj.GetType() == typeof(int))
				{
					output[i].i = (int)obj;
					stringBuilder.Append("I");
				}
				else
				{
					if (obj.GetType() != typeof(bool))
					{
						throw new Exception("Invalid JNI parameter type");
					}
					// A bool is written into the int field as 1 or 0.
					output[i].i = (bool)obj ? 1 : 0;
					stringBuilder.Append("Z");
				}
			}
			stringBuilder.Append(")");
			stringBuilder.Append(ret);
			sig = stringBuilder.ToString();
		}

		/// <summary>
		/// Looks the static method up by name and the built signature, so the Java method must have
		/// exactly matching parameter types.
		/// </summary>
		public static void JNICallVoid(string classPath, string methodName, params object[] parameters)
		{
			string sig;
			jvalue[] args;
			NativeInterface.PrepareJNI(parameters, out args, "V", out sig);
			IntPtr cls = AndroidJNI.FindClass(classPath);
			IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, methodName, sig);
			Manager.Log("Calling JNI method " + classPath + "." + methodName + ", signature: " + sig);
			AndroidJNI.CallStaticVoidMethod(cls, methodId, args);
		}

		public static int JNICallInt(string classPath, string methodName, params object[] parameters)
		{
			string sig;
			jvalue[] args;
			NativeInterface.PrepareJNI(parameters, out args, "I", out sig);
			IntPtr cls = AndroidJNI.FindClass(classPath);
			IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, methodName, sig);
			return AndroidJNI.CallStaticIntMethod(cls, methodId, args);
		}

		public static bool JNICallBool(string classPath, string methodName, params object[] parameters)
		{
			string sig;
			jvalue[] args;
			NativeInterface.PrepareJNI(parameters, out args, "Z", out sig);
			IntPtr cls = AndroidJNI.FindClass(classPath);
			IntPtr methodId = AndroidJNI.GetStaticMethodID(cls, methodName, sig);
			return AndroidJNI.CallStaticBooleanMethod(cls, methodId, args);
		}

		/// <summary>
		/// Opens the URL only in the Windows editor and on Android; on every other platform the
		/// call does nothing.
		/// </summary>
		public static void DisplayURL(string url)
		{
			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				Application.OpenURL(url);
				return;
			}
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				Application.OpenURL(url);
			}
		}
	}
}
