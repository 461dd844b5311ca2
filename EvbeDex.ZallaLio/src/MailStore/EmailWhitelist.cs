/*
 * Holds a whitelist split into full addresses (entries containing '@') and bare domains, and
 * answers whether a sender matches either. SetList builds both arrays outside the lock and swaps
 * them in together. IsWhitelisted and the getters take the same lock, so they never see one list
 * from one call and the other from another.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.MailStore
{
	public class EmailWhitelist
	{
		private string[] emailAddresses = new string[0];
		private string[] domains = new string[0];
		private object whitelistLockObj = new object();


		public EmailWhitelist()
		{

		}

		/// <summary>
		/// Returns a copy, so callers cannot change the stored list.
		/// </summary>
		public string[] Domains
		{
			get { 
				string[] result;
				lock(whitelistLockObj)
					result = (string[])domains.Clone();

				return result;
			}
		}

		public string[] EmailAddresses
		{
			get { 
				string[] result;
				lock(whitelistLockObj)
					result = (string[])emailAddresses.Clone();

				return result;
			}
		}

		/// <summary>
		/// Full addresses come first, then domains, each in the order SetList kept them.
		/// </summary>
		public string[] Addresses
		{
			get
			{
				// Combine both lists
				ArrayList list = new ArrayList();
				lock(whitelistLockObj)
				{
					for(int i = 0; i < emailAddresses.Length; i++)
					{
						list.Add(emailAddresses[i]);
					}
					
					for(int i = 0; i < domains.Length; i++)
					{
						list.Add(domains[i]);
					}
				}
				return (string[])list.ToArray(typeof(string));
			}
		}

		public bool IsWhitelisted(string address)
		{
			address = address.Trim().ToLower();

			if(address.Length == 0)
				return false;

			string[] parts = address.Split('@');
			string domain = parts.Length == 1 ? parts[0] : parts[1];

			lock(whitelistLockObj)
			{
				for(int i = 0; i < emailAddresses.Length; i++)
				{
					if(emailAddresses[i] == address || emailAddresses[i] == domain)
						return true;
				}

				for(int i = 0; i < domains.Length; i++)
				{
					if(domains[i] == domain)
						return true;
				}
			}

			return false;
		}

		public void SetList(ArrayList whitelist)
		{
			SetList((string[])whitelist.ToArray(typeof(string)));			
		}

		public void SetList(string[] addresses)
		{
			ArrayList aAddresses = new ArrayList();
			ArrayList aDomains = new ArrayList();

			for (int i = 0; i < addresses.Length; i++)
			{
				// Trims and lower-cases the entries of the caller's array in place; blank entries
				// are dropped.
				addresses[i] = addresses[i].Trim().ToLower();
				if(addresses[i].Length == 0)
					continue;

				if(IsFullAddress(addresses[i]))
					aAddresses.Add(addresses[i]);
				else
					aDomains.Add(addresses[i]);
			}

			string[] sAddresses = (string[])aAddresses.ToArray(typeof(string));
			string[] sDomains = (string[])aDomains.ToArray(typeof(string));

			lock(whitelistLockObj)
			{
				this.emailAddresses = sAddresses;
				this.domains = sDomains;
			}
		}

		private bool IsFullAddress(string address)
		{
			return (address.IndexOf("@") != -1);
		}
	}
}
