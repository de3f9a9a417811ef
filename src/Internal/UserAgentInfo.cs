using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal
{
	/// <summary>
	/// Provides information about the current process and platform for inclusion
	/// in the user agent string.
	/// </summary>
	#pragma warning disable 1591
	internal class UserAgentInfo
	{
		public const string UserAgent = "Library:dotnet";
		/// <summary>
		/// This value is built once, in the type initializer, so PName is set only as a side effect
		/// of that first initialization.
		/// </summary>
		private static readonly string AgentInfo = InitializeAgentInfo();

		public static string PName { get; private set; }

		public static string GetUserAgentInfo()
		{
			return AgentInfo;
		}

		public static string GetHostName(Logger logger)
		{
			try
			{
				return Dns.GetHostName();
			}
			catch (SocketException e)
			{
				// Environment.MachineName is only a fallback for when DNS cannot resolve the host
				// name; when both fail, null is returned.
				logger.Info("Could not get hostname with GetHostName", e);
				try
				{
					return Environment.MachineName;
				} 
				catch(InvalidOperationException ex) 
				{
					logger.Info("Could not get MachineName from environment", ex);
				}
			}
			return null;
		}

		/// <summary>
		/// The characters that act as delimiters in the agent string ('&amp;', ';', ':', '=', '?',
		/// '%') are written as '?' plus their hex code, so a value cannot end a field or a group
		/// early. '%' is escaped as well.
		/// </summary>
		private static void AppendEncoded(System.Text.StringBuilder sb, string value)
		{
			if (value == null)
			{
				return;
			}

			for (int i = 0; i < value.Length; ++i)
			{
				char ch = value[i];
				switch (ch)
				{
				case '&':
					sb.Append("?26");
					break;
				case ';':
					sb.Append("?3B");
					break;
				case ':':
					sb.Append("?3A");
					break;
				case '=':
					sb.Append("?3D");
					break;
				case '%':
					sb.Append("?25");
					break;
				case '?':
					sb.Append("?3F");
					break;
                case '<':
                case '>':
				default:
					sb.Append(ch);
					break;
				}
			}
		}

		private static string GetAssemblyTargetVersion()
		{
			TargetFrameworkAttribute att = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(TargetFrameworkAttribute), false).FirstOrDefault() as TargetFrameworkAttribute;
			string retValue = null;
			if (att != null)
			{
				retValue = att.FrameworkName;
			}

			return retValue;
		}

		private static string InitializeAgentInfo()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append("UserAgent=");
			sb.Append(UserAgent);
			sb.Append(';');

			sb.Append("Version:");
			sb.Append(VersionInfoImpl.versionString());
			sb.Append(';');

			// Since we're running in-process, these are the app & its runtime
			// versions, and the ENV info is for the app's process
			try
			{
				Process proc = Process.GetCurrentProcess();
				sb.Append("Pid:");
				sb.Append(proc.Id);
				sb.Append(';');
				sb.Append("Pname:");

                PName = proc.MainModule.ModuleName;
                AppendEncoded(sb, PName);
				sb.Append(';');
			}
			catch (Exception)
			{
				// Not a whole lot we can do in this case except be silent
			}

			try
			{
				sb.Append("CmdLine:");
				AppendEncoded(sb, Environment.CommandLine); 
				sb.Append(';');
			}
			catch (Exception)
			{
				// Not a whole lot we can do in this case except be silent
			}

			// Terminate the INFO group with a ampersand
			sb.Append('&');

			sb.Append("OS=");

			try
			{
				sb.Append("Name:");
				AppendEncoded(sb, Environment.OSVersion.Platform.ToString());
				sb.Append(';');
				sb.Append("Version:");
				AppendEncoded(sb, Environment.OSVersion.Version.ToString());
				sb.Append(';');
			}
			catch (Exception)
			{
				// Not a whole lot we can do in this case except be silent
			}

			try
			{
				// Report the 'system runtime' version - eg on XP, this will
				// be something like 2.0.50727
				sb.Append("VMVersion:");
				AppendEncoded(sb, RuntimeEnvironment.GetSystemVersion());
				sb.Append(';');
			}
			catch (Exception)
			{
				// Not a whole lot we can do in this case except be silent
			}

			// When the attribute is absent, AppendEncoded writes nothing and the field stays
			// empty.
			string targetFramework = GetAssemblyTargetVersion();
			sb.Append("TargetFramework:");
			AppendEncoded(sb, targetFramework);
			sb.Append(';');

			string runtimeVersion = Environment.Version.ToString();
			sb.Append("RuntimeVersion:");
			AppendEncoded(sb, runtimeVersion);
			sb.Append(';');

			return sb.ToString();
		}
	}
}
