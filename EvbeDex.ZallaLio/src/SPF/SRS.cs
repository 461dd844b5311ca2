/*
 * Builds and reads sender-rewriting tags for the return path of forwarded mail and for its
 * bounces. WrapToForward turns a plain address into an SRS0 tag, and turns an SRS0 or SRS1 tag
 * into a new SRS1 tag naming this domain. UnWrapToBounce reverses one step, checking each tag's
 * hash and day stamp first. SRS0 and SRS1 parse and format the '='-separated fields, Parts splits
 * user from server, and TimeStamp encodes the UTC day as two base-32 characters.
 */
using System;

namespace EvbeDex.ZallaLio.SPF
{
	/// <summary>
	/// BATV SRS functions.
	/// </summary>
	public class SRS
	{
		/// <summary>
		/// Private default constructor.  No Instance of this object is needed.
		/// </summary>
		private SRS()
		{
		}


		/// <summary>
		/// WrapToForward converts a returnPath (either SRS or plain) and convers it to a new Forward SRS tag
		/// meant to be used when this smtp server is forwarding mail.
		/// </summary>
		/// <param name="returnPath">Incoming forwarded email's MAIL FROM: string</param>
		/// <param name="thisDomainName">Name of this domain (this is what puts the corrent hashing into
		/// the tag pointing to this domain)</param>
		/// <returns>SRSTag that points to or contains returnPath and has as it's sender a hash of thisDomainName </returns>
		public static string WrapToForward(string returnPath, string thisDomainName)
		{
			// An SRS0 input becomes the inner b fields of a new SRS1, with its sending server as
			// bForwardingDomain. An SRS1 input keeps its inner fields, so forwarding again
			// replaces the outer layer instead of growing the tag. A plain address with '@'
			// becomes a fresh SRS0, and any other input gives an empty string.
			string ret = "";

			SRS0 srs0 = new SRS0();
			SRS1 srs1 = new SRS1();

			if (srs0.Parse(returnPath))
			{
				SRS1 newsrs1 = new SRS1();
				newsrs1.bForwardingDomain = srs0.SendingServer;
				newsrs1.bHHH = srs0.HHH;
				newsrs1.bTT = srs0.TT;
				newsrs1.OriginalSenderServer = srs0.OriginalSenderServer;
				newsrs1.OriginalSenderUser = srs0.OriginalSenderUser;
				newsrs1.SendingServer = thisDomainName;

				ret = newsrs1.ToString();
			}
			else if (srs1.Parse(returnPath))
			{
				SRS1 newsrs1 = new SRS1();
				newsrs1.bForwardingDomain = srs1.bForwardingDomain;
				newsrs1.bHHH = srs1.bHHH;
				newsrs1.bTT = srs1.bTT;
				newsrs1.OriginalSenderServer = srs1.OriginalSenderServer;
				newsrs1.OriginalSenderUser = srs1.OriginalSenderUser;
				newsrs1.SendingServer = thisDomainName;

				ret = newsrs1.ToString();
			}
			else if (returnPath.IndexOf("@") != -1)
			{
				SRS0 newsrs0 = new SRS0();
				newsrs0.OriginalSenderServer = new Parts(returnPath).server;
				newsrs0.OriginalSenderUser = new Parts(returnPath).user;
				newsrs0.SendingServer = thisDomainName;

				ret = newsrs0.ToString();
			}
			else
				ret = "";

			return ret;
		}

		/// <summary>
		/// Unwraps a given SRS tag or plain email address to be a BATV bounce.  Contains a hash checking mechanism
		/// for associating bounces with the intended destination.
		/// </summary>
		/// <param name="email">Email address or SRS tag to be unwrapped</param>
		/// <param name="thisDomainName">Host domain name</param>
		/// <returns>BATV tag, SRS new bounce tag, or returns the original string (email)</returns>
		public static string UnWrapToBounce(string email, string thisDomainName)
		{
			// An SRS1 tag becomes the SRS0 tag it wrapped, addressed to the forwarding domain and
			// keeping the inner hash, so ToString does not regenerate it; an SRS0 tag yields
			// user@server. A wrong hash or stale stamp throws, and any other input returns an
			// empty string.
			SRS0 batv = new SRS0();
			SRS1 srs1 = new SRS1();
			if (srs1.Parse(email))
			{
				if (!srs1.ValidateHash() || !TimeStamp.Validate(srs1.bTT))
					throw new Exception("BOUNCE FAILED VALIDATION on " + thisDomainName);

				batv.HHH = srs1.bHHH;
				batv.OriginalSenderServer = srs1.OriginalSenderServer;
				batv.OriginalSenderUser = srs1.OriginalSenderUser;
				batv.SendingServer = srs1.bForwardingDomain;
				batv.TT = srs1.bTT;
				return batv.ToString();
			}
			else if (batv.Parse(email))
			{
				if (!batv.ValidateHash() || !TimeStamp.Validate(batv.TT))
					throw new Exception("BOUNCE FAILED VALIDATION on " + thisDomainName);

				return batv.OriginalSenderUser + "@" + batv.OriginalSenderServer;
			}
			else
				return "";
		}

