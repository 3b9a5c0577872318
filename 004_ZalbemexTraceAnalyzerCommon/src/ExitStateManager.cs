/*
 * Records running process IDs as value names under a current-user registry key, so a later run can
 * detect a run that ended without calling Exit. Start adds the current ID, Exit removes it,
 * ClearLog removes all IDs, and IncorrectlyTerminated reports whether any recorded ID is no longer
 * a running process. Set RegistryKey before any other call.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace Zalbemex.TraceAnalyzer.Common
{
	public class ExitStateManager
	{
		private static string _regKey = ""; 
		public static void Start()
		{
			RegistryKey reg =Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_regKey);

			// The value name is the process ID and the data is empty, because only the name's
			// presence is checked.
			reg.SetValue(Process.GetCurrentProcess().Id.ToString(),"");
			reg.Flush();
			reg.Close();
		}

		public static void ClearLog()
		{
			RegistryKey reg =Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_regKey);
			string[] vals=reg.GetValueNames();
			foreach(string val in vals)
			{
				reg.DeleteValue(val);
			}
			reg.Flush();
			reg.Close();
		}
                
		public static void Exit()
		{
			RegistryKey reg =Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_regKey);
			// DeleteValue throws if the value is missing, so calling Exit without a prior Start
			// fails.
			reg.DeleteValue(Process.GetCurrentProcess().Id.ToString());

			reg.Flush();
			reg.Close();
		}

		public static string RegistryKey
		{
			get{ return _regKey;} 
			set{ _regKey=value;} 
		}

		/// <summary>
		/// CreateSubKey makes the key if it is absent, so reading this property can write to the
		/// registry.
		/// </summary>
		public static bool IncorrectlyTerminated
		{
			get
			{
				RegistryKey reg =Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_regKey);
				string[] vals=reg.GetValueNames();
				// Taken once, before the loop; an ID reused by an unrelated process counts as
				// still running.
				Process[] processes = Process.GetProcesses();
				foreach(string pid in vals)
				{
					bool foundPid=false;
					foreach(Process process in processes)
					{
						string currPid = process.Id.ToString();
						if(currPid==pid)
						{
							foundPid=true;
							break;
						}
					}
					if(!foundPid)
					{
						reg.Close();
						return true;
					}
				}
				reg.Close();
				return false;
			}
		}
	}
}
