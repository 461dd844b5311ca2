using System.Collections;
using System.Text;

namespace EvbeDex.ZallaLio.MailStore
{
	// Constructs an IMAP response using the parenthisized list convention.
	// All groups of data items must be the same size to be a valid response.
	public class ParenthesizedListBuilder
	{
		private StringBuilder sb;
		private bool firstItem = true;
		private int currentDepth = 0;

		public ParenthesizedListBuilder()
		{
			sb = new StringBuilder();
			sb.Append("(");
			// The opening "(" counts as depth 1, so Close and ToString always balance it.
			currentDepth++;
		}

		public ParenthesizedListBuilder(int initialBufferSize)
		{
			sb = new StringBuilder(initialBufferSize);
			sb.Append("(");
			currentDepth++;
		}	

		public override string ToString()
		{	
			if(currentDepth > 0)
				Close();
			return sb.ToString();
		}

		public void AddGroup(ArrayList items)
		{
			foreach(string item in items)
			{
				AddItem(item);
			}
		}	
	
		public void AddItem(string item)
		{
			CheckIfFirstItem();
			sb.Append(item);
		}

		public void StartNewList()
		{
			CheckIfFirstItem();
			currentDepth++;
			// A nested list starts its own first-item state, so no space follows its "(".
			firstItem = true;
			sb.Append("(");
		}

		public void Close()
		{
			// This closes every open list. The post-decrement leaves depth at -1, so a later
			// ToString will not append again.
			while(currentDepth-- > 0)
			{
				sb.Append(")");
			}
		}

		public void CloseList()
		{
			// Only one level is closed. The decrement also runs at depth 0, which drops depth
			// below zero.
			if(currentDepth-- > 0)
				sb.Append(")");
		}

		// Hides the appending of whitespace - it's done BEFORE an item appended
		// unless it's the first item in a list.
		private void CheckIfFirstItem()
		{
			if(!firstItem)
				sb.Append(" ");
			else
				firstItem = false;
		}
	}
}
