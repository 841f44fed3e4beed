/*
 * Runs the SharePoint 2013 query tool with a command and an optional argument, and returns the
 * tool's standard output. The tool only runs when SharePoint 2013 or 2016 is detected. Any failure
 * to launch or read the tool is traced and turned into an empty string.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SourceCode.Install.Common.Classes
{
	/// <summary>
	/// Use the query tool to find SharePoint settings installed on an SP2013 environment
	/// </summary>
	public static class SharePoint2013QueryWrapper
	{
		/// <summary>
		/// Fixed once, from the working directory at the moment the class is first used, so a later
		/// change of directory does not move the tool.
		/// </summary>
		static readonly string Toolpath = Path.Combine(Environment.CurrentDirectory, "SourceCode.SharePoint2013.QueryTool.exe");

		public static string SendSharepointCommand(string command)
		{
			return SendSharepointCommand(command, string.Empty);
		}

		public static string SendSharepointCommand(string command, string args)
		{
			SC_Trace.Write("Send Sharepoint command: {0} {1}", command, args);

			SC_Trace.Write("Toolpath: {0}", Toolpath);

			// sp 2013 command
			if (SharePoint.SharePoint2013Installed)
			{
				try
				{
					SC_Trace.Write("Start tool: {0}", Toolpath);
					SC_Trace.Write("Command: {0}", command);
					SC_Trace.Write("Args: {0}", args);

					ProcessStartInfo startInfo = new ProcessStartInfo(Toolpath);

					startInfo.UseShellExecute = false;
					// The argument is quoted as one token. For example, SOLUTIONISINSTORE with "my
					// solution.wsp" becomes: SOLUTIONISINSTORE "my solution.wsp".
					startInfo.Arguments = string.IsNullOrEmpty(args) ? command : String.Format("{0} {1}", command, SharePoint.QuoteArgument(args));
					startInfo.CreateNoWindow = true;
					startInfo.WindowStyle = ProcessWindowStyle.Hidden;
					startInfo.RedirectStandardOutput = true;

					Process p = new Process
					{
						StartInfo = startInfo
					};

					p.Start();

					p.WaitForExit();

					// Unlike ExecuteLegacyUtility, the output is returned untrimmed, so it may
					// carry a trailing newline.
					var output = p.StandardOutput.ReadToEnd();

					SC_Trace.Write("Output {0}", output);

					return output;
				}
				catch (Exception ex)
				{
					// The exception is only traced, and control falls through to the empty result
					// below.
					SC_Trace.Write("Exception: {0}", ex.ToString());
				}
			}
			else
			{
				SC_Trace.Write("Sharepoint 2013 not installed, skip query tool");
			}

			return string.Empty;
		}
	}
}
