/*
 * Builds and reads the fixed 12-byte DNS message header. GetStandardQueryHeaderBytes writes a
 * recursive, single-opcode query header with a chosen ID and question count. Parse reads the ID,
 * flag bits, response code and the four section counts, all big-endian, and DnsAnswer uses those
 * counts to size its section reads.
 */
namespace EvbeDex.ZallaLio.DnsLookupLib
{
  /// <summary>
  /// Encapulates a DNS Header and the methods to parse a header out of a data buffer
  /// </summary>
  public class DnsHeader
  {
    /// <summary>
    /// Fields hold the decoded values; counts are 16-bit on the wire, so they range from 0 to
    /// 65535.
    /// </summary>
    public  int      id = 0;
    public  bool     query = true;
    public  DnsOpCode opcode = DnsOpCode.Query;
    public  bool     authoritativeAnswer = false;
    public  bool     truncation = false;
    public  bool     recursionDesired = false;
    public  bool     recursionAvailable = false;
    public  DnsResponseCode responseCode = DnsResponseCode.NoError;
    public  int      queryCount = 0;
    public  int      answerCount = 0;
    public  int      nameServerCount = 0;
    public  int      addtlRecordsCount = 0;

    /// <summary>
    /// Masks for flags in byte 2 (QR, opcode, AA, TC, RD), then byte 3 (RA, Z, RCODE).
    /// </summary>
    private const byte qrMask     = 0x80;
    private const byte opCodeMask = 0x78;
    private const byte aaMask     = 0x04;
    private const byte tcMask     = 0x02;
    private const byte rdMask     = 0x01;
    private const byte raMask     = 0x80;
    private const byte zMask      = 0x70;
    private const byte rCodeMask  = 0x0F;

    /// <summary>
    /// Provides a byte array to represent a header for a standard DNS query
    /// </summary>
    /// <param name="id">Id to use</param>
    /// <param name="qCount">Number of questions in the query</param>
    /// <returns>A data buffer with the contents of a Dns header</returns>
    public static byte[] GetStandardQueryHeaderBytes(int id, int qCount)
    {
      // Bytes 6 to 11 (answer, authority and additional counts) stay zero in a query.
      byte[] data = new byte[12];

      data[0] = (byte)(id >> 8);   // ID MSB
      data[1] = (byte)id;          // ID LSB
      // Value 1 sets only the RD bit: QR 0 marks a query and the opcode is 0.
      data[2] = 1;                 // Indicates query + recursive
      data[3] = 0;                 // Indicates not truncated, no recursion available, no errors in response
      data[4] = (byte)(qCount >> 8);       // QDCOUNT MSB
      data[5] = (byte)qCount;              // QDCOUNT LSB
      for(int i = 6;i < 12;i++)    // Set the rest of the buffer to all 0s since we are not requesting any other actions
        data[i] = 0;
        
      return data;
    }

    /// <summary>
    /// Parse the passed DNS message bytes to retrieve header information
    /// </summary>
    /// <param name="bytes">The DNS message to parse</param>
    /// <returns>A DNS Header</returns>
    public static DnsHeader Parse(byte[] bytes)
    {
      DnsHeader header = new DnsHeader();

      // Shorter input cannot hold a full header, so null is returned in place of a header.
      if(bytes.Length < 12)  // bad data
        return null;

      int msb = bytes[0];
      int lsb = bytes[1];
      // The ID is two bytes high first; for example 0x12 0x34 gives 4660.
      header.id = (msb << 8) + lsb;
      header.query = (bytes[2] & qrMask) == qrMask;
      try
      {
        // Takes the opcode bits as masked in place, without shifting them down.
        header.opcode = (DnsOpCode)(bytes[2] & opCodeMask);
      }
      catch{}
      header.authoritativeAnswer = (bytes[2] & aaMask) == aaMask;
      header.truncation = (bytes[2] & tcMask) == tcMask;
      header.recursionDesired = (bytes[2] & rdMask) == rdMask;
      header.recursionAvailable = (bytes[3] & raMask) == raMask;
      try
      {
        header.responseCode = (DnsResponseCode)(bytes[3] & rCodeMask);
      }
      catch{}
      // Section counts follow in the order question, answer, authority, additional, each in two
      // bytes.
      msb = bytes[4];
      lsb = bytes[5];
      header.queryCount = (msb << 8) + lsb;
      msb = bytes[6];
      lsb = bytes[7];
      header.answerCount = (msb << 8) + lsb;
      msb = bytes[8];
      lsb = bytes[9];
      header.nameServerCount = (msb << 8) + lsb;
      msb = bytes[10];
      lsb = bytes[11];
      header.addtlRecordsCount = (msb << 8) + lsb;

      return header;
    }
  }
}
