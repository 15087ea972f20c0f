/*
 * Holds the three parts that locate one registry value: the hive, the subkey path under it, and
 * the value name.
 */
using Microsoft.Win32;
using System.Drawing.Printing;

namespace AcroPdfEventBridge
{
	class RegistryValueLocation
	{
		private Microsoft.Win32.RegistryHive _rootKeyName;
		private string _keyPath;
		private string _keyName;

		internal RegistryValueLocation(RegistryHive rootKeyName, string keyPath, string keyName)
		{
			Hive = rootKeyName;
			SubKey = keyPath;
			ValueName = keyName;
		}

		/// <summary>
		/// Hive, SubKey and ValueName are unvalidated wrappers over the private fields, so null or
		/// empty strings are stored as given.
		/// </summary>
		public Microsoft.Win32.RegistryHive Hive { get => _rootKeyName; set => _rootKeyName = value; }
		public string SubKey { get => _keyPath; set => _keyPath = value; }
		public string ValueName { get => _keyName; set => _keyName = value; }
	}
}
