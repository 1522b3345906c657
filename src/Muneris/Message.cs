using System.Collections.ObjectModel;

namespace Muneris
{
	public interface Message
	{
		int GetPoints ();

		string GetID ();

		string GetSubject ();

		System.Object GetValue (string name);

		/// <summary>
		/// The message type, one of the MessageTypes flags.
		/// </summary>
		int GetType ();
	}

	public static class MessageTypes
	{
		public const int MUNERIS_MESSAGE_CREDIT = 1;
		public const int MUNERIS_MESSAGE_TEXT = 2;
	}

	public class GetMessageOptions
	{
		public int types = MessageTypes.MUNERIS_MESSAGE_CREDIT | MessageTypes.MUNERIS_MESSAGE_TEXT;
	}

	public interface MessageDelegate
	{
		void ReceivedMessages (ReadOnlyCollection<Message> messages);
	}

	/// <summary>
	/// One GetMessages call: plugins append messages, and a plugin that answers later marks itself
	/// pending until it completes.
	/// </summary>
	public interface MessageRequest
	{
		void Append (Message message);

		void Pending (MessagePlugin plugin);

		void Completed (MessagePlugin plugin);

		GetMessageOptions GetOptions ();
	}
}
