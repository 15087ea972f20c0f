/*
 * Reads and writes key/value pairs in an INI file through the Win32 private profile functions.
 * Each call targets whatever path FilePath holds at that moment. ReadValue fills a 1024-character
 * buffer and falls back to the caller's default when nothing is copied.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Drawing.Printing;
using System.Text;

namespace AcroPdfEventBridge
{
	class IniFile
	{
		[DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
		private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

		[DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
		private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

		public string FilePath;

		public IniFile(string iniFileFullPath)
		{
			FilePath = iniFileFullPath;
		}

		public void WriteValue(string Section, string Key, string Value)
		{
			WritePrivateProfileString(Section, Key, Value, FilePath);
		}

		public string ReadValue(string Section, string Key, string Default = "")
		{
			StringBuilder strTemp = new StringBuilder(1024);

			// The API gets an empty default rather than Default, so a missing key or an empty
			// value returns 0 and yields Default. Values longer than 1023 characters come back
			// truncated.
			if (GetPrivateProfileString(Section, Key, "", strTemp, 1024, FilePath) > 0)
			{
				return strTemp.ToString();
			}
			else
			{
				return Default;
			}
		}
	}
}
