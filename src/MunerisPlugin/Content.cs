/*
 * Fetches a piece of content from the server by its id. RetrieveContent sends a getContent request
 * whose only parameter is the id. A callback object made for that one call keeps the id and the
 * delegate, and hands the delegate either the answer's content or the failure. The plugin ignores
 * its settings.
 */
using System.Collections.Generic;
using LitJson;
using Muneris;
using UnityEngine;

namespace MunerisPlugin
{
	/// <summary>
	/// Downloads a piece of content from the server by its id.
	/// </summary>
	public class Content : Plugin, ContentPlugin
	{
		private class ContentRequestComplete : RequestCallback
		{
			private string contentID;
			private ContentDelegate del;

			public ContentRequestComplete (string contentID, ContentDelegate del)
			{
				this.contentID = contentID;
				this.del = del;
			}

			public void RequestComplete (WWW req, JsonData data, JsonData header)
			{
				// Only the "content" field of the answer's data is passed on; the header is not
				// used.
				del.ContentDownloaded (contentID, data ["content"]);
			}

			public void RequestError (WWW req)
			{
				Manager.LogError ("Error downloading content " + contentID + ": " + req.error);
				del.ContentDownloadFailed (contentID);
			}
		}

		public void Initialize (VariableProvider data)
		{
		}

		public void Reconfigure (VariableProvider data)
		{
		}

		public void RetrieveContent (string contentID, ContentDelegate del)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object> ();
			parameters ["id"] = contentID;
			Manager.Request ("getContent", parameters, new ContentRequestComplete (contentID, del));
		}
	}
}
