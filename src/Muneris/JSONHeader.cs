using LitJson;
using UnityEngine;

namespace Muneris
{
	public static class JSONHeader
	{
		/// <summary>
		/// The header of a request until the server has sent one back: the device and the app.
		/// </summary>
		public static JsonData BuildHeader ()
		{
			JsonData header = new JsonData ();
			header ["deviceId"] = NativeInterface.GetDeviceID ();
			header ["mac"] = NativeInterface.GetDeviceMACAddress ();
			header ["language"] = NativeInterface.GetDeviceLanguage ();
			header ["country"] = NativeInterface.GetDeviceCountry ();
			header ["bundleId"] = Manager.GetBundleId ();
			header ["appVersion"] = Manager.GetApplicationVersion ();
			header ["sdkVersion"] = Manager.GetVersion ();
			header ["platform"] = Application.platform.ToString ();
			return header;
		}
	}
}
