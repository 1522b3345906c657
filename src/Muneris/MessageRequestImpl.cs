/*
 * Gathers messages from several message plugins into one inbox and tells the delegate when all are
 * done. Plugins call Pending to register (a plugin already listed is not added twice), Append to
 * add messages and Completed to finish. When the pending list empties, the delegate receives a
 * read-only view of the inbox. Exceptions from the delegate are logged, not thrown.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Muneris
{
	public class MessageRequestImpl:MessageRequest
	{
		GetMessageOptions options;
		MessageDelegate cb;
		List<Message> inbox = new List<Message>();
		List<MessagePlugin> pendingPlugins = new List<MessagePlugin> ();
		
		public MessageRequestImpl (MessageDelegate del, GetMessageOptions options)
		{
			this.options = options;
			this.cb = del;
		}
		
		public void Append(Message message){
			inbox.Add(message);
		}
		
		public void Pending (MessagePlugin plugin)
		{
			if (pendingPlugins.IndexOf (plugin) < 0) {
				pendingPlugins.Add (plugin);
			}
		}
		
		public void Completed (MessagePlugin plugin)
		{
			pendingPlugins.Remove (plugin);
			if (pendingPlugins.Count == 0) {
				Manager.Log ("Message request has completed.");
				if (cb != null) {
					try {
						cb.ReceivedMessages (inbox.AsReadOnly ());
					} catch (System.Exception e) {
						Manager.LogError (e.ToString ());
					}
				}
			}
		}
		
		public bool IsCompleted(){
			return pendingPlugins.Count == 0;
		}
		
		public void CallDelegate(){
			try {
				cb.ReceivedMessages(inbox.AsReadOnly ());
			} catch (System.Exception e) {
				Manager.LogError(e.ToString ());
			}
		}

		public GetMessageOptions GetOptions ()
		{
			return options;
		}
	}
}
