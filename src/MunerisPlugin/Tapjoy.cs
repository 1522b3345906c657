using System.Collections.Generic;
using System.Collections.ObjectModel;
using LitJson;
using Muneris;

namespace MunerisPlugin
{
	/// <summary>
	/// Offer network joined through the Java side: a takeover shows the zone's offers when they are
	/// ready, and the points earned there come in as one credit message.
	/// </summary>
	public class Tapjoy : Plugin, TakeoverPlugin, MessagePlugin
	{
		private static string ClassPath = "com/tordavex/muneris/unity/TapjoyInterface";

		private int msgId;

		public void Initialize (VariableProvider data)
		{
			NativeInterface.JNICallVoid (ClassPath, "initialize", data.Get ("appId").ToString (), data.Get ("secretKey").ToString ());
		}

		public void Reconfigure (VariableProvider data)
		{
			Initialize (data);
		}

		public void LoadTakeover (string zone, TakeoverDelegate callback)
		{
			if (!NativeInterface.JNICallBool (ClassPath, "isReady", zone)) {
				callback.TakeoverLoadFailed ();
				return;
			}
			Dictionary<string, object> options = new Dictionary<string, object> ();
			options ["plugin"] = this;
			if (callback.TakeoverLoadCompleted (options)) {
				NativeInterface.JNICallVoid (ClassPath, "show", zone);
				callback.TakeoverFinished (options);
			}
		}

		public void RequestMessages (MessageRequest inbox)
		{
			int points = NativeInterface.JNICallInt (ClassPath, "getPoints");
			if (points <= 0) {
				return;
			}
			inbox.Append (new MunerisMessage ("TAPJOY_MSG_" + (msgId++), MessageTypes.MUNERIS_MESSAGE_CREDIT, new JsonData (), "Tapjoy", points));
			NativeInterface.JNICallVoid (ClassPath, "resetPoints");
		}

		public void MarkUnread (ReadOnlyCollection<Message> messages)
		{
		}
	}
}
