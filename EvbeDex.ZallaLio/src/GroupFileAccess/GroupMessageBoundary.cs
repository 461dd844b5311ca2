namespace EvbeDex.ZallaLio.GroupFileAccess
{
    /// <summary>
    /// Holds the byte range of one message inside a group file; both offsets default to zero until
    /// set.
    /// </summary>
    public class GroupMessageBoundary : object
    {
		/// <summary>
		/// where this message starts in the file
		/// </summary>
		public long startOffset = 0;

		/// <summary>
		/// where this message ends in the file
		/// </summary>
        public long endOffset = 0;

		public GroupMessageBoundary(
			long startOffset, 
			long endOffset)
		{
			this.startOffset = startOffset;
			this.endOffset = endOffset;
		}
    }
}
