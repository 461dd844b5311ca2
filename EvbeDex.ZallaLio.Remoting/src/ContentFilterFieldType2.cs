using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// String == "FromAddress", "FromDomain", "WordsInSubject", "WordsInBody", "WordsInSubjectOrBody", "WordsInFrom", "WordsInTo", "WordsInHeaders", "WordsInMessage", "ToAddress", "ToDomain", "ToMe", "MyNameInTo", "MyNameNotInTo", "MyNameInToOrCC", "AttHas", "AttFilename", "AttExtension", "AttSize", "PriorityHigh", "PriorityNormal", "PriorityLow", "AutomatedMessage", "MessageSizeOver", "MessageSizeUnder", "DateRange", "SendingServerIP", "SpamWeight"
	/// </summary>
	public enum ContentFilterFieldType2
	{
		/// <summary>
		/// The values run from 0 to 27 in the order of the string list in the summary. Keep that
		/// order, because the numbers and names must match. Add new members only at the end.
		/// </summary>
		FromAddress = 0,
		FromDomain = 1,
		WordsInSubject = 2,
		WordsInBody = 3,
		WordsInSubjectOrBody = 4,
		WordsInFrom = 5,
		WordsInTo = 6,
		WordsInHeaders = 7,
		WordsInMessage = 8,
		ToAddress = 9,
		ToDomain = 10,
		ToMe = 11,
		MyNameInTo = 12,
		MyNameNotInTo = 13,
		MyNameInToOrCC = 14,
		AttHas = 15,
		AttFilename = 16,
		AttExtension = 17,
		AttSize = 18,
		PriorityHigh = 19,
		PriorityNormal = 20,
		PriorityLow = 21,
		AutomatedMessage = 22,
		MessageSizeOver = 23,
		MessageSizeUnder = 24,
		DateRange = 25,
		SendingServerIP = 26,
		SpamWeight = 27,
	}
}
