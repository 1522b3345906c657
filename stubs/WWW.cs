// Stand-in for Unity's WWW: a real HTTP POST, sent in the background and polled through isDone.
// The environment variable WWW_BASE_URL (for example http://127.0.0.1:8765), when set, takes the place of
// the scheme and host of every URL, so that a run reaches the server stand-in on this machine.
using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		private static HttpClient client = new HttpClient ();
		private Task sending;

		public readonly string url;
		public string text { get; private set; }
		public string error { get; private set; }

		public bool isDone {
			get { return sending.IsCompleted; }
		}

		public WWW (string url, byte[] postData, Hashtable headers)
		{
			string baseUrl = Environment.GetEnvironmentVariable ("WWW_BASE_URL");
			if (!string.IsNullOrEmpty (baseUrl)) {
				url = baseUrl.TrimEnd ('/') + new Uri (url).PathAndQuery;
			}
			this.url = url;
			HttpRequestMessage request = new HttpRequestMessage (HttpMethod.Post, url);
			request.Content = new ByteArrayContent (postData);
			foreach (DictionaryEntry header in headers) {
				if (!request.Headers.TryAddWithoutValidation ((string)header.Key, (string)header.Value)) {
					request.Content.Headers.TryAddWithoutValidation ((string)header.Key, (string)header.Value);
				}
			}
			sending = Send (request);
		}

		private async Task Send (HttpRequestMessage request)
		{
			try {
				HttpResponseMessage response = await client.SendAsync (request);
				text = await response.Content.ReadAsStringAsync ();
				if (!response.IsSuccessStatusCode) {
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				text = "";
				error = e.Message;
			}
		}
	}
}
