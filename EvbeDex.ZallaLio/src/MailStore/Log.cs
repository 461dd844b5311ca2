/*
 * Buffers timestamped log lines in memory and appends them to a dated file on Flush. Add filters
 * by level, caches the time string once per second, and stores each entry as two array slots.
 * Flush swaps in a fresh buffer under both locks, then writes the old one outside bufferLock, so
 * Add can keep buffering while the file is written.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace EvbeDex.ZallaLio.MailStore
{
	public class Log
	{
		public int logLevel = 1000;

        /// <summary>
        /// The number of slots, not entries: each entry takes two, so at most 30000 entries are
        /// held between flushes and the rest are dropped.
        /// </summary>
        private const int MAX_BUFFER_SIZE = 60000;
		private object bufferLock = new object();
		private int bufferPosition = 0;
		private string[] buffer = null;

		private string path = @"c:\ZallaLio\Logs";
		private string filePath = @"c:\Logs\testLog.log";
		private string baseFileName = "";
		private DateTime logDate = DateTime.Now;
		private int timeLastSecond = -1;
		private string timeString = "";
		private object writeLockObj = new object();

        public Log(string fileName, int logLevel)
        {
			this.logLevel = logLevel;
			
			path = Path.GetDirectoryName(fileName);
			baseFileName = Path.GetFileName(fileName);
			// Prefixes the file name with the current date, e.g. "logs/mail.log" becomes
			// "logs/yyyy.MM.dd-mail.log".
			filePath = Path.Combine(path, DateTime.Now.ToString("yyyy.MM.dd") + "-" + baseFileName);
		
        	buffer = new string[MAX_BUFFER_SIZE];

			try
            {
				if(!Directory.Exists(Path.GetDirectoryName(filePath)))
					Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				
				if(!File.Exists(filePath))
					File.Create(filePath).Close();
			}
			catch
			{}
        }

		public void Add(string logStr, LogLevels importance)
		{
            // Entries whose importance is below the threshold are discarded, so a higher logLevel
            // logs less.
            if ((int)importance < logLevel)
                return;
			
			if(bufferPosition >= MAX_BUFFER_SIZE)
				return;

			try
			{
				DateTime now;
				
				lock(bufferLock)
				{
					now = DateTime.Now;
					// Formats the time only when the whole second changes, and reuses the cached
					// string for all other entries within that second.
					if(timeLastSecond != (int)now.TimeOfDay.TotalSeconds)
					{
						timeLastSecond = (int)now.TimeOfDay.TotalSeconds;
						timeString = now.ToString("HH:mm:ss");
					}

					buffer[bufferPosition++] = timeString;
					buffer[bufferPosition++] = logStr;
				}
			}
			catch
			{}
		}

		public void Flush()
		{
			string[] flushBuffer = null;
			int flushBufferLen = 0;
			
			if(bufferPosition == 0)
				return;
			
			lock(bufferLock)
			{
				lock(writeLockObj)
				{
					flushBuffer = buffer;
					flushBufferLen = bufferPosition;

					bufferPosition = 0;
					buffer = new string[MAX_BUFFER_SIZE];
				}
			}
			
			FlushBuffer(flushBuffer, flushBufferLen);
		}
		
		private void FlushBuffer(string[] flushBuffer, int flushBufferLen)
		{
			if(flushBuffer == null || flushBufferLen == 0)
				return;

			// Only the day of the month is compared; when it changes, later flushes go to a new
			// dated file.
			if(logDate.Day != DateTime.Now.Day)
			{
				logDate = DateTime.Now;
				filePath = Path.Combine(path, DateTime.Now.ToString("yyyy.MM.dd") + "-" + baseFileName);
			}
			
			lock(writeLockObj)
			{
				using(StreamWriter sw = new StreamWriter(filePath, true))
				{
					// Walks the buffer in pairs and writes each entry as "time text" followed by
					// CRLF.
					for(int i = 0; i < flushBufferLen; i+=2)
					{
						sw.Write(flushBuffer[i]);
						sw.Write(' ');
						sw.Write(flushBuffer[i+1]);
						sw.Write("\r\n");
					}
				}
			}
		}
	}
}
