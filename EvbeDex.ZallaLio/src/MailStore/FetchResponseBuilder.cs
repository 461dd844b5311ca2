/*
 * Builds one untagged IMAP FETCH response by appending data items after "* N FETCH (" and closing
 * the parenthesis in ToString.
 */
using System;
using System.Text;

namespace EvbeDex.ZallaLio.MailStore
{	
	// Constructs an IMAP continuation response to a FETCH command
	public class FetchResponseBuilder
	{
		private StringBuilder sb = new StringBuilder();
		private int currentLineLength = 0;
		private bool isFirstDataItem = true;

		public FetchResponseBuilder(int messageNumber)
		{			
			sb.AppendFormat("* {0} FETCH (", messageNumber);
			// "* " plus " FETCH (" is 10 characters, so message 42 gives 12.
			currentLineLength = messageNumber.ToString().Length + 10;
		}		

		/// <summary>
		/// The value is appended as given, so any quoting or literal wrapping must be done first.
		/// </summary>
		public void Add(string dataItem, ref string dataValue)
		{
			// Add this data item
			if(isFirstDataItem)
				isFirstDataItem = false;
			else
				sb.Append(" ");

			sb.AppendFormat("{0} {1}", 
				dataItem,
				dataValue);
		}

		public override string ToString()
		{			
			// Each call appends another ")", so call it once; with no items, "* 5 FETCH ()" ends
			// in "()" and an empty string is returned.
			string result = sb.Append(")").ToString();
			return result.EndsWith("()") ? "" : result;
		}
	}
}
