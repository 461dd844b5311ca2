/*
 * A serializable mail user account holding security flags, full name, user name, domain and
 * password, plus session and mailbox settings. Its text form is the address "user@domain", which
 * ToString returns and CompareTo sorts by. Roles and GetRoleString derive role names from the
 * security flags. Equals and GetHashCode use user name, domain and password, while == and != also
 * compare full name, the two admin flags and the animation setting.
 */
using System;
using System.Collections;
using System.Text;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Defines a mail user.
	/// </summary>
    [Serializable]
    public class UserData : IComparable
    {
        #region Member Variables

        /// <summary>
        /// A sentinel whose full name, user name, domain and password are all "Empty", so its
        /// address is "Empty@Empty".
        /// </summary>
        public static UserData Empty=new UserData(new SecurityFlagsData(),"Empty","Empty","Empty","Empty");
        public SecurityFlagsData securityFlags;
        public string fullName;
        public string domain;
        public string password;

        /// <summary>
        /// Gets/Sets the username.
        /// </summary>
        public string UserName
        {
            get{return userName;}
            set{userName=value;}
        }
        public string sessionStr=string.Empty;
        public bool isListModerator=false;
        public bool passwordLocked=false;
        public int maxMailboxSize=0;
        public bool enableAnimations=true;
        /// <summary>
        /// The backing field for UserName; both are public, so either can change the user name.
        /// </summary>
        public string userName;
        #endregion

        #region Default Constructor
        public UserData() 
        {
            securityFlags=new SecurityFlagsData();
            // The chained assignment makes all four strings empty rather than null, so
            // EmailAddress gives "@".
            userName=domain=fullName=password=string.Empty;
        }
        #endregion
        #region Constructors
        public UserData(SecurityFlagsData securityFlags,string fullName,
                string userName,string domain,string password)
        {
            // Unlike the default constructor, both of these keep whatever flags object is passed;
            // a null one makes Roles throw later.
            this.securityFlags=securityFlags;
            this.fullName=fullName;
            this.userName=userName;
            this.password=password;
            this.domain=domain;
        }

        public UserData(SecurityFlagsData securityFlags,string fullName,
            string userName,string domain,string password, int maxMailboxSize)
        {
            this.securityFlags=securityFlags;
            this.fullName=fullName;
            this.userName=userName;
            this.password=password;
            this.domain=domain;
            this.maxMailboxSize=maxMailboxSize;
        }

        #endregion
        #region Equals/==/!=/HashCode Overrides
        public override bool Equals(object obj)
        {
            UserData p=(UserData)obj;
            if((object)p==null)
                return false;
            // Equals and the hash code use the same three fields, so they agree with each other.
            if(p.userName==this.userName && p.domain==this.domain && p.password==this.password)
                return true;
            return false;
        }
        public override int GetHashCode()
        {
            return (this.userName + this.domain + this.password).GetHashCode();
        }
        public static bool operator ==(UserData lhs, UserData rhs)
        {
            if(System.Object.ReferenceEquals(rhs,lhs))
                return true;
            
            if(((object)rhs==null) || ((object)lhs==null))
                return false; // both are not null but they are not reference equals so they are not equal
            
            // Besides the Equals fields, == also requires the same full name, admin flags and
            // animation setting, so it can return false where Equals returns true.
            if(	lhs.userName==rhs.userName && 
                lhs.domain==rhs.domain && 
                lhs.password==rhs.password &&
                lhs.securityFlags.IsDomainAdmin==rhs.securityFlags.IsDomainAdmin &&
                lhs.securityFlags.IsSystemAdmin==rhs.securityFlags.IsSystemAdmin &&
                lhs.fullName==rhs.fullName &&
                lhs.enableAnimations==rhs.enableAnimations
                )
                return true;
            
            return false;
        }
        public static bool operator !=(UserData lhs, UserData rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
        #region Comparable Implementation
        public int CompareTo(Object obj)
        {
            // Compares EmailAddress text through ToString with the culture-sensitive string
            // comparison; a null obj throws.
            return this.ToString().CompareTo((obj.ToString()));
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            return EmailAddress;
        }
        #endregion

        #region Gets
        public string[] Roles
        {
            get
            {
                ArrayList roles=new ArrayList();
                // System admins get only "SystemAdmin". Everyone else gets "User", plus
                // "DomainAdmin" when that flag is set.
                if(this.securityFlags.IsSystemAdmin)
                    roles.Add("SystemAdmin");
                else
                {
                    // all users can have this role
                    roles.Add("User");
                    
                    if(this.securityFlags.IsDomainAdmin)
                        roles.Add("DomainAdmin");
                }
                return (string[])roles.ToArray(typeof(string));
            }
        }
        public int MaxMailboxSize
        {
            // maxMailboxSize is set only by the six-argument constructor or through the public
            // field.
            get{return this.maxMailboxSize;}
        }
        public string GetRoleString()
        {
            StringBuilder roles=new StringBuilder();
            string[] roleList=this.Roles;
            // A comma follows every role but the last, with no spaces, so a domain admin gives
            // "User,DomainAdmin".
            for(int i=0;i<roleList.Length;i++)
            {
                roles.Append(roleList[i]);
                if(i < roleList.Length-1)
                    roles.Append(",");
            }
            return roles.ToString();
        }
        public string EmailAddress
        {
            get{return string.Format("{0}@{1}",this.userName,this.domain);}
        }
        #endregion
    }
}
