/*
 * Holds one parsed record's name, type, class and TTL, along with where its RDATA sits in the
 * response packet. Question entries leave ttl and the RDATA fields at 0, since the parser stops
 * after the class.
 */
namespace EvbeDex.ZallaLio.DnsLookupLib
{
  /// <summary>
  /// This encapsulates a DNS resource record.  A ResourceRecord may be in 4 possible sections of a DNS server answer/response.
  ///  1. Query - The first section of the server response is the query
  ///  2. Answer - This section is the answer to your query
  ///  3. NameServers - This is an informational, but not required section for client use
  ///  4. AddtlRecords - This section has additional information that is not required section but may be useful
  /// </summary>
  public class ResourceRecord
  {
    public string name = "";
    public ResourceRecordType type = ResourceRecordType.A;
    public DnsClass classification = DnsClass.IN;
    public int  ttl = 0;
    /// <summary>
    /// rDataIndex is an offset into the first packet of the DnsAnswer that produced the record, so
    /// it means nothing apart from that packet.
    /// </summary>
    public int  rDataIndex  = 0;
    public int  rDataLength = 0;

    public ResourceRecord()
    {}
    
    public ResourceRecord(string name, int ttl, ResourceRecordType type, DnsClass classification)
    {
      this.name = name;
      this.ttl  = ttl;
      this.type = type;
      this.classification = classification;
    }
  }

}
