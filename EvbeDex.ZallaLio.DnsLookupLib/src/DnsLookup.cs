/*
 * Sends DNS queries over UDP and returns the reply. The typed overloads build a DnsQuery, tag it
 * with a random 16-bit id from the shared generator, send it to the first entry of dnsServers, and
 * wrap the reply bytes in a DnsAnswer. The byte-level overload waits at most two seconds in total
 * and skips packets from another sender or with a different id.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace EvbeDex.ZallaLio.DnsLookupLib
{
  /// <summary>
  /// Provides the ability to lookup DNS records using UDP protocol
  /// See RFC 1035 for a good description of the DNS Protocol - http://www.faqs.org/rfcs/rfc1035.html
  /// </summary>
  public class DnsLookup
  {
    /// <summary>
    /// This array must hold at least one address that IPAddress.Parse accepts before the typed
    /// overloads run; if it is empty, dnsServers[0] throws.
    /// </summary>
    public static string[] dnsServers = new string[0];
    public static bool useDnsCache = false;

    private static readonly RandomNumberGenerator idGenerator = new RNGCryptoServiceProvider();  // NOTE: Needs to be static and shared among all threads
    public static int Id 
    {
      get
      {
        byte[] idBytes = new byte[2];
        lock(idGenerator)
          idGenerator.GetBytes(idBytes);
        // Two random bytes form a big-endian value from 0 to 65535. For example, 0x12 and 0x34
        // give 0x1234, which is 4660.
        return (idBytes[0] << 8) | idBytes[1];
      }
    }

  public DnsLookup()
  {
  }

  public DnsAnswer QueryDnsServer(string name, QueryType type)
    {
    DnsQuery query = new DnsQuery();
      query.name = name;
      query.type = type;

    return QueryDnsServer(query);
    }

  public DnsAnswer QueryDnsServer(DnsQuery query)
    {
      int id = Id;
    byte[]    queryData = query.GetQueryBytes(id);
      
      byte[] retData = QueryDnsServer(dnsServers[0], queryData);

    return new DnsAnswer(retData);
  }


    public byte[] QueryDnsServer(string dnsServerIp, byte[] queryData)
    {
      byte[] retData = new byte[512];
      Socket dnsServer = null;

      try
      {
        IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Parse(dnsServerIp), 53);
        
      dnsServer = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        dnsServer.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 2000);
        dnsServer.SendTo(queryData, ipEndPoint);

        byte[] buffer = new byte[512];
        int deadline = Environment.TickCount + 2000;
        while(true)
        {
          // The receive timeout is set to the time left, so packets that don't match can't push
          // the wait past the two-second deadline. When no time is left, a TimedOut
          // SocketException is thrown.
          int remaining = deadline - Environment.TickCount;
          if(remaining <= 0)
            throw new SocketException((int)SocketError.TimedOut);
          dnsServer.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, remaining);

        EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
        int packetByteLength = dnsServer.ReceiveFrom(buffer, ref ep);
          IPEndPoint from = ep as IPEndPoint;
          // A reply counts only if it comes from the queried address and port, is at least as long
          // as the 12-byte DNS header, and starts with the same two id bytes as the query.
          if(from != null && from.Address.Equals(ipEndPoint.Address) && from.Port == ipEndPoint.Port
            && packetByteLength >= 12 && buffer[0] == queryData[0] && buffer[1] == queryData[1])
          {
            Array.Copy(buffer, retData, packetByteLength);
            break;
          }
        }
      }
      finally
      {
        if(dnsServer != null)
          dnsServer.Close();
      }
      
      // The reply sits in a 512-byte buffer, so every byte after packetByteLength stays zero.
      return retData;
    }
  }
}
