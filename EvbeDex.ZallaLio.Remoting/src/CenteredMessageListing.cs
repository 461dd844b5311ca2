using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Serializable data holder for a listing of messages centered around one
	/// message index, usually holds an array of messages that represents all messages
	/// within a certain time range
	/// </summary>
	[Serializable]
	public class CenteredMessageListing
	{
		public MessageInfo[] Messages = new MessageInfo[0];
		/// <summary>
		/// Minus one marks no seed message; the previous and next lists still work with it.
		/// </summary>
		public int SeedMessageIndex = -1;

		public CenteredMessageListing(MessageInfo[] Messages, int SeedMessageIndex)
		{
			this.Messages = Messages;
			this.SeedMessageIndex = SeedMessageIndex;
		}

		public CenteredMessageListing()
		{
		}

		/// <summary>
		/// Returns the messages before the seed in their stored order; a seed of 3 gives
		/// Messages[0] to Messages[2]. A seed of zero or less gives an empty array.
		/// </summary>
		public MessageInfo[] GetPreviousMessages()
		{
			if (SeedMessageIndex <= 0)
				return new MessageInfo[0];
			else
			{
				MessageInfo[] outArr = new MessageInfo[SeedMessageIndex];
				for (int i = 0; i < SeedMessageIndex; i++)
					outArr[i] = Messages[i];
				return outArr;
			}
		}

		/// <summary>
		/// The same messages as GetPreviousMessages in reverse, so the one nearest the seed comes
		/// first.
		/// </summary>
		public MessageInfo[] GetPreviousMessagesReversed()
		{
			MessageInfo[] msgs = GetPreviousMessages();
			MessageInfo[] outmsgs = new MessageInfo[msgs.Length];
			for (int i = 0; i < msgs.Length; i++)
				outmsgs[i] = msgs[msgs.Length - 1 - i];
			return outmsgs;
		}

		/// <summary>
		/// Returns the messages after the seed; with 5 messages and a seed of 1, it returns indexes
		/// 2 to 4. A seed at or past the last index gives an empty array.
		/// </summary>
		public MessageInfo[] GetNextMessages()
		{
			if (SeedMessageIndex >= Messages.Length - 1)
				return new MessageInfo[0];
			else
			{
				MessageInfo[] outArr = new MessageInfo[Messages.Length - SeedMessageIndex - 1];
				for (int i = 0; i < outArr.Length; i++)
					outArr[i] = Messages[i + 1 + SeedMessageIndex];
				return outArr;
			}
		}
	}
}
