/*
 * A serializable alias that pairs a name with an untyped list of entries. Equality, the == and !=
 * operators, the hash code, ToString and sorting all use the name alone. The list plays no part in
 * any comparison.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.Remoting
{

	/// <summary>
	///  Defines an alias object to be used in the remote server.
	/// </summary>
    [Serializable]
    public class AliasData: IComparable
    {
        /// <summary>
        /// A shared sentinel instance. Because equality is by name, any alias named "Empty"
        /// compares equal to it.
        /// </summary>
        public static AliasData Empty=new AliasData("Empty",new ArrayList());
        public string name;
        public ArrayList aliasList;
        public AliasData(string name,ArrayList aliasList)
        {
            this.name=name;
            this.aliasList=aliasList;
        }
        #region Equals/==/!=/HashCode Overrides
        public override bool Equals(object obj)
        {
            // The cast throws InvalidCastException for an argument of another type rather than
            // returning false; a null argument passes the cast and is rejected below.
            AliasData p=(AliasData)obj;
            if((object)p==null)
                return false;
            if(p.name==this.name)
                return true;
            return false;
        }
        public override int GetHashCode()
        {
            // This uses the same field as Equals, so aliases that are equal by name always hash
            // alike.
            return this.name.GetHashCode();
        }
        public static bool operator ==(AliasData lhs, AliasData rhs)
        {
            // The reference check covers both the same instance and two nulls; after it, a single
            // null operand means unequal.
            if(System.Object.ReferenceEquals(rhs,lhs))
                return true;
            
            if(((object)rhs==null) || ((object)lhs==null))
                return false; // both are not null but they are not reference equals so they are not equal
            
            if(	lhs.name==rhs.name) 
                return true;
            
            return false;
        }
        public static bool operator !=(AliasData lhs, AliasData rhs)
        {
            return !(lhs == rhs);
        }
        #endregion

        public override string ToString()
        {
            return this.name;
        }
        #region IComparable Implementation
        public int CompareTo(Object obj)
        {
            // This orders by ToString text with the culture-sensitive string comparison, so obj
            // may be any type whose text is comparable; a null obj throws.
            return this.ToString().CompareTo((obj.ToString()));
        }
        #endregion

    }
}
