/*
 * Converts one post office into a single destination domain. Its primary domain, together with the
 * post office's users, groups and lists, goes to a DomainConverter that writes into a folder named
 * after that domain. The domain list writer then records that domain and registers the post office
 * name and every other domain as aliases of it. When enabled, the local mail service is then asked
 * over remoting to load the new domain. Errors from this class and from the nested converter reach
 * errorEvent, prefixed with the post office name.
 */
using System;
using System.IO; 
using EvbeDex.SMConverterLib;
using MailEnableHook; 

namespace EvbeDex.SMConverterWizard_ME
{
	public class PostOfficeConverter
	{
		protected const string RemotingPassword = "REMOTING_PASSWORD";

		protected PostOffice postOffice;
		protected DomainListXmlWriter domainListWriter;

        protected bool autoEnableDomains = false;
        protected string domainsDestPath = "";
        protected string domainListPath = "";
        protected string ip = "0.0.0.0";
        
        public PostOfficeConverter(
			PostOffice postOffice, 
            string domainsDestPath,
            string domainListPath, 
            string defaultIp,
            bool autoEnableDomains,
			DomainListXmlWriter domainListWriter)
		{
			this.postOffice = postOffice; 
            this.autoEnableDomains = autoEnableDomains;
            this.domainsDestPath = domainsDestPath;
            this.domainListPath = domainListPath;
            this.domainListWriter = domainListWriter; 
            this.ip = defaultIp;
		}
		public event ErrorDelegate errorEvent = null;

		public void Convert()
		{
            Domain primaryDomain = postOffice.GetPrimaryDomain(); 
            // A post office without a primary domain is skipped silently: nothing is written and
            // no error is raised.
            if (primaryDomain == null) return; 

            try
            {
                string destPath = Path.Combine(domainsDestPath, primaryDomain.name);
                // The source folder is keyed by the post office name, while the destination folder
                // uses the primary domain name.
                string srcPath = Path.Combine(Config.MailRootDirectory, postOffice.name);

                DomainConverter domainConverter = new DomainConverter(
                    primaryDomain,
                    srcPath,
                    destPath,
                    postOffice.Users,
                    postOffice.Groups,
                    postOffice.Lists,
                    this.ip);

                domainConverter.errorEvent += new ErrorDelegate(domainConverter_errorEvent);
                domainConverter.Convert();

                domainListWriter.AddDomain(primaryDomain.name, destPath);
                // The alias is added only when the names differ after trimming and lowercasing:
                // post office "Example" with primary domain "example.com" gets the alias, but
                // "Example" with "example" does not.
                if (primaryDomain.name.Trim().ToLower() != postOffice.name.Trim().ToLower()) domainListWriter.AddDomainAlias(postOffice.name, primaryDomain.name);

                for (int i = 0; i<postOffice.Domains.Length; i++)
                {
                    Domain d = postOffice.Domains[i]; 
                    // Skips the primary domain so it is not registered as an alias of itself.
                    if (d != primaryDomain) domainListWriter.AddDomainAlias(d.name, primaryDomain.name);
                }

                
                if (autoEnableDomains)
                {
                    LoadDomain(primaryDomain.name); 
                }

         
            }
            catch (Exception exc)
            {
                // primaryDomain is non-null here because of the early return. Any failure ends the
                // whole post office, so aliases or loading after the failing step are not done.
                if (errorEvent != null)
                    errorEvent(this.postOffice.name + " - " + primaryDomain.name, exc.Message, exc.StackTrace);
            }


		}

        /// <summary>
        /// Tries LoadDomain first and, if that throws, reconnects and tries ReloadDomain. A second
        /// failure is swallowed, so loading never turns a finished conversion into an error.
        /// </summary>
        protected void LoadDomain(string domainName)
        {
            
            try
            {
                EvbeDex.ZallaLio.Remoting.RemoteMail.Connect("localhost");
                EvbeDex.ZallaLio.Remoting.RemoteMail.LoadDomain(RemotingPassword, domainName);
            }
            catch
            {
                try
                {
                    EvbeDex.ZallaLio.Remoting.RemoteMail.Connect("localhost");
                    EvbeDex.ZallaLio.Remoting.RemoteMail.ReloadDomain(RemotingPassword, domainName);
                }
                catch { }

      
            }
           

        }


		/// <summary>
		/// Prefixes nested errors with the post office name, giving names such as "postoffice -
		/// domain - user" when the domain converter prefixes in turn.
		/// </summary>
		private void domainConverter_errorEvent(string name, string errorMessage, string errorDetails)
		{
			if (errorEvent != null) 
				errorEvent(postOffice.name + " - " + name, errorMessage, errorDetails); 
		}
	}
}
