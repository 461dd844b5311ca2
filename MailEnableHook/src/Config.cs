using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;

namespace MailEnableHook
{
	/// <summary>
	/// Finds the source mail server's install through the registry key its setup writes, and reads
	/// the install's tab-delimited configuration files.
	/// </summary>
	public class Config
	{
		public const string RegistryKeyPath = @"SOFTWARE\Mail Enable\Mail Enable";

		/// <summary>
		/// The files every tab-delimited install holds; groups and lists are read when present.
		/// </summary>
		private static readonly string[] tabFiles = new string[] { "POSTOFFICE.TAB", "DOMAIN.TAB", "MAILBOX.TAB", "AUTH.TAB" };

		private static object GetSetting(string name)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath))
			{
				return (key == null) ? null : key.GetValue(name);
			}
		}

		/// <summary>
		/// The folder holding one folder per post office, each with MAILROOT\(mailbox)\(mail folder).
		/// </summary>
		public static string MailRootDirectory
		{
			get { return (string)GetSetting("Mail Root"); }
		}

		/// <summary>
		/// The folder holding the *.TAB files and Postoffices\(post office)\ settings.
		/// </summary>
		public static string ConfigDirectory
		{
			get { return (string)GetSetting("Configuration Directory"); }
		}

		public static bool IsInstalled
		{
			get
			{
				string config = ConfigDirectory;
				string mailRoot = MailRootDirectory;
				return config != null && mailRoot != null && Directory.Exists(config) && Directory.Exists(mailRoot);
			}
		}

		public static bool IsTabDelimited
		{
			get
			{
				foreach (string file in tabFiles)
				{
					if (!File.Exists(Path.Combine(ConfigDirectory, file)))
						return false;
				}
				return true;
			}
		}

		public static bool IsEncrypted
		{
			get
			{
				object encrypt = GetSetting("Encrypt Passwords");
				return encrypt != null && System.Convert.ToInt32(encrypt) != 0;
			}
		}

		/// <summary>
		/// Reads a tab-delimited file under the configuration folder into string[] rows, skipping
		/// blank lines; a missing file gives no rows.
		/// </summary>
		internal static ArrayList ReadTabFile(string relativePath)
		{
			ArrayList rows = new ArrayList();
			string path = Path.Combine(ConfigDirectory, relativePath);
			if (!File.Exists(path))
				return rows;

			foreach (string line in File.ReadAllLines(path))
			{
				if (line.Trim().Length > 0)
					rows.Add(line.Split('\t'));
			}
			return rows;
		}

		/// <summary>
		/// Reads a text file under the configuration folder; a missing file gives "".
		/// </summary>
		internal static string ReadText(string relativePath)
		{
			string path = Path.Combine(ConfigDirectory, relativePath);
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}

		/// <summary>
		/// The column at index, or "" when the row is shorter.
		/// </summary>
		internal static string Column(string[] row, int index)
		{
			return (index < row.Length) ? row[index].Trim() : "";
		}

		/// <summary>
		/// Strips the [SMTP:...] wrapping of an address, so "[SMTP:a@b.com]" gives "a@b.com".
		/// </summary>
		internal static string UnwrapAddress(string address)
		{
			address = address.Trim();
			if (address.StartsWith("[") && address.EndsWith("]") && address.IndexOf(':') > 0)
				address = address.Substring(address.IndexOf(':') + 1, address.Length - address.IndexOf(':') - 2);
			return address.Trim();
		}
	}
}
