/*
 * Fetches inbox messages from the server with a "readMessages" request and appends them to the
 * caller's MessageRequest as MunerisMessage objects. RequestMessages builds the type filter, sends
 * the request and marks the MessageRequest pending. MessageRequestComplete later appends the
 * messages and completes it, or resends a failed request before giving up and completing it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LitJson;
using Muneris;
using UnityEngine;

namespace MunerisPlugin
{
	class MessageRequestComplete : RequestCallback
	{
		private Inbox plugin;
		private Dictionary<string, object> data;
		private MessageRequest request;
		private int retries = 3;
		
		public MessageRequestComplete(Inbox plugin, Dictionary<string, object> data, MessageRequest req)
		{
			this.plugin = plugin;
			request = req;
			this.data = data;
		}
		public void RequestComplete(WWW req, JsonData data, JsonData header)
		{
			// Each entry needs "ty", "id", "subj" and "body". A "ty" of "c" makes a credit message
			// whose amount is body.credits; any other value makes a text message with 0 rewards.
			JsonData messages = data["messages"];
			for (int i = 0; i < messages.Count; ++i)
			{
				JsonData message = messages[i];
				int type = (message["ty"].ToString() =="c") ? MessageTypes.MUNERIS_MESSAGE_CREDIT : MessageTypes.MUNERIS_MESSAGE_TEXT;
				int rewards = (type == MessageTypes.MUNERIS_MESSAGE_CREDIT) ? message["body"]["credits"].GetInt() : 0;
				request.Append(new MunerisMessage(message["id"].ToString(), type, message["body"], message["subj"].ToString(), rewards));
			}
			Debug.Log("Muneris inbox download request completed successfully");
			request.Completed(plugin);
		}
		public void RequestError(WWW req)
		{
			Manager.Log("Error downloading muneris inbox: " + req.error);
			// After the retries run out, the request completes with the messages it holds.
			if (retries > 0)
			{
				// The same parameters and the same callback object are reused, so retries counts
				// down across attempts: with 3 retries, up to 4 requests are made in total.
				Manager.Request("readMessages", data, this);
				retries--;
			}
			else
			{
				request.Completed(plugin);
			}
		}
	}

	public class Inbox : MessagePlugin, Plugin
	{
		#region local storage

		private VariableProvider config = null;
		
		#endregion

		public Inbox () {
		}

		#region Interface Implementation
		public void Initialize(VariableProvider data)
		{
			config = data;
		}
		
		public void Reconfigure(VariableProvider config)
		{
			Initialize(config);
		}
		
		public void MarkUnread(System.Collections.ObjectModel.ReadOnlyCollection<Message> messages)
		{
			return;
		}
		
		public void RequestMessages(MessageRequest request)
		{
			// Maps the type bit flags to the server codes: the credit bit adds "c" and the text
			// bit adds "t", so with both bits set the list is ["c","t"], and with neither it is
			// sent empty.
			List<string> types = new List<string>();
			int t = request.GetOptions().types;
			if ((t & MessageTypes.MUNERIS_MESSAGE_CREDIT) != 0) types.Add ("c");
			if ((t & MessageTypes.MUNERIS_MESSAGE_TEXT) != 0) types.Add ("t");
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters ["types"] = types;
			Manager.Request("readMessages", parameters, new MessageRequestComplete(this, parameters, request));
			// The MessageRequest is completed later from MessageRequestComplete, not here.
			request.Pending(this);
			
		}

		#endregion
	}
}
