using System.Collections.Generic;
using System.Linq;
using com.tordavex.muneris.unity;
using Muneris;
using UnityEngine;
using Xunit;

public class MessageTests : Game
{
	private List<Message> received = new List<Message> ();

	private void GetMessages (GetMessageOptions options)
	{
		// The handler is attached before the call so an answer given during the call itself, as in
		// the tapjoy test, is not lost.
		MessageImpl.onMessageReceived += received.Add;
		Manager.GetMessages (new MessageImpl (), options);
	}

	[Fact]
	public void InboxGivesTheServersCreditAndTextMessages ()
	{
		Start ("'inbox': {}");
		GetMessages (new GetMessageOptions ());
		FramesUntil (() => received.Count == 2);
		Assert.Equal (new[] { "bonus-1", "news-1" }, received.Select (m => m.GetID ()));
		Assert.Equal (MessageTypes.MUNERIS_MESSAGE_CREDIT, received [0].GetType ());
		Assert.Equal (50, received [0].GetPoints ());
		Assert.Equal (MessageTypes.MUNERIS_MESSAGE_TEXT, received [1].GetType ());
		Assert.Equal ("New levels", received [1].GetSubject ());
	}

	[Fact]
	public void InboxAnswersWithAnEmptyInboxOnceItsRetriesRunOut ()
	{
		Start ("'inbox': {}");
		// With the server stopped, no request is answered, and the only answer expected within
		// five seconds is an empty inbox.
		server.Stop ();
		Manager.GetMessages (recorder);
		FramesUntil (() => recorder.heard.Count == 1);
		Assert.Equal ("ReceivedMessages 0", recorder.heard [0]);
	}

	[Fact]
	public void InboxAsksForCreditsAloneWhenTheOptionsSaySo ()
	{
		Start ("'inbox': {}");
		GetMessages (new GetMessageOptions { types = MessageTypes.MUNERIS_MESSAGE_CREDIT });
		FramesUntil (() => server.requests.Count == 1);
		// Asking for credits alone is expected to send the types list as ["c"].
		Assert.Equal ("[\"c\"]", server.requests [0] ["body"] ["params"] ["types"].ToJson ());
	}

	[Fact]
	public void W3iAndAdcolonyPointsBecomeCreditMessages ()
	{
		Start ("'w3i': {'advertiserId': 'a', 'appId': 'b'}, 'adcolony': {'appId': 'c', 'zones': {}}");
		AdcolonyInterface.points = 20;
		GetMessages (new GetMessageOptions ());
		// AdColony points are already set, yet nothing should arrive over three frames until w3i's
		// pointStatus changes.
		Frames (3);
		Assert.Empty (received);
		W3iInterface.points = 50;
		W3iInterface.pointStatus = 2;
		FramesUntil (() => received.Count == 2);
		// Both credits arrive in no fixed order, so points are sorted before comparing; AdColony's
		// points are expected to be taken down to 0.
		Assert.Equal (new[] { 50, 20 }, received.Select (m => m.GetPoints ()).OrderByDescending (p => p));
		Assert.Equal (0, AdcolonyInterface.points);
	}

	[Fact]
	public void TapjoyPointsArriveAsOneCreditMessage ()
	{
		Start ("'tapjoy': {'appId': 'a', 'secretKey': 's'}");
		TapjoyInterface.points = 30;
		GetMessages (new GetMessageOptions ());
		// No frames run: the tapjoy credit must already be in received when GetMessages returns.
		Assert.Equal (30, received.Single ().GetPoints ());
		Assert.Equal (0, TapjoyInterface.points);
	}
}
