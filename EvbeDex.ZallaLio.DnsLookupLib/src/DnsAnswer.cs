/*
 * Turns a raw DNS response into the header and the question, answer, name-server and additional
 * sections, then decodes the answer records into typed objects. Parsing is lazy: each section
 * property runs Parse once, while the header is still unset, and Parse fills every section array
 * in one pass over the packet. Each ResourceRecord keeps only the offset and length of its RDATA,
 * so the Get…Records methods go back to the first packet and decode those bytes by type. Names are
 * read through GetName, which follows compression pointers, and multi-byte numbers are read
 * big-endian by the Get…Int helpers.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.DnsLookupLib
{
  /// <summary>
  /// Encapsulates parsing and processing of a DNS server answer to a query
  /// </summary>
  public class DnsAnswer
  {
    /// <summary>
    /// Reading any section property triggers Parse on first use, so a response with an error code
    /// throws here rather than in the constructor.
    /// </summary>
    public DnsHeader Header
    {
      get
      {
        if (header == null)
          Parse();

        return header;
      }
    }
    private DnsHeader header = null;
    
    public ResourceRecord[] Queries
    {
      get
      {
        if (header == null)
          Parse();

        return queries;
      }
    }
    private ResourceRecord[] queries = null;
    
    public ResourceRecord[] Answers
    {
      get
      {
        if (header == null)
          Parse();

        return answers;
      }
    }

    private ResourceRecord[] answers = null;
    
    public ResourceRecord[] NameServers
    {
      get
      {
        if (header == null)
          Parse();

        return nameServers;
      }
    }
    
    private ResourceRecord[] nameServers = null;
    
    public ResourceRecord[] AddtlRecords
    {
      get
      {
        if (header == null)
          Parse();

        return addtlRecords;
      }
    }

    private ResourceRecord[] addtlRecords = null;

    /// <summary>
    /// Only packets[0] is ever read; every stored rDataIndex is an offset into that array.
    /// </summary>
    private byte[][] packets = null;

    public DnsAnswer(byte[][] packets)
    {
      this.packets = packets;
    }

    /// <summary>
    /// Wraps a single packet in the same one-element jagged array that the other constructor
    /// accepts.
    /// </summary>
    public DnsAnswer(byte[] packet)
    {
      packets = new byte[1][];
      packets[0] = packet;
    }
    
    /// <summary>
    /// Sections must be read in wire order (questions, answers, authority, additional), because
    /// each call starts at the index where the previous one stopped.
    /// </summary>
    public void Parse()
    {
      byte[] data = packets[0];
      
      // The fixed 12-byte header comes first, so the question section starts at offset 12.
      int index = 12;
      header = DnsHeader.Parse(data);
      if(header.responseCode != DnsResponseCode.NoError)
        throw new Exception(header.responseCode.ToString());

      // Questions are passed query = true because they carry only name, type and class, with no
      // TTL or RDATA.
      index = GetResourceRecords(data, index, header.queryCount, true, out queries);
      index = GetResourceRecords(data, index, header.answerCount, false, out answers);
      index = GetResourceRecords(data, index, header.nameServerCount, false, out nameServers);
      index = GetResourceRecords(data, index, header.addtlRecordsCount, false, out addtlRecords);
    }

    public CNameRecord[] GetCNameRecords()
    {
      ArrayList cNameRecords = new ArrayList();
      byte[] data = packets[0];

      int rdataIndex;
      string domainName;

      foreach(ResourceRecord record in Answers)
        if(record.type == ResourceRecordType.CName)
        {
          rdataIndex = record.rDataIndex;
          GetName(data, rdataIndex, 0, out domainName);
          cNameRecords.Add(new CNameRecord(domainName));
        }

      return (CNameRecord[])cNameRecords.ToArray(typeof(CNameRecord));
    }

    /// <summary>
    /// An HINFO RDATA holds two length-prefixed character-strings, CPU then OS, each read as ASCII.
    /// </summary>
    public HInfoRecord[] GetHInfoRecords()
    {
      ArrayList hInfoRecords = new ArrayList();
      byte[] data = packets[0];

      byte[] str;
      int rdataIndex;
      string cpu = "", os = "";

      foreach(ResourceRecord record in Answers)
        if(record.type == ResourceRecordType.HINFO)
        {
          rdataIndex = record.rDataIndex;
          // The first RDATA byte is the string length; for example, 3 followed by "x86" gives cpu
          // "x86".
          str = new byte[data[rdataIndex]];
          Array.Copy(data, rdataIndex + 1, str, 0, data[rdataIndex]);
          cpu = System.Text.Encoding.ASCII.GetString(str);

          // Skips the length byte and the CPU text to land on the OS string's length byte.
          rdataIndex += data[rdataIndex] + 1;
          str = new byte[data[rdataIndex]];
          Array.Copy(data, rdataIndex + 1, str, 0, data[rdataIndex]);
          os = System.Text.Encoding.ASCII.GetString(str);

          hInfoRecords.Add(new HInfoRecord(cpu, os));
        }

      return (HInfoRecord[])hInfoRecords.ToArray(typeof(HInfoRecord));
    }

    /// <summary>
    /// Each MX RDATA is a 16-bit preference followed by the exchange name, which may be compressed.
    /// </summary>
    public MxRecord[] GetMxRecords()
    {
      ArrayList mxRecords = new ArrayList();
      byte[] data = packets[0];

      int rdataIndex, preference;
      string exchange;

      foreach(ResourceRecord record in Answers)
        if(record.type == ResourceRecordType.MX)
        {
          rdataIndex = record.rDataIndex;
          preference = Get16bitInt(data, rdataIndex);
          GetName(data, rdataIndex + 2, 0, out exchange);

          mxRecords.Add(new MxRecord(exchange, preference));
        }

      // Sort uses MxRecord.CompareTo, so preferences 20 and 10 come back with 10 first.
      mxRecords.Sort();
      return (MxRecord[])mxRecords.ToArray(typeof(MxRecord));
    }

    public NsRecord[] GetNsRecords()
    {
      ArrayList nsRecords = new ArrayList();
      byte[] data = packets[0];

      int rdataIndex;
      string domainName;

      foreach(ResourceRecord record in Answers)
        if(record.type == ResourceRecordType.NS)
        {
          rdataIndex = record.rDataIndex;
          GetName(data, rdataIndex, 0, out domainName);
          nsRecords.Add(new NsRecord(domainName));
        }

      return (NsRecord[])nsRecords.ToArray(typeof(NsRecord));
    }

    public PtrRecord[] GetPtrRecords()
    {
      ArrayList ptrRecords = new ArrayList();
      byte[] data = packets[0];

      int rdataIndex;
      string domainName;

      foreach(ResourceRecord record in Answers)
        if(record.type == ResourceRecordType.PTR)
        {
          rdataIndex = record.rDataIndex;
          GetName(data, rdataIndex, 0, out domainName);
          ptrRecords.Add(new PtrRecord(domainName));
        }

      return (PtrRecord[])ptrRecords.ToArray(typeof(PtrRecord));
    }

    /// <summary>
    /// SOA RDATA is two names (mName, rName) followed by five 32-bit fields; serial and minimum are
    /// read unsigned, the rest signed.
    /// </summary>
    public SoaRecord[] GetSoaRecords()
    {
      ArrayList soaRecords = new ArrayList();
      byte[] data = packets[0];

      int rdataIndex;
      int refresh, retry, expire;
      uint serial, minimum;
      string mName, rName;

      foreach(ResourceRecord record in Answers)
        if(record.type == ResourceRecordType.SOA)
        {
          rdataIndex = record.rDataIndex;
          // GetName returns the index just past the name, or just past a compression pointer,
          // which is where the next field begins.
          rdataIndex = GetName(data, rdataIndex, 0, out mName);
          rdataIndex = GetName(data, rdataIndex, 0, out rName);
          serial = GetUInt(data, rdataIndex);
          rdataIndex += 4;
          refresh = GetInt(data, rdataIndex);
          rdataIndex += 4;
          retry = GetInt(data, rdataIndex);
          rdataIndex += 4;
          expire = GetInt(data, rdataIndex);
          rdataIndex += 4;
          minimum = GetUInt(data, rdataIndex);
          rdataIndex += 4;

          soaRecords.Add(new SoaRecord(mName, rName, serial, refresh, retry, expire, minimum));
        }

      return (SoaRecord[])soaRecords.ToArray(typeof(SoaRecord));
    }

    /// <summary>
    /// TXT RDATA is one or more length-prefixed strings, read until the record's RDATA length is
    /// used up.
    /// </summary>
    public TxtRecord[] GetTxtRecords()
    {
      ArrayList txtRecords = new ArrayList();
      byte[] data = packets[0];

      byte[] str;
      int rdataIndex, len;
      ArrayList textList = new ArrayList();

      foreach(ResourceRecord record in Answers)
        if(record.type == ResourceRecordType.TXT)
        {
          rdataIndex = record.rDataIndex;

          // textList is reused for every record; ToArray copies it out before the next Clear.
          textList.Clear();
          while(rdataIndex < record.rDataIndex + record.rDataLength)
          {
            len = (int)data[rdataIndex++];
            str = new byte[len];
            Array.Copy(data, rdataIndex, str, 0, len);
            textList.Add(System.Text.Encoding.ASCII.GetString(str));
            rdataIndex += len;
          }

          txtRecords.Add(new TxtRecord((string[])textList.ToArray(typeof(string))));
        }

      return (TxtRecord[])txtRecords.ToArray(typeof(TxtRecord));
    }

    /// <summary>
    /// A records hold a 4-byte IPv4 address, read big-endian into a signed int; ARecord.Ip turns it
    /// into dotted text.
    /// </summary>
    public ARecord[] GetARecords()
    {
      ArrayList aRecords = new ArrayList();
      byte[] data = packets[0];
      
      int rdataIndex, ipInt;

      foreach(ResourceRecord record in Answers)
        if(record.type == ResourceRecordType.A)
        {
          rdataIndex = record.rDataIndex;
          ipInt = GetInt(data, rdataIndex);

          aRecords.Add(new ARecord(ipInt));
        }

      return (ARecord[])aRecords.ToArray(typeof(ARecord));
    }

    /// <summary>
    /// After the 4-byte address, two bytes at offset 4 are read as the protocol, and the rest of
    /// the RDATA (length minus 6) is copied as the bitmap.
    /// </summary>
    public WksRecord[] GetWksRecords()
    {
      ArrayList wksRecords = new ArrayList();
      byte[] data = packets[0];

      byte[] bitmap;
      int rdataIndex, ipInt, ipProtocol;
      
      foreach(ResourceRecord record in Answers)
        if(record.type == ResourceRecordType.WKS)
        {
          rdataIndex = record.rDataIndex;
          ipInt = GetInt(data, rdataIndex);
          ipProtocol = Get16bitInt(data, rdataIndex + 4);
          rdataIndex += 6 /*4 bytes for IPint and 2 for protocol*/;
          bitmap = new byte[record.rDataLength - 6];
          Array.Copy(data, rdataIndex, bitmap, 0, record.rDataLength - 6);
          
          wksRecords.Add(new WksRecord(ipInt, ipProtocol, bitmap));
        }
      
      return (WksRecord[])wksRecords.ToArray(typeof(WksRecord));
    }

    /// <summary>
    /// Reads count consecutive records from index and returns the offset after the last one; with
    /// count 0 the array is empty and index comes back unchanged.
    /// </summary>
    private int GetResourceRecords(byte[] data, int index, int count, bool query, out ResourceRecord[] resourceRecords)
    {
      ArrayList list = new ArrayList();
      ResourceRecord record;

      for(int i = 0;i < count;i++)
      {
        index = GetResourceRecord(data, index, query, out record);
        list.Add(record);
      }

      resourceRecords = (ResourceRecord[])list.ToArray(typeof(ResourceRecord));
      return index;
    }

    /// <summary>
    /// Retrieves a record from the passed data, beginning at the passed index
    /// </summary>
    /// <param name="data">Data retrieved from DNS Server</param>
    /// <param name="index">Index into the data to begin searching for a DNS record</param>
    /// <param name="query">True if we are looking for a query.  False if we are looking at an answer</param>
    /// <param name="resourceRecord">The DNS record retrieved from the data</param>
    /// <returns>The index into the data following the record</returns>
    private int GetResourceRecord(byte[] data, int index, bool query, out ResourceRecord resourceRecord)
    {
      // Type and class are 16-bit big-endian values cast straight to enums, so codes with no named
      // member keep their raw number.
      resourceRecord = new ResourceRecord();

      string name = "";
      index = GetName(data, index, 0, out name);
      int type = (int)data[index++] << 8;
      type += (int)data[index++];
      int classification = (int)data[index++] << 8;
      classification += (int)data[index++];

      resourceRecord.name = name;
      resourceRecord.type = (ResourceRecordType)type;
      resourceRecord.classification = (DnsClass)classification;

      // Question entries end after the class field.
      if(query)
        return index;

      // TTL is four bytes assembled high byte first into a signed int.
      int ttl = (int)data[index++] << 24;
      ttl += (int)data[index++] << 16;
      ttl += (int)data[index++] << 8;
      ttl += (int)data[index++];

      int rdataLength = (int)data[index++] << 8;
      rdataLength += (int)data[index++];

      // RDATA is not decoded here; only its start and length are kept, and index jumps past it.
      // For example, an A record with length bytes 0x00 0x04 moves index on by 4.
      int rdataIndex = index;
      index += rdataLength;

      resourceRecord.ttl = ttl;
      resourceRecord.rDataLength = rdataLength;
      resourceRecord.rDataIndex = rdataIndex;

      return index;
    }

  /// <summary>
  /// Retrieves a name from the DNS data, handling compressed data (recursively)
  /// </summary>
  /// <param name="data">The entire response/packet from the DNS server</param>
  /// <param name="index">Index into the data where we should begin reading</param>
  /// <param name="depth">Recursion depth, used to prevent infinite loops caused by malformed responses (DNS is a very complex protocol)</param>
  /// <param name="name">Return String</param>
  /// <returns>The last index into the dataset from our parsing</returns>
    private int GetName(byte[] data, int index, int depth, out string name)
    {
      name = "";

      // Each compression pointer followed adds one to depth, so at most ten chained pointers are
      // followed before this throws.
      if(depth > 10)
        throw new Exception("Resursive depth for extracting an rr name has been exceeded.");

      // A length byte whose top two bits are both set marks a two-byte pointer rather than a label
      // length.
      int len = (int)data[index++];
      while(len != 0)
        if((len & 0xc0) == 0xc0)  // Using the high bits as markers, compression is denoted by the following 2 bytes which indicate another point in the data to get the rest of the name from (even recursively)
        {
          // The low 6 bits of the first byte and all of the second form the offset; 0xC0 0x0C
          // points to offset 12, the first question name.
          int newIndex = (len & 0x3f) << 8;
          newIndex += (int)data[index++];
          string suffix;
          // A pointer always ends the name, so the returned index is just past its two bytes, not
          // past the name it points to.
          GetName(data, newIndex, depth + 1, out suffix);
          name = name + suffix;
          return index;
        }
        else
        {
          string label = System.Text.Encoding.ASCII.GetString(data, index, len);
          index += len;
          len = (int)data[index++];
          // A dot is added only when another label or pointer follows, so the last label gets
          // none.
          name += (len > 0) ? label + "." : label;
        }

      return index;
    }

    /// <summary>
    /// Assembles four bytes high byte first as unsigned, keeping values above 2^31 positive.
    /// </summary>
    private uint GetUInt(byte[] data, int index)
    {
      uint value = (uint)data[index++] << 24;
      value += (uint)data[index++] << 16;
      value += (uint)data[index++] << 8;
      value += (uint)data[index++];
      
      return value;
    }

    /// <summary>
    /// Same byte order as GetUInt; a first byte of 0x80 or more gives a negative int.
    /// </summary>
    private int GetInt(byte[] data, int index)
    {
      int value = (int)data[index++] << 24;
      value += (int)data[index++] << 16;
      value += (int)data[index++] << 8;
      value += (int)data[index++];

      return value;
    }

    /// <summary>
    /// Reads two bytes big-endian; 0x00 0x0F gives 15.
    /// </summary>
    private int Get16bitInt(byte[] data, int index)
    {
      int value = (int)data[index++] << 8;
      value += (int)data[index++];

      return value;
    }
  }
}
