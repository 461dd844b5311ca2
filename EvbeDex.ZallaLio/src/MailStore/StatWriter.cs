using System;
using System.IO;
using EvbeDex.Common.File;
using EvbeDex.Common.Utility;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Keeps one file per month holding a fixed 602-byte header and then one block per statistic
	/// type. Each block holds one 8-byte value per hour per day, indexed from day 1, hour 0.
	/// </summary>
	public class StatWriter
	{
		/// <summary>
		///  variables
		///  traffic is the current traffic being recorded and read at the start of this object..used to minimize reads.
		///  lastWriteDate is the last date that data was written to the stat file.  if this date does not match now then the previous day should be written to the file (if there is a wrap)
		///  directory where the files are located (c:\data\stats)
		///  currentHeader is the header for the file type being used at the current time.  monthly stat file.
		/// </summary>
		private StatData traffic = null;
		/// <summary>
		/// Starts at construction time, so the first Read in the constructor loads the current hour
		/// and the first update after the hour rolls over resets the counters.
		/// </summary>
		private DateTime lastWriteDate = DateTime.Now;
		private string directory = "";
		private StatHeader currentHeader = new StatHeader();

		private StatisticDataType[] defaultTypes = new StatisticDataType[] { 
			StatisticDataType.BytesReceived,
			StatisticDataType.BytesSent,
			StatisticDataType.MessagesReceived,
			StatisticDataType.MessagesSent
		};

		private object statLockObj = new object();

		/// <summary>
		/// Create a new stat writer object that can be used to write data to a file
		/// </summary>
		/// <param name="directory">directory of where to write files</param>
		public StatWriter(string directory)
		{
			// make sure given directory is there
			if(!Directory.Exists(directory))Directory.CreateDirectory(directory);
			// make sure the directory always ends with a backslash
			this.directory = (directory.EndsWith("\\")?directory:directory+"\\");

			//load the current header and method
			string filePath = GetFilePath(DateTime.Now);
			FileStream fs = null;
			BinaryReader br = null;
			if(!File.Exists(filePath))
			{//no file..then create header
				CreateNewStatFile(filePath);
				traffic = new StatData();
			}
			else
			{
				try
				{
					//load the header
					fs = File.Open(filePath,System.IO.FileMode.Open);
					br = new BinaryReader(fs);

					currentHeader.Load(br);
				}
				finally
				{
					if(br != null)
						br.Close();
					else if(fs != null)
						fs.Close();
				}
				//load the current day's traffic
				traffic = Read(lastWriteDate);
			}
		}



		/// <summary>
		/// current in memory traffic data object..Use this to return data instead of reading the data from the file
		/// </summary>
		public StatData Traffic
		{
			get{return traffic;}
		}

		/// <summary>
		/// Logs a message if it passes through a method inside where all messages go through, for example the delivery method will log a message
		/// </summary>
		/// <param name="size">size of the message in bytes</param>
		public void MessageReceived(int size)
		{
			//see if the day/hour changed from last update..if so reset the stat data
			if(lastWriteDate.Hour != DateTime.Now.Hour ||
				lastWriteDate.Day != DateTime.Now.Day ||
				lastWriteDate.Month != DateTime.Now.Month ||
				lastWriteDate.Year != DateTime.Now.Year)
			{
				// Counters cover only the current hour. When any of hour, day, month or year
				// differs, the counters start again from zero before the new message is added.
				traffic.Reset();
				lastWriteDate = DateTime.Now;
			}
			traffic.bytesReceived += size;
			traffic.messagesReceived++;
			// The write happens after every single message, so the file always holds the latest
			// in-memory totals for this hour.
			WriteReceived();
		}

		/// <summary>
		/// Logs a message if it passes through a method inside where all messages go through, for example the delivery method will log a message
		/// </summary>
		/// <param name="bytesReceived">size of the message in bytes</param>
		/// <param name="messagesReceived"></param>
		public void MessagesReceived(long bytesReceived, int messagesReceived)
		{
			//see if the day/hour changed from last update..if so reset the stat data
			if(lastWriteDate.Hour != DateTime.Now.Hour ||
				lastWriteDate.Day != DateTime.Now.Day ||
				lastWriteDate.Month != DateTime.Now.Month ||
				lastWriteDate.Year != DateTime.Now.Year)
			{
				traffic.Reset();
				lastWriteDate = DateTime.Now;
			}
			traffic.bytesReceived += bytesReceived;
			traffic.messagesReceived += messagesReceived;
			WriteReceived();
		}

		
		/// <summary>
		/// Logs a message if it passes through a method inside where all messages go through, for example the delivery method will log a message
		/// </summary>
		/// <param name="size">size of the message in bytes</param>
		public void MessageSent(int size)
		{
			//see if the day/hour changed from last update..if so reset the stat data
			if(lastWriteDate.Hour != DateTime.Now.Hour ||
				lastWriteDate.Day != DateTime.Now.Day ||
				lastWriteDate.Month != DateTime.Now.Month ||
				lastWriteDate.Year != DateTime.Now.Year)
			{
				traffic.Reset();
				lastWriteDate = DateTime.Now;
			}
			traffic.bytesSent += size;
			traffic.messagesSent++;
			WriteSent();
		}


		/// <summary>
		/// Logs a message if it passes through a method inside where all messages go through, for example the delivery method will log a message
		/// </summary>
		/// <param name="bytesSent">size of the message in bytes</param>
		/// <param name="messagesSent"></param>
		public void MessagesSent(long bytesSent, int messagesSent)
		{
			//see if the day/hour changed from last update..if so reset the stat data
			if(lastWriteDate.Hour != DateTime.Now.Hour ||
				lastWriteDate.Day != DateTime.Now.Day ||
				lastWriteDate.Month != DateTime.Now.Month ||
				lastWriteDate.Year != DateTime.Now.Year)
			{
				traffic.Reset();
				lastWriteDate = DateTime.Now;
			}
			traffic.bytesSent += bytesSent;
			traffic.messagesSent += messagesSent;
			WriteSent();
		}



		/// <summary>
		/// Writes a date so you can see what is being done on the hour/day positions of the file
		/// </summary>
		public void WriteTest()
		{
			// Fills every hour of February 2003 with recognisable values so the day and hour
			// layout can be checked by eye. For example, day 5 writes 5 messages received and 24
			// messages sent.
			DateTime d = DateTime.Parse("2/1/2003 00:03");
			string filePath = GetFilePath(d);

			StatHeader sh = new StatHeader();


			int pos;
			// writeBytes and writeMessages are computed here but never read in this method.
			int writeBytes = GetFilePosition(d.Day, d.Hour, StatisticDataType.BytesReceived);
			int writeMessages = GetFilePosition(d.Day, d.Hour, StatisticDataType.MessagesReceived);

			BinaryWriter bw = null;
			FileStream fs = null;
			if(!File.Exists(filePath) &&  !CreateNewStatFile(filePath))
				throw new Exception("Failed to create stat file '"+filePath+"'");
			try
			{
				fs = File.OpenWrite(filePath);
				bw = new BinaryWriter(fs);
				// AddHours walks hour by hour until the date leaves February, which covers 28 days
				// times 24 hours, or 672 slots, per type.
				while(d.Month == 2)
				{
					pos = GetFilePosition(d.Day, d.Hour, StatisticDataType.BytesReceived);
					bw.Seek(pos, System.IO.SeekOrigin.Begin);
					bw.Write(1000L);

					pos = GetFilePosition(d.Day, d.Hour, StatisticDataType.BytesSent);
					bw.Seek(pos, System.IO.SeekOrigin.Begin);
					bw.Write(500L);

					pos = GetFilePosition(d.Day, d.Hour, StatisticDataType.MessagesReceived);
					bw.Seek(pos, System.IO.SeekOrigin.Begin);
					bw.Write((long)d.Day);

					pos = GetFilePosition(d.Day, d.Hour, StatisticDataType.MessagesSent);
					bw.Seek(pos, System.IO.SeekOrigin.Begin);
					bw.Write((long)(29-d.Day));
					
					d = d.AddHours(1);
				}
			}
			finally
			{
				if(bw != null)
					bw.Close();
				else if(fs != null)
					fs.Close();
			}
		}



		/// <summary>
		/// Does nothing if the type is already in the header. Otherwise it appends a zero-filled
		/// block after the last block and rewrites the header. Nothing happens when this month's
		/// file does not exist yet.
		/// </summary>
		public void AddStatItem(StatisticDataType statType)
		{
			//first make sure it isn't already there in this header
			foreach(StatItem item in currentHeader.Items)
				if(statType == item.Type)
					return;

			lock(statLockObj)
			{
				//need to add the data to make it a valid spot
				string filePath = GetFilePath(DateTime.Now);
				if(File.Exists(filePath))
				{//file is there
					//if not, don't continue
					FileStream fs = null;
					BinaryWriter bw = null;
					try
					{
						fs = File.Open(filePath,FileMode.Open);
						bw = new BinaryWriter(fs);
						//seek to the next spot
						int nextPos = currentHeader.GetNextBlockStart();
						//get the size of the next block to move over this many times
						int sizeOfBlock = StatHeader.GetBlockSize(statType);
						// The block has to exist on disk before the header points at it. Otherwise
						// later seeks to its hour slots would land past the end of the file.
						bw.Seek(nextPos,System.IO.SeekOrigin.Begin);
						for(int i=0;i<sizeOfBlock;i++)
							bw.Write((Byte)0);//write the 0's for the block
						currentHeader.AddItem(statType);//add to the header object to rewrite
						currentHeader.Write(bw);//rewrite the header object
					}
					finally
					{
						if(bw != null)
							bw.Close();
						else if(fs != null)
							fs.Close();
					}
				}
			}
		}

		private void WriteReceived()
		{
			DateTime d = DateTime.Now;
			string filePath = GetFilePath(d);
			int writeBytes = GetFilePosition(d.Day, d.Hour, StatisticDataType.BytesReceived);
			int writeMessages = GetFilePosition(d.Day, d.Hour, StatisticDataType.MessagesReceived);

			BinaryWriter bw = null;
			FileStream fs = null;

			#region check if the new fields need to be added..this should continue to happen (since it is so low usage) until something happens to make the object private again..direct webaccess thing
			// A position of -1 means the header has no block for this type yet, so both received
			// blocks are added and the positions are looked up again.
			if(writeBytes == -1)
			{
				//means we need to add item..so, lets add these fields since it is the first time to use them 
				AddStatItem(StatisticDataType.BytesReceived);
				AddStatItem(StatisticDataType.MessagesReceived);

				//now, get the positions we need to write now...
				writeBytes = GetFilePosition(d.Day, d.Hour, StatisticDataType.BytesReceived);
				writeMessages = GetFilePosition(d.Day, d.Hour, StatisticDataType.MessagesReceived);
			}
			#endregion
			lock(statLockObj)
			{
				// A new month's file gets created here on the first write after the month changes.
				// CreateNewStatFile also replaces currentHeader, so the positions above were
				// computed against the previous header.
				if(!File.Exists(filePath) &&  !CreateNewStatFile(filePath))
					throw new Exception("Failed to create stat file '"+filePath+"'");
				try
				{
					fs = File.OpenWrite(filePath);
					bw = new BinaryWriter(fs);
					bw.Seek(writeBytes, System.IO.SeekOrigin.Begin);
					// bytesReceived and messagesReceived are written as whole running totals for
					// the hour, not as increments. Each write overwrites the same 8-byte slot.
					bw.Write(traffic.bytesReceived);
					bw.Seek(writeMessages, System.IO.SeekOrigin.Begin);
					bw.Write(traffic.messagesReceived);
				}
				finally
				{
					if(bw != null)
						bw.Close();
					else if(fs != null)
						fs.Close();
				}
			}
		}

		private void WriteSent()
		{
			DateTime d = DateTime.Now;
			string filePath = GetFilePath(d);
			int writeBytes = GetFilePosition(d.Day, d.Hour, StatisticDataType.BytesSent);
			int writeMessages = GetFilePosition(d.Day, d.Hour, StatisticDataType.MessagesSent);

			FileStream fs = null;
			BinaryWriter bw = null;

			#region check if the new fields need to be added..this should continue to happen (since it is so low usage) until something happens to make the object private again..direct webaccess thing
			if(writeBytes == -1)
			{
				//means we need to add item..so, lets add these fields since it is the first time to use them 
				AddStatItem(StatisticDataType.BytesSent);
				AddStatItem(StatisticDataType.MessagesSent);

				//now, get the positions we need to write now...
				writeBytes = GetFilePosition(d.Day, d.Hour, StatisticDataType.BytesSent);
				writeMessages = GetFilePosition(d.Day, d.Hour, StatisticDataType.MessagesSent);
			}
			#endregion

			lock(statLockObj)
			{
				if(!File.Exists(filePath) &&  !CreateNewStatFile(filePath))
					throw new Exception("Failed to create stat file '"+filePath+"'");
				try
				{
					fs = File.OpenWrite(filePath);
					bw = new BinaryWriter(fs);
					bw.Seek(writeBytes, System.IO.SeekOrigin.Begin);
					bw.Write(traffic.bytesSent);
					bw.Seek(writeMessages, System.IO.SeekOrigin.Begin);
					bw.Write(traffic.messagesSent);
				}
				finally
				{
					if(bw != null)
						bw.Close();
					else if(fs != null)
						fs.Close();
				}
			}
		}

		public StatData Read(DateTime date)
		{
			StatData sd = new StatData();
			string filePath = GetFilePath(date);
			// Future dates and months with no file both return a StatData with its defaults and
			// open no file.
			if(date > DateTime.Now)
				//no stats for the future
				return sd;
			else if(!File.Exists(filePath))
				//no file, no stats, return empty
				return sd;
			// Another month's blocks may lie in another order, so the positions come from its own header.
			StatHeader header = new StatHeader();
			header.Load(filePath);
			//get the position..legacy..if it is not there..it is -1..that is ok, just don't want to read negative index
			int pos = GetFilePosition(date.Day, date.Hour, StatisticDataType.BytesReceived, header);
			// The check also skips position 0, which can only mean a missing type, since real
			// blocks start after the header.
			if(pos > 0)
				sd.bytesReceived = Read(pos,filePath);
			pos = GetFilePosition(date.Day, date.Hour, StatisticDataType.BytesSent, header);
			if(pos > 0)
				sd.bytesSent = Read(pos,filePath);
			pos = GetFilePosition(date.Day, date.Hour, StatisticDataType.MessagesReceived, header);
			if(pos > 0)
				sd.messagesReceived = Read(pos,filePath);
			pos = GetFilePosition(date.Day, date.Hour, StatisticDataType.MessagesSent, header);
			if(pos > 0)
				sd.messagesSent = Read(pos,filePath);
			return sd;
		}

		/// <summary>
		/// Opens the file once for each value read. The value must be an 8-byte long starting at
		/// position.
		/// </summary>
		private long Read(int position, string filePath)
		{
			long val = 0;

			FileStream fs = null;
			BinaryReader br = null;
			try
			{
				fs = File.OpenRead(filePath);
				br = new BinaryReader(fs);
				br.BaseStream.Seek(position,System.IO.SeekOrigin.Begin);

				val = br.ReadInt64();
			}
			finally
			{
				if(br != null)
					br.Close();
				else if(fs != null)
					fs.Close();
			}
			return val;
		}

		/// <summary>
		/// Example: a date in March 2004 with directory "c:\data\stats\" gives
		/// "c:\data\stats\200403.stat".
		/// </summary>
		private string GetFilePath(DateTime date)
		{
			//one stat file per month, named by year and month
			return String.Format("{0}{1}.stat",this.directory, date.ToString("yyyyMM"));
		}

		/// <summary>
		/// Gets the byte position of the stat data
		/// </summary>
		/// <param name="day"></param>
		/// <param name="hour"></param>
		/// <param name="statData"></param>
		/// <param name="header">the month's header; this month's when null</param>
		/// <returns></returns>
		private int GetFilePosition(int day, int hour, StatisticDataType statData, StatHeader header = null)
		{
			//where does this type begin?
			int blockStart = (header ?? currentHeader).GetBlockStart(statData);
			// When the header does not know the type, -1 goes back to callers, and they check for
			// it before seeking.
			if(blockStart == -1)
				//this stat type doesn't exist yet
				return -1;

			//index for the hour of the day..8 bytes per long value
			int hourPos = hour * 8;

			//now get the proper day position (day one = 1)
			int dayPos = ((day - 1) * (24*8));
			
			//the day position (inside the data part we are writing, summed with the position of the stat data array..
			return blockStart + dayPos + hourPos;
		}

		/// <summary>
		/// Creates a file that has only the header. Blocks are added later on demand through
		/// AddStatItem.
		/// </summary>
		private bool CreateNewStatFile(string filePath)
		{
			return CreateNewStatFile(filePath, new StatisticDataType[0]);
		}

		/// <summary>
		/// creates the new stat file at the given file path
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		private bool CreateNewStatFile(string filePath, StatisticDataType[] typeArr)
		{
			FileStream fs = null;
			BinaryWriter bw = null;
			bool success = true;

			//clear the existing current header object..this is becuase we are writing a new one..
			currentHeader = new StatHeader();

			try
			{
				//header occurs in this sort of way because it can be modified later quickly
				//fixed length of the header object
				fs = File.Create(filePath);
				bw = new BinaryWriter(fs);
				//write 602 zeros for the length of the header block
				for(int i=0;i<StatHeader.headerSize;i++)
					bw.Write((Byte)0);

				for(int i=0;i<typeArr.Length;i++)
				{
					currentHeader.AddItem(typeArr[i]);

					int size = StatHeader.GetBlockSize(typeArr[i]);

					for(int j=0;j<size;j++)
						bw.Write((Byte)0);
				}
				//now, write the header over with its data
				currentHeader.Write(bw);
			}
			catch
			{
				// Any IO error is reported as false, and callers turn that into an exception.
				success = false;
			}
			finally
			{
				if(bw != null)
					bw.Close();
				else if(fs != null)
					fs.Close();
			}

			return success;
		}
	}//--------------------class
}//-----------------namespace
