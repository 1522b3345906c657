using System.Collections.Generic;
using Muneris;
using UnityEngine;
using Xunit;

public class OtherTests : Game
{
	/// <summary>
	/// App version is 1.9: compared as text, 1.10 would sort below 1.9, so expecting
	/// NewVersionAvailable for 1.10 shows each part is compared as a number.
	/// </summary>
	[Theory]
	[InlineData ("1.10", "NewVersionAvailable 1.10 https://example.com/game")]
	[InlineData ("1.9", "VersionUpToDate")]
	public void VersionCheckComparesPartsAsNumbers (string latest, string answer)
	{
		Start ("'version': {'latest': '" + latest + "', 'url': 'https://example.com/game'}");
		Manager.CheckAppVersion (recorder);
		Assert.Equal (new[] { answer }, recorder.heard);
	}

	[Fact]
	public void ContentOfAHeldIdIsDownloadedAndAnUnknownIdFails ()
	{
		Start ("'content': {}");
		Manager.DownloadContent ("level-2", recorder);
		Manager.DownloadContent ("level-99", recorder);
		FramesUntil (() => recorder.heard.Count == 2);
		Assert.Contains ("ContentDownloaded level-2 {\"name\":\"Level 2\",\"width\":8,\"height\":8}", recorder.heard);
		Assert.Contains ("ContentDownloadFailed level-99", recorder.heard);
	}

	[Fact]
	public void FlurryEventsReachTheJavaSide ()
	{
		Start ("'flurry': {'apiKey': 'key'}");
		Manager.LogEvent ("won", new Dictionary<string, object> { { "level", 3 }, { "stars", 2 } });
		Manager.LogStartEvent ("boss");
		// Parameters are expected as key=value joined by semicolons, followed by two flags; the
		// start event has empty parameters and True as its first flag.
		Assert.Contains ("FlurryInterface.logEvent(won, level=3;stars=2, False, False)", AndroidJNI.calls);
		Assert.Contains ("FlurryInterface.logEvent(boss, , True, False)", AndroidJNI.calls);
	}

	[Fact]
	public void SpriteMirrorSeesAChangedPixelRectangleAndFlagsTheUVs ()
	{
		// uvsInitialized starts true so the test can see DidChange clear it.
		SimpleSprite sprite = new SimpleSprite { uvsInitialized = true };
		SimpleSpriteMirror mirror = new SimpleSpriteMirror ();
		mirror.Mirror (sprite);
		Assert.False (mirror.DidChange (sprite));
		sprite.pixelDimensions = new Vector2 (16, 16);
		Assert.True (mirror.DidChange (sprite));
		Assert.False (sprite.uvsInitialized);
		// Mirroring again first means the next change is judged against the 16x16 state, not the
		// original.
		mirror.Mirror (sprite);
		sprite.lowerLeftPixel = new Vector2 (0, 32);
		Assert.True (mirror.DidChange (sprite));
	}
}
