/*
 * A serializable holder that carries a name, a password and one more string together as a single
 * login value; the constructor only stores the three values it is given.
 */
using System;

namespace EvbeDex.ZallaLio.Remoting
{
    /// <summary>
    /// Defines login credentials.
    /// </summary>
    [Serializable]
    public class Credential
    {
        #region Member Variables
        public string encryptStr="";
        public string name="";
        public string password="";
        #endregion

        #region Constructor
        public Credential(string encryptStr,string name,string password)
        {
            this.encryptStr=encryptStr;
            this.name=name;
            this.password=password;
        }
        #endregion
    }
}
