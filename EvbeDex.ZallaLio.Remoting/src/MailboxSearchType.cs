namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Search type
	/// </summary>
	public enum MailboxSearchType
	{
		/// <summary>Search for messages from a specified user</summary>
		From,
		/// <summary>Search for messages with a subject</summary>
		Subject,
		/// <summary>Search for messages greater than the date</summary>
		GreaterThanDate,
		/// <summary>Search for messages less than the date</summary>
		LessThanDate,
		/// <summary>Search for messages on a date</summary>
		OnDate,
		/// <summary>Search for a message greater than the size</summary>
		GreaterThanSize,
		/// <summary>Search for a message less than the size</summary>
		LessThanSize,
		/// <summary>Search for a message with body text</summary>
		Body,
	}
}
