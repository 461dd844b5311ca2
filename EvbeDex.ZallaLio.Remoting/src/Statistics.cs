/*
 * Serializable usage statistics. StatisticData holds a size plus byte and message counters for
 * sent and received mail, and the user and domain wrappers pair one of these with an email address
 * or domain name. The + operator adds two StatisticData values field by field into a new object,
 * so totals can be built without changing either operand. Apart from Size, the counters can be set
 * only through the constructor.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// StatisticUserData defines the statistics object for a user.
	/// </summary>
    [Serializable]
    public class StatisticUserData
    {
        #region Member Variables
        public string email="";
        public UserType userType=UserType.None;
        /// <summary>
        /// The field initializer runs before the constructor, which always replaces this with the
        /// StatisticData passed in.
        /// </summary>
        public StatisticData statData=new StatisticData();
        #endregion

        #region Public Constructor
        public StatisticUserData(string email, UserType userType, StatisticData statData)
        {
            this.email=email;
			this.userType=userType;
            this.statData=statData;
        }
        #endregion
    }

	/// <summary>
	/// Defines statistics for collected data.
	/// </summary>
    [Serializable]
    public class StatisticData
    {
        #region Member Variables
        /// <summary>
        /// All five counters are 64-bit and start at zero for the parameterless constructor.
        /// </summary>
        private long size=0;
        private long bytesReceived=0;
        private long bytesSent=0;
        private long messagesReceived=0;
        private long messagesSent=0;
        #endregion

        #region Gets / Sets
        public long Size
        {
            get { return this.size; }
            set { this.size = value; }
        }
        public long BytesReceived
        {
            get { return this.bytesReceived; }
        }
        public long BytesSent
        {
            get { return this.bytesSent; }
        }
        public long MessagesReceived
        {
            get { return this.messagesReceived; }
        }
        public long MessagesSent
        {
            get { return this.messagesSent; }
        }
        #endregion
        #region Public Constructor
        /// <summary>
        /// The argument order differs from the field order: size comes last, after the four traffic
        /// counters.
        /// </summary>
        public StatisticData(long bytesReceived, long bytesSent, long messagesReceived, long messagesSent, long size)
        {
            this.bytesReceived = bytesReceived;
			this.bytesSent = bytesSent;
			this.messagesReceived = messagesReceived;
			this.messagesSent = messagesSent;
            this.size = size;
        }
        public StatisticData()
        {
        }
        #endregion

        #region Operator Overlaoding
        public static StatisticData operator +(StatisticData a, StatisticData b) 
        {
			// Each counter is summed into a new object; for example, 100 and 50 bytes received
			// give 150. Neither operand changes, and a null operand throws.
			return new StatisticData(a.bytesReceived + b.bytesReceived, a.bytesSent + b.bytesSent,
                a.messagesReceived + b.messagesReceived, a.messagesSent + b.messagesSent, a.Size + b.Size);
        }
        #endregion
    }

	/// <summary>
	/// Defines statistics for a domain.
	/// </summary>
    [Serializable]
    public class DomainStatistics
    {
        #region Member Variables
        private string name;
        private StatisticData statData;
        #endregion

        #region Gets
        public string Name
        {
            get { return this.name; }
        }
        public StatisticData StatData
        {
            get { return this.statData; }
        }
        #endregion

        #region Public Constructor
        public DomainStatistics(string name, StatisticData statData)
        {
            // Keeps the reference passed in, so later Size changes on that object show through
            // StatData.
            this.name = name;
            this.statData = statData;
        }
        #endregion
    }

	/// <summary>
	/// Defines statistics for a user.
	/// </summary>
    [Serializable]
    public class UserStatistics
    {
        #region Member Variables
        private string email;
        private StatisticData statData;
        #endregion

        #region Gets
        public string Email
        {
            get { return this.email; }
        }
        public StatisticData StatData
        {
            get { return this.statData; }
        }
        #endregion

        #region Public Constructor
        public UserStatistics(string email, StatisticData statData)
        {
            this.email = email;
            // As with DomainStatistics, the StatisticData is shared with the caller, not copied.
            this.statData = statData;
        }
        #endregion
    }
}
