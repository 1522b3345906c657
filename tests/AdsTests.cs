/*
 * Drives Manager's banner, takeover, mediation and offer-wall calls against the Java-side classes.
 * Each test writes plugin settings through Start, calls Manager, then checks two things: the call
 * strings logged in AndroidJNI.calls and the answers the Recorder hears. Readiness is staged by
 * setting static fields such as status or ready on the Java-side classes between frames, and
 * FramesUntil pumps Update until the awaited answer appears. The Game constructor restores those
 * statics, so each test can set them freely.
 */
using System.Linq;
using com.tordavex.muneris.unity;
using Muneris;
using UnityEngine;
using Xunit;

public class AdsTests : Game
{
	/// <summary>
	/// Shared plugin block: admob with its id, plus a 'none' plugin with no settings, so mediation
	/// tables can weigh one against the other.
	/// </summary>
	private const string Admob = "'admob': {'appId': 'admob-id'}, 'none': {}";

	[Fact]
	public void LoadedAdmobBannerIsReceivedAndClosed ()
	{
		Start (Admob + ", 'mediation': {'ads': {'banner': {'admob': 1}}}");
		Manager.LoadBannerAds ("banner", new BannerAdOptions { orientation = BannerAdOrientation.BOTTOM }, recorder);
		// The admob weight is the only one in the banner table, so the load call must already be
		// logged before any frame runs.
		Assert.Contains ("AdmobInterface.loadAd(1, admob-id)", AndroidJNI.calls);
		Frames (2);
		// Setting status to 2 after two frames is what this test expects to become exactly one
		// ReceivedAds.
		AdmobInterface.status = 2;
		FramesUntil (() => recorder.heard.Count == 1);
		Assert.Equal ("ReceivedAds", recorder.heard [0]);
		Manager.CloseBannerAds ();
		Assert.Equal ("AdmobInterface.closeAds()", AndroidJNI.calls.Last ());
	}

	[Fact]
	public void FailedAdmobBannerRetriesMediationWithoutAdmob ()
	{
		Start (Admob + ", 'mediation': {'ads': {'banner': {'admob': 1, 'none': 1}}}");
		// Mediation picks at random: load until admob is the one picked.
		while (!AndroidJNI.calls.Any (c => c.StartsWith ("AdmobInterface.loadAd"))) {
			// Clearing each round means only the answers that follow the load that finally reached
			// admob are counted.
			recorder.heard.Clear ();
			Manager.LoadBannerAds ("banner", new BannerAdOptions (), recorder);
		}
		// After status 3 the test still expects one ReceivedAds and only a single admob load, so
		// any further pick must not have gone back to admob.
		AdmobInterface.status = 3;
		FramesUntil (() => recorder.heard.Count == 1);
		Assert.Equal ("ReceivedAds", recorder.heard [0]);
		Assert.Single (AndroidJNI.calls, c => c.StartsWith ("AdmobInterface.loadAd"));
	}

	[Fact]
	public void ChartboostTakeoverLoadsShowsAndClosesThroughTakeoverImpl ()
	{
		int closed = 0;
		// The close signal comes through a static event, so the handler is attached before the
		// takeover exists; Game's reset clears it before the next test.
		TakeoverImpl.onFeaturedAppClosed += () => closed++;
		Start ("'chartboost': {'appId': 'a', 'appSecret': 's'}, 'mediation': {'takeovers': {'default': {'chartboost': 1}}}");
		Manager.LoadTakeover ("default", new TakeoverImpl ());
		Assert.Equal ("ChartboostInterface.loadInterstitial()", AndroidJNI.calls.Last ());
		ChartboostInterface.status = 2;
		FramesUntil (() => AndroidJNI.calls.Contains ("ChartboostInterface.showTakeover()"));
		Assert.Equal (0, closed);
		// A later status of 4 is expected to fire the closed handler exactly once, after the show
		// call.
		ChartboostInterface.status = 4;
		FramesUntil (() => closed == 1);
	}

