/*
 * Appends timestamped lines to log files named by a prefix. The static constructor reads once from
 * appSettings whether ordinary and error logging are on, each instance resolves a directory for
 * every enabled kind, and Log routes errors to a ".error" file and everything else to a ".log"
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
	internal class Logging : ILogging
	{
		private string LogfileName = "ControlResourceHandler_";
		private string LoggingPath = string.Empty;
		private string ErrorLoggingPath = string.Empty;
		private const string DEBUG_DIR = @"C:\Debug";

		private static bool LoggingEnabled;
		private static bool ErrorLoggingEnabled;
		
		/// <summary>
		/// TryParse leaves LoggingEnabled false for a missing or invalid setting.
		/// ErrorLoggingEnabled stays true unless a valid value is read.
		/// </summary>
		static Logging()
		{
			LoggingEnabled = false;
			ErrorLoggingEnabled = true;

			Boolean.TryParse(System.Configuration.ConfigurationManager.AppSettings["Forms.Global.Logging.Enabled"], out LoggingEnabled);
			bool errorLoggingSetting;
			if (Boolean.TryParse(System.Configuration.ConfigurationManager.AppSettings["Forms.Global.ErrorLogging.Enabled"], out errorLoggingSetting))
				ErrorLoggingEnabled = errorLoggingSetting;
		}

		/// <summary>
		/// Paths are resolved only for enabled kinds, so a disabled kind keeps an empty path that
		/// WriteLog never uses.
		/// </summary>
		public Logging(string strLogFilePrefix)
		{
			this.LogfileName = strLogFilePrefix + "_";

			if (LoggingEnabled)
			{
				LoggingPath = SetLoggingPath(System.Configuration.ConfigurationManager.AppSettings["Forms.Global.Logging.FilePath"]);
			}

			if (ErrorLoggingEnabled)
			{
                ErrorLoggingPath = SetLoggingPath(System.Configuration.ConfigurationManager.AppSettings["Forms.Global.ErrorLogging.FilePath"]);
			}
		}

        public void Log(string str, EventLogEntryType type = EventLogEntryType.Information, string currentType="GENERAL")
        {
            var prefix = "INFO";
	        // With prefix "ResourceDeployer" and currentType "GENERAL" the file is
	        // "ResourceDeployer__GENERAL.log"; the doubled underscore comes from the constructor's
	        // suffix plus this format.
	        var fileName = $"{LogfileName}_{currentType}.log";
            switch (type)
            {
                case EventLogEntryType.Error:
	                prefix = "ERROR";
	                fileName = $"{LogfileName}_{currentType}.error";
	                WriteLog(ErrorLoggingEnabled, ErrorLoggingPath, fileName, prefix, str);
	                break;                               
                case EventLogEntryType.Warning:
	                prefix = "WARNING";
                    WriteLog(LoggingEnabled, LoggingPath, fileName, prefix, str);
	                break;
                default:
	                WriteLog(LoggingEnabled, LoggingPath, fileName, prefix, str);
	                break;
            }
        }

		/// <summary>
		/// Nothing is written when the directory does not exist, because it is never created here.
		/// Write failures go to Trace instead of reaching the caller.
		/// </summary>
		private void WriteLog(bool loggingEnabled, string fileDir, string fileName, string prefix, string strText)
		{
			var filePath = Path.Combine(fileDir, fileName);
            if (loggingEnabled)
            {
                try
                {
                    if (Directory.Exists(fileDir))
                    {
                        using (StreamWriter sw = new StreamWriter(filePath, true))
                        {
                            sw.WriteLine(String.Format("{0}\t{1}\t{2}", prefix, DateTime.Now.ToString("HH:mm:ss:ff"), strText));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(String.Format("{0},{1}\n{2}", DateTime.Now.ToString("o"), ex.Message, ex.StackTrace.ToString()));
                }
            }
		}

		/// <summary>
		/// A path naming an existing file resolves to that file's directory, and an existing
		/// directory is used as it is. Anything else, including an empty setting, falls back to
		/// DEBUG_DIR.
		/// </summary>
		private string SetLoggingPath(string appSettingValue)
        {
            if (!string.IsNullOrEmpty(appSettingValue))
            {
                if (File.Exists(appSettingValue))
                    return new FileInfo(appSettingValue).DirectoryName;
                else if (Directory.Exists(appSettingValue))
                    return appSettingValue;
                else
                    return DEBUG_DIR;
            }
            else
                return DEBUG_DIR;
        }
	}
}
