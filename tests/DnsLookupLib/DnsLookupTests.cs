/*
 * Runs DnsLookup against the dnsmasq server of the "dns" collection fixture by setting the static
 * server list: MX answers must come in the listed order, a TXT record's strings stay apart, and a
 * query to another loopback address must throw.
 */
using System;
using EvbeDex.ZallaLio.DnsLookupLib;
using Xunit;

namespace Tests.DnsLookupLib
{
	[Collection("dns")]
	public class DnsLookupTests
	{
		[Fact]
		public void QueryDnsServer_ReadsMxSortedByPreference_AAndTxt()
		{
			DnsLookup.dnsServers = new string[] { DnsServerFixture.Address };
			DnsLookup lookup = new DnsLookup();

			MxRecord[] mx = lookup.QueryDnsServer("example.test", QueryType.MX).GetMxRecords();
			Assert.Equal(3, mx.Length);
			Assert.Equal(new string[] { "mail1.example.test", "mail2.example.test", "mail3.example.test" },
				Array.ConvertAll(mx, delegate(MxRecord r) { return r.exchange; }));

			ARecord[] a = lookup.QueryDnsServer("www.example.test", QueryType.A).GetARecords();
			Assert.Equal("127.0.0.12", a[0].Ip);

			TxtRecord[] txt = lookup.QueryDnsServer("example.test", QueryType.TXT).GetTxtRecords();
			Assert.Equal("hello from the test zone", string.Join("", txt[0].textArr));
			txt = lookup.QueryDnsServer("multi.test", QueryType.TXT).GetTxtRecords();
			Assert.Equal(new string[] { "first part ", "second part ", "third" }, txt[0].textArr);

			DnsQuery query = new DnsQuery();
			query.name = "example.test";
			// The query is 12 header bytes, 14 for example.test as labels of 7 and 4 letters with
			// their length bytes and a closing zero, and 2 each for type and class, giving 30.
			Assert.Equal(30, query.GetQueryBytes(1).Length);   // header, name, type and class only
			Assert.ThrowsAny<Exception>(delegate() { lookup.QueryDnsServer("127.0.0.3", query.GetQueryBytes(1)); });
		}
	}
}
