/*
 * Shows an offer wall built from the "offeringItems" config and routes the user's choice to
 * Manager.LoadTakeover for the chosen item's zone. ShowOfferWall either opens the only item's zone
 * directly, or sends all items to a Java wall over JNI and sets showing. Synchronize then polls
 * the Java side on each call and, once a non-empty zone comes back, passes it to ShowOffers.
 * ShowOffers forwards the stored delegate and clears both fields. GetOfferCount counts, for each
 * offer zone, the mediation takeover entries with positive weight, leaving out "none".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;
using Muneris;
using UnityEngine;

namespace MunerisPlugin
{
	public class Offers : OfferWallPlugin, Plugin, SynchronizePlugin
	{
		// class to interface with offers library
		private static string OffersClassPath = "com/tordavex/muneris/unity/OffersInterface";

		// plugin configuration
		private VariableProvider config = null;
		TakeoverDelegate takeoverDelegate = null;
		private bool showing = false;

		/// <summary>
		/// Items are packed as "title,zone,image" and joined with ";"; for example two items become
		/// "A,z1,;B,z2,pic", where an item without an image leaves the last field empty.
		/// </summary>
		private void ShowOfferWall(string title, string desc, string error, string[] titles, string[] zones, string[] images, int ncount) {
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(OffersClassPath);
				IntPtr mid = AndroidJNI.GetStaticMethodID(cls, "showOfferWall", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");

				StringBuilder offersbuilder = new StringBuilder();
				for (int i=0; i<ncount; i++)
				{
					if (i != 0) offersbuilder.Append(";");

					offersbuilder.Append(titles[i]);
					offersbuilder.Append(",");
					offersbuilder.Append(zones[i]);
					offersbuilder.Append(",");
					offersbuilder.Append(images[i]);
				}

				AndroidJavaObject titleStr = new AndroidJavaObject("java.lang.String", title);
				AndroidJavaObject descStr = new AndroidJavaObject("java.lang.String", desc);
				AndroidJavaObject errorStr = new AndroidJavaObject("java.lang.String", error);
				AndroidJavaObject offersStr = new AndroidJavaObject("java.lang.String", offersbuilder.ToString());

				jvalue[] parameters = new jvalue[4];
				parameters[0].l = titleStr.GetRawObject();
				parameters[1].l = descStr.GetRawObject();
				parameters[2].l = errorStr.GetRawObject();
				parameters[3].l = offersStr.GetRawObject();

				AndroidJNI.CallStaticVoidMethod(cls, mid, parameters);
			}
		}

		/// <summary>
		/// Appends the zone the Java wall reports; Synchronize treats an empty result as no choice
		/// made yet.
		/// </summary>
		private void GetOfferTakeoverZone(StringBuilder output, int capacity) {
			if (Application.platform == RuntimePlatform.Android)
			{
				IntPtr cls = AndroidJNI.FindClass(OffersClassPath);
				IntPtr mid = AndroidJNI.GetStaticMethodID(cls, "getZone", "()Ljava/lang/String;");
				output.Append(AndroidJNI.CallStaticStringMethod(cls, mid, new jvalue[0]));
			}
		}
		
		#region Plugin interface impl
		public void Initialize(VariableProvider data)
		{
			config = data;
		}
		
		public void Reconfigure(VariableProvider data)
		{
			config = data;
		}
		#endregion
		
		#region OfferWallPlugin Interface
		public int GetOfferCount() {
			JsonData offerItems = (JsonData)config.Get("offeringItems");
			
			if (offerItems == null)
			{
				Manager.LogError("No OfferWall entries available."); 
				return 0;
			}

			// The mediation plugin's "takeovers" config maps each zone to an object of plugin name
			// to weight. For example {"bonus":{"none":1,"a":0.5,"b":0}} adds 1 for zone "bonus". A
			// zone that is missing or malformed throws inside the try below, and only that item is
			// skipped after the error is logged.
			JsonData zones = (JsonData)Manager.GetPluginConfig("mediation").Get("takeovers");
			int ncount = 0;
			
			for (int i = 0; i < offerItems.Count; i++) {
				JsonData offerItem = offerItems[i];
				string zone = offerItem["zone"].ToString();
				try
				{
					JsonData map = zones[zone];
					IList<string> keys = map.GetKeys();
					foreach (string s in keys)
					{
						Debug.Log(s);
						// "none" is not counted, which matches ShowOffers leaving it out when
						// loading.
						if (s != "none" && map[s].ToFloat() > 0)
							ncount++;
					}
				}
				catch (Exception error)
				{
					Manager.LogError (error.ToString ());
				}
			}
			
			Manager.Log ("Total available offers: " + ncount);
			return ncount;
		}
		
		public void ShowOfferWall(TakeoverDelegate del) {
			JsonData offerItems = (JsonData)config.Get("offeringItems");
			
			if (offerItems == null) {
				Manager.LogError("No OfferWall entries to display.");
				return;
			}

			string[] titles = new string[offerItems.Count];
			string[] zones = new string[offerItems.Count];
			string[] images = new string[offerItems.Count];
			for (int i=0; i<offerItems.Count; i++)
			{
				JsonData item = offerItems[i];
				titles[i] = item["title"].ToString();
				zones[i] = item["zone"].ToString();
				// "title" and "zone" are required for every item; "image" is optional and defaults
				// to an empty string.
				images[i] = item.HasKey("image") ? item["image"].ToString() : string.Empty;
			}
			
			JsonData messages = (JsonData)config.Get("messages");
			// With "messages" missing, nothing is shown and del is never notified.
			if (messages == null) {
				Manager.LogError("No messages defined for OfferWall");
				return;
			}

			// A single offer skips the wall and opens its zone straight away.
			if (offerItems.Count == 1)
			{
				// Stored before ShowOffers because ShowOffers reads takeoverDelegate and then
				// clears it.
				takeoverDelegate = del;
				ShowOffers(zones[0]);
				return;
			}

            string strTitle = messages.HasKey("title") ? messages["title"].ToString() : string.Empty;
            string strDesc = messages.HasKey("description") ? messages["description"].ToString() : string.Empty;
            string strErr = messages.HasKey("error") ? messages["error"].ToString() : string.Empty;
			
			ShowOfferWall(strTitle, strDesc, strErr, titles, zones, images, offerItems.Count);

			takeoverDelegate = del;
			showing = true;
		}
		#endregion
		
		/// <summary>
		/// Clearing the delegate and showing here stops Synchronize polling after the first choice.
		/// </summary>
		private void ShowOffers(string zone)
		{
            // Excludes "none" from the zone's mediation and forces the load past the ads switch.
            List<string> exclusions = new List<string>();
            exclusions.Add("none");
			
			Manager.LoadTakeover(zone, takeoverDelegate, exclusions, true);
			takeoverDelegate = null;
			showing = false;
		}
		
		public void Synchronize(float delta)
		{
			// Polling happens only while the wall is open.
			if (showing)
			{
				StringBuilder builder = new StringBuilder(128);
				GetOfferTakeoverZone(builder, builder.Capacity);
				string zone = builder.ToString();
				
				if (zone != string.Empty) {
					ShowOffers(zone);
				}
			}
		}
	}
}
