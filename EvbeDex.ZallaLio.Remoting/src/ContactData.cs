using System;
using System.Web;

namespace EvbeDex.ZallaLio.Remoting
{
	/// <summary>
	/// Defines a user contact.
	/// </summary>
    [Serializable]
    public class ContactData
    {
        #region Member Variables
        public string fullName="";
        public string jobTitle="";
        public string company="";
        public string busPhone="";
        public string homePhone="";
        public string mobilePhone="";
        public string email="";
        public string im="";
        public string webPage="";
        public string birthDate="";
        public string homeCountry="";
        public string homeState="";
        public string homeCity="";
        public string homeStreet="";
        public string homeZip="";
        public string busCountry="";
        public string busState="";
        public string busCity="";
        public string busStreet="";
        public string busZip="";
        public int favoriteRating=-1;
        public int index=-1;
        public string guid=string.Empty;
        #endregion

        /// <summary>
        /// The name and address are HTML-encoded and the angle brackets escaped, so the result is
        /// ready to show in a page. Whitespace-only values count as empty.
        /// </summary>
        public string NameAndEmail
        {
            get
            {
                if(fullName.Trim().Length > 0 && email.Trim().Length > 0)
                    return string.Format("\"{0}\" &lt;{1}&gt;",HttpUtility.HtmlEncode(fullName.Trim()),HttpUtility.HtmlEncode(email.Trim()));
                else if(email.Trim().Length > 0)
                    return HttpUtility.HtmlEncode(email.Trim());
                else if(fullName.Trim().Length > 0)
                    return HttpUtility.HtmlEncode(fullName.Trim());
                return "";
            }
        }
    }
}
