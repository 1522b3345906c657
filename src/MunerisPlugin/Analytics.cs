/*
 * Buffers analytics events in a MunerisLogger, writes them to "*.muneris-events" files in the
 * persistent data path, and sends those files to the server as "logEvents" requests. Initialize
 * must run before any event is logged, because it creates the logger. Synchronize spools once the
 * logger reports its limit is reached, EndSession spools whatever remains, and BeginSession
 * uploads every spooled file when the network is reachable. uploadingFiles holds the paths that
 * have a request in flight. The upload callback removes a path from it and, only on success,
 * deletes the file, so a failed file is sent again by a later Upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using Muneris;
using UnityEngine;

namespace MunerisPlugin
{
	public class Analytics : AnalyticsPlugin, Plugin, SynchronizePlugin, SessionPlugin
	{
		class LogUploadCallback : RequestCallback
		{
			Analytics owner;
			string file;
			public LogUploadCallback(Analytics owner, string file)
			{
				this.owner = owner;
				this.file= file;
			}
			public void RequestComplete(WWW req, JsonData data, JsonData header)
			{
				Debug.Log("Finished uploading log file " + file);
				owner.uploadingFiles.Remove(file);
				// The file is deleted only after the server accepts it; on error it stays on disk
				// and is picked up again by the next Upload.
				File.Delete(file);
			}
			public void RequestError(WWW req)
			{
				Debug.Log("Error uploading log file " + file + ", will try again later.");
				owner.uploadingFiles.Remove(file);
			}
		}


		#region class interface

		private MunerisLogger logger;

		private float uploadTimer = 0;
		private List<string> uploadingFiles = new List<string>();
		private float uploadFrequency = 60;

		#endregion
		public Analytics () {
		}

		#region Plugin Interface
		public void Initialize(VariableProvider config)
		{
			int maxEntries = 64;
			
			// The config value is a JSON number or a numeric string; int.Parse throws on anything else.
			object entries = config.Get("maxEntries");
			if (entries != null) maxEntries = int.Parse(entries.ToString());
			
			// The logger is created only once, so Reconfigure keeps the entries already buffered
			// and only changes the limit.
			if (logger == null) logger = new MunerisLogger(maxEntries);
			
			// A limit of 0 turns off size-triggered spooling, since ShouldSpool then always
			// returns false.
			logger.SetMaxEntries(maxEntries);
		}
		
		public void Reconfigure(VariableProvider config)
		{
			Initialize(config);
		}
		#endregion
		
		#region AnalyticsPlugin Implementation
		public void LogEvent(string name, Dictionary<string, object> parameters)
		{
			logger.LogEvent(name, parameters);
		}
		
		public void LogStartEvent(string name, Dictionary<string, object> parameters)
		{
			logger.LogEvent(name+".start", parameters);
		}
		
		public void LogEndEvent(string name, Dictionary<string, object> parameters)
		{
			logger.LogEvent(name + ".end", parameters);
		}
		#endregion
		
		#region SessionPlugin Impl
		public void BeginSession()
		{
			if (Application.internetReachability != NetworkReachability.NotReachable)
				Upload();
		}
		
		public void EndSession()
		{
			logger.SpoolToDisk();
		}
		#endregion
		
		#region SynchronizePlugin Impl
		public void Synchronize(float delta)
		{
			if (logger.ShouldSpool())
				logger.SpoolToDisk();
		}
		#endregion

		#region upload
		public void Upload()
		{
			string [] files = Directory.GetFiles(Application.persistentDataPath,
			                                     "*.muneris-events");
			
			foreach (string file in files)
			{
				// Skips a file that already has a request outstanding; without this, a second
				// BeginSession before the reply would send the same events twice.
				if (uploadingFiles.Contains(file)) continue;
				try {
					Manager.Log("Uploading data event log file: " + file);
					StreamReader stream = new StreamReader(file);
					string output = stream.ReadToEnd();
					stream.Close();
					JsonData json = JsonMapper.ToObject(output);
					
					Dictionary<string, object> d = new Dictionary<string, object>();
					d["events"] = json;
					Manager.Request("logEvents", d, new LogUploadCallback(this, file));
					// The path is marked only after the request is issued; if reading or parsing
					// throws, it is never marked and the next Upload tries it again.
					uploadingFiles.Add(file);
				}
				catch (Exception error) {
					Manager.LogError (error.ToString ());
				}
			}
		}

		#endregion
	}
}
