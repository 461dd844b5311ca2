/*
 * Runs SPFChecker against TXT and MX records served by the test DNS server. It checks pass,
 * soft-fail, fail and error results, the a, mx and ptr mechanisms, redirects, and how the
 * nested-check constructor normalises the sender.
 */
using System;
using EvbeDex.ZallaLio.SPF;
using Xunit;

namespace Tests.Spam
{
	/// <summary>
	/// TXT and MX records come from the tests' dnsmasq (data/dns.conf); the a, mx and ptr mechanisms name
	/// localhost, which the system resolver answers.
	/// </summary>
	[Collection("dns")]
	public class SpfTests
	{
		/// <summary>
		/// DnsServers is static, so each call sets it again. The "dns" collection keeps these tests
		/// from running in parallel with others that share that server.
		/// </summary>
		private static SPFChecker Check(string ip, string domain)
		{
			SPFChecker.DnsServers = new string[] { DnsServerFixture.Address };
			SPFChecker checker = new SPFChecker(ip, "bob@" + domain, domain);
			checker.DoCheck();
			return checker;
		}

		[Fact]
		public void DoCheck_PassSoftFailAndFail()
		{
			Assert.Equal(SPFCheckResultType.Pass, Check("127.0.0.70", "soft.spf.test").result);
			Assert.Equal(SPFCheckResultType.SoftFail, Check("127.0.5.1", "soft.spf.test").result);
			// A Fail result also records "Not Permitted" as its reason.
			SPFChecker fail = Check("127.0.5.1", "fail.spf.test");
			Assert.Equal(SPFCheckResultType.Fail, fail.result);
			Assert.Equal("Not Permitted", fail.failReason);
			Assert.Equal(SPFCheckResultType.Fail, Check("127.0.9.1", "split.spf.test").result);
			// 7 includes of 7 includes each: more checks in all than maxCalls allows.
			Assert.Equal(SPFCheckResultType.PermError, Check("127.0.5.1", "fan.spf.test").result);
		}

		[Fact]
		public void DoCheck_AMxAndPtrThroughTheSystemResolver()
		{
			Assert.Equal(SPFCheckResultType.Pass, Check("127.0.0.1", "fail.spf.test").result);
			Assert.Equal(SPFCheckResultType.Pass, Check("127.0.0.1", "mx.spf.test").result);
			Assert.Equal(SPFCheckResultType.Fail, Check("127.0.0.9", "mx.spf.test").result);
			Assert.Equal(SPFCheckResultType.Pass, Check("127.0.0.1", "ptr.spf.test").result);
			Assert.Equal(MechanismResult.NotMatch, new Mechanism().Match("127.0.0.1", "", "localhost", "ptr:host"));
			Assert.Equal(MechanismResult.Match, new Mechanism().Match("127.0.0.9", "", "localhost", "a/24"));
		}

		[Fact]
		public void DoCheck_RedirectKeepsTheFailReason()
		{
			// The fail reason from the record reached through the redirect is kept on the outer
			// checker.
			SPFChecker checker = Check("127.0.5.1", "redirect.spf.test");
			Assert.Equal(SPFCheckResultType.Fail, checker.result);
			Assert.Equal("Not Permitted", checker.failReason);
		}

		[Fact]
		public void NestedCheckConstructor_SenderWithoutLocalPartIsPostmaster()
		{
			// A blank local part, or no '@' at all, becomes postmaster, and the domain is
			// lower-cased.
			Assert.Equal("postmaster@example.test", new SPFChecker("127.0.0.1", " @Example.test", "example.test", 0, 0).sender);
			Assert.Equal("postmaster@example.test", new SPFChecker("127.0.0.1", "example.test", "example.test", 0, 0).sender);
			// A '%' acts as the separator, and the local part is lower-cased.
			Assert.Equal("bob@example.test", new SPFChecker("127.0.0.1", "Bob%example.test", "example.test", 0, 0).sender);
		}
	}
}
