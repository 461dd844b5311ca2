/*
 * Encodes a single DNS question as a complete request message: a standard 12-byte query header
 * followed by the name in length-prefixed labels, then QTYPE and QCLASS. GetQueryBytes uses the
 * instance's name, type and class; the static GetMXQueryBytes does the same for a given domain
 * with type fixed to MX and class IN.
 */
using System;

namespace EvbeDex.ZallaLio.DnsLookupLib
{
  /// <summary>
  /// Encapsulates a DNS Query/Request
  /// </summary>
  public class DnsQuery
  {
    public string name = "";
    public QueryType type = QueryType.A;
    public DnsClass _class  = DnsClass.IN;
    
    /// <summary>
    /// Generates the byte array representing the query in relation to the DNS protocol
    ///  See RFC 1035 for information on the query syntax
    /// </summary>
    /// <param name="id">The DNS request ID to use for the query</param>
    /// <returns>The bytes that the DNS Server will expect</returns>
    public byte[] GetQueryBytes(int id)
    {
      // Each dot-separated part becomes a label; for example, "mail.example.com" is written as 4
      // "mail" 7 "example" 3 "com" 0.
      string[] rrNameList = name.Split(new char[]{'.'});
      byte[] header = DnsHeader.GetStandardQueryHeaderBytes(id, 1);  // 1 = # of queries
      // The name is built in a 512-byte buffer and then cut down to the bytes actually written.
      byte[] data = new byte[512];
      int rrSize = 0;

      header.CopyTo(data, 0);  // copy the header bytes to the start of the data buffer
      rrSize += header.Length;

      // copy each component of the rr name into the data buffer
      for(int i = 0;i < rrNameList.Length;i++)
      {
        // placeholder octet for the # of bytes that follow
        data[rrSize++] = (byte)rrNameList[i].Length;
        
        // place string into the byte array
        byte[] labelBytes = System.Text.Encoding.ASCII.GetBytes(rrNameList[i]);
        labelBytes.CopyTo(data, rrSize);
        rrSize += labelBytes.Length;
      }
      data[rrSize++] = 0;   // indicate the end of the rr name
      
      // The high byte is always written as 0, so only type codes up to 255 fit, which covers every
      // QueryType member.
      data[rrSize++] = 0;   // query QTYPE MSB
      data[rrSize++] = (byte)type;   // query QTYPE LSB

      data[rrSize++] = 0;         // query QCLASS MSB
      data[rrSize++] = (byte)_class;   // query QCLASS LSB

      // For "mail.example.com" the result is 12 header bytes + 18 name bytes + 4 type and class
      // bytes = 34 bytes.
      Array.Resize(ref data, rrSize);
      return data;
    }

    /// <summary>
    /// Generates the byte array representing a Mail Exchanger query in relation to the DNS protocol
    ///  See RFC 1035 for information on the query syntax
    /// </summary>
    /// <param name="id">The DNS request ID to use for the query</param>
    /// <param name="domainName">The domain name of the mail exchanger to look up</param>
    /// <returns>The bytes that the DNS Server will expect</returns>
    public static byte[] GetMXQueryBytes(int id, string domainName)
    {
      // Same layout as GetQueryBytes, but with the name given as an argument.
      string[] rrNameList = domainName.Split(new char[]{'.'});
      byte[] header = DnsHeader.GetStandardQueryHeaderBytes(id, 1);  // 1 = # of queries
      byte[] data = new byte[512];
      int rrSize = 0;

      header.CopyTo(data, 0);  // copy the header bytes to the start of the data buffer
      rrSize += header.Length;

      // copy each component of the rr name into the data buffer
      for(int i = 0;i < rrNameList.Length;i++)
      {
        // placeholder octet for the # of bytes that follow
        data[rrSize++] = (byte)rrNameList[i].Length;
        
        // place string into the byte array
        byte[] labelBytes = System.Text.Encoding.ASCII.GetBytes(rrNameList[i]);
        labelBytes.CopyTo(data, rrSize);
        rrSize += labelBytes.Length;
      }
      data[rrSize++] = 0;   // indicate the end of the rr name
      
      data[rrSize++] = 0;   // query QTYPE MSB
      data[rrSize++] = (byte)QueryType.MX;   // query QTYPE LSB

      data[rrSize++] = 0;         // query QCLASS MSB
      data[rrSize++] = (byte)DnsClass.IN;   // query QCLASS LSB

      Array.Resize(ref data, rrSize);
      return data;
    }
  }
}