	[Fact]
	public void TakeoverThatIsNotReadyFailsOverToAnother ()
	{
		Start ("'wasabi': {}, 'none': {}, 'mediation': {'takeovers': {'default': {'wasabi': 1, 'none': 1}}}");
		// Picks between wasabi and none are random, so loads repeat until one reaches wasabi's
		// readiness check; the last round's answers are what get asserted.
		while (!AndroidJNI.calls.Contains ("WasabiInterface.isReady()")) {
			recorder.heard.Clear ();
			Manager.LoadTakeover ("default", recorder);
		}
		Assert.Equal (new[] { "TakeoverLoadCompleted", "TakeoverFinished" }, recorder.heard);
		Assert.DoesNotContain ("WasabiInterface.show()", AndroidJNI.calls);
	}

	[Fact]
	public void TapjoyTakeoverIsShownWhenReadyAndFailsOtherwise ()
	{
		Start ("'tapjoy': {'appId': 'a', 'secretKey': 's'}, 'mediation': {'takeovers': {'default': {'tapjoy': 1}}}");
		// The first load runs while ready is still false and is expected to fail; the second,
		// after ready is set, should complete, finish and end with a show call that carries the
		// zone name.
		Manager.LoadTakeover ("default", recorder);
		TapjoyInterface.ready = true;
		Manager.LoadTakeover ("default", recorder);
		Assert.Equal (new[] { "TakeoverLoadFailed", "TakeoverLoadCompleted", "TakeoverFinished" }, recorder.heard);
		Assert.Equal ("TapjoyInterface.show(default)", AndroidJNI.calls.Last ());
	}

	[Fact]
	public void FractionalMediationWeightsKeepTheirShare ()
	{
		Start ("'mediation': {'takeovers': {'default': {'chartboost': 0.7, 'adcolony': 0.3}}}");
		// With weights 0.7 and 0.3 over 1000 picks, about 700 should land on chartboost; the 600
		// to 800 band absorbs random spread.
		int chartboost = Enumerable.Range (0, 1000).Count (i => Manager.PerformMediation (MediationType.MEDIATION_TAKEOVER, "default", null) == "chartboost");
		Assert.InRange (chartboost, 600, 800);
	}

	/// <summary>
	/// Two offers, one without an image, plus the wall's messages; the video zone gives wasabi a
	/// weight of 0.
	/// </summary>
	private const string Offers = "'offers': {'offeringItems': [{'title': 'Watch', 'zone': 'video', 'image': 'v.png'}, {'title': 'Try', 'zone': 'default'}], "
		+ "'messages': {'title': 'Free coins', 'description': 'Pick one', 'error': 'None today'}}, 'chartboost': {'appId': 'a', 'appSecret': 's'}, "
		+ "'mediation': {'takeovers': {'video': {'adcolony': 1, 'wasabi': 0, 'none': 1}, 'default': {'chartboost': 1}}}";

	[Fact]
	public void OfferWallShowsItsOffersAndLoadsThePickedZone ()
	{
		Start (Offers);
		Assert.Equal (2, Manager.GetOfferCount ());
		Manager.ShowOfferWall (recorder);
		// Expected order is title, description, error, then each offer as title,zone,image joined
		// by semicolons; the second offer has no image, so its entry ends with a bare comma.
		Assert.Equal ("OffersInterface.showOfferWall(Free coins, Pick one, None today, Watch,video,v.png;Try,default,)", AndroidJNI.calls.Last ());
		Frames (2);
		// Once the Java side reports the default zone as picked, the load should follow the
		// default takeover table to chartboost.
		OffersInterface.zone = "default";
		FramesUntil (() => AndroidJNI.calls.Last () == "ChartboostInterface.loadInterstitial()");
		ChartboostInterface.status = 2;
		FramesUntil (() => recorder.heard.Contains ("TakeoverLoadCompleted"));
	}

	[Fact]
	public void OfferWallWithOneOfferHandsTheCallersDelegateOn ()
	{
		Start ("'offers': {'offeringItems': [{'title': 'Try', 'zone': 'default'}], 'messages': {}}, 'tapjoy': {'appId': 'a', 'secretKey': 's'}, 'mediation': {'takeovers': {'default': {'tapjoy': 1}}}");
		// With one offer and tapjoy ready, the test expects no frames to be needed: the takeover
		// answers reach the caller's Recorder directly.
		TapjoyInterface.ready = true;
		Manager.ShowOfferWall (recorder);
		Assert.Equal (new[] { "TakeoverLoadCompleted", "TakeoverFinished" }, recorder.heard);
	}
}
