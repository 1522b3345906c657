/*
 * Checks purchases through the androidmarket and testmarket plugins and the one-at-a-time alert
 * queue of Muneris.NativeInterface. Outcomes are steered with static fields on the Java side, paid
 * and alertIndex, and the answers are read from the Recorder.
 */
using System.Linq;
using com.tordavex.muneris.unity;
using Muneris;
using UnityEngine;
using Xunit;

public class PurchaseTests : Game
{
	[Fact]
	public void AndroidmarketMapsTheItemAndAnswersUnpaidUntilTheStoreSaysPaid ()
	{
		Start ("'androidmarket': {'publisherKey': 'key', 'items': {'coins': 'sku.coins'}}");
		Manager.PurchaseItem ("coins", recorder);
		// The item name is mapped to its store id through the items table before the Java call.
		Assert.Contains ("AndroidInAppBillingInterface.purchaseItem(sku.coins)", AndroidJNI.calls);
		// While paid is false, the one answer expected is PurchaseFailed.
		FramesUntil (() => recorder.heard.Count == 1);
		AndroidInAppBillingInterface.paid = true;
		Manager.PurchaseItem ("coins", recorder);
		FramesUntil (() => recorder.heard.Count == 2);
		Assert.Equal (new[] { "PurchaseFailed coins", "PurchaseSucceeded coins" }, recorder.heard);
	}

	[Fact]
	public void TestmarketAnswersWithTheOptionPickedAndWaitsForAPick ()
	{
		Start ("'testmarket': {}");
		Manager.PurchaseItem ("coins", recorder);
		Manager.PurchaseItem ("gems", recorder);
		// Two purchases were started, but the last display call is still the first one's alert, so
		// the second is waiting.
		Assert.Equal ("NativeInterface.displayNativeMessage(Test purchase, Buy coins?, Buy;Cancel)", AndroidJNI.calls.Last ());
		Frames (3);
		Assert.Empty (recorder.heard);
		// alertIndex picks a button by position: 0 is Buy for coins, then 1 is Cancel for gems.
		com.tordavex.muneris.unity.NativeInterface.alertIndex = 0;
		FramesUntil (() => recorder.heard.Count == 1);
		com.tordavex.muneris.unity.NativeInterface.alertIndex = 1;
		FramesUntil (() => recorder.heard.Count == 2);
		Assert.Equal (new[] { "PurchaseSucceeded coins", "PurchaseFailed gems" }, recorder.heard);
	}

	[Fact]
	public void SecondAlertIsShownOnlyAfterTheFirstCloses ()
	{
		Start ("");
		Muneris.NativeInterface.DisplayAlert ("First", "a", new[] { "OK", "No" }, recorder);
		Muneris.NativeInterface.DisplayAlert ("Second", "b", new[] { "Yes" }, recorder);
		// Two alerts were requested but only one display call has been made.
		Assert.Single (AndroidJNI.calls, c => c.StartsWith ("NativeInterface.displayNativeMessage"));
		// Index 1 picks No from the first alert's OK and No; only after that close is the second
		// alert expected to be shown.
		com.tordavex.muneris.unity.NativeInterface.alertIndex = 1;
		FramesUntil (() => recorder.heard.Count == 1);
		Assert.Equal ("NativeInterface.displayNativeMessage(Second, b, Yes)", AndroidJNI.calls.FindLast (c => c.StartsWith ("NativeInterface.display")));
		com.tordavex.muneris.unity.NativeInterface.alertIndex = 0;
		FramesUntil (() => recorder.heard.Count == 2);
		Assert.Equal (new[] { "AlertClosed No", "AlertClosed Yes" }, recorder.heard);
	}
}
