/*
 * Fetches environment variables from the server at each session start. A non-empty result is
 * merged into the plugin configuration, and then Manager.ReconfigurePlugins is called.
 */
using LitJson;
using Muneris;
using UnityEngine;

namespace MunerisPlugin
{
	internal class EnvarsRequestComplete : RequestCallback
	{
		private VariableProvider config;

		private Envars plugin;

		private int retries = 3;

		public EnvarsRequestComplete(Envars plugin, VariableProvider config)
		{
			this.plugin = plugin;
			this.config = config;
		}

		public void RequestComplete(WWW req, JsonData data, JsonData header)
		{
			Manager.Log("Request for envars has completed");
			JsonData envars = data["envars"];
			// An empty envars object leaves the configuration untouched and triggers no
			// reconfiguration.
			if (envars.Count == 0)
			{
				Manager.Log("Envars is empty, ignoring...");
				return;
			}
			this.config.Update(envars);
			Manager.ReconfigurePlugins();
		}

		public void RequestError(WWW req)
		{
			Manager.LogError("Error downloading envars: " + req.error);
			// The same callback object is reused for each retry, so there are at most three
			// retries per GetEnvars call.
			if (this.retries > 0)
			{
				this.retries--;
				Manager.Request("getEnvars", this);
			}
		}
	}

	public class Envars : EnvarsPlugin, Plugin, SessionPlugin
	{
		private VariableProvider config;

		public void Initialize(VariableProvider config)
		{
			this.config = config;
		}

		public void Reconfigure(VariableProvider config)
		{
		}

		public void EndSession()
		{
		}

		public void BeginSession()
		{
			this.GetEnvars();
		}

		public void GetEnvars()
		{
			Manager.Request("getEnvars", new EnvarsRequestComplete(this, this.config));
		}
	}
}
