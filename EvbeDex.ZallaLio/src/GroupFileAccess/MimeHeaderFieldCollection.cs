using System;
using System.Collections;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	public class MimeHeaderFieldCollection : CollectionBase 
	{
        /// <summary>
        /// Typed wrapper over CollectionBase so callers get MimeHeaderField items without casts.
        /// </summary>
        public int Add( MimeHeaderField part )
		{
			return List.Add( part );
		}

		public void Insert( int index, MimeHeaderField part )
		{
			List.Insert( index, part );
		}
		
		public void Remove( MimeHeaderField part )
		{
			List.Remove( part );
		}
		
		public bool Contains( MimeHeaderField part )
		{
			return ( List.Contains( part ) );
		}

		public int IndexOf(  MimeHeaderField part )
		{
			return List.IndexOf( part );
		}

		/// <summary>
		/// Copies into a typed array starting at the given index of that array.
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
