/*
 * Holds the installer's shared helpers in three areas: a static log front end that caches messages
 * in memory until a file logger runs and then replays them, a SQL Server script runner, and
 * machine probes that read WMI and the registry. SourceCodeLog keeps one shared Logger and one
 * shared message list. StartLogging with a path and file name must run before messages reach a
 * file, and it flushes the cache itself. SQLExecuter substitutes installer variables into script
 * text, resolves bracketed ID tokens by querying the database, and runs scripts either through SMO
 * inside an optional transaction or through a plain SqlCommand. SysInfo builds
 * OperatingSystemInfo, ComputerSystemInfo and ProcessorInfo, each of which fills its string
 * properties from WMI property lists when it is constructed.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using System.Data;
using System.Data.SqlClient;
using System.Management;
using Microsoft.Win32;
using SourceCode.Install.Common.Classes;
using SourceCode.Logging;
using SourceCode.Logging.Extension;
using SourceCode.Install;

#endregion

namespace SourceCode.Install.Common
{
	/// <summary>
	/// Every member is static, so all callers in the process share one logger, one cache and the
	/// same error and warning flags.
	/// </summary>
	public class SourceCodeLog
	{
		public static int iErrorLevel = 0;
		/// <summary>
		/// Set to true whenever an error or exception is written to the logger, and never reset
		/// here; messages still waiting in the cache do not set it until they are replayed.
		/// </summary>
		public static bool bErrors = false;
		/// <summary>
		/// Set to true only when a warning is actually written to the logger, including errors
		/// downgraded to warnings by LogMsg.
		/// </summary>
		public static bool bWarning = false;

		/// <summary>
		/// Stays null until a StartLogging overload gets as far as constructing the Logger; each
		/// later StartLogging call replaces it.
		/// </summary>
		private static Logger scLog;
		/// <summary>
		/// Holds CachedMsg entries in arrival order; every add and the replay in
		/// dumpCachedLogWorker lock on this list itself.
		/// </summary>
		private static ArrayList _logMessages = new ArrayList();

		/// <summary>
		/// Holds either an exception (Except is non-null) or a source, text and level;
		/// dumpCachedLogWorker chooses which LogMsg overload to replay through by testing Except.
		/// </summary>
		private class CachedMsg
		{
			private Exception _excep = null;
			private string _src;
			private string _msg;
			private MSG_ID _msgId;

			public CachedMsg(string src, string msg, MSG_ID msgId)
			{
				this._src = src;
				this._msg = msg;
				this._msgId = msgId;
			}

			public CachedMsg(Exception excep)
			{
				this._excep = excep;
			}

			public Exception Except
			{
				set
				{ this._excep = value; }
				get
				{ return this._excep; }
			}

			public string Src
			{
				set
				{ this._src = value; }
				get
				{ return this._src; }
			}

			public string Msg
			{
				set
				{ this._msg = value; }
				get
				{ return this._msg; }
			}

			public MSG_ID MsgId
			{
				set
				{ this._msgId = value; }
				get
				{ return this._msgId; }
			}

		}

		private static string _logFileName = null;
		public static string LogFileName
		{
			set
			{ _logFileName = value; }
			get
			{
				// With no stored name, this asks the logger's FileExtension, which needs scLog to
				// exist and to have been given that extension by the two-argument StartLogging.
				if (string.IsNullOrEmpty(_logFileName))
				{
					FileExtension fe = scLog.GetExtension("FileExtension") as FileExtension;
					return fe.LogFileName;
				}
				else
					return _logFileName;
			}
		}

		/// <summary>
		/// Only the first five members are distinct values, and LogMsg switches on these five, so
		/// an alias such as Warning is written exactly like MSG_WARNING.
		/// </summary>
		public enum MSG_ID
		{
			MSG_INFO,
			MSG_WARNING,
			MSG_ERROR,
			MSG_EXCEPTION,
			MSG_CANCEL,
			// The names the setup manager (137) logs with; MSG_ID is never written out by name.
			NONE = MSG_INFO, INFO = MSG_INFO, Info = MSG_INFO, Information = MSG_INFO, MsgInfo = MSG_INFO, COMPONENT_START = MSG_INFO,
			WARNING = MSG_WARNING, Warning = MSG_WARNING, MsgWarning = MSG_WARNING, MINOR_EXCEPTION = MSG_WARNING,
			ERROR = MSG_ERROR, Error = MSG_ERROR, ErrorMsg = MSG_ERROR, MsgError = MSG_ERROR,
			CRITICAL_EXCEPTION = MSG_EXCEPTION
		}

		/// <summary>
		/// Configures the logger only from ConfigLogger.config in the current working directory;
		/// unlike the other overload it adds no file extension and does not replay cached messages,
		/// and any failure is swallowed.
		/// </summary>
		public static void StartLogging()
		{
			try
			{
				scLog = new Logger(Path.Combine(System.Environment.CurrentDirectory, "ConfigLogger.config"));
				scLog.StartLogger();
			}
			catch { }
		}

		public static void StartLogging(string sPathToLog, string sFileName)
		{
			try
			{
                // The whole folder chain is created first so the file extension has somewhere to
                // write.
                if (!Directory.Exists(sPathToLog))
                    CreateDirectory(sPathToLog);

				scLog = new Logger(Path.Combine(System.Environment.CurrentDirectory, "ConfigLogger.config"));
				// The extension is given its properties and initialized before it is added and
				// before the logger starts.
				IExtension ext = scLog.CreateExtension("FileExtension", "SourceCode.Logging.Extension.FileExtension", null);

				ext.SetProperty("LogFileName", sFileName);
				ext.SetProperty("LogFilePath", sPathToLog);
                ext.SetProperty("HashAlgorithm", "CRC32");
				ext.Init();
				scLog.AddExtension(ext);

				// Routes the Default location to the file extension at Debug severity.
				scLog.AddLogLocation("Default", "FileExtension", true, Severity.Debug);
				// Once the logger starts, IsLoggingOn returns true, so the synchronous
				// DumpCachedLog(false) below writes cached messages straight to the file instead
				// of caching them again; if any earlier step throws, the catch leaves the cache
				// untouched.
				scLog.StartLogger();

				//Save and return the file name:
				_logFileName = (ext.GetProperty("LogFileName")).ToString();

				//Now dump everything from the memory log into this normal one
				DumpCachedLog(false);
			}
			catch { }
		}

		/// <summary>
		/// Builds the path one segment at a time, e.g. "C:\Logs\Setup" splits into "C:", "Logs" and
		/// "Setup" and creates "C:\Logs" and then "C:\Logs\Setup"; the first segment is never
		/// created itself.
		/// </summary>
		private static void CreateDirectory(string sPath)
		{
			//assuming no server path
			string[] sPathParts = (sPath.Split('\\'));
			string sCurrPath = sPathParts[0];
			for (int i = 1; i < sPathParts.Length; i++)
			{
				sCurrPath += @"\" + sPathParts[i];
				if (!Directory.Exists(sCurrPath))
					Directory.CreateDirectory(sCurrPath);
			}
		}

		/// <summary>
		/// Returns "" when no logger was created; after the one-argument StartLogging it returns
		/// _logFileName, which that overload never sets.
		/// </summary>
		public static string GetLogFileName()
		{
			if (scLog == null)
				return "";
			else
				return _logFileName;
		}

		/// <summary>
		/// scLog is kept after stopping, and IsLoggingOn still returns true for a Stopped logger,
		/// so later messages go to scLog rather than into the cache.
		/// </summary>
		public static void StopLogging()
		{
			try
			{
				if (scLog != null)
					scLog.StopLogger();
			}
			catch { }
		}

		/// <summary>
		/// Will log a message if the logging is running.  This may be as a part of an External Process (AKA 'popup')
		/// or simply on the 'main' program.  If logging is not yet running, we will cache it until we can dump it.
		/// </summary>
		/// <param name="sSource"></param>
		/// <param name="sMsg"></param>
		/// <param name="iType"></param>
		public static void LogMsg(string sSource, string sMsg, MSG_ID iType)
		{
			// Callers need not know whether logging has started: messages are cached only while
			// IsLoggingOn is false.
			if (IsLoggingOn())
				LogMsg(sSource, sMsg, iType, false);
			else
				LogMsg(sSource, sMsg, iType, true);
		}

		public static void LogMsg(string sSource, string sMsg, MSG_ID iType, bool isCached)
		{
			if (iType == MSG_ID.MSG_ERROR)
			{
                // An error whose text contains this message, compared case-insensitively, is
                // downgraded to a warning before it is cached or written, so it sets bWarning
                // instead of bErrors.
                foreach (string ExceptionKey in new string[] { "Error 1316.A network error occurred while attempting to read from the file" })
				{
					if (sMsg.ToUpper().Contains(ExceptionKey.ToUpper()))
					{
						iType = MSG_ID.MSG_WARNING;
						break;
					}
				}
			}

			// Caching needs both the flag and logging being off; passing true while logging is on
			// writes directly, and passing false while scLog is null drops the message.
			if (isCached && !IsLoggingOn()) //cache it
			{
				lock (_logMessages)
				{
					_logMessages.Add(new CachedMsg(sSource, sMsg, iType));
					SC_Trace.Write("Logged Message: {0}", sMsg);
				}
			}
			else
			{
				if (scLog != null)
				{
                    // INFO, WARNING and ERROR pass category "15" and separate event numbers, while
                    // EXCEPTION and CANCEL use the shorter overload without them.
                    switch (iType)
                    {
                        case MSG_ID.MSG_INFO:
                            scLog.LogInfoMessage(sSource, "INFO", sMsg, "15", 15001);
                            SC_Trace.Write("Logged Message: {0}", sMsg);
                            break;
                        case MSG_ID.MSG_WARNING:
                            bWarning = true;
                            scLog.LogWarningMessage(sSource, "WARNING", sMsg, "15", 15003);
                            SC_Trace.WriteWarning(sMsg);
                            break;
                        case MSG_ID.MSG_ERROR:
                            bErrors = true;
                            scLog.LogErrorMessage(sSource, "ERROR", sMsg, "15", 15002);
                            SC_Trace.WriteError(sMsg);
                            break;
                        case MSG_ID.MSG_EXCEPTION:
                            bErrors = true;
                            scLog.LogErrorMessage(sSource, "EXCEPTION", sMsg);
                            SC_Trace.Write("Logged Exception: {0}", sMsg);
                            break;
                        // A cancel is logged at info level and sets neither flag.
                        case MSG_ID.MSG_CANCEL:
                            scLog.LogInfoMessage(sSource, "CANCEL", sMsg);
                            SC_Trace.Write("Logged Cancel: {0}", sMsg);
                            break;
                    }
				}
			}
		}

		/// <summary>
		/// Will log an exception in the log if the logging is running.  This may be as a part of an External Process (AKA 'popup')
		/// or simply on the 'main' program.  Otherwise, it will add it to a cache until logging starts.
		/// </summary>
		/// <param name="eException">The exception to log</param>
		public static void LogMsg(Exception eException)
		{
			// Passes false, so an exception raised before scLog exists is dropped rather than
			// cached; if scLog exists but is not running, the formatted text still reaches the
			// cache through the three-argument LogMsg.
			LogMsg(eException, false);
		}

		public static void LogMsg(Exception eException, bool isCached)
		{
			if (isCached)
			{
				lock (_logMessages)
				{
					_logMessages.Add(new CachedMsg(eException));
				}
			}
			else
			{
				if (scLog != null)
				{
					string sMsg = "Exception Messages: {0} - StackTrace: {1}";
					// Messages are listed innermost first, e.g. "Load failed" wrapping "File
					// missing" gives "Exception Messages: File missing, Load failed - StackTrace:
					// ...".
					sMsg = string.Format(sMsg, getExceptionMessages(eException), eException.StackTrace);
					LogMsg(eException.Source, sMsg, MSG_ID.MSG_EXCEPTION);
				}
			}
		}
		/// <summary>
		/// Recurses into InnerException before appending its own message, so the deepest message
		/// leads and each outer one follows after ", ".
		/// </summary>
		private static string getExceptionMessages(Exception ex)
		{
			string sMsgs = string.Empty;
			if (ex.InnerException != null)
				sMsgs += getExceptionMessages(ex.InnerException) + ", ";

			sMsgs += ex.Message;

			return sMsgs;
		}

		/// <summary>
		/// Returns true for any of the four listed worker states and false when scLog is null or in
		/// any other state.
		/// </summary>
		public static bool IsLoggingOn()
		{
			if (scLog != null)
			{
				if (scLog.RunningState == Logger.WorkerState.Starting)
					return true;
				else if (scLog.RunningState == Logger.WorkerState.Running)
					return true;
				else if (scLog.RunningState == Logger.WorkerState.Stopping)
					return true;
				else if (scLog.RunningState == Logger.WorkerState.Stopped)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The parameterless form replays on a new thread and returns before the replay finishes.
		/// </summary>
		public static void DumpCachedLog() { DumpCachedLog(true); }
		public static void DumpCachedLog(bool async)
		{
			if (async)
			{
				//a new, async thread
				System.Threading.Thread t = new System.Threading.Thread(dumpCachedLogWorker);
				t.Start();
			}
			else
			{
				dumpCachedLogWorker();
			}
		}

		public static void dumpCachedLogWorker()
		{
			// Count is read outside the lock as a quick exit; messages added after this read wait
			// on the lock.
			if (_logMessages.Count > 0)
			{
				lock (_logMessages)
				{
					foreach (CachedMsg o in _logMessages)
					{
						// Cached exceptions are formatted only now, by LogMsg(Exception); text
						// messages keep the level they were cached with.
						if (o.Except != null)
							LogMsg(o.Except);
						else
							LogMsg(o.Src, o.Msg, o.MsgId);
					}
					// Clearing inside the same lock means no message cached by another thread can
					// arrive between the replay and the clear and be lost.
					_logMessages.Clear(); //now clear
				}
			}
		}
	}

	/// <summary>
	/// Provides the ability to execute SQL scripts
	/// </summary>
	public class SQLExecuter
	{
		/// <summary>
		/// Both SMO's StatementTimeout and SqlCommand.CommandTimeout are in seconds, so each script
		/// may run for up to two hours.
		/// </summary>
		private const int SQLTIMEOUT = 7200;
		/// <summary>
		/// Read only by ExecuteSQLScriptEx, which wraps the whole script in one transaction when
		/// this is true; the parameterless constructor passes true.
		/// </summary>
		private readonly bool _transactional = true;

		public SQLExecuter() : this(true) { }

		public SQLExecuter(bool transactional)
		{
			_transactional = transactional;
		}

		/// <summary>
		/// Using SMO we execute SQL script file with variable substitution within it.
		/// </summary>
		/// <param name="sScript">The Script to execute</param>
		/// <param name="sConnection">The Connection string to use</param>
		/// <param name="aVarSubs">Dictionary of variables and their values</param>
		public void ExecuteSQLScriptEx(string sScript, string sConnection, Dictionary<string, string> aVarSubs, string path, string logDir)
		{
			// Pooling is switched off, so closing a connection here really closes it; the same
			// rebuild is done in the other execute methods.
			SqlConnectionStringBuilder conString = new SqlConnectionStringBuilder(sConnection);
			conString.Pooling = false;

			sConnection = conString.ConnectionString;

			Exception ex = null;
			string ex_Msg = string.Empty;
			bool hasException = false;

			SC_Trace.Write("Variables list count: " + aVarSubs.Count);
			SC_Trace.Write("Replacing variables in script...");

			// Keys are replaced as plain text in dictionary order, so when one key is a substring
			// of another (e.g. "Db" and "DbName"), that order decides what the script ends up
			// containing.
			foreach (string key in aVarSubs.Keys)
			{
				//The machine variable is not a replaceable script variable, it is used to hold the current machine (and is not part of the install)
				if (!SC_Product.EncryptedVariables.Contains(key) && !key.Equals(SC_Product.MachineVariable, System.StringComparison.OrdinalIgnoreCase))
					sScript = sScript.Replace(key, aVarSubs[key]);
			}

			SC_Trace.Write("Finished replacing variables in script.");

			// The snapshot also has every key that starts with "[" and ends with "]" replaced,
			// including keys the loop above skipped, so the saved file can differ from the text
			// that is executed.
			var scriptSnapshot = ReplaceVars(sScript, aVarSubs);

			if (!string.IsNullOrEmpty(path))
			{
				saveScriptSnapshot(path, scriptSnapshot);
			}

			if (!Directory.Exists(logDir))
			{
				Directory.CreateDirectory(logDir);
			}

			// Day, hour, minute and second are joined without padding, e.g. day 5 at 14:03:09
			// gives "ScriptErrors-51439.txt".
			var i = String.Format("ScriptErrors-{0}{1}{2}{3}.txt", DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
			var baseId = Path.Combine(logDir, i);
			var id = baseId;
			var ic = 1;
			// On a name clash, _1, _2 and so on are added before the extension until a free name
			// is found.
			while (File.Exists(id))
			{
				id = Path.Combine(Path.GetDirectoryName(baseId),
					Path.GetFileNameWithoutExtension(baseId) + "_" + ic + Path.GetExtension(baseId));
				ic++;
			}

			// The error file is created before running and is deleted in the finally block when
			// nothing failed, so only failed runs leave one behind.
			StreamWriter sr = new StreamWriter(id);
			try
			{
                // Unlike ExecuteSQLScript, this runs through SMO's ServerConnection, whose
                // ExecuteNonQuery accepts scripts split into batches by GO.
                Microsoft.SqlServer.Management.Smo.Server svr = new Microsoft.SqlServer.Management.Smo.Server(
					new ServerConnection(new SqlConnection(conString.ConnectionString)));

				svr.ConnectionContext.StatementTimeout = SQLTIMEOUT;

				SC_Trace.Write("Executing script...");
				int result = 0;
				// With a transaction, every batch commits or rolls back together.
				if (_transactional)
					svr.ConnectionContext.BeginTransaction();
				try
				{
					result = svr.ConnectionContext.ExecuteNonQuery(sScript);
					if (_transactional)
						svr.ConnectionContext.CommitTransaction();
				}
				catch (Exception exe)
				{
					if (_transactional)
						svr.ConnectionContext.RollBackTransaction();
					SC_Trace.WriteUnindent("Finished executing scripts. Exception occurred. Successfully rolled back.");
					hasException = true;

					//Log exception
					sr.WriteLine("File: " + path);
					sr.WriteLine("ConnectionString: " + MaskConnectionString(sConnection));
					sr.WriteLine("____________________________________________________________________");
					sr.WriteLine("Exception: " + exe.Message);
					sr.WriteLine("Inner Exception: " + (exe.InnerException != null ? exe.InnerException.Message : string.Empty));
					sr.WriteLine("____________________________________________________________________");
					sr.WriteLine(sScript);
					sr.WriteLine("____________________________________________________________________");

					//Replace our return values
					ex = exe;
					ex_Msg += exe.Message;
					throw new Exception(exe.Message, exe);
				}
				SC_Trace.Write("Finished executing script. Result = " + result);
				return;
			}
			catch (Exception ie)
			{
				hasException = true;

				//Log exception
				sr.WriteLine("File: " + path);
				sr.WriteLine("ConnectionString: " + MaskConnectionString(sConnection));
				sr.WriteLine("____________________________________________________________________");
				sr.WriteLine("Exception: " + ie.Message);
				sr.WriteLine("Inner Exception: " + (ie.InnerException != null ? ie.InnerException.Message : string.Empty));
				sr.WriteLine("____________________________________________________________________");

				//Replace our return values
				ex = ie;
				ex_Msg += ie.Message;
				throw;
			}
			finally
			{
				sr.Close();
				sr.Dispose();

				// Runs after the outer catch's rethrow, and on success after the return above; on
				// failure it throws a new Exception carrying ex_Msg with the last caught exception
				// as InnerException, and that is the exception callers receive.
				if (hasException)
					throw new Exception(ex_Msg, ex);
				else if (File.Exists(id))
					File.Delete(id);
			}
		}

		/// <summary>
		/// Rebuilds the string with any password replaced by asterisks; an unparseable string
		/// yields "" rather than an exception, so trace and error-file lines never fail on it.
		/// </summary>
		private static string MaskConnectionString(string connectionString)
		{
			try
			{
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
				if (!string.IsNullOrEmpty(builder.Password))
					builder.Password = "********";
				return builder.ConnectionString;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Creates the target folder, writes the snapshot and swallows any write error, then traces
		/// the result of ZipString.ZipFile on the written path.
		/// </summary>
		private void saveScriptSnapshot(string path, string scriptSnapshot)
		{
			SC_Trace.Write("Save script snapshot");

			var dir = Path.GetDirectoryName(path);

			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}

			StreamWriter writer = null;
			try
			{
				writer = new StreamWriter(path);
				writer.Write(Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(scriptSnapshot)));
			}
			catch
			{
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
					writer.Dispose();
				}
			}

			SC_Trace.Write("<Snapshot>{0}</Snapshot>", ZipString.ZipFile(path));
		}

		/// <summary>
		/// Using SqlConnection we execute SQL script file on the DB.
		/// </summary>
		/// <param name="sScript">The Script to execute</param>
		/// <param name="sConnection">The Connection string to use</param>
		/// <remarks>
		/// Make sure the script does not contain "GO" statements
		/// </remarks>
		public void ExecuteSQLScript(string sScript, string sConnection)
		{
			// The whole script text is traced as given; only the connection string is masked.
			SC_Trace.WriteIndent("Executing DB Script: {0}", sScript);
			SC_Trace.Write("Connection string: {0}", MaskConnectionString(sConnection));

			SqlConnectionStringBuilder conString = new SqlConnectionStringBuilder(sConnection);
			conString.Pooling = false;

			sConnection = conString.ConnectionString;

			using (SqlConnection myConnection = new SqlConnection(sConnection))
			{
				try
				{
					myConnection.Open();

					SqlCommand myCommand = myConnection.CreateCommand();
					myCommand.CommandTimeout = SQLTIMEOUT;
					myCommand.Connection = myConnection;
					try
					{
						// The whole text goes to the server as one batch; GO is a separator for
						// client tools, not T-SQL, so a script containing it fails here.
						myCommand.CommandText = sScript;
						myCommand.ExecuteNonQuery();
						SC_Trace.Write("Script executed successfuly");
					}
                    catch (Exception e)
                    {
                        // Each failure is wrapped twice on the way out: the outer catch wraps this
                        // exception again, so the original error ends up two InnerException levels
                        // down.
                        throw new Exception(e.Message, e);
                    }
                    finally
                    {
                        myCommand.Dispose();
                    }
                }
				catch (Exception ex)
				{
					SC_Trace.Write(
						"Exception thrown while trying to execute script. Exception: {0}", ex.Message);
					throw new Exception(ex.Message, ex);
				}
				finally
				{
					// Closes explicitly in finally; the surrounding using also disposes the
					// connection.
					myConnection.Close();
				}
			}
			SC_Trace.WriteUnindent("Done executing script.");
		}

		/// <summary>
		/// Replaces the variables in a script
		/// </summary>
		/// <param name="sString">The script</param>
		/// <param name="aReplaceVars">The dictionary that hold the variables and new values to replace with</param>
		/// <returns>A string where the variables are replaced</returns>
		private string ReplaceVars(string sString, Dictionary<string, string> aReplaceVars)
		{
			// Only keys written as "[name]" are substituted; any other key is left alone.
			foreach (KeyValuePair<string, string> kvp in aReplaceVars)
			{
				if (kvp.Key.StartsWith("[")
					&& kvp.Key.EndsWith("]"))
				{
					sString = sString.Replace(kvp.Key, kvp.Value);
				}
			}
			return sString;
		}

		/// <summary>
		/// Replaces bracketed ID tokens in the script with numbers read from the database; the
		/// connection is opened and closed separately for each token.
		/// </summary>
		public string ReplaceIDTokens(string script, string connectionstring)
		{
			// Matches "[" plus at least one non-whitespace character plus "]", and the greedy \S+
			// runs to the last "]" before whitespace, so "[A][B]" is one match; a plain identifier
			// such as "[dbo]" has no ":" and is skipped below.
			foreach (string value in
				Regex.Matches(script, @"\[\S+]").Cast<Match>().Select(match => match.Value).ToList())
			{
				// The token is uppercased as a whole, so table names, column names and looked-up
				// values are all uppercase, e.g. "[GetID:dbo|Users]" gives tags "GETID" and
				// "DBO|USERS".
				string[] tags = value.ToUpper().Trim(new[] { '[', ']' }).Split(new[] { ':' });
				if (tags.Length > 1)
				{
					// The second tag must have at least two parts separated by "|": "DBO|USERS"
					// becomes "[DBO].[USERS]"; with no "|" the format call has no {1} argument and
					// throws.
					string tableName = String.Format("[{0}].[{1}]", tags[1].Split(new[] { '|' }));
					string cmd = string.Format("SELECT MAX(ID) FROM {0}", tableName);
					var parameters = new List<SqlParameter>();

					// Joins extra ":" pieces back onto the second tag, so a FINDID value
					// containing colons survives the split.
					if (tags.Length > 2)
					{
						for (int i = 2; i < tags.Length; i++)
						{
							tags[1] += ":" + tags[i];
						}
					}

					// FINDID takes the form "[FINDID:schema|table>col=value&col=value]" and
					// selects the ID of the row matching every column condition.
					if (tags[0].Equals("FINDID"))
					{
						string[] tag = tags[1].Split(new[] { '>' });
						tableName = String.Format("[{0}].[{1}]", tag[0].Split(new[] { '|' }));
						var columns = tag[1].Split(new[] { '&' });
						var d = new List<string[]>();

						foreach (string column in columns)
						{
							var c = column.Split(new[] { '=' });
							for (int i = 0; i < c.Length; i++)
							{
								if (c[i].StartsWith("FINDID"))
								{
									// A nested FINDID inside a value writes "$" for ":", "%" for
									// ">", "^" for "|" and "*" for "="; these are decoded and
									// resolved recursively, and the ID found becomes this column's
									// value.
									c[i] = ReplaceIDTokens("[" + c[i].Replace('$', ':').Replace('%', '>').Replace('^', '|').Replace('*', '=') + "]", connectionstring);
								}
							}
							d.Add(c);
						}

						var qb = new StringBuilder();
						qb.AppendFormat("SELECT ID FROM {0} WHERE ", tableName);
						foreach (string[] item in d)
						{

							// A value of NULL (any case, after uppercasing) becomes "IS NULL",
							// since "= NULL" matches no rows in SQL.
							if (item[1] == "NULL")
								qb.AppendFormat("{0} IS NULL", item[0]);
							else
							{
								// Other values become parameters @p0, @p1 and so on, in column
								// order.
								string parameterName = "@p" + parameters.Count;
								qb.AppendFormat("{0} = {1}", item[0], parameterName);
								parameters.Add(new SqlParameter(parameterName, item[1]));
							}
							// Compares array references, so " AND " goes between conditions and
							// not after the last one.
							if (item != d.Last())
							{
								qb.Append(" AND ");
							}
						}
						cmd = qb.ToString();
					}

					int id;
					using (var conn = new SqlConnection(connectionstring))
					{
						// An open failure is outside the try below, so it propagates to the caller
						// instead of falling back to 0.
						conn.Open();

						SqlCommand selCmd = conn.CreateCommand();
						selCmd.Connection = conn;
						try
						{
							selCmd.CommandText = cmd;
							selCmd.Parameters.AddRange(parameters.ToArray());
							SC_Trace.Write("Get ID, script: {0}", cmd);
							SqlDataReader reader = selCmd.ExecuteReader();
							reader.Read();
							// A failed query falls back to 0: with no matching row, Read returns
							// false and reader[0] throws; on an empty table MAX(ID) is NULL,
							// ToString gives "", and int.Parse throws, so GETID then yields 1.
							id = int.Parse(reader[0].ToString());
							SC_Trace.Write("Found id: {0}", id);
						}
						catch (Exception)
						{
							SC_Trace.Write("Could not detect ID, using 0");
							id = 0;
						}
						finally
						{
							conn.Close();
						}
					}

					// GETID adds 1 to the maximum ID, BEFORELASTID subtracts 1, and any other
					// operation, FINDID included, uses the ID as found.
					if (tags[0].Equals("GETID"))
					{
						SC_Trace.Write("Add 1 to id");
						id++;
					}
					if (tags[0].Equals("BEFORELASTID"))
					{
						SC_Trace.Write("Remove 1 from id");
						id--;
					}
					// Every occurrence of the token is replaced; when the same token is matched
					// again later, the replacement finds nothing and changes nothing.
					script = script.Replace(value, id.ToString());
				}
			}

			return script;
		}

		//will execute the sqlcommands
		//Make sure the script does not contain "GO" statements
		public string ExecuteSQLScriptWithOutput(string script, string connectionString, string returnColumn)
		{
			// Returns the named column of the first row, or "" when there are no rows or when any
			// error occurs, which is traced and not thrown.
			SC_Trace.Write("ExecuteSQLScriptWithOutput");
			SC_Trace.Write("script: {0}", script);
			SC_Trace.Write("connectionString: {0}", MaskConnectionString(connectionString));
			SC_Trace.Write("returnColumn: {0}", returnColumn);

			SqlConnectionStringBuilder conString = new SqlConnectionStringBuilder(connectionString);
			conString.Pooling = false;

			connectionString = conString.ConnectionString;

			using (SqlConnection myConnection = new SqlConnection(connectionString))
			{
				try
				{
					myConnection.Open();
					SqlCommand myCommand = myConnection.CreateCommand();
					myCommand.CommandTimeout = SQLTIMEOUT;
					myCommand.Connection = myConnection;
					myCommand.CommandText = script;

					SqlDataReader dr = myCommand.ExecuteReader();
					while (dr.Read())
					{
						SC_Trace.Write("Got results");
						// Returns from inside the loop, so only the first row is read; a column
						// name that does not exist throws and ends in the catch, which returns "".
						return dr[returnColumn].ToString();
					}
				}
				catch (Exception ex)
				{
					SC_Trace.Write("Error getting sql command: {0}", ex.ToString());
				}
				finally
				{
					myConnection.Close();
				}
			}

			SC_Trace.Write("No results found");
			return String.Empty;
		}
	}

	/// <summary>
	/// Provides information about machine properties
	/// </summary>
	public class SysInfo
	{
		/// <summary>
		/// All three are filled by Load, which the constructor calls.
		/// </summary>
		private OperatingSystemInfo _OSInfo = null;
		private ComputerSystemInfo _SYSInfo = null;
		private ProcessorInfo _processor = null;
		public static bool Net4
		{
			get
			{
				try
				{
					// Returns true only when this registry key exists; a missing key or any
					// registry error gives false.
					if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full") != null)
					{
						SC_Trace.Write("Found .Net 4 registry key.");
						return true;
					}
					else
					{
						SC_Trace.Write("Could not find .Net 4 registry key.");
					}
				}
				catch
				{
					return false;
				}
				return false;
			}
		}

		/// <summary>
		/// Constructing runs every WMI query of the three info classes, so it can take noticeable
		/// time.
		/// </summary>
		public SysInfo()
		{
			this.Load();
		}

		/// <summary>
		/// Contains information about the underlying Operating System
		/// </summary>
		public OperatingSystemInfo OSInfo
		{
			get { return this._OSInfo; }
		}

		/// <summary>
		/// Contains information about the Computer Management system
		/// </summary>
		public ComputerSystemInfo SYSInfo
		{
			get { return this._SYSInfo; }
		}

		/// <summary>
		/// Returns information about the underlying processor.
		/// </summary>
		public ProcessorInfo Processor
		{
			get { return this._processor; }
		}

		/// <summary>
		/// Retrieves the objects using the WMI protocol
		/// </summary>
		/// <param name="queryObject">The query object (Win32_Processor, Win32_OperatingSystem, Win32_ComputerSystem, Win32_PnPEntity, Win32_PCMCIAController)</param>
		/// <returns>A list of all the items property's</returns>
		public static ArrayList ListItems(string queryObject)
		{
			int i = 0;
			ArrayList al = new ArrayList();
			try
			{
				// The class name is put straight into the WQL text; any query error is swallowed
				// below, giving an empty or partial list.
				ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + queryObject);

				// Properties of all returned instances go into one flat list, so on a class with
				// several instances the same property name appears once per instance.
				foreach (ManagementObject share in searcher.Get())
				{
					i++;
					foreach (PropertyData pd in share.Properties)
					{
						al.Add(pd);
					}
				}
			}
			catch { }
			return al;
		}

		/// <summary>
		/// This will allow you to query WMI for a specific object property.
		/// Returns String.Empty if object is not found
		/// </summary>
		/// <param name="sName">The object property name</param>
		/// <param name="sInfo">The object query</param>
		/// <returns>Value of property or String.Empty</returns>
		public static string GetInfo(string sName, string sInfo)
		{
			// Runs a fresh WMI query on each call; the first property whose name matches
			// case-insensitively wins, which for several instances is the first instance's value,
			// and a null value gives "".
			foreach (PropertyData pd in SysInfo.ListItems(sInfo))
			{
				if (sName.ToLower() == pd.Name.ToLower())
				{
					if (pd.Value == null)
						return string.Empty;
					else
						return pd.Value.ToString();
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// This will load all the WMI object's and property's (as accurate as possible).
		/// We dont load all because we are not controlling what is in windows, and it may take long
		/// </summary>
		public void Load()
		{
			// Each constructor below queries WMI itself, so calling Load again re-reads all
			// values.
			this._OSInfo = new OperatingSystemInfo();
			this._SYSInfo = new ComputerSystemInfo();
			this._processor = new ProcessorInfo();
		}
	}

	/// <summary>
	/// Used to load the Win32_OperatingSystem (MSDN documentation) class object properties
	/// </summary>
	public class OperatingSystemInfo
	{
		/// <summary>
		/// Field initializers run before the constructor body, so each value is fetched once here
		/// and then fetched again and overwritten by Load; Name keeps only the text before the
		/// first "|".
		/// </summary>
		private string _name = SysInfo.GetInfo("Name", "Win32_OperatingSystem").Split(new char[] { '|' })[0];
		private string _OSLanguage = SysInfo.GetInfo("OSLanguage", "Win32_OperatingSystem");
		private string _OSProductSuite = SysInfo.GetInfo("OSProductSuite", "Win32_OperatingSystem");
		private string _OSType = SysInfo.GetInfo("OSType", "Win32_OperatingSystem");
		private string _servicePackMajorVersion = SysInfo.GetInfo("ServicePackMajorVersion", "Win32_OperatingSystem");
		private string _servicePackMinorVersion = SysInfo.GetInfo("ServicePackMinorVersion", "Win32_OperatingSystem");
		private string _version = SysInfo.GetInfo("Version", "Win32_OperatingSystem");
		private string _windowsDirectory = SysInfo.GetInfo("WindowsDirectory", "Win32_OperatingSystem");

		public OperatingSystemInfo()
		{
			this.Load();
		}

		public string Name
		{
			get { return this._name; }
		}

		public string OSLanguage
		{
			get { return this._OSLanguage; }
		}

		public string OSProductSuite
		{
			get { return this._OSProductSuite; }
		}

		public string OSType
		{
			get { return this._OSType; }
		}

		public string ServicePackMajorVersion
		{
			get { return this._servicePackMajorVersion; }
		}

		public string ServicePackMinorVersion
		{
			get { return this._servicePackMinorVersion; }
		}

		public string Version
		{
			get { return this._version; }
		}

		public string WindowsDirectory
		{
			get { return this._windowsDirectory; }
		}

		public void Load()
		{
			// Load queries the class once and reads every property from that one list.
			ArrayList al = SysInfo.ListItems("Win32_OperatingSystem");
			this._name = GetInfo("Name", al).Split(new char[] { '|' })[0];
			this._OSLanguage = GetInfo("OSLanguage", al);
			this._OSProductSuite = GetInfo("OSProductSuite", al);
			this._OSType = GetInfo("OSType", al);
			this._servicePackMajorVersion = GetInfo("ServicePackMajorVersion", al);
			this._servicePackMinorVersion = GetInfo("ServicePackMinorVersion", al);
			this._version = GetInfo("Version", al);
			this._windowsDirectory = GetInfo("WindowsDirectory", al);
		}

		/// <summary>
		/// This will allow you to query the array for a specific object property.
		/// Returns String.Empty if object is not found
		/// </summary>
		/// <param name="sName">The object property name</param>
		/// <param name="al">The listed object properties</param>
		/// <returns>Value of property or String.Empty</returns>
		private static string GetInfo(string sName, ArrayList al)
		{
			// Same name matching as SysInfo.GetInfo, but over a list already fetched, so no new
			// query runs.
			foreach (PropertyData pd in al)
			{
				if (sName.ToLower() == pd.Name.ToLower())
					if (pd.Value == null)
						return string.Empty;
					else
						return pd.Value.ToString();
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Used to load the Win32_ComputerSystem (MSDN documentation) class object properties
	/// </summary>
	public class ComputerSystemInfo
	{
		private string _DNSHostName;
		private string _domain;
		private string _name;
		private string _numberOfProcessors;
		private string _partOfDomain;
		private string _systemType;
		private string _totalPhysicalMemory;
		private string _workgroup;

		public ComputerSystemInfo()
		{
			this.Load();
		}
		public string DNSHostName
		{
			get { return this._DNSHostName; }
		}

		public string Domain
		{
			get { return this._domain; }
		}

		public string Name
		{
			get { return this._name; }
		}

		public string NumberOfProcessors
		{
			get { return this._numberOfProcessors; }
		}

		public string PartOfDomain
		{
			get { return this._partOfDomain; }
		}

		public string SystemType
		{
			get { return this._systemType; }
		}

		public string TotalPhysicalMemory
		{
			get { return this._totalPhysicalMemory; }
		}

		public string Workgroup
		{
			get { return this._workgroup; }
		}

		/// <summary>
		/// Only Name is read from the list fetched here; the other values each run their own query
		/// through SysInfo.GetInfo.
		/// </summary>
		public void Load()
		{
			ArrayList al = SysInfo.ListItems("Win32_ComputerSystem");
			this._DNSHostName = SysInfo.GetInfo("DNSHostName", "Win32_ComputerSystem");
			this._domain = SysInfo.GetInfo("Domain", "Win32_ComputerSystem");
			// Keeps the text before the first "|", or the whole value when there is none.
			this._name = GetInfo("Name", al).Split(new char[] { '|' })[0];
			this._numberOfProcessors = SysInfo.GetInfo("NumberOfProcessors", "Win32_ComputerSystem");
			this._partOfDomain = SysInfo.GetInfo("PartOfDomain", "Win32_ComputerSystem");
			this._systemType = SysInfo.GetInfo("SystemType", "Win32_ComputerSystem");
			this._totalPhysicalMemory = SysInfo.GetInfo("TotalPhysicalMemory", "Win32_ComputerSystem");
			this._workgroup = SysInfo.GetInfo("Workgroup", "Win32_ComputerSystem");
		}

		/// <summary>
		/// This will allow you to query the array for a specific object property.
		/// Returns String.Empty if object is not found
		/// </summary>
		/// <param name="sName">The object property name</param>
		/// <param name="al">The listed object properties</param>
		/// <returns>Value of property or String.Empty</returns>
		private static string GetInfo(string sName, ArrayList al)
		{
			foreach (PropertyData pd in al)
			{
				if (sName.ToLower() == pd.Name.ToLower())
					if (pd.Value == null)
						return string.Empty;
					else
						return pd.Value.ToString();
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Used to load the Win32_Processor (MSDN documentation) object properties
	/// </summary>
	public class ProcessorInfo
	{
		private string _workgroup;
		private string _description;
		private string _family;
		private string _l2CacheSize;
		private string _l2CacheSpeed;
		private string _manufacturer;
		private string _name;
		private string _processorID;
		private string _processorType;
		private string _revision;
		private string _socketDescrition;

		public ProcessorInfo()
		{
			this.Load();
		}
		public string Workgroup
		{
			get { return this._workgroup; }
		}

		public string Description
		{
			get { return this._description; }
		}

		public string Family
		{
			get { return this._family; }
		}

		public string L2CacheSize
		{
			get { return this._l2CacheSize; }
		}

		public string L2CacheSpeed
		{
			get { return this._l2CacheSpeed; }
		}

		public string Manufacturer
		{
			get { return this._manufacturer; }
		}

		public string Name
		{
			get { return this._name; }
		}

		public string ProcessorID
		{
			get { return this._processorID; }
		}

		public string ProcessorType
		{
			get { return this._processorType; }
		}

		public string Revision
		{
			get { return this._revision; }
		}

		public string SocketDescrition
		{
			get { return this._socketDescrition; }
		}

		public void Load()
		{
			ArrayList al = SysInfo.ListItems("Win32_Processor");
			// A name that matches no property of the queried class yields "" rather than an error.
			this._workgroup = SysInfo.GetInfo("Workgroup", "Win32_Processor");
			this._description = SysInfo.GetInfo("Description", "Win32_Processor");
			this._family = SysInfo.GetInfo("Family", "Win32_Processor");
			this._l2CacheSize = SysInfo.GetInfo("L2CacheSize", "Win32_Processor");
			this._l2CacheSpeed = SysInfo.GetInfo("L2CacheSpeed", "Win32_Processor");
			this._manufacturer = SysInfo.GetInfo("Manufacturer", "Win32_Processor");
			// Only Name uses the list fetched above; each other line queries Win32_Processor
			// again, and on machines with several processors every value comes from the first
			// instance returned.
			this._name = GetInfo("Name", al).Split(new char[] { '|' })[0];
			this._processorID = SysInfo.GetInfo("ProcessorID", "Win32_Processor");
			this._processorType = SysInfo.GetInfo("ProcessorType", "Win32_Processor");
			this._revision = SysInfo.GetInfo("Revision", "Win32_Processor");
			this._socketDescrition = SysInfo.GetInfo("SocketDescrition", "Win32_Processor");
		}

		/// <summary>
		/// This will allow you to query the array for a specific object property.
		/// Returns String.Empty if object is not found
		/// </summary>
		/// <param name="sName">The object property name</param>
		/// <param name="al">The listed object properties</param>
		/// <returns>Value of property or String.Empty</returns>
		private static string GetInfo(string sName, ArrayList al)
		{
			foreach (PropertyData pd in al)
			{
				if (sName.ToLower() == pd.Name.ToLower())
					if (pd.Value == null)
						return string.Empty;
					else
						return pd.Value.ToString();
			}
			return string.Empty;
		}
	}
}
