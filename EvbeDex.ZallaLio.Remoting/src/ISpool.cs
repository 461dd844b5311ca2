namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Remote contract for the outgoing queue. A queued message is named by its file name together
	/// with the name of its spool.
	/// </summary>
	public interface ISpool
	{
		/// <summary>
		/// Gets the current spool listing and status of each message
		/// </summary>
		SpoolListData GetSpoolMessages(string sessionStr);

        /// <summary>
        /// Returns at most count queued messages instead of the whole listing.
        /// </summary>
        SpoolListData GetSpoolMessages(string sessionStr, int count);

		/// <summary>
		/// Removes a particular message from the spool
		/// </summary>
		void RemoveMessage(string sessionStr, string fileName, string spoolName);

		/// <summary>
		/// Removes all messages from the spool
		/// </summary>
		void RemoveAllMessages(string sessionStr);

		/// <summary>
		/// Resets every queued message in one call, where the other calls act on one message.
		/// </summary>
		void ResetAllMessages(string sessionStr);

		/// <summary>
		/// Sends a particular message in the spool
		/// </summary>
		void PushMessageDelivery(string sessionStr, string fileName, string spoolName);

		/// <summary>
		/// Lists spool recipients for a specified message
		/// </summary>
		SpoolMessageRecipient[] ListRecipients(string sessionStr, string fileName, string spoolName);

		/// <summary>
		/// Gets a particular spool message
		/// </summary>
		MessageData GetSpoolMessage(string sessionStr, string fileName, string spoolName);

		/// <summary>
		/// Sends a mail list digest
		/// </summary>
		void SendMailListDigest(string sessionStr, string listAddress);

		/// <summary>
		/// Returns whether or not the spool is running
		/// </summary>
		bool IsRunning(string sessionStr);

        /// <summary>
        /// Reloads the spool listing, limited to count messages.
        /// </summary>
        void Reload(string sessionStr, int count);

        /// <summary>
        /// With reload true the listing is reloaded before it is counted.
        /// </summary>
        int GetSpoolMessageCount(string sessionStr, bool reload);
	}
}
