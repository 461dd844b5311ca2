/*
 * Typed list of the parameters parsed from a MIME header field, built on CollectionBase. Add
 * returns the new item's index, and the indexer casts stored items back to
 * MimeHeaderFieldParameter.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public class MimeHeaderFieldParameterCollection : CollectionBase 
	{
        public int Add( MimeHeaderFieldParameter parameter )
		{
			return List.Add( parameter );
		}

		public void Insert( int index, MimeHeaderFieldParameter parameter )
		{
			List.Insert( index, parameter );
		}
		
		public void Remove( MimeHeaderFieldParameter parameter )
		{
			List.Remove( parameter );
		}
		
		public bool Contains( MimeHeaderFieldParameter parameter )
		{
			return ( List.Contains( parameter ) );
		}

		public int IndexOf(  MimeHeaderFieldParameter parameter )
		{
			return List.IndexOf( parameter );
		}

		public void CopyTo( MimeHeaderFieldParameter[] array, int index )
		{
			( (ICollection)List ).CopyTo( array, index );
		}
		
		/// <summary>
		/// An index outside 0 to Count - 1 throws, as the inner List does.
		/// </summary>
		public MimeHeaderFieldParameter this[ int index ]
		{
			get
			{
				return( (MimeHeaderFieldParameter) List[index] );
			}
			set
			{
				List[index] = value;
			}
		}
	}
}
