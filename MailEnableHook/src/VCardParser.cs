/*
 * Static helpers that take raw property text apart. One separates the parameter list before the
 * first colon from the value, two split values on unescaped semicolons or commas, and one resolves
 * backslash escapes. Splitting leaves escapes in place so each piece is unescaped later by
 * VCardTextValue.Text.
 */
using System;
using System.Collections;

namespace MailEnableHook
{
	public class VCardParser
	{
		/// <summary>
		/// A doubled backslash gives one backslash, and backslash-n or backslash-N gives a newline.
		/// Any other escaped character is kept without its backslash, and a trailing lone backslash
		/// is dropped. E.g. a\,b\nc becomes "a,b", a newline, then "c".
		/// </summary>
		public static string ParseEscapedText(string text)
		{
			string result = "";
			char[] chars = text.ToCharArray();
			bool escaped = false;
			for(int i = 0; i < chars.Length; i++)
			{
				switch(chars[i])
				{
					case '\\':
						if(escaped)
						{
							result += "\\";
							escaped = false;
						}
						else
							escaped = true;
	
						continue;
					case 'n':
						result += (escaped)?"\n":"n";
						escaped = false;
						continue;
					case 'N':
						result += (escaped)?"\n":"N";
						escaped = false;
						continue;
				}

				result += chars[i];
				escaped = false;
			}

			return result;
		}


		/// <summary>
		/// Splits at each semicolon not directly after an unpaired backslash, keeping empty inner
		/// pieces but no empty last piece. "A;;B" gives A, empty, B, while "A;" gives only A and an
		/// empty string gives none.
		/// </summary>
		public static string[] SplitTextValueStructure(string text)
		{
			char[] chars = text.ToCharArray();
			ArrayList results = new ArrayList();
			bool escaped = false;
			int lastStart = 0;
			for(int i = 0; i < chars.Length; i++)
			{
				switch(chars[i])
				{
					case '\\':
						if(escaped)
							escaped = false;
						else
							escaped = true;
	
						continue;
					case ';':
						if(!escaped)
						{
							results.Add(text.Substring(lastStart,i-lastStart));
							lastStart = i+1;
						}
						continue;
				}

				escaped = false;
			}

			if(lastStart < text.Length)
				results.Add(text.Substring(lastStart));
			return (string[])results.ToArray(typeof(string));
		}


		/// <summary>
		/// Uses the same splitting rule as SplitTextValueStructure but on commas, and wraps each
		/// piece in a VCardTextValue.
		/// </summary>
		public static VCardTextValue[] SplitTextValueItems(string text)
		{
			char[] chars = text.ToCharArray();
			ArrayList results = new ArrayList();
			bool escaped = false;
			int lastStart = 0;
			int i;
			for(i = 0; i < chars.Length; i++)
			{
				switch(chars[i])
				{
					case '\\':
						if(escaped)
							escaped = false;
						else
							escaped = true;
	
						continue;
					case ',':
						if(!escaped)
						{
							results.Add(text.Substring(lastStart,i-lastStart));
							lastStart = i+1;
						}
						continue;
				}

				escaped = false;
			}

			if(lastStart < text.Length)
				results.Add(text.Substring(lastStart));
			VCardTextValue[] ret = new VCardTextValue[results.Count];
			for(i = 0; i < results.Count; i++)
				ret[i] = new VCardTextValue((string)results[i]);
			return ret; 
		}


		public static VCardTextValue GetTextValue(ref string parseLine)
		{
			return new VCardTextValue(StripTextValue(ref parseLine));
		}
		public static string StripTextValue(ref string parseLine)
		{
			string textVal = null;
			string[] types;
			ParseTypeAndTextValues(ref parseLine, out textVal, out types);
			return textVal;
		}
		/// <summary>
		/// Only the first colon divides, so the value may hold colons. E.g. ";TYPE=work,PREF:555"
		/// gives value 555 and types WORK and PREF, since types are uppercased and commas become
		/// separators. Any exception, such as on a null line, yields an empty value and no types.
		/// </summary>
		public static void ParseTypeAndTextValues(ref string parseLine, out string textVal, out string[] typeArr)
		{
			try
			{
				int pos = parseLine.IndexOf(':');
				if(pos == -1)
				{
					textVal = "";
					typeArr = new string[0];
					return;
				}
				string type = (parseLine.Substring(0,pos)).ToUpper();
				textVal = parseLine.Substring(pos+1);

				if(type.StartsWith(";TYPE="))
					type = type.Substring(6);
				else if(type.StartsWith(";"))
					type = type.Substring(1);
				type = type.Replace(",",";");
				typeArr = type.Split(';');
			}
			catch
			{
				textVal = "";
				typeArr = new string[0];
			}
		}
	}
}
