/*
 * Reads the database path from a fixed HKEY_LOCAL_MACHINE key.
 */
using System;
using Microsoft.Win32;

namespace klconvert
{
	/// <summary>
	/// Retrieves database information from the registry.
	/// </summary>
	public class klregistry
	{
		public klregistry()
		{
		}

		public string getDbFile()
		{
			try
			{
				RegistryKey rk;
				rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\DorvoRio\CurrentDB");
				// A missing key or value causes a null dereference, which the catch turns into an
				// empty string.
				return rk.GetValue("path").ToString();
			}
			catch(Exception)
			{
				return String.Empty;
			}
		}
	}
}
