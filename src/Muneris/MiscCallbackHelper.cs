/*
 * Bridges plugin callbacks to static events for other scripts. TakeoverImpl, a MonoBehaviour
 * usable as a takeover delegate, logs each callback. It raises onFeaturedAppClosed both when a
 * takeover finishes and when it fails to load, while its load-completed handler only logs and
 * returns true. MessageImpl forwards messages one by one to onMessageReceived. The events are
 * static, so subscribers hear every instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Muneris
{
	public class TakeoverImpl : MonoBehaviour, TakeoverDelegate
	{
		public delegate void TakeoverFinishedBridgeToJs();
		public static event TakeoverFinishedBridgeToJs onFeaturedAppClosed;
		
		public bool TakeoverLoadCompleted (Dictionary<string,object> info)
		{
			Manager.Log ("TakeoverImpl: TAKE OVER LOAD COMPLETED");
			return true;
		}
		
		public void TakeoverFinished (Dictionary<string,object> info)
		{
			Manager.Log ("TakeoverImpl: TAKE OVER FINISHED");
			featuredAppClosed();
		}
		
		public void TakeoverLoadFailed ()
		{
			Manager.Log ("TakeoverImpl: TAKE OVER LOAD FAILED");
			featuredAppClosed();
		}
		
		public void featuredAppClosed(){
			if(onFeaturedAppClosed != null)
				onFeaturedAppClosed();
		}
	}

	public class MessageImpl : MessageDelegate
	{
		public delegate void MessagesBridgeToJs(Message message);
		public static event MessagesBridgeToJs onMessageReceived;
		
		/// <summary>
		/// Each message goes to the static event; with no subscriber the messages are dropped.
		/// </summary>
		public void ReceivedMessages(ReadOnlyCollection<Message>  messages){
			Manager.Log ("Got messages...");
			foreach (Message message in messages)
			{
				if(onMessageReceived != null)
					onMessageReceived(message);
			}
		}
	}
}
