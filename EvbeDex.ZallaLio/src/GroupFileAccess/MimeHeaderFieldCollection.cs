/*
 * Typed list of MIME header fields built on CollectionBase; each member forwards to the inner
 * List, and the indexer casts stored items back to MimeHeaderField.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public class MimeHeaderFieldCollection : CollectionBase 
	{
        public int Add( MimeHeaderField field )
		{
			return List.Add( field );
		}

		public void Insert( int index, MimeHeaderField field )
		{
			List.Insert( index, field );
		}
		
		public void Remove( MimeHeaderField field )
		{
			List.Remove( field );
		}
		
		public bool Contains( MimeHeaderField field )
		{
			return ( List.Contains( field ) );
		}

		public int IndexOf(  MimeHeaderField field )
		{
			return List.IndexOf( field );
		}

		/// <summary>
		/// Copies the fields into the array, starting at the given index of that array.
		/// </summary>
		public void CopyTo( MimeHeaderField[] array, int index )
		{
			( (ICollection)List ).CopyTo( array, index );
		}
		
		public MimeHeaderField this[ int index ]
		{
			get
			{
				return( (MimeHeaderField) List[index] );
			}
			set
			{
				List[index] = value;
			}
		}
	}
}
