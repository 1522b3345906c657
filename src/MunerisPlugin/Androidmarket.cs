/*
 * Runs in-app purchases through a Java billing wrapper. PurchaseItem maps the item name to a store
 * id and starts the purchase, and Synchronize polls the wrapper's status to report success or
 * failure to the stored delegate, one purchase at a time.
 */
using LitJson;
using Muneris;
using UnityEngine;

namespace MunerisPlugin
{
	public class Androidmarket : Plugin, SynchronizePlugin, PurchasePlugin
	{
		private static string ClassPath = "com/tordavex/muneris/unity/AndroidInAppBillingInterface";

		/// <summary>
		/// Unset, so 0; Synchronize keeps waiting on any status other than done or error.
		/// </summary>
		private static int PURCHASE_PENDING;

		private static int PURCHASE_DONE = 1;

		private static int PURCHASE_ERROR = 2;

		private VariableProvider config;

		private PurchaseDelegate pendingPurchase;

		private string itemName;

		public void Initialize(VariableProvider data)
		{
			this.config = data;
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				NativeInterface.JNICallVoid(Androidmarket.ClassPath, "initialize", new object[]
				{
					this.config.Get("publisherKey").ToString()
				});
			}
		}

		public void Reconfigure(VariableProvider data)
		{
			this.Initialize(data);
		}

		public void PurchaseItem(string itemName, PurchaseDelegate callback)
		{
			if (this.pendingPurchase != null)
			{
				callback.PurchaseFailed(itemName);
				return;
			}
			string text = itemName;
			JsonData obj = (JsonData)this.config.Get("items");
			// If the config entry "items" maps this name, its value is sent as the store id;
			// otherwise the name itself is sent.
			if (obj != null && obj.HasKey(itemName))
			{
				text = obj[itemName].ToString();
			}
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				NativeInterface.JNICallBool(Androidmarket.ClassPath, "purchaseItem", new object[]
				{
					text
				});
				// The delegate is stored whatever the Java method returned, and results are
				// reported with the caller's item name, not the mapped id.
				this.pendingPurchase = callback;
				this.itemName = itemName;
			}
		}

		public void Synchronize(float delay)
		{
			if (this.pendingPurchase != null)
			{
				int num = NativeInterface.JNICallInt(Androidmarket.ClassPath, "getStatus", new object[0]);
				if (num == Androidmarket.PURCHASE_ERROR)
				{
					this.pendingPurchase.PurchaseFailed(this.itemName);
					this.pendingPurchase = null;
				}
				else if (num == Androidmarket.PURCHASE_DONE)
				{
					this.pendingPurchase.PurchaseSucceeded(this.itemName);
					this.pendingPurchase = null;
				}
			}
		}
	}
}
