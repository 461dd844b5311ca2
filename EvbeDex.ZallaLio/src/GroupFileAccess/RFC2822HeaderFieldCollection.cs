/*
 * Typed list of header fields that calls collectionModifiedEvent after changes, so that an owner
 * can track edits; RFC2822Header uses it to mark itself dirty. The delegate is a single public
 * field, and when it is null no call is made.
 */
using System;
using System.Collections;

namespace EvbeDex.ZallaLio.GroupFileAccess
{
	/// <summary>
	/// Collection of rfc2822 header fields
	/// </summary>
	public class RFC2822HeaderFieldCollection : CollectionBase 
	{
        public FieldCollectionModifiedDelegate collectionModifiedEvent = null;

        /// <summary>
        /// The event fires before the item is added, so a handler sees the old contents.
        /// </summary>
        public int Add( RFC2822HeaderField field )
		{
			if ( collectionModifiedEvent != null )
				collectionModifiedEvent();
			
			return List.Add( field );
		}

		public void Insert( int index, RFC2822HeaderField field )
		{
			List.Insert( index, field );
			if ( collectionModifiedEvent != null )
				collectionModifiedEvent();
		}
		
		/// <summary>
		/// Removing through List also runs OnRemoveComplete, so the event is raised there as well
		/// as here.
		/// </summary>
		public void Remove( RFC2822HeaderField field )
		{
			List.Remove( field );
			if ( collectionModifiedEvent != null )
				collectionModifiedEvent();
		}
		
		public bool Contains( RFC2822HeaderField field )
		{
			return ( List.Contains( field ) );
		}

		public int IndexOf(  RFC2822HeaderField field )
		{
			return List.IndexOf( field );
		}

		public void CopyTo( RFC2822HeaderField[] array, int index )
		{
			( (ICollection)List ).CopyTo( array, index );
			if ( collectionModifiedEvent != null )
				collectionModifiedEvent();
		}
		
		public RFC2822HeaderField this[ int index ]
		{
			get
			{
				return( (RFC2822HeaderField) List[index] );
			}
			set
			{
				List[index] = value;
				if ( collectionModifiedEvent != null )
					collectionModifiedEvent();
			}
		}

		/// <summary>
		/// RemoveAt and Clear, inherited from CollectionBase, raise the event too.
		/// </summary>
		protected override void OnRemoveComplete( int index, object value )
		{
			if ( collectionModifiedEvent != null )
				collectionModifiedEvent();
		}

		protected override void OnClearComplete()
		{
			if ( collectionModifiedEvent != null )
				collectionModifiedEvent();
		}
	}
}
