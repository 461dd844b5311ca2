/*
 * Typed list of the subparts of a MIME part, built on CollectionBase and kept in the order
 * MimeParser adds them; the indexer casts stored items back to MimePart.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public class MimePartCollection : CollectionBase 
	{
        public int Add( MimePart part )
		{
			return List.Add( part );
		}

		public void Insert( int index, MimePart part )
		{
			List.Insert( index, part );
		}
		
		public void Remove( MimePart part )
		{
			List.Remove( part );
		}
		
		public bool Contains( MimePart part )
		{
			return ( List.Contains( part ) );
		}

		public int IndexOf(  MimePart part )
		{
			return List.IndexOf( part );
		}

		/// <summary>
		/// Copies the parts into the array, starting at that array's given index.
		/// </summary>
		public void CopyTo( MimePart[] array, int index )
		{
			( (ICollection)List ).CopyTo( array, index );
		}
		
		public MimePart this[ int index ]
		{
			get
			{
				return( (MimePart) List[index] );
			}
			set
			{
				List[index] = value;
			}
		}
	}
}
