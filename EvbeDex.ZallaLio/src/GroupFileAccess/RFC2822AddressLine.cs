/*
 * Splits a header line of comma-separated mailbox entries into RFC2822Address objects as soon as
 * it is constructed. Parse scans the line once, character by character, and relies on
 * RFC2822Helper to find where each quoted name, angle-bracketed address or bare word ends. One
 * current entry collects display name, local part and domain until a comma or the end of the line
 * adds it to the list, so a last entry is added even when the line ends in a comma.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public class RFC2822AddressLine
	{
		private string addressLine;
		public string AddressLine 
		{
			get { return addressLine; }
		}
		int parseIndex = 0;
		RFC2822Address[] addresses = null;

		public RFC2822AddressLine(string addressLine) 
		{
			this.addressLine = addressLine;
			Parse();
		}

        public RFC2822Address[] Addresses
		{
			get { return addresses; }
		}

		#region Private methods
		private void Parse() 
		{
			ArrayList theAddresses = new ArrayList();

			parseIndex = 0;
			RFC2822Address currentAddress = new RFC2822Address();
			// Every branch leaves parseIndex on the last character it consumed, and the increment
			// at the bottom of the loop steps past it.
			while (parseIndex < addressLine.Length) 
			{
				switch (addressLine[parseIndex]) 
				{
					case ' ' :
					case '\t' : break;
					case '<' : //get address
						int angStart = parseIndex;
						parseIndex = RFC2822Helper.GetAngledAddressEndIndex(addressLine, parseIndex);
						if (parseIndex == -1) throw new Exception("Invalid RFC2822 Address Line");
						// Empty brackets "<>" leave the entry's address fields as they were.
						if (angStart == parseIndex - 1) break;
						string address = addressLine.Substring(angStart + 1, parseIndex - angStart - 1);
						// Only the first two pieces are used, so "a@b@c" gives local part "a" and
						// domain "b"; text without '@' sets only the local part.
						string[] tokens = address.Split('@');
                        if (tokens.Length == 1)
                        {
                            currentAddress.localPart = tokens[0];
                        }
                        else
                        {
                            currentAddress.localPart = tokens[0];
                            currentAddress.domain = tokens[1];
                        }
						break;
					case ',' : //this address is done - be ready for the next one
						theAddresses.Add(currentAddress);
						currentAddress = new RFC2822Address();
						break;
					case '"' : //get display name
						int nameStart = parseIndex;
						parseIndex = RFC2822Helper.GetQuotedStringEndIndex(addressLine, parseIndex);
						if (parseIndex == -1) throw new Exception("Invalid RFC2822 Address Line");
						// The slice drops both quote characters but keeps any backslash escapes
						// inside.
						currentAddress.displayName = addressLine.Substring(nameStart + 1, parseIndex - nameStart - 1);
						break;
					default :
						int atomStart = parseIndex;
						parseIndex = RFC2822Helper.GetAtomEndIndex(addressLine, parseIndex);
						// GetAtomEndIndex returns the atom's last index, hence the +1: in "Sales
						// Team" from 0 it returns 4 and the atom is "Sales".
						string atom = addressLine.Substring(atomStart, parseIndex - atomStart + 1);
                        if (atom.IndexOf('@') != -1)
                        {
                            string[] atomParts = atom.Split('@');
                            currentAddress.localPart = atomParts[0];
                            currentAddress.domain = atomParts[1];
                        }
                        else if (currentAddress.displayName == "NIL")
                        {
                            currentAddress.displayName = atom;
                        }
                        else
                        {
                            // Bare words without '@' build the display name joined by single
                            // spaces, so "Sales Team <s@x>" yields "Sales Team".
                            currentAddress.displayName = currentAddress.displayName.Length == 0 ? atom : currentAddress.displayName + " " + atom;
                        }
						break;
				}
				parseIndex++;
			}
			theAddresses.Add(currentAddress);
			this.addresses = (RFC2822Address[])theAddresses.ToArray(typeof(RFC2822Address));
		}
		#endregion
	}
}
