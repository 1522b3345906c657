using Muneris;

namespace MunerisPlugin
{
	/// <summary>
	/// The store of test builds: a purchase asks in a native alert whether to buy the item, and the
	/// option picked answers it.
	/// </summary>
	public class Testmarket : Plugin, PurchasePlugin
	{
		public void Initialize (VariableProvider data)
		{
		}

		public void Reconfigure (VariableProvider data)
		{
		}

		public void PurchaseItem (string itemName, PurchaseDelegate callback)
		{
			NativeInterface.DisplayAlert ("Test purchase", "Buy " + itemName + "?", new string[] { "Buy", "Cancel" }, new PurchaseAlert (itemName, callback));
		}

		private class PurchaseAlert : AlertDelegate
		{
			private string itemName;
			private PurchaseDelegate callback;

			public PurchaseAlert (string itemName, PurchaseDelegate callback)
			{
				this.itemName = itemName;
				this.callback = callback;
			}

			public void AlertClosed (string option)
			{
				if (option == "Buy") {
					callback.PurchaseSucceeded (itemName);
				} else {
					callback.PurchaseFailed (itemName);
				}
			}
		}
	}
}
