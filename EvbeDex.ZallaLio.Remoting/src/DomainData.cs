/*
 * A serializable domain record with a name, a path that defaults to "Default" and an enabled flag
 * that defaults to true. Equality, the == and != operators and the hash code all use the name
 * alone. Two instances with different paths or enabled states therefore still compare equal.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// This class defines a basic domain object to be used in the remote server.
	/// </summary>
    [Serializable]
    public class DomainData
    {
        #region Member Variables

        /// <summary>
        /// A sentinel instance; any domain named "**Empty**" equals it under the name-only
        /// comparison.
        /// </summary>
        public static DomainData Empty=new DomainData("**Empty**");
        protected string _name="";
        protected string _path="Default";
        protected bool _isEnabled=true;
        #endregion

        #region Constructors
        public DomainData(string name)
        {
            this._name=name;
        }

        public DomainData(string name,string path)
        {
            this._name=name;
            this._path=path;
        }
        #endregion
        #region Gets/Sets
        public string name
        {
            get{return _name;}
            set{_name=value;}
        }
        public string path
        {
            get{return _path;}
            set{_path=value;}
        }
        public bool IsEnabled
        {
            get{return _isEnabled;}
            set{_isEnabled=value;}
        }
        #endregion
        #region Equals/==/!=/HashCode Overrides
        public override bool Equals(object obj)
        {
            // The cast throws for an argument that is not a DomainData instead of returning false;
            // null passes the cast and is rejected below.
            DomainData p=(DomainData)obj;
            if((object)p==null)
                return false;
            if(p.name==this.name)
                return true;
            return false;
        }
        public override int GetHashCode()
        {
            // This hashes the same name Equals compares, so equal domains hash alike; a null name
            // throws here.
            return this.name.GetHashCode();
        }
        public static bool operator ==(DomainData lhs, DomainData rhs)
        {
            // The same instance or two nulls count as equal; after this, only one operand being
            // null means unequal.
            if(System.Object.ReferenceEquals(rhs,lhs))
                return true;
            
            if(((object)rhs==null) || ((object)lhs==null))
                return false; // both are not null but they are not reference equals so they are not equal
            
            if(	lhs.name==rhs.name) 
                return true;
            
            return false;
        }
        public static bool operator !=(DomainData lhs, DomainData rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
