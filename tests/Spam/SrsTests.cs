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
			Assert.Equal("bob@example.org", SRS.UnWrapToBounce(wrapped, "forward.test"));

			Assert.Throws<Exception>(() => SRS.UnWrapToBounce(wrapped.Replace("=bob@", "=eve@"), "forward.test"));
		}

		[Fact]
		public void AddressStampedOnAnotherDay_KeepsItsStampThroughASecondHop()
		{
			SRS.SRS0 first = new SRS.SRS0();
			first.TT = "22";
			first.OriginalSenderServer = "example.org";
			first.OriginalSenderUser = "bob";
			first.SendingServer = "first.test";
			string wrapped = first.ToString();
			Assert.Contains("=22=", wrapped);
			Assert.Equal("bob@example.org", SRS.UnWrapToBounce(wrapped, "first.test"));

			string second = SRS.WrapToForward(wrapped, "second.test");
			Assert.StartsWith("SRS1=", second);
			string bounce = SRS.UnWrapToBounce(second, "second.test");
			Assert.Equal(wrapped, bounce);
			Assert.Equal("bob@example.org", SRS.UnWrapToBounce(bounce, "first.test"));
		}
	}
}
