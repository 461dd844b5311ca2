/*
 * Checks SRS rewriting: wrapping a sender for forwarding, unwrapping a bounce back to the
 * original, rejecting altered or stale addresses, and keeping an SRS0 address intact when a second
 * forwarder wraps it as SRS1.
 */
using System;
using EvbeDex.ZallaLio.SPF;
using Xunit;

namespace Tests.Spam
{
	public class SrsTests
	{
		[Fact]
		public void WrapToForward_ThenUnWrapToBounce_AndTamperedAddressRefused()
		{
			string wrapped = SRS.WrapToForward("bob@example.org", "forward.test");
			Assert.StartsWith("SRS0=", wrapped);
			Assert.EndsWith("=example.org=bob@forward.test", wrapped);
			// Unwrapping at the same forwarder gives back the original sender.
			Assert.Equal("bob@example.org", SRS.UnWrapToBounce(wrapped, "forward.test"));

			// Changing only the local part is enough to make unwrapping throw.
			Assert.Throws<Exception>(() => SRS.UnWrapToBounce(wrapped.Replace("=bob@", "=eve@"), "forward.test"));
		}

		/// <summary>
		/// The stamp of the day that many days before today (days mod 1024 in two base32 digits).
		/// </summary>
		private static string Stamp(int daysAgo)
		{
			// TT holds today's two-character stamp.
			string digits = "0123456789ACDEFHJKLMNPQRSTUVWXYZ", today = new SRS.SRS0().TT;
			// Adding 1024 keeps the value non-negative before the modulo. For example, a stamp of
			// "1A" is 1·32+10 = 42; two days earlier is 40, which gives "18".
			int day = (digits.IndexOf(today[0]) * 32 + digits.IndexOf(today[1]) - daysAgo + 1024) % 1024;
			return "" + digits[day / 32] + digits[day % 32];
		}

		[Fact]
		public void AddressStampedOnAnotherDay_KeepsItsStampThroughASecondHop()
		{
			string stamp = Stamp(2);
			SRS.SRS0 first = new SRS.SRS0();
			first.TT = stamp;
			first.OriginalSenderServer = "example.org";
			first.OriginalSenderUser = "bob";
			first.SendingServer = "first.test";
			string wrapped = first.ToString();
			Assert.Contains("=" + stamp + "=", wrapped);
			Assert.Equal("bob@example.org", SRS.UnWrapToBounce(wrapped, "first.test"));

			// Wrapping an address that is already SRS0 produces SRS1.
			string second = SRS.WrapToForward(wrapped, "second.test");
			Assert.StartsWith("SRS1=", second);
			string bounce = SRS.UnWrapToBounce(second, "second.test");
			// Unwrapping at the second hop returns the SRS0 address unchanged, stamp included.
			Assert.Equal(wrapped, bounce);
			Assert.Equal("bob@example.org", SRS.UnWrapToBounce(bounce, "first.test"));

			// A stamp months old is refused at either hop.
			first.TT = Stamp(100);
			first.HHH = "HHH";
			string old = first.ToString();
			// A stamp 100 days old is refused directly, and also after being wrapped at a second
			// hop.
			Assert.Throws<Exception>(() => SRS.UnWrapToBounce(old, "first.test"));
			Assert.Throws<Exception>(() => SRS.UnWrapToBounce(SRS.WrapToForward(old, "second.test"), "second.test"));
		}
	}
}
