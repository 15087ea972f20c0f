/*
 * Gathers process, machine and account details for support logging. GetUserName reads the current
 * Windows identity, GetSystemInfoLines formats version, environment and process data into lines,
 * and WriteSystemInfo sends those lines to the shared SupportLogger. Exceptions are caught and
 * logged rather than thrown, so callers get an empty result instead of an error.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Security.Principal;
using static AcroPdfEventBridge.StringResources;

namespace AcroPdfEventBridge
{
	internal class SystemInfo
	{
		public static string GetUserName()
		{
			SupportLogger.Instance.Log(Get(9383), LogLevel.Info);

			string userName = "";
			string domainName = "";

			try
			{
				System.Security.Principal.WindowsIdentity wi = System.Security.Principal.WindowsIdentity.GetCurrent();

				// When the name contains the resource string, only the second backslash-separated
				// segment is kept, so a name like A\B yields B; otherwise the whole name is
				// returned.
				if (wi.Name.Contains(Get(767)))
				{
					userName = wi.Name.Split('\\')[1];
				}
				else
				{
					userName = wi.Name;
				}
			}
			catch (Exception e)
			{
				// On failure userName stays empty, and the empty string is returned.
				SupportLogger.Instance.Log(Get(9432) + e.Message, LogLevel.Error);
			}

			SupportLogger.Instance.Log(Get(9491) + userName + Get(9548) + domainName + Get(9569), LogLevel.Info);
			return userName;
		}

		internal static List<String> GetSystemInfoLines()
		{
			SupportLogger.Instance.Log(Get(9580), LogLevel.Info);

			try
			{
				FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
				// Each header line formats a resource template with one value, except the runtime
				// line, which takes major and minor; the last entry is a plain resource string.
				List<String> lines = new List<String> {
						String.Format(Get(2620), versionInfo.ProductVersion),
						String.Format(Get(2659), Environment.CommandLine),
						String.Format(Get(2692), Environment.CurrentDirectory),
						String.Format(Get(2733), Environment.OSVersion),
						String.Format(Get(9633), Environment.ProcessorCount),
						String.Format(Get(9670), Environment.WorkingSet),
						String.Format(Get(9789), Environment.UserName),
						String.Format(Get(9814), Environment.SystemDirectory),
						String.Format(Get(9853), Environment.MachineName),
						String.Format(Get(9884), Environment.TickCount),
						String.Format(Get(9911), Environment.UserDomainName),
						String.Format(Get(2929), Environment.UserInteractive),
						String.Format(Get(9948), Environment.Version.Major, Environment.Version.Minor),
						Get(10013),
                    };
				// One line per environment variable is appended after the header, in the
				// dictionary's enumeration order.
				IDictionaryEnumerator ide = Environment.GetEnvironmentVariables().GetEnumerator();
				while (ide.MoveNext())
				{
					lines.Add(String.Format(Get(3696), ide.Key, ide.Value));
				}
				SupportLogger.Instance.Log(Get(10056), LogLevel.Info);

				return lines;
			}
			catch (Exception e)
			{
				// Any exception discards the lines built so far, so the caller gets an empty list.
				SupportLogger.Instance.Log(Get(10105) + e.Message, LogLevel.Error);
			}

			return new List<String>();
		}

		internal static void WriteSystemInfo(LogLevel level)
		{
			SupportLogger.Instance.Log(Get(3790), LogLevel.Info);

			// Lines go out at the caller's level, while the start and end markers stay at Info.
			foreach (string s in GetSystemInfoLines())
			{
				SupportLogger.Instance.Log(s, level);
			}

			SupportLogger.Instance.Log(Get(3847), LogLevel.Info);
		}
	}
}
