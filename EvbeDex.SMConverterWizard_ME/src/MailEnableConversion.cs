/*
 * Runs the MailEnable to SmarterMail conversion on a background thread. DoConversion stores the
 * post offices and starts a worker that converts them in order with PostOfficeConverter. The
 * worker raises statusUpdateEvent before each post office and completionEvent once after the last,
 * all on the worker thread. One DomainListXmlWriter, opened in the constructor, is shared by every
 * post office converter. Errors relayed from the converters go to errorEvent and to
 * conversionLog.txt, while an exception thrown out of a post office converter goes to errorEvent
 * only.
 */
using System;
using System.Threading;
using MailEnableHook;
using System.IO;

namespace EvbeDex.SMConverterWizard_ME
{
	public class StatusUpdateEventArgs
	{
		public int completionCount;
		public int totalCount;
		public string currentDomain;
	}

	/// <summary>
	/// Writes each error as three lines (name, message, details) to conversionLog.txt in the
	/// current directory. The first write of an instance truncates the file and later writes append
	/// after a blank line. The lock keeps concurrent writes from interleaving, and any exception
	/// inside the try is swallowed.
	/// </summary>
	public class ConversionLogger
	{
		private bool firstWrite = true;
		private Object writeLockObj = new Object();
		public void Write(string name, string message, string details)
		{
			System.IO.StreamWriter sw = null;

			lock(this.writeLockObj)
			{
				try
				{
					if (this.firstWrite)
					{
						sw = new StreamWriter("conversionLog.txt", false);
						// Cleared only after the file was opened for truncation, so if that open
						// fails the next write tries to truncate again.
						this.firstWrite = false;
					}
					else
					{
						sw = new StreamWriter("conversionLog.txt", true);
						sw.WriteLine("");
					}

					sw.WriteLine(name);
					sw.WriteLine(message);
					sw.WriteLine(details);
				}
				catch
				{}
				finally
				{
					if (sw != null)
						sw.Close();
				}
			}
		}
	}

	/// <summary>
	/// Summary description for MailEnableConversion.
	/// </summary>
	public class MailEnableConversion
	{
		private ErrorDelegate errorHandlers = null;
		private StatusUpdateDelegate statusUpdateHandlers = null;
		private CompletionDelegate completionHandlers = null;
		private EvbeDex.SMConverterLib.DomainListXmlWriter domainListWriter;
		private string domainsDestPath = "";
		private string domainListPath = "";
		private string defaultIp = "";
		private MailEnableHook.PostOffice[] postOfficesToConvert;
		private ConversionLogger log = new ConversionLogger();
		private bool autoEnableDomains = false;

		/// <summary>
		/// The destination domains folder is created and the domain list writer opened as soon as
		/// the object is built, before any conversion starts.
		/// </summary>
		public MailEnableConversion(string domainsDestPath, string domainListPath, string defaultIp, bool autoEnableDomains)
		{
			if (!System.IO.Directory.Exists(domainsDestPath))
				System.IO.Directory.CreateDirectory(domainsDestPath);

			this.autoEnableDomains = autoEnableDomains;
			this.domainsDestPath = domainsDestPath;
			this.domainListPath = domainListPath;
			this.defaultIp = defaultIp;

			// Setup destination file writers
			this.domainListWriter = new EvbeDex.SMConverterLib.DomainListXmlWriter(domainListPath, true);
		}

		/// <summary>
		/// Returns at once; progress, errors and completion arrive only through the events, so
		/// handlers should be subscribed before this call.
		/// </summary>
		public void DoConversion(MailEnableHook.PostOffice[] postOfficesToConvert)
		{
			this.postOfficesToConvert = postOfficesToConvert;
			Thread workerThread = new Thread(new ThreadStart(this.DoConversion));
			workerThread.Start();
		}

		#region Delegate public interface
		// Public delegate accessors
		public event ErrorDelegate errorEvent
		{
			add
			{
				lock(this)
				{
					this.errorHandlers += value;
				}
			}
			remove
			{
				lock(this)
				{
					this.errorHandlers -= value;
				}
			}
		}

		public event StatusUpdateDelegate statusUpdateEvent
		{
			add
			{
				lock(this)
				{
					this.statusUpdateHandlers += value;
				}
			}
			remove
			{
				lock(this)
				{
					this.statusUpdateHandlers -= value;
				}
			}
		}

		public event CompletionDelegate completionEvent
		{
			add
			{
				lock(this)
				{
					this.completionHandlers += value;
				}
			}
			remove
			{
				lock(this)
				{
					this.completionHandlers -= value;
				}
			}
		}
		#endregion

		#region Event wrappers

		private void StatusUpdate(string currentDomain, int completionCount, int totalCount)
		{
			if (this.statusUpdateHandlers != null)
			{
				StatusUpdateEventArgs sArgs = new StatusUpdateEventArgs();
				sArgs.completionCount = completionCount;
				sArgs.totalCount = totalCount;
				sArgs.currentDomain = currentDomain;
				this.statusUpdateHandlers(this, sArgs);
			}
		}

		private void Finished()
		{
			if (completionHandlers != null)
			{
				completionHandlers(this);
			}
		}
		#endregion

		#region Conversion Methods

		private void DoConversion()
		{
			MailEnableHook.PostOffice po = null;
			for (int i = 0; i < postOfficesToConvert.Length; i++)
			{
				po = postOfficesToConvert[i];
				// completionCount is the index of the post office about to start, so three post
				// offices report 0/3, 1/3 and 2/3; the end is signaled by Finished, not by a 3/3
				// update.
				StatusUpdate(po.name, i, postOfficesToConvert.Length);
				try
				{
					#region Convert Post Office
					PostOfficeConverter poConverter = new PostOfficeConverter(po, 
																domainsDestPath, 
																domainListPath, 
																defaultIp, 
																autoEnableDomains,
																domainListWriter);
					poConverter.errorEvent += new EvbeDex.SMConverterWizard_ME.ErrorDelegate(this.postOfficeConverter_errorEvent);
					poConverter.Convert(); 
					#endregion
				}
				catch (Exception ex)
				{
					if (this.errorHandlers != null)
						this.errorHandlers(po.name, ex.Message, ex.StackTrace);
				}
			}
			
			Finished();
		}

		private void postOfficeConverter_errorEvent(string name, string errorMessage, string errorDetails)
		{
			if (errorHandlers != null)
				errorHandlers(name, errorMessage, errorDetails);

			if (log != null)
				log.Write(name, errorMessage, errorDetails);
		}
		#endregion
	}
}
