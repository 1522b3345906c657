using System.Collections.Generic;
using System.Linq;
using Muneris;
using Xunit;

public class AnalyticsTests : Game
{
	[Fact]
	public void EventsSpoolAtEndSessionAndUploadAtTheNextBeginSession ()
	{
		Start ("'analytics': {'maxEntries': 10}");
		Manager.LogEvent ("won", new Dictionary<string, object> { { "level", 3 } });
		Manager.LogStartEvent ("boss");
		Manager.LogEndEvent ("boss");
		behaviour.SendMessage ("OnApplicationPause", true);
		Assert.Single (SpoolFiles ());
		behaviour.SendMessage ("OnApplicationPause", false);
		FramesUntil (() => SpoolFiles ().Length == 0);
		Assert.Equal (new[] { "won", "boss.start", "boss.end" }, server.events.Select (e => (string)e ["ev"]));
		Assert.Equal (3, (int)server.events [0] ["params"] ["level"]);
	}

	[Fact]
	public void MaxEntriesAsAStringSpoolsWhenReachedAndEachSpoolKeepsItsOwnFile ()
	{
		// maxEntries is given as the string '1': the first event is expected to spool by itself
		// before the second is logged, and the pause then writes a second, separate file.
		Start ("'analytics': {'maxEntries': '1'}");
		Manager.LogEvent ("first");
		Frames (1);
		Manager.LogEvent ("second");
		behaviour.SendMessage ("OnApplicationPause", true);
		Assert.Equal (2, SpoolFiles ().Length);
	}
}