		public class Parts
		{
			public string user;
			public string server;

			private readonly char[] dividerChars = new char[]{'@', '%', '/'};
			public Parts(string s)
			{
				// Dividers are tried in order, and the first one present wins, splitting at its
				// last occurrence: for "a%b@c", '@' is found first, giving user "a%b" and server
				// "c". With no divider, both parts are empty.
				int index = -1;
				for (int i = 0; i < dividerChars.Length; i++)
				{
					index = s.LastIndexOf(dividerChars[i]);
					if (index != -1)
						break;
				}
					
				if (index == -1)
					user = server = "";
				else
				{
					user = s.Substring(0, index);
					server = s.Substring(index+1);
				}
			}
			public override string ToString()
			{
				return user + "@" + server;
			}
		}

		/// <summary>
		/// Timestamp management class for SRS
		/// </summary>
		private class TimeStamp
		{
			private TimeStamp()
			{
			}

			private static int GetCurrentTS()
			{
				// Counts days as Year*366 + DayOfYear, so days within a year step by one, while a
				// non-leap year's day 365 to day 1 of the next year steps by two. The result wraps
				// at 1024.
				DateTime utcnow = System.DateTime.Now.ToUniversalTime();
				return (int)(((long)utcnow.Year * 366 + utcnow.DayOfYear + 124) % 1024);
			}

			private static string Base32Vals = "0123456789ACDEFHJKLMNPQRSTUVWXYZ";
			public static string Generate()
			{
				return ToBase32(GetCurrentTS());
			}

			public static bool Validate(string stamp)
			{
				// A stamp passes when it is zero to three steps behind today after wrapping: an
				// old value of 1022 against today's 1 becomes 1025 - 1022 = 3, which passes.
				int OLD_TS = FromBase32(stamp);
				int NEW_TS = GetCurrentTS();

				// We have to deal with the edge case where OLD_TS is *just* becoming invalid,
				// and we're straddling the beginning.  At the beginning, OLD_TS's value will
				// be around 1022 or 1023 or 0 or 1.
				if (NEW_TS < OLD_TS)
					NEW_TS += 1024;

				// ReturnPath code verifies up to 3; we'll use 4 to be just slightly cautious
				return (((NEW_TS - OLD_TS) < 4));
			}

			private static string ToBase32(int val)
			{
				// Writes val modulo 1024 as two Base32Vals characters, high digit first: 37 gives
				// indexes 1 and 5, the string "15".
				val = val % 1024;

				return "" + Base32Vals[val / 32] + Base32Vals[val % 32];
			}

			private static int FromBase32(string val)
			{
				System.Diagnostics.Debug.Assert(val.Length == 2);
				// A character outside Base32Vals gives -1 from IndexOf, and the length assert runs
				// only in debug builds.
				int highDigit = Base32Vals.IndexOf(val[0]);
				int lowDigit = Base32Vals.IndexOf(val[1]);
				return (highDigit * 32 + lowDigit);
			}
		}

		/// <summary>
		/// BATV SRS tag for usage when the user submitting the email first comes from another SRS Tag
		/// </summary>
		public class SRS0
		{
			public string SRSVersion = "SRS0";
			/// <summary>
			/// The literal "HHH" marks a hash that has not been computed yet; ToString replaces it
			/// with GenerateHash.
			/// </summary>
			public string HHH         = "HHH";
			/// <summary>
			/// Stamped with today's value when the object is created; Parse overwrites it.
			/// </summary>
			public string TT          = TimeStamp.Generate();

			public string OriginalSenderServer;
			public string OriginalSenderUser;
			public string SendingServer;

			public string GenerateHash()
			{
				// Splits the 32-bit String.GetHashCode result into four big-endian bytes and keeps
				// the first four Base64 characters, with '/' mapped to 'B', upper-cased.
				// ValidateHash compares ignoring case.
				string thingToHash = "sgh" +
					this.TT +
					"sg," +
					this.OriginalSenderServer +
					this.OriginalSenderUser +
					this.SendingServer +
					" kjhg ";
				int iHash = thingToHash.GetHashCode();

				byte[] bHash = new byte[4];

				bHash[0] = (byte)((iHash & 0xFF000000) >> 24);
				bHash[1] = (byte)((iHash & 0x00FF0000) >> 16);
				bHash[2] = (byte)((iHash & 0x0000FF00) >> 8);
				bHash[3] = (byte)((iHash & 0x000000FF));

				return Convert.ToBase64String(bHash).Substring(0, 4).Replace('=', 'A').Replace('/', 'B').ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			}

