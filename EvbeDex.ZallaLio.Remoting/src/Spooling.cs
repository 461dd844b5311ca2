/*
 * Serializable data carriers for the mail spooler and domain forwarding. They cover a spool
 * listing with a message count and messages, per-message and per-recipient status, and forwarding
 * blocks that map a list of domains to one target address. TotalRecipients is the only member that
 * computes anything.
 */
using System;
using System.Web;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Defines a list of messages in the spooler.
	/// </summary>
    [Serializable]
    public class SpoolListData
    {
        public int messageCount=0;
        /// <summary>
        /// Starts empty. messageCount is a separate field and is not derived from this array's
        /// length.
        /// </summary>
        public SpoolMessageData[] messages=new SpoolMessageData[0];
    }
        
	/// <summary>
	/// Defines a message recipient in the spooler.
	/// </summary>
    [Serializable]
    public class SpoolMessageRecipient
    {
        #region Member Variables

        public string address;
        /// <summary>
        /// The constructor always overwrites this Pending default with the status it is given.
        /// </summary>
        public SpoolMessageRecipientStatus status=SpoolMessageRecipientStatus.Pending;

        #endregion

        #region Constructors

        public SpoolMessageRecipient(string address,SpoolMessageRecipientStatus status)
        {
            this.address=address;
            this.status=status;
        }
        #endregion
    }

	/// <summary>
	/// Defines a message in the spooler.
	/// </summary>
    [Serializable]
    public class SpoolMessageData
    {
        #region Member Variables

        public string from="";
        public string fileName="";
        public SpoolMessageStatus status=SpoolMessageStatus.Writing;
        public bool isProcessing=false;
        public int size=0;
        public int deliveryAttempts=0;
        /// <summary>
        /// Both times come from the local clock when the object is constructed.
        /// </summary>
        public DateTime nextDeliveryAttempt=DateTime.Now;
        public DateTime creationDate=DateTime.Now;
        public int completed=0;
        public int pending=0;
        public string spoolName="";
        #endregion
        #region Gets
        public int TotalRecipients
        {
            // The sum of the two counters, so 3 completed and 2 pending gives 5; it does not count
            // recipient objects.
            get{return this.completed+this.pending;}
        }
        #endregion
    }

	/// <summary>
	/// Defines Domain Forwarding block information.
	/// </summary>
    [Serializable]
    public class DomainForwardingBlockData
    {
        #region Member Variables

        public int blockID=0;
        public string targetAddress="";
        /// <summary>
        /// Left null by the parameterless constructor, unlike blocks in DomainForwardingData, which
        /// starts as an empty array.
        /// </summary>
        public string[] domains;

        #endregion

        #region Constructors

        public DomainForwardingBlockData()
        {
            // constructor needed for serialization
        }

        public DomainForwardingBlockData(int blockID,string targetAddress,string[] domains)
        {
            this.blockID=blockID;
            this.targetAddress=targetAddress;
            // Stores the caller's array reference, so the block and the caller share it.
            this.domains=domains;
        }
        #endregion
    }

	/// <summary>
	/// Defines Domain Forwarding information.
	/// </summary>
    [Serializable]
    public class DomainForwardingData
    {
        #region Member Variables

        public DomainForwardingBlockData[] blocks=new DomainForwardingBlockData[0];

        #endregion

        #region Constructors
        public DomainForwardingData()
        {
            // constructor needed for serialization
        }
        #endregion
    }
}
