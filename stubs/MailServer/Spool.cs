/*
 * Treats a folder as the spool: its files, sorted by path, give the message entries, count and
 * deletions, each tagged with the folder's name as spool name, which removal checks; the running
 * flag comes from Program.running, and six members throw NotSupportedException.
 */
using System;
using System.IO;
using EvbeDex.ZallaLio.Remoting;

namespace MailServer
{
	/// <summary>
	/// Stand-in ISpool over a folder: each file in it is one queued message, and the folder's name
	/// is the spool name.
	/// </summary>
	public class Spool : MarshalByRefObject, ISpool
	{
		private string folder;

		public Spool(string folder)
		{
			this.folder = folder;
		}

		public override object InitializeLifetimeService() { return null; }

		private string[] Files()
		{
			string[] files = Directory.GetFiles(this.folder);
			Array.Sort(files);
			return files;
		}

		public SpoolListData GetSpoolMessages(string sessionStr)
		{
			return GetSpoolMessages(sessionStr, int.MaxValue);
		}

		public SpoolListData GetSpoolMessages(string sessionStr, int count)
		{
			string[] files = Files();
			SpoolListData list = new SpoolListData();
			list.messageCount = files.Length;
			list.messages = new SpoolMessageData[Math.Min(count, files.Length)];
			for (int i = 0; i < list.messages.Length; i++)
			{
				FileInfo file = new FileInfo(files[i]);
				SpoolMessageData message = new SpoolMessageData();
				message.fileName = file.Name;
				message.spoolName = Path.GetFileName(this.folder);
				message.size = (int)file.Length;
				message.creationDate = file.CreationTime;
				list.messages[i] = message;
			}
			Program.Log("GetSpoolMessages: " + list.messages.Length + " of " + files.Length);
			return list;
		}

		public int GetSpoolMessageCount(string sessionStr, bool reload)
		{
			int count = Files().Length;
			Program.Log("GetSpoolMessageCount: " + count);
			return count;
		}

		public void RemoveMessage(string sessionStr, string fileName, string spoolName)
		{
			string path = Path.Combine(this.folder, Path.GetFileName(fileName));
			if (spoolName != Path.GetFileName(this.folder) || !File.Exists(path))
				throw new Exception("The message " + fileName + " is not in the spool " + spoolName + ".");
			File.Delete(path);
			Program.Log("RemoveMessage " + fileName);
		}

		public void RemoveAllMessages(string sessionStr)
		{
			string[] files = Files();
			foreach (string file in files)
				File.Delete(file);
			Program.Log("RemoveAllMessages: " + files.Length);
		}

		public bool IsRunning(string sessionStr)
		{
			Program.Log("IsRunning (spool): " + Program.running["Spool"]);
			return (bool)Program.running["Spool"];
		}

		public void ResetAllMessages(string sessionStr) { throw new NotSupportedException(); }
		public void PushMessageDelivery(string sessionStr, string fileName, string spoolName) { throw new NotSupportedException(); }
		public SpoolMessageRecipient[] ListRecipients(string sessionStr, string fileName, string spoolName) { throw new NotSupportedException(); }
		public MessageData GetSpoolMessage(string sessionStr, string fileName, string spoolName) { throw new NotSupportedException(); }
		public void SendMailListDigest(string sessionStr, string listAddress) { throw new NotSupportedException(); }
		public void Reload(string sessionStr, int count) { throw new NotSupportedException(); }
	}
}