			public bool ValidateHash()
			{
				string goodHash = this.GenerateHash();
				if (string.Compare(goodHash, this.HHH, true) == 0)
					return true;
				else
					return false;
			}

			public bool Parse(string email)
			{
				if (email.StartsWith("SRS0="))
				{
					// Limiting the split to five parts keeps any later '=' inside the last part,
					// which Parts then splits into user and sending server.
					string[] parts = email.Split(new char[]{'='}, 5);
					if (parts.Length != 5)
						return false;

					this.SRSVersion = parts[0];
					this.HHH = parts[1];
					this.TT = parts[2];
					this.OriginalSenderServer = parts[3];
					this.OriginalSenderUser = new Parts(parts[4]).user;
					this.SendingServer = new Parts(parts[4]).server;
					return true;
				}
				else
					return false;
			}

			public override string ToString()
			{

				// HHH is replaced here only while it is still the placeholder, so field changes
				// made after the first call do not refresh it.
				if (this.HHH == "HHH")
					this.HHH = this.GenerateHash();

				return System.String.Format("{0}={1}={2}={3}={4}@{5}",
					this.SRSVersion,
					this.HHH,
					this.TT,
					this.OriginalSenderServer,
					this.OriginalSenderUser,
					this.SendingServer);
				
			}

			public Parts GetParts()
			{
				return new Parts(this.ToString());
			}
		}

		/// <summary>
		/// BATV SRS Tag for sending on .  Basically contains two parts, the current SRS0 tag creating the email and the new
		/// SRS tag which checks for validity (prevents abuse by random users submitting email through our SMTP service)
		/// </summary>
		public class SRS1
		{
			public string SRSVersion = "SRS1";
			public string HHH         = "HHH";
			
			public string bForwardingDomain = "";
			public string bHHH = "";
			public string bTT = TimeStamp.Generate();

			public string OriginalSenderServer;
			public string OriginalSenderUser;
			public string SendingServer;

			public string GenerateHash()
			{
				// The hash covers bTT, the forwarding domain and the address fields, but not bHHH.
				string thingToHash = "skjyh" +
					this.bTT +
					"sg," +
					this.bForwardingDomain +
					this.OriginalSenderServer +
					this.OriginalSenderUser +
					this.SendingServer +
					" kjhg ";
				int iHash = thingToHash.GetHashCode();

				byte[] bHash = new byte[4];

				bHash[0] = (byte)((iHash & 0xFF000000) >> 24);
				bHash[1] = (byte)((iHash & 0x00FF0000) >> 16);
				bHash[2] = (byte)((iHash & 0x0000FF00) >> 8);
				bHash[3] = (byte)((iHash & 0x000000FF));

				return Convert.ToBase64String(bHash).Substring(0, 4).Replace('=', 'A').Replace('/', 'B').ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			}

			public bool ValidateHash()
			{
				string goodHash = this.GenerateHash();
				if (string.Compare(goodHash, this.HHH, true) == 0)
					return true;
				else
					return false;
			}
			public bool Parse(string email)
			{
				if (email.StartsWith("SRS1="))
				{
					// The format writes an empty field between bForwardingDomain and bHHH, so
					// eight parts are expected and parts[3] is skipped.
					string[] parts = email.Split(new char[]{'='}, 8);
					if (parts.Length != 8)
						return false;

					this.SRSVersion = parts[0];
					this.HHH = parts[1];
					this.bForwardingDomain = parts[2];
					this.bHHH = parts[4];
					this.bTT = parts[5];
					this.OriginalSenderServer = parts[6];
					this.OriginalSenderUser = new Parts(parts[7]).user;
					this.SendingServer = new Parts(parts[7]).server;

					
					return true;
				}
				else
					return false;
			}

			public override string ToString()
			{
				if (this.HHH == "HHH")
					this.HHH = this.GenerateHash();

				return System.String.Format("{0}={1}={2}=={3}={4}={5}={6}@{7}",
					this.SRSVersion,
					this.HHH,
					this.bForwardingDomain,
					this.bHHH,
					this.bTT,
					this.OriginalSenderServer,
					this.OriginalSenderUser,
					this.SendingServer);
				
			}

			public Parts GetParts()
			{
				return new Parts(this.ToString());
			}
		}
	}
}
