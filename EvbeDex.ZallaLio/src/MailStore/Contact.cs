/*
 * Holds one contact's details as text fields that start empty, plus a favorite rating that starts
 * at -1. Contacts sort by that rating alone, ascending.
 */
using System;

namespace EvbeDex.ZallaLio.MailStore
{
	public class Contact : IComparable
	{
		public Contact() { }

		public string id = "";
		public string fullName = "";
		public string jobTitle = "";
		public string company = "";
		public string busPhone = "";
		public string homePhone = "";
		public string mobilePhone = "";
		public string email = "";
		public string im = "";
		public string webPage = "";
		public string birthDate = "";
		public string homeCountry = "";
		public string homeState = "";
		public string homeCity = "";
		public string homeStreet = "";
		public string homeZip = "";
		public string busCountry = "";
		public string busState = "";
		public string busCity = "";
		public string busStreet = "";
		public string busZip = "";
		public int favoriteRating = -1;

		#region IComparable Members

		public int CompareTo(object obj)
		{
			int otherRating;

			// A null obj fails here with NullReferenceException, and a non-Contact with
			// InvalidCastException. Example: ratings 3 and 5 give -1, so unrated contacts (-1)
			// sort first.
			otherRating = ((Contact)obj).favoriteRating;

			if(favoriteRating == otherRating) return 0;
			else if(favoriteRating < otherRating) return -1;
			else return 1;
		}

		#endregion
	}
}
