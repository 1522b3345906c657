/*
 * Buffers analytics events in memory as dictionaries tagged with a per-instance session GUID and a
 * Unix timestamp. SpoolToDisk writes the whole buffer as one JSON array to a new file in the
 * persistent data path and then empties the buffer. ShouldSpool only tells the owner that the
 * limit is reached; the logger never spools on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using Muneris;
using UnityEngine;

namespace MunerisPlugin
{
	public class MunerisLogger
	{
		private bool uploading = false;
		List<Dictionary<string, object>> entries = new List<Dictionary<string, object>>();
		private int maxEntries;
		private Guid sessionId;
		
		public MunerisLogger (int maxEntries)
		{
			sessionId = Guid.NewGuid ();
			this.maxEntries = maxEntries;
		}
		
		public void LogEvent (string eventName, Dictionary<string, object> parameters)
		{
			Manager.Log ("Logging event: " + eventName);
			Dictionary<string, object> data = new Dictionary<string, object> ();
			// A null name or null parameters leaves that key out of the entry instead of storing
			// null.
			if (parameters != null) data ["params"] = parameters;
			if (eventName != null) data ["ev"] = eventName;
			data ["sid"] = sessionId .ToString ();
			data ["ts"] = GetTimeSince1970 ();
			entries.Add (data);
		}
		
		private int GetTimeSince1970 ()
		{
			// Counts whole seconds since the Unix epoch in UTC; the fraction is dropped by the int
			// cast.
			TimeSpan ts = DateTime.UtcNow - new DateTime (1970, 1, 1);
			return (int)ts.TotalSeconds;
		}
		
		public void SpoolToDisk ()
		{
			// An empty buffer writes no file.
			if (entries.Count == 0)
				return;
			
			// Two spools in the same second would share a path if named by the second alone, so a unique id follows it.
			string file = "/log_" + GetTimeSince1970 () + "_" + Guid.NewGuid ().ToString ("N") + ".muneris-events";
			Manager.Log ("Spooling " + entries.Count + " event log entries to file " + file);
			try
			{
				string json = JsonMapper.ToJson(entries);
				StreamWriter swriter = new StreamWriter (Application.persistentDataPath + file);
				swriter.Write (json);
				swriter.Flush ();
				swriter.Close ();
			} catch (Exception error)
			{
				Manager.LogError (error.ToString ());
			}
			
			Manager.Log ("Spooling event log completed");

			// The buffer is cleared whether or not the write succeeded, so entries from a failed
			// write are not kept.
			entries.Clear ();
		}

		#region settings

		public void SetMaxEntries(int entries) {
			maxEntries = entries;
		}

		// checkers
		public bool ShouldSpool() {
			// 0 means no limit. With a limit of 64, this returns true once the 64th entry is
			// added.
			if (maxEntries == 0) return false;
			return entries.Count >= maxEntries;
		}

		#endregion
	}
}
