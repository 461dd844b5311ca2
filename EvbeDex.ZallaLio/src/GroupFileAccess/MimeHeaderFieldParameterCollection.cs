using System;
using System.Collections;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public class MimeHeaderFieldParameterCollection : CollectionBase 
	{
        /// <summary>
        /// Typed wrapper over CollectionBase holding MimeHeaderFieldParameter items in parse order.
        /// </summary>
        public int Add( MimeHeaderFieldParameter part )
		{
			return List.Add( part );
		}

		public void Insert( int index, MimeHeaderFieldParameter part )
		{
			List.Insert( index, part );
		}
		
		public void Remove( MimeHeaderFieldParameter part )
		{
			List.Remove( part );
		}
		
		public bool Contains( MimeHeaderFieldParameter part )
		{
			return ( List.Contains( part ) );
		}

		public int IndexOf(  MimeHeaderFieldParameter part )
		{
			return List.IndexOf( part );
		}

		/// <summary>
		/// Copies into a typed array starting at the given index of that array.
		/// </summary>
		public void CopyTo( MimeHeaderFieldParameter[] array, int index )
		{
			( (ICollection)List ).CopyTo( array, index );
		}
		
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
