using System;

namespace SmarterMail.Common
{
	/// <summary>
	/// Layout of a group file's index blocks: each block holds ITEMS_PER_BLOCK entries of
	/// ITEM_SIZE bytes (a uint uid and a 64-bit start offset), then the next block's address.
	/// </summary>
	public class GroupFileConstants
	{
		public const int ITEMS_PER_BLOCK = 100;
		public const int ITEM_SIZE = 12;
	}
}
