using System;

namespace EvbeDex.ZallaLio.MailStore
{
    /// <summary>
    /// A domain alias
    /// </summary>
    public class DomainAlias
    {
        /// <summary>
        /// Name of the alias
        /// </summary>
        public string name = "";
        /// <summary>
        /// Name of the domain
        /// </summary>
        public string domainName = "";

        /// <summary>
        /// Default constructor
        /// </summary>
        public DomainAlias()
        {
        }

        /// <summary>
        /// Constructor with values
        /// </summary>
        /// <param name="name">Name of the alias</param>
        /// <param name="domainName">Name of the domain</param>
        public DomainAlias(string name, string domainName)
        {
            this.name = name;
            this.domainName = domainName;
        }

        /// <summary>
        /// Gets the hash key
        /// </summary>
        /// <returns>Hash key for this alias</returns>
        public string GetHashKey(){
            // Keys are uppercased so lookups by alias name ignore case; the instance and static
            // forms must stay identical.
            return name.ToUpper();
        }

        /// <summary>
        /// Gets the hash key
        /// </summary>
        /// <param name="aliasName">Name of the alias</param>
        /// <returns>Hash key for the alias name</returns>
        public static string GetHashKey(string aliasName){
            return aliasName.ToUpper();
        }
    }
}
