/*
 * Holds the typed results that DnsAnswer decodes from RDATA and the enums that map DNS wire codes.
 * The MX, A and WKS records build their address strings lazily on first read. MxRecord can be
 * ordered by preference, which DnsAnswer.GetMxRecords uses to sort its results.
 */
using System;
using System.Net;

namespace EvbeDex.ZallaLio.DnsLookupLib
{
  /// <summary>
  /// Ordered by preference so that an ArrayList of these can be sorted.
  /// </summary>
  public class MxRecord : IComparable
    {
        public string IP 
        { 
            get 
            {
                // The host is resolved on first read and the first address is kept; if resolution
                // fails or returns nothing, ip stays empty and the next read tries again.
                if(ip.Length == 0)  // lookup the ip if we have not yet
                {
                    try
                    {
                        IPHostEntry hEntry = Dns.Resolve(exchange);
                        if(hEntry.AddressList.Length > 0)
                            ip = hEntry.AddressList[0].ToString();
                    }
                    catch{}
                }

                return ip;
            }
            set { ip = value; }
        }
        
        public int preference = 0;
        public string exchange = "";

        private string ip = "";

    public MxRecord(string exchange, int preference)
        {
            this.exchange = exchange;
        this.preference = preference;
        }

        /// <summary>
        /// Lower preference sorts first; preferences 10 and 20 give -10. Passing anything other
        /// than an MxRecord throws InvalidCastException from the cast.
        /// </summary>
        public int CompareTo(object obj)
        {
        MxRecord mxObj = (MxRecord)obj;
            return preference - mxObj.preference;
        }
    }

  public class CNameRecord
    {
        public string domainName = "";

        public CNameRecord(string domainName)
        {
            this.domainName = domainName;
        }
    }

  public class HInfoRecord
    {
        public string cpu = "";
        public string os = "";

        public HInfoRecord(string cpu, string os)
        {
            this.cpu = cpu;
            this.os = os;
        }
    }
    
  public class NsRecord
    {
        public string domainName = "";

        public NsRecord(string domainName)
        {
            this.domainName = domainName;
        }
    }

  public class PtrRecord
    {
        public string domainName = "";

        public PtrRecord(string domainName)
        {
            this.domainName = domainName;
        }
    }

  public class SoaRecord
    {
        public string mName = "";
        public string rName = "";
        /// <summary>
        /// serial and minimum are unsigned to match the values GetUInt reads; refresh, retry and
        /// expire come from signed reads.
        /// </summary>
        public uint serial = 0;
        public int refresh = 0;
        public int retry = 0;
    public int expire = 0;
        public uint minimum = 0;

        public SoaRecord(string mName, string rName, uint serial,
                        int refresh, int retry, int expire, uint minimum)
        {
            this.mName = mName;
            this.rName = rName;
            this.serial = serial;
            this.refresh = refresh;
            this.retry = retry;
        this.expire = expire;
            this.minimum = minimum;
        }
    }

  public class TxtRecord
    {
        public string[] textArr;

        public TxtRecord(string[] textArr)
        {
            this.textArr = textArr;
        }
    }

  /// <summary>
  /// Stores the address as the big-endian int DnsAnswer reads and formats it only when Ip is first
  /// read.
  /// </summary>
  public class ARecord
    {
        public string Ip
    {
      get
      {
        if(ip.Length == 0)  // create the ip string only if the Ip method is called
        {
          ip = String.Format("{0}.{1}.{2}.{3}", (byte)(ipInt >> 24), (byte)(ipInt >> 16), (byte)(ipInt >> 8), (byte)ipInt);
        }
        return ip;
      }
        }

        public int ipInt = 0;
        
        private string ip = "";

        public ARecord(int ipInt)
    {
      this.ipInt = ipInt;
    }
    }

  /// <summary>
  /// Same address handling as ARecord, plus the protocol and raw bitmap bytes.
  /// </summary>
  public class WksRecord
    {
        public string Ip
        {
            get
            {
                if(ip.Length == 0)  // create the ip string only if the Ip method is called
                {
          ip = String.Format("{0}.{1}.{2}.{3}", (byte)(ipInt >> 24), (byte)(ipInt >> 16), (byte)(ipInt >> 8), (byte)ipInt);
                }
                return ip;
            }
        }

        public int ipInt = 0;
        public int ipProtocol = 0;
        public byte[] bitmap = new byte[0];

        private string ip = "";

        public WksRecord(int ipInt, int ipProtocol, byte[] bitmap)
        {
            this.ipInt = ipInt;
            this.ipProtocol = ipProtocol;
            this.bitmap = bitmap;
        }
    }

  /// <summary>
  /// Codes 252 to 255 can only be asked for in a question, which is why ResourceRecordType stops at
  /// 16.
  /// </summary>
  public enum QueryType  // See RFC 1035
  {
    A        =   1,
    NS       =   2,
    MD       =   3,
    MF       =   4,
    CName    =   5,
    SOA      =   6,
    MB       =   7,
    MG       =   8,
    MR       =   9,
    NULL     =  10,
    WKS      =  11,
    PTR      =  12,
    HINFO    =  13,
    MINFO    =  14,
    MX       =  15,
    TXT      =  16,
    AXFR     = 252,
    MAILB    = 253,
    MAILA    = 254,
    ALL      = 255
  };

  /// <summary>
  /// Cast from the 16-bit type field of parsed records; unknown codes keep their numeric value.
  /// </summary>
  public enum ResourceRecordType  // See RFC 1035
  {
    A        =   1,
    NS       =   2,
    MD       =   3,
    MF       =   4,
    CName    =   5,
    SOA      =   6,
    MB       =   7,
    MG       =   8,
    MR       =   9,
    NULL     =  10,
    WKS      =  11,
    PTR      =  12,
    HINFO    =  13,
    MINFO    =  14,
    MX       =  15,
    TXT      =  16
  };
  
  public enum DnsClass  // See RFC 1035
  {
    IN = 1,
    CS = 2,
    CH = 3,
    HS = 4
  };


  /// <summary>
  /// Values match the 4-bit RCODE field that DnsHeader.Parse extracts.
  /// </summary>
  public enum DnsResponseCode  
  {
    NoError = 0,
    FormatError = 1,
    ServerFailure = 2,
    NameError = 3,
    NotImplemented = 4,
    Refused = 5
  }

  public enum DnsOpCode
  {
    Query = 0,
    IQuery = 1,
    Status = 2
  }
}
