/*
 * Maps domain names to a forwarding target address through numbered blocks, each holding one
 * target and a set of trimmed, lower-cased domains. Adding a block builds an array one longer and
 * swaps it in. Deleting rebuilds the array without the matching id. Lookups scan the array under
 * the same lock. Ids come from nextBlockID, which the block-taking AddBlock raises past every id
 * it has seen.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	public class DomainForwarding
	{
		/// <summary>
		/// Id given to the next block made by the string-list AddBlock overloads; each such call
		/// uses it and then increments it.
		/// </summary>
		public int nextBlockID = 0;
		/// <summary>
		/// Replaced by a new array rather than changed in place, so a reference taken earlier stays
		/// a complete list.
		/// </summary>
		public DomainForwardingBlock[] blocks = new DomainForwardingBlock[0];
		private object blocksLockObj = new object();

		public DomainForwarding()
		{}

		public void AddBlock(string targetAddress, string[] domains)
		{
			DomainForwardingBlock[] newBlocks;
			DomainForwardingBlock block;
			int i;

			// Each add replaces the array, so every change and read locks blocksLockObj, not the
			// array.
			lock(this.blocksLockObj)
			{
				newBlocks = new DomainForwardingBlock[blocks.Length + 1];
				block = new DomainForwardingBlock(nextBlockID++, targetAddress, domains);
				for(i = 0; i < blocks.Length; i++)
					newBlocks[i] = blocks[i];
				newBlocks[newBlocks.Length - 1] = block;
				blocks = newBlocks;
			}
		}
		public void AddBlock(string targetAddress, ArrayList domainList)
		{
			DomainForwardingBlock[] newBlocks;
			DomainForwardingBlock block;
			int i;

			lock(this.blocksLockObj)
			{
				newBlocks = new DomainForwardingBlock[blocks.Length + 1];
				block = new DomainForwardingBlock(nextBlockID++, targetAddress, domainList);
				for(i = 0; i < blocks.Length; i++)
					newBlocks[i] = blocks[i];
				newBlocks[newBlocks.Length - 1] = block;
				blocks = newBlocks;
			}
		}

		public void AddBlock(DomainForwardingBlock block)
		{
			DomainForwardingBlock[] newBlocks;
			// Starts from the new block's own id, so nextBlockID ends one past the highest id
			// among the old blocks and the added one; for example, ids 0 and 5 plus block 3 give
			// 6.
			int maxId = block.id;
			int i;

			lock(this.blocksLockObj)
			{
				newBlocks = new DomainForwardingBlock[blocks.Length + 1];
				for(i = 0; i < blocks.Length; i++)
				{
					newBlocks[i] = blocks[i];					
					maxId = (blocks[i].id > maxId) ? blocks[i].id : maxId;
				}
				nextBlockID = maxId + 1;
				newBlocks[newBlocks.Length - 1] = block;
				blocks = newBlocks;
			}
		}

		/// <summary>
		/// Throws if no block has blockID; the block keeps its id and its position in the array.
		/// </summary>
		public void UpdateBlock(int blockID, string targetAddress, string[] domains)
		{
			DomainForwardingBlock block = null;
			int i;

			lock(this.blocksLockObj)
			{
				for(i = 0; i < blocks.Length; i++)
				{
					if (blocks[i].id == blockID)
					{
						block = blocks[i];
						break;
					}
				}
			}
			if (block == null)
				throw new Exception(string.Format("Update failed.  Store and forward object with id '{0}' does not exist", blockID));

			block.targetAddress = targetAddress;
			block.SetDomains(domains);
		}

		/// <summary>
		/// An unknown id leaves the same blocks in a new array, without error.
		/// </summary>
		public void DeleteBlock(int blockID)
		{
			ArrayList newBlocksList = new ArrayList();
			int i;

			lock(this.blocksLockObj)
			{
				for(i = 0; i < blocks.Length; i++)
				{
					if (blocks[i].id != blockID)
						newBlocksList.Add(blocks[i]);
				}

				blocks = (DomainForwardingBlock[])newBlocksList.ToArray(typeof(DomainForwardingBlock));
			}
		}

		/// <summary>
		/// Returns the target of the first block in array order whose domains contain the trimmed,
		/// lower-cased name, so " Example.COM " matches a block holding "example.com"; with no
		/// match it returns false and an empty target.
		/// </summary>
		public bool GetTargetAddress(string domainName, out string targetAddress)
		{
			targetAddress = "";
			domainName = domainName.Trim().ToLower();//make everything consistent

			int i;

			lock(this.blocksLockObj)
			{
				for(i = 0; i < blocks.Length; i++)
				{
					if (blocks[i].Contains(domainName))
					{
						targetAddress = blocks[i].targetAddress;
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// One forwarding rule: a target address and the domains forwarded to it, kept as Hashtable
	/// keys that each map to 0.
	/// </summary>
	public class DomainForwardingBlock
	{
		public int id					= 0;
		public string targetAddress		= "";
		public System.Collections.Hashtable domainsHT		= new System.Collections.Hashtable();

		public DomainForwardingBlock(int id, string targetAddress, string[] domains)
		{
			this.id				= id;
			this.targetAddress	= targetAddress;

			string domain;
			for(int i = 0; i < domains.Length; i++) 
			{
				domain = domains[i].Trim().ToLower();
				// Entries that are equal after trimming and lower-casing are kept once, so "
				// A.com" and "a.com" give one key.
				if (!domainsHT.Contains(domain)) //make sure we don't have duplicates
					domainsHT.Add(domain, 0);
			}
		}
		public DomainForwardingBlock(int id, string targetAddress, System.Collections.ArrayList domainList)
		{
			this.id = id;
			this.targetAddress = targetAddress;
		
			string domain;
			foreach (string strdomain in domainList)
			{
				domain = strdomain.Trim().ToLower();
				if (!domainsHT.Contains(domain)) //make sure we don't have duplicates
					domainsHT.Add(strdomain.Trim().ToLower(), 0);
			}
		}
		/// <summary>
		/// Exact key match, so the caller must pass a trimmed, lower-cased name, as
		/// GetTargetAddress does.
		/// </summary>
		public bool Contains(string domainName)
		{
			return domainsHT.Contains(domainName);
		}
		public void SetDomains(string[] domains)
		{
			System.Collections.Hashtable newHT = new System.Collections.Hashtable();
			int i;
			string domain;
			for( i = 0; i < domains.Length; i++)
			{
				domain = domains[i].Trim().ToLower();
				if (!newHT.Contains(domain)) //make sure we don't have duplicates
					newHT.Add(domains[i].Trim().ToLower(), 0);
			}
			// Builds the new set first and then swaps the reference, so a concurrent Contains sees
			// either the whole old set or the whole new one.
			domainsHT = newHT;
		}
	}
}
