/*
 * Wraps stored procedures in the Server and ServerLog schemas that stop, lock and unlock process
 * instances, list and read process view definitions, check a legacy format flag for a process
 * instance, and create, remove and save string-table entries. Nearly every method has the same
 * shape: a retry loop that opens a new connection, builds a command with CreateCommand, runs it,
 * and disposes the reader, command and connection in a finally block. Server-schema calls use
 * OpenConnection and pause with WaitRandom between attempts, while ServerLog-schema calls use
 * OpenLogConnection and call TestLogConnection instead. On a SqlException the message is logged
 * with LogExceptionMsg, and once the attempt counter reaches the method's limit ThrowLogMessage is
 * called. ViewProcInst links the view methods together: it resolves a view name, finds the
 * renderer registered in K2Server.m_ProcessViews, and passes it the definition read by
 * GetProcInstViewDef.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using SourceCode.Data;

using System.Data;
using System.Data.SqlClient;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;
using SourceCode.Logging;
using SourceCode.KO;
using PropertyList = SourceCode.KO.PropertyList;


partial class K2Sql : K2SqlShared
{
	#region Proc
	/// <summary>
	/// Marks a process instance as stopped. It first writes the status change and an audit entry
	/// into an ArchiveX buffer, then sends that buffer's bytes to kProcInstStop along with the stop
	/// and error status codes and this server's ID. It returns the negated value when the
	/// procedure's scalar result is negative, and otherwise returns the scalar itself.
	/// </summary>
	internal static int StopProcInst(int pid, string user)
	{
		SqlConnection sqlConnection = null;
		SqlCommand sqlCommand = null;
		ArchiveX archiveX = null;
		int iRetValue = 0;
		int i;
		// With a limit of one attempt, the first SqlException goes straight to ThrowLogMessage and
		// WaitRandom is never reached.
		int iMaxTries = 1;
		string strLocation = "K2Sql.StopProcInst";
		SqlException sx = null;

		try
		{
			// The archive is filled and its Update and Reset are called before any connection is
			// opened, so the log data does not depend on how the database call turns out.
			archiveX = new ArchiveX();
			LogProcInstStatusSave(pid, ProcInstStatus.Stopped, archiveX);
			DateTime tNow = DateTime.Now;
			LogProcAuditCreate(pid, user, tNow, Global.m_RM.GetString("ProcStopped"), archiveX);
			archiveX.Update();
			archiveX.Reset();
			i = 0;

			// Each pass is one attempt. The loop ends through break on success, through the return
			// on a negative result, or through break after ThrowLogMessage once the attempt limit
			// is reached.
			while (true)
			{
				i++;
				try
				{
					// The finally block already nulls these variables, so this cleanup only
					// matters if an earlier attempt left something open. It guarantees that each
					// attempt starts with no live command or connection.
					CloseConnection(sqlConnection);
					if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
					if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }

					sqlConnection = OpenConnection();

					sqlCommand = CreateCommand("[Server].[kProcInstStop]", sqlConnection);
					sqlCommand.Parameters.AddWithValue("@ProcInstID", pid);
					sqlCommand.Parameters.AddWithValue("@StopStatus", ProcInstStatus.Stopped);
					sqlCommand.Parameters.AddWithValue("@ErrorStatus", ProcInstStatus.Error);
					sqlCommand.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
					// The archive bytes are read here, when the command is built, and are sent as
					// an Image parameter.
					sqlCommand.Parameters.AddWithValue("@LogData", SqlDbType.Image).Value = archiveX.GetBytes();

					iRetValue = ExecuteScalar(sqlCommand);
					// A negative scalar is turned into a positive code for the caller. For
					// example, a result of -3 returns 3. That return still runs both finally
					// blocks, so the connection and the archive are disposed.
					if (iRetValue < 0)
						return -iRetValue;

					break;
				}
				catch (SqlException sqlException)
				{
					sx = sqlException;
					string[] saArgs = new string[1];
					saArgs[0] = sx.Message.ToString();
					K2Server.GetLogger().LogExceptionMsg(strLocation, (long)ProcessEvent.CatchBlock, saArgs, sx);
					if (i >= iMaxTries)
					{
						saArgs = new string[1];
						saArgs[0] = sx.Message.ToString();
						K2Server.GetLogger().ThrowLogMessage(strLocation, (long)ProcessEvent.SqlException, saArgs);
						break;
					}
					WaitRandom(i);
				}
				finally
				{
					CloseConnection(sqlConnection);
					if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
					if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }
				}
			}
		}
		finally
		{
			// The archive is disposed whether the method returns, breaks or lets an exception
			// escape.
			if (archiveX != null)
				archiveX.Dispose();
		}

		return iRetValue;
	}

	/// <summary>
	/// Calls kProcInstLock for the instance and this server inside an explicit transaction, and
	/// returns the procedure's scalar result. Up to three attempts are made on SqlException.
	/// </summary>
	internal static int LockProcInst(int pid)
	{
		SqlConnection sqlConnection = null;
		SqlCommand sqlCommand = null;
		SqlTransaction sqlTransaction = null;
		int retValue = 0;
		int i;
		int iMaxTries = 3;
		string strLocation = "K2Sql.LockProcInst";
		SqlException sx = null;
		// This flag decides whether the finally block commits. It is reset to true at the start of
		// each attempt and cleared only after a rollback in the catch block.
		bool bCommit = true;

		i = 0;
		while (true)
		{
			i++;
			bCommit = true;
			try
			{
				CloseConnection(sqlConnection);
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlTransaction != null) { sqlTransaction.Dispose(); sqlTransaction = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }

				sqlConnection = OpenConnection();
				sqlTransaction = BeginTransaction(sqlConnection);
				// The command is bound to the transaction, so the lock is committed only when the
				// finally block runs after a successful ExecuteScalar.
				sqlCommand = CreateCommand("[Server].[kProcInstLock]", sqlConnection, sqlTransaction);
				sqlCommand.Parameters.AddWithValue("@ProcInstID", pid);
				sqlCommand.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
				retValue = ExecuteScalar(sqlCommand);

				// retValue is evaluated before the finally block runs, so the value returned is
				// the scalar read before the commit.
				return retValue;
			}
			catch (SqlException sqlException)
			{
				sx = sqlException;
				// Clearing the flag before rolling back stops the finally block from committing a
				// transaction that has already been rolled back.
				bCommit = false;
				RollbackTransaction(sqlTransaction);
				string[] saArgs = new string[1];
				saArgs[0] = sx.Message.ToString();
				K2Server.GetLogger().LogExceptionMsg(strLocation, (long)ProcessEvent.CatchBlock, saArgs, sx);
				if (i >= iMaxTries)
				{
					saArgs = new string[1];
					saArgs[0] = sx.Message.ToString();
					K2Server.GetLogger().ThrowLogMessage(strLocation, (long)ProcessEvent.SqlException, saArgs);
					break;
				}
				// The attempt number is passed to WaitRandom, so the pause can change between the
				// first and second retry.
				WaitRandom(i);
			}
			finally
			{
				if (bCommit)
					CommitTransaction(sqlTransaction);
				CloseConnection(sqlConnection);
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlTransaction != null) { sqlTransaction.Dispose(); sqlTransaction = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }
			}
		}

		// Reached only when the loop breaks after ThrowLogMessage returns on the last failed
		// attempt.
		return 0;
	}

	/// <summary>
	/// Calls kProcInstUnlock for the instance and this server without a transaction or a result,
	/// retrying up to three times on SqlException.
	/// </summary>
	internal static void UnlockProcInst(int pid)
	{
		SqlConnection sqlConnection = null;
		SqlCommand sqlCommand = null;
		int i;
		int iMaxTries = 3;
		string strLocation = "K2Sql.UnlockProcInst";
		SqlException sx = null;

		i = 0;
		while (true)
		{
			i++;
			try
			{
				CloseConnection(sqlConnection);
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }

				sqlConnection = OpenConnection();
				sqlCommand = CreateCommand("[Server].[kProcInstUnlock]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@ProcInstID", pid);
				sqlCommand.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
				sqlCommand.ExecuteNonQuery();

				break;
			}
			catch (SqlException sqlException)
			{
				sx = sqlException;
				string[] saArgs = new string[1];
				saArgs[0] = sx.Message.ToString();
				K2Server.GetLogger().LogExceptionMsg(strLocation, (long)ProcessEvent.CatchBlock, saArgs, sx);
				if (i >= iMaxTries)
				{
					saArgs = new string[1];
					saArgs[0] = sx.Message.ToString();
					K2Server.GetLogger().ThrowLogMessage(strLocation, (long)ProcessEvent.SqlException, saArgs);
					break;
				}
				WaitRandom(i);
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }
			}
		}
	}
	#endregion

	#region Views
	/// <summary>
	/// Returns the caller's view name when viewData is present and its name is non-empty, and
	/// otherwise returns K2Server.m_DefaultProcViewName. A null viewData and an empty name give the
	/// same result.
	/// </summary>
	internal static string GetViewName(SourceCode.Workflow.Client.ViewData viewData)
	{
		string name = K2Server.m_DefaultProcViewName;
		if (viewData != null && !string.IsNullOrEmpty(viewData.ViewName))
		{
			name = viewData.ViewName;
		}
		return name;
	}

	/// <summary>
	/// Renders a process instance through the view registered under the resolved name, and returns
	/// an empty string if that registry entry is null.
	/// </summary>
	internal static string ViewProcInst(int pid, SourceCode.Workflow.Client.ViewData viewData)
	{
		string name = GetViewName(viewData);
		// When the name is not registered, ThrowLogMessage is called before the dictionary indexer
		// below. If it returned, the indexer would raise KeyNotFoundException.
		if (!K2Server.m_ProcessViews.ContainsKey(name))
		{
			string[] saArgs = new string[1];
			saArgs[0] = string.Format(Global.m_RM.GetString("ProcessViewNotFound"), name);
			K2Server.GetLogger().ThrowLogMessage("K2Sql::ViewProcInst", (int)ProcessEvent.Application, saArgs);
		}
		IK2View view = K2Server.m_ProcessViews[name];
		if (view != null)
		{
			PropertyList viewProperties = null;
			// Custom properties are copied only when the caller named a view explicitly. When the
			// default view is used, the renderer receives null properties even if viewData carries
			// some.
			if (viewData != null && !string.IsNullOrEmpty(viewData.ViewName))
			{
				viewProperties = new PropertyList();
				foreach (KeyValuePair<string, string> viewProperty in viewData.Properties)
				{
					viewProperties[viewProperty.Key] = viewProperty.Value;
				}
			}

			// The view definition is loaded from the log database under the same name that
			// selected the renderer.
			return view.RenderProcessInstance(pid, GetProcInstViewDef(pid, name), viewProperties, K2Server.GetLogger());
		}
		return string.Empty;
	}

	/// <summary>
	/// Lists the views defined for a process from kGetProcViews. The name is read from column 0 and
	/// the default flag from column 2.
	/// </summary>
	internal static SourceCode.Workflow.Client.ViewList GetProcViews(int procID)
	{
		SqlConnection sqlConnection = null;
		SqlCommand sqlCommand = null;
		SqlDataReader sqlDataReader = null;
		SourceCode.Workflow.Client.ViewList viewList = new SourceCode.Workflow.Client.ViewList();
		SourceCode.Workflow.Client.View view = null;
		int i;
		int iMaxTries = 3;
		string strLocation = "K2Sql.GetProcViews";
		SqlException sx = null;

		i = 0;
		while (true)
		{
			i++;
			try
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null) { sqlDataReader.Close(); sqlDataReader.Dispose(); sqlDataReader = null; }
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }

				// This reads from the log database, so between failed attempts the code calls
				// TestLogConnection instead of waiting.
				sqlConnection = OpenLogConnection();
				sqlCommand = CreateCommand("[ServerLog].[kGetProcViews]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@ProcID", procID);
				sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					view = new SourceCode.Workflow.Client.View();
					view.Name = sqlDataReader.GetString(0);
					view.Default = sqlDataReader.GetBoolean(2);
					viewList.Add(view);
				}
				// If the process has no stored views, the list holds a single entry for the
				// default view name marked as default, so callers never get an empty list on
				// success.
				if (viewList.Count == 0)
				{
					SourceCode.Workflow.Client.View v = new SourceCode.Workflow.Client.View();
					v.Name = K2Server.m_DefaultProcViewName;
					v.Default = true;
					viewList.Add(v);
				}

				break;
			}
			catch (SqlException sqlException)
			{
				sx = sqlException;
				string[] saArgs = new string[1];
				saArgs[0] = sx.Message.ToString();
				K2Server.GetLogger().LogExceptionMsg(strLocation, (long)ProcessEvent.CatchBlock, saArgs, sx);
				if (i >= iMaxTries)
				{
					saArgs = new string[1];
					saArgs[0] = sx.Message.ToString();
					K2Server.GetLogger().ThrowLogMessage(strLocation, (long)ProcessEvent.SqlException, saArgs);
					break;
				}
				// Unlike the Server-schema methods, there is no WaitRandom pause here. The next
				// attempt starts as soon as TestLogConnection returns.
				TestLogConnection();
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null) { sqlDataReader.Close(); sqlDataReader.Dispose(); sqlDataReader = null; }
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }
			}
		}

		return viewList;
	}

	/// <summary>
	/// Lists the views for a process instance from kGetProcInstViews. Here the default flag is read
	/// from column 1, not column 2 as in GetProcViews.
	/// </summary>
	internal static SourceCode.Workflow.Client.ViewList GetProcInstViews(int processInstanceID)
	{
		SqlConnection sqlConnection = null;
		SqlCommand sqlCommand = null;
		SqlDataReader sqlDataReader = null;
		SourceCode.Workflow.Client.ViewList viewList = new SourceCode.Workflow.Client.ViewList();
		SourceCode.Workflow.Client.View view = null;
		int i;
		int iMaxTries = 3;
		string strLocation = "K2Sql.GetProcInstViews";
		SqlException sx = null;

		i = 0;
		while (true)
		{
			i++;
			try
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null) { sqlDataReader.Close(); sqlDataReader.Dispose(); sqlDataReader = null; }
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }

				sqlConnection = OpenLogConnection();
				sqlCommand = CreateCommand("[ServerLog].[kGetProcInstViews]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@ProcInstID", processInstanceID);
				sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					view = new SourceCode.Workflow.Client.View();
					view.Name = sqlDataReader.GetString(0);
					view.Default = sqlDataReader.GetBoolean(1);
					viewList.Add(view);
				}
				// An empty result is replaced by a single default-view entry, just as in
				// GetProcViews.
				if (viewList.Count == 0)
				{
					SourceCode.Workflow.Client.View v = new SourceCode.Workflow.Client.View();
					v.Name = K2Server.m_DefaultProcViewName;
					v.Default = true;
					viewList.Add(v);
				}

				break;
			}
			catch (SqlException sqlException)
			{
				sx = sqlException;
				string[] saArgs = new string[1];
				saArgs[0] = sx.Message.ToString();
				K2Server.GetLogger().LogExceptionMsg(strLocation, (long)ProcessEvent.CatchBlock, saArgs, sx);
				if (i >= iMaxTries)
				{
					saArgs = new string[1];
					saArgs[0] = sx.Message.ToString();
					K2Server.GetLogger().ThrowLogMessage(strLocation, (long)ProcessEvent.SqlException, saArgs);
					break;
				}
				TestLogConnection();
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null) { sqlDataReader.Close(); sqlDataReader.Dispose(); sqlDataReader = null; }
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }
			}
		}

		return viewList;
	}

	/// <summary>
	/// Reads the stored definition of a named view for a process instance and returns it decoded as
	/// UTF-8. It returns null when there is no row or the first column is null.
	/// </summary>
	internal static string GetProcInstViewDef(int pid, string viewName)
	{
		SqlConnection sqlConnection = null;
		SqlCommand sqlCommand = null;
		SqlDataReader sqlDataReader = null;
		int i;
		int iMaxTries = 3;
		string strLocation = "K2Sql.GetProcInstViewDef";
		SqlException sx = null;

		i = 0;
		while (true)
		{
			i++;
			try
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null) { sqlDataReader.Close(); sqlDataReader.Dispose(); sqlDataReader = null; }
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }

				sqlConnection = OpenLogConnection();
				sqlCommand = CreateCommand("[ServerLog].[kGetProcInstView]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@ProcInstID", pid);
				sqlCommand.Parameters.AddWithValue("@ViewName", viewName);
				sqlDataReader = sqlCommand.ExecuteReader();
				// Only the first row is used, and any further rows are ignored.
				if (sqlDataReader.Read())
				{
					byte[] buff = GetImage(sqlDataReader, 0);
					try
					{
						if (buff != null)
							return System.Text.Encoding.UTF8.GetString(buff);
						return null;
					}
					finally
					{
						buff = null;
					}
				}

				// Reached when the procedure returns no rows. The loop exits and the method
				// returns null.
				break;
			}
			catch (SqlException sqlException)
			{
				sx = sqlException;
				string[] saArgs = new string[1];
				saArgs[0] = sx.Message.ToString();
				K2Server.GetLogger().LogExceptionMsg(strLocation, (long)ProcessEvent.CatchBlock, saArgs, sx);
				if (i >= iMaxTries)
				{
					saArgs = new string[1];
					saArgs[0] = sx.Message.ToString();
					K2Server.GetLogger().ThrowLogMessage(strLocation, (long)ProcessEvent.SqlException, saArgs);
					break;
				}
				TestLogConnection();
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null) { sqlDataReader.Close(); sqlDataReader.Dispose(); sqlDataReader = null; }
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }
			}
		}

		return null;
	}

	internal static string GetProcViewDef(int procID, string viewName)
	{
		SqlConnection sqlConnection = null;
		SqlCommand sqlCommand = null;
		SqlDataReader sqlDataReader = null;
		int i;
		int iMaxTries = 3;
		string strLocation = "K2Sql.GetProcViewDef";
		SqlException sx = null;

		i = 0;
		while (true)
		{
			i++;
			try
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null) { sqlDataReader.Close(); sqlDataReader.Dispose(); sqlDataReader = null; }
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }

				sqlConnection = OpenLogConnection();
				sqlCommand = CreateCommand("[ServerLog].[kGetProcView]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@ProcID", procID);
				sqlCommand.Parameters.AddWithValue("@ViewName", viewName);
				sqlDataReader = sqlCommand.ExecuteReader();
				if (sqlDataReader.Read())
				{
					byte[] buff = GetImage(sqlDataReader, 0);
					try
					{
						if (buff != null)
							return System.Text.Encoding.UTF8.GetString(buff);
						return null;
					}
					finally
					{
						buff = null;
					}
				}

				break;
			}
			catch (SqlException sqlException)
			{
				sx = sqlException;
				string[] saArgs = new string[1];
				saArgs[0] = sx.Message.ToString();
				K2Server.GetLogger().LogExceptionMsg(strLocation, (long)ProcessEvent.CatchBlock, saArgs, sx);
				if (i >= iMaxTries)
				{
					saArgs = new string[1];
					saArgs[0] = sx.Message.ToString();
					K2Server.GetLogger().ThrowLogMessage(strLocation, (long)ProcessEvent.SqlException, saArgs);
					break;
				}
				TestLogConnection();
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null) { sqlDataReader.Close(); sqlDataReader.Dispose(); sqlDataReader = null; }
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }
			}
		}

		return null;
	}
	#endregion

	#region Legacy
	/// <summary>
	/// Marshals the bool as a single byte for unmanaged callers.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcSetIn2003Format(int procInstID)
	{
		bool rv = true;
		SqlConnection sqlConnection = null;
		SqlCommand sqlCommand = null;
		SqlDataReader sqlDataReader = null;
		int i;
		int iMaxTries = 3;
		string strLocation = "K2Sql.kIsProcSetIn2003Format";
		SqlException sx = null;

		i = 0;
		while (true)
		{
			i++;
			try
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null) { sqlDataReader.Close(); sqlDataReader.Dispose(); sqlDataReader = null; }
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }

				sqlConnection = OpenConnection();
				sqlCommand = CreateCommand("[Server].[kIsProcSetIn2003Format]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@ProcInstID", procInstID);
				sqlDataReader = sqlCommand.ExecuteReader();
				// rv is fixed at true, so this comparison is the same as checking that the flag is
				// set.
				if (sqlDataReader.Read() && sqlDataReader.GetBoolean(0) == rv)
					return true;

				break;
			}
			catch (SqlException sqlException)
			{
				sx = sqlException;
				string[] saArgs = new string[1];
				saArgs[0] = sx.Message.ToString();
				K2Server.GetLogger().LogExceptionMsg(strLocation, (long)ProcessEvent.CatchBlock, saArgs, sx);
				if (i >= iMaxTries)
				{
					saArgs = new string[1];
					saArgs[0] = sx.Message.ToString();
					K2Server.GetLogger().ThrowLogMessage(strLocation, (long)ProcessEvent.SqlException, saArgs);
					break;
				}
				WaitRandom(i);
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null) { sqlDataReader.Close(); sqlDataReader.Dispose(); sqlDataReader = null; }
				if (sqlCommand != null) { sqlCommand.Dispose(); sqlCommand = null; }
				if (sqlConnection != null) { sqlConnection.Dispose(); sqlConnection = null; }
			}
		}

		return false;
	}
	#endregion

	#region String Table
	/// <summary>
	/// Adds a string-table entry with the given root, name and value through kStringTableCreate. It
	/// makes a single attempt, so any SqlException is logged and passed to ThrowLogMessage straight
	/// away.
	/// </summary>
	internal static void CreateStringTable(string root, string name, string value)
	{
		SqlConnection connection = null;
		SqlCommand command = null;
		int i = 0;
		int iMaxTries = 1;
		string loc = "K2Sql.CreateStringTable";

		while (true)
		{
			i++;
			try
			{
				//Close the old open Connection first
				CloseConnection(connection);
				//Dispose the connection and Command
				if (command != null) { command.Dispose(); command = null; }
				if (connection != null) { connection.Dispose(); connection = null; }

				//Open a Connection to the DB
				connection = OpenConnection();
				command = CreateCommand("[Server].[kStringTableCreate]", connection);
				command.Parameters.AddWithValue("@Root", root);
				command.Parameters.AddWithValue("@Name", name);
				command.Parameters.AddWithValue("@Value", value);
				command.ExecuteNonQuery();

				break;
			}
			catch (SqlException x)
			{
				string[] args = new string[1];
				args[0] = x.Message.ToString();
				// These methods cast the event codes to int where the Server-schema methods above
				// cast them to long. The logger receives the same enum values either way.
				K2Server.GetLogger().LogExceptionMsg(loc, (int)ProcessEvent.CatchBlock, args, x);
				if (i >= iMaxTries)
				{
					args = new string[1];
					args[0] = x.Message.ToString();
					K2Server.GetLogger().ThrowLogMessage(loc, (int)ProcessEvent.SqlException, args);
					break;
				}
				WaitRandom(i);
			}
			finally
			{
				CloseConnection(connection);
				if (command != null) { command.Dispose(); command = null; }
				if (connection != null) { connection.Dispose(); connection = null; }
			}
		}
	}

	/// <summary>
	/// Removes the string-table entry identified by root and name through kStringTableRemove, with
	/// a single attempt.
	/// </summary>
	internal static void RemoveStringTable(string root, string name)
	{
		SqlConnection connection = null;
		SqlCommand command = null;
		int i = 0;
		int iMaxTries = 1;
		string loc = "K2Sql.RemoveStringTable";

		while (true)
		{
			i++;
			try
			{
				//Close the old open Connection first
				CloseConnection(connection);
				//Dispose the connection and Command
				if (command != null) { command.Dispose(); command = null; }
				if (connection != null) { connection.Dispose(); connection = null; }

				//Open a Connection to the DB
				connection = OpenConnection();
				command = CreateCommand("[Server].[kStringTableRemove]", connection);
				command.Parameters.AddWithValue("@Root", root);
				command.Parameters.AddWithValue("@Name", name);
				command.ExecuteNonQuery();

				break;
			}
			catch (SqlException x)
			{
				string[] args = new string[1];
				args[0] = x.Message.ToString();
				K2Server.GetLogger().LogExceptionMsg(loc, (int)ProcessEvent.CatchBlock, args, x);
				if (i >= iMaxTries)
				{
					args = new string[1];
					args[0] = x.Message.ToString();
					K2Server.GetLogger().ThrowLogMessage(loc, (int)ProcessEvent.SqlException, args);
					break;
				}
				WaitRandom(i);
			}
			finally
			{
				CloseConnection(connection);
				if (command != null) { command.Dispose(); command = null; }
				if (connection != null) { connection.Dispose(); connection = null; }
			}
		}
	}

	internal static void SaveStringTable(string root, string oldname, string name, string value)
	{
		SqlConnection connection = null;
		SqlCommand command = null;
		int i = 0;
		int iMaxTries = 1;
		string loc = "K2Sql.SaveStringTable";

		while (true)
		{
			i++;
			try
			{
				//Close the old open Connection first
				CloseConnection(connection);
				//Dispose the connection and Command
				if (command != null) { command.Dispose(); command = null; }
				if (connection != null) { connection.Dispose(); connection = null; }

				//Open a Connection to the DB
				connection = OpenConnection();
				// The procedure gets both names in one call, so any matching by old name happens
				// inside the procedure, not in this code.
				command = CreateCommand("[Server].[kStringTableSave]", connection);
				command.Parameters.AddWithValue("@Root", root);
				command.Parameters.AddWithValue("@OldName", oldname);
				command.Parameters.AddWithValue("@Name", name);
				command.Parameters.AddWithValue("@Value", value);
				command.ExecuteNonQuery();

				break;
			}
			catch (SqlException x)
			{
				string[] args = new string[1];
				args[0] = x.Message.ToString();
				K2Server.GetLogger().LogExceptionMsg(loc, (int)ProcessEvent.CatchBlock, args, x);
				if (i >= iMaxTries)
				{
					args = new string[1];
					args[0] = x.Message.ToString();
					K2Server.GetLogger().ThrowLogMessage(loc, (int)ProcessEvent.SqlException, args);
					break;
				}
				WaitRandom(i);
			}
			finally
			{
				CloseConnection(connection);
				if (command != null) { command.Dispose(); command = null; }
				if (connection != null) { connection.Dispose(); connection = null; }
			}
		}
	}
	#endregion
}
