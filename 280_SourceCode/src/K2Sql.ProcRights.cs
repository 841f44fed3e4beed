/*
 * Stores and loads rights flags keyed by a ProcSetID and a user or group name, all through stored
 * procedures. Methods that call OpenLogConnection use [ServerLog] procedures, and those that call
 * OpenConnection use [Server] procedures. Overloads that take a SqlConnection and SqlTransaction
 * run one command inside the caller's transaction and leave the connection to the caller. The
 * other methods open their own connection in a retry loop, log each SqlException through
 * K2Server.GetLogger(), and call ThrowLogMessage once the attempt limit is reached. Save calls
 * send five flags as Admin, Start, View, ViewPart and ServerEvent, and the Get methods fill a
 * RightsList from positional result columns.
 */
using System;

using System.Data;

using System.Data.SqlClient;

using System.Runtime.InteropServices;



internal partial class K2Sql : K2SqlShared
{

	/// <summary>
	/// Sends one set of flags to [ServerLog].[kProcRightsSave] on a connection it opens itself and
	/// tries up to three times. Any exception other than SqlException is not caught; it leaves the
	/// method after the finally block has cleaned up.
	/// </summary>
	internal static void SaveLogRights(string user, int psid, [MarshalAs(UnmanagedType.U1)] bool admin, [MarshalAs(UnmanagedType.U1)] bool start, [MarshalAs(UnmanagedType.U1)] bool view, [MarshalAs(UnmanagedType.U1)] bool viewpart, [MarshalAs(UnmanagedType.U1)] bool serverevent)
	{
		SqlCommand sqlCommand;
		SqlConnection sqlConnection;
		// Counts passes through the loop. It is incremented before the try, so the first pass sees
		// 1 and the limit check below compares against 3.
		int attempt = 0;
		// Passed as the source name to both logger calls.
		string full_name = "K2Sql.SaveLogRights";
		sqlConnection = null;
		sqlCommand = null;
		// Each pass ends either at the break after the finally block (on success) or at continue
		// from the catch. The finally block runs in both cases, so every pass disposes what it
		// opened before the next pass starts.
		while (true)
		{
			attempt++;
			try
			{
				// Clears any command and connection left from an earlier pass, so each attempt
				// works on a fresh connection from OpenLogConnection.
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
				sqlConnection = OpenLogConnection();
				// CreateCommand gets no transaction here, so the save stands on its own rather
				// than joining a caller's work.
				sqlCommand = CreateCommand("[ServerLog].[kProcRightsSave]", sqlConnection);
				// AddWithValue infers the SQL type from the CLR type: int for the id, nvarchar for
				// the name and bit for each flag.
				sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
				sqlCommand.Parameters.AddWithValue("@User", user);
				sqlCommand.Parameters.AddWithValue("@Admin", admin);
				sqlCommand.Parameters.AddWithValue("@Start", start);
				sqlCommand.Parameters.AddWithValue("@View", view);
				sqlCommand.Parameters.AddWithValue("@ViewPart", viewpart);
				sqlCommand.Parameters.AddWithValue("@ServerEvent", serverevent);
				// The returned row count is ignored; success is judged only by the absence of an
				// exception.
				sqlCommand.ExecuteNonQuery();
			}
			catch (SqlException ex)
			{
				string[] sub_strings = new string[1] { Convert.ToString(ex.Message) };
				// Every failure is logged with the full exception, including ones that will be
				// retried.
				K2Server.GetLogger().LogExceptionMsg(full_name, 1L, sub_strings, ex);
				// Worked trace: failures on attempts 1 and 2 each call TestLogConnection and loop
				// again. A third failure reaches ThrowLogMessage, so the procedure runs at most
				// three times.
				if (attempt >= 3)
				{
					string[] sub_strings2 = new string[1] { ex.Message.ToString() };
					K2Server.GetLogger().ThrowLogMessage(full_name, 24129L, sub_strings2);
					// Reached only if ThrowLogMessage returns. The loop then ends and the method
					// returns without having saved anything.
					break;
				}
				// Runs before finally disposes this pass's objects; the next pass then opens a new
				// log connection.
				TestLogConnection();
				continue;
			}
			finally
			{
				// CloseConnection runs before the Dispose calls. The references are then nulled,
				// so the checks at the top of the next pass find nothing to dispose again.
				CloseConnection(sqlConnection);
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
			}
			// Reached after a successful execution; the finally block has already released the
			// command and connection.
			break;
		}
	}

	/// <summary>
	/// Makes the same [ServerLog].[kProcGroupRightsSave] call as the overload below, but on the
	/// caller's open connection and transaction, with no retry and no logging. A SqlException goes
	/// straight to the caller, who keeps ownership of cn and trans.
	/// </summary>
	internal static void SaveGroupLogRights(string group, int psid, [MarshalAs(UnmanagedType.U1)] bool admin, [MarshalAs(UnmanagedType.U1)] bool start, [MarshalAs(UnmanagedType.U1)] bool view, [MarshalAs(UnmanagedType.U1)] bool viewpart, [MarshalAs(UnmanagedType.U1)] bool serverevent, SqlConnection cn, SqlTransaction trans)
	{
		SqlCommand sqlCommand = null;
		try
		{
			sqlCommand = CreateCommand("[ServerLog].[kProcGroupRightsSave]", cn, trans);
			sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
			sqlCommand.Parameters.AddWithValue("@Group", group);
			sqlCommand.Parameters.AddWithValue("@Admin", admin);
			sqlCommand.Parameters.AddWithValue("@Start", start);
			sqlCommand.Parameters.AddWithValue("@View", view);
			sqlCommand.Parameters.AddWithValue("@ViewPart", viewpart);
			sqlCommand.Parameters.AddWithValue("@ServerEvent", serverevent);
			sqlCommand.ExecuteNonQuery();
		}
		finally
		{
			// Only the command is disposed; cn stays open because the caller's transaction still
			// runs on it.
			if (sqlCommand != null)
			{
				sqlCommand.Dispose();
			}
		}
	}

	/// <summary>
	/// Standalone form of the group log save. It opens its own log connection, makes up to three
	/// attempts with TestLogConnection between them, and handles cleanup and the attempt limit as
	/// SaveLogRights does.
	/// </summary>
	internal static void SaveGroupLogRights(string group, int psid, [MarshalAs(UnmanagedType.U1)] bool admin, [MarshalAs(UnmanagedType.U1)] bool start, [MarshalAs(UnmanagedType.U1)] bool view, [MarshalAs(UnmanagedType.U1)] bool viewpart, [MarshalAs(UnmanagedType.U1)] bool serverevent)
	{
		SqlCommand sqlCommand;
		SqlConnection sqlConnection;
		int attempt = 0;
		string full_name = "K2Sql.SaveGroupLogRights";
		sqlConnection = null;
		sqlCommand = null;
		while (true)
		{
			attempt++;
			try
			{
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
				sqlConnection = OpenLogConnection();
				sqlCommand = CreateCommand("[ServerLog].[kProcGroupRightsSave]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
				sqlCommand.Parameters.AddWithValue("@Group", group);
				sqlCommand.Parameters.AddWithValue("@Admin", admin);
				sqlCommand.Parameters.AddWithValue("@Start", start);
				sqlCommand.Parameters.AddWithValue("@View", view);
				sqlCommand.Parameters.AddWithValue("@ViewPart", viewpart);
				sqlCommand.Parameters.AddWithValue("@ServerEvent", serverevent);
				sqlCommand.ExecuteNonQuery();
			}
			catch (SqlException ex)
			{
				string[] sub_strings = new string[1] { Convert.ToString(ex.Message) };
				K2Server.GetLogger().LogExceptionMsg(full_name, 1L, sub_strings, ex);
				// Same trace as SaveLogRights: the third failure stops the loop.
				if (attempt >= 3)
				{
					string[] sub_strings2 = new string[1] { ex.Message.ToString() };
					K2Server.GetLogger().ThrowLogMessage(full_name, 24129L, sub_strings2);
					break;
				}
				TestLogConnection();
				continue;
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
			}
			break;
		}
	}

	internal static void SaveUserGroupLogRights(string user, int psid, [MarshalAs(UnmanagedType.U1)] bool admin, [MarshalAs(UnmanagedType.U1)] bool start, [MarshalAs(UnmanagedType.U1)] bool view, [MarshalAs(UnmanagedType.U1)] bool viewpart, [MarshalAs(UnmanagedType.U1)] bool serverevent)
	{
		SqlCommand sqlCommand;
		SqlConnection sqlConnection;
		int attempt = 0;
		string full_name = "K2Sql.SaveUserGroupLogRights";
		sqlConnection = null;
		sqlCommand = null;
		while (true)
		{
			attempt++;
			try
			{
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
				sqlConnection = OpenLogConnection();
				sqlCommand = CreateCommand("[ServerLog].[kProcUserGroupRightsSave]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
				sqlCommand.Parameters.AddWithValue("@User", user);
				sqlCommand.Parameters.AddWithValue("@Admin", admin);
				sqlCommand.Parameters.AddWithValue("@Start", start);
				sqlCommand.Parameters.AddWithValue("@View", view);
				sqlCommand.Parameters.AddWithValue("@ViewPart", viewpart);
				sqlCommand.Parameters.AddWithValue("@ServerEvent", serverevent);
				sqlCommand.ExecuteNonQuery();
			}
			catch (SqlException ex)
			{
				string[] sub_strings = new string[1] { Convert.ToString(ex.Message) };
				K2Server.GetLogger().LogExceptionMsg(full_name, 1L, sub_strings, ex);
				if (attempt >= 3)
				{
					string[] sub_strings2 = new string[1] { ex.Message.ToString() };
					K2Server.GetLogger().ThrowLogMessage(full_name, 24129L, sub_strings2);
					break;
				}
				TestLogConnection();
				continue;
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
			}
			break;
		}
	}

	internal static void RemoveLogRights(string user, int psid, SqlConnection cn, SqlTransaction stran)
	{
		SqlCommand sqlCommand = null;
		try
		{
			sqlCommand = CreateCommand("[ServerLog].[kProcRightsRemove]", cn, stran);
			sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
			sqlCommand.Parameters.AddWithValue("@UserOrGroup", user);
			sqlCommand.ExecuteNonQuery();
		}
		finally
		{
			if (sqlCommand != null)
			{
				sqlCommand.Dispose();
			}
		}
	}

	/// <summary>
	/// Standalone removal with the three-attempt retry on a log connection. It runs outside any
	/// caller transaction, so it succeeds or fails on its own.
	/// </summary>
	internal static void RemoveLogRights(string user, int psid)
	{
		SqlCommand sqlCommand;
		SqlConnection sqlConnection;
		int attempt = 0;
		string full_name = "K2Sql.RemoveLogRights";
		sqlConnection = null;
		sqlCommand = null;
		while (true)
		{
			attempt++;
			try
			{
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
				sqlConnection = OpenLogConnection();
				sqlCommand = CreateCommand("[ServerLog].[kProcRightsRemove]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
				sqlCommand.Parameters.AddWithValue("@UserOrGroup", user);
				sqlCommand.ExecuteNonQuery();
			}
			catch (SqlException ex)
			{
				string[] sub_strings = new string[1] { Convert.ToString(ex.Message) };
				K2Server.GetLogger().LogExceptionMsg(full_name, 1L, sub_strings, ex);
				if (attempt >= 3)
				{
					string[] sub_strings2 = new string[1] { ex.Message.ToString() };
					K2Server.GetLogger().ThrowLogMessage(full_name, 24129L, sub_strings2);
					break;
				}
				TestLogConnection();
				continue;
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Writes the flags with [Server].[kProcUserSave] inside the caller's transaction, on the
	/// [Server] side rather than the log side. Exceptions propagate unlogged.
	/// </summary>
	internal static void SaveUserProcRights(string user, int psid, [MarshalAs(UnmanagedType.U1)] bool admin, [MarshalAs(UnmanagedType.U1)] bool start, [MarshalAs(UnmanagedType.U1)] bool view, [MarshalAs(UnmanagedType.U1)] bool viewpart, [MarshalAs(UnmanagedType.U1)] bool serverevent, SqlConnection cn, SqlTransaction st)
	{
		SqlCommand sqlCommand = null;
		try
		{
			sqlCommand = CreateCommand("[Server].[kProcUserSave]", cn, st);
			sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
			sqlCommand.Parameters.AddWithValue("@User", user);
			sqlCommand.Parameters.AddWithValue("@Admin", admin);
			sqlCommand.Parameters.AddWithValue("@Start", start);
			sqlCommand.Parameters.AddWithValue("@View", view);
			sqlCommand.Parameters.AddWithValue("@ViewPart", viewpart);
			sqlCommand.Parameters.AddWithValue("@ServerEvent", serverevent);
			sqlCommand.ExecuteNonQuery();
		}
		finally
		{
			if (sqlCommand != null)
			{
				sqlCommand.Dispose();
			}
		}
	}

	/// <summary>
	/// Retry loop against OpenConnection rather than OpenLogConnection, with its own attempt limit
	/// set below.
	/// </summary>
	internal static void SaveUserProcRights(string user, int psid, [MarshalAs(UnmanagedType.U1)] bool admin, [MarshalAs(UnmanagedType.U1)] bool start, [MarshalAs(UnmanagedType.U1)] bool view, [MarshalAs(UnmanagedType.U1)] bool viewpart, [MarshalAs(UnmanagedType.U1)] bool serverevent)
	{
		SqlCommand sqlCommand;
		SqlConnection sqlConnection;
		int attempt = 0;
		string full_name = "K2Sql.SaveUserProcRights";
		// The attempt limit. With a value of 1, the first SqlException gives attempt 1 >= 1 and
		// goes straight to ThrowLogMessage.
		int maxAttempts = 1;
		sqlConnection = null;
		sqlCommand = null;
		while (true)
		{
			attempt++;
			try
			{
				// CloseConnection is called here before the null checks, so on the first pass it
				// receives a null connection.
				CloseConnection(sqlConnection);
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
				sqlConnection = OpenConnection();
				sqlCommand = CreateCommand("[Server].[kProcUserSave]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
				sqlCommand.Parameters.AddWithValue("@User", user);
				sqlCommand.Parameters.AddWithValue("@Admin", admin);
				sqlCommand.Parameters.AddWithValue("@Start", start);
				sqlCommand.Parameters.AddWithValue("@View", view);
				sqlCommand.Parameters.AddWithValue("@ViewPart", viewpart);
				sqlCommand.Parameters.AddWithValue("@ServerEvent", serverevent);
				sqlCommand.ExecuteNonQuery();
			}
			catch (SqlException ex)
			{
				string[] sub_strings = new string[1] { Convert.ToString(ex.Message) };
				K2Server.GetLogger().LogExceptionMsg(full_name, 1L, sub_strings, ex);
				if (attempt >= maxAttempts)
				{
					string[] sub_strings2 = new string[1] { ex.Message.ToString() };
					K2Server.GetLogger().ThrowLogMessage(full_name, 24129L, sub_strings2);
					break;
				}
				WaitRandom(attempt);
				continue;
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Deletes one user's entry for a ProcSetID through [Server].[kProcUserRemove] within the
	/// caller's transaction; only the command is disposed.
	/// </summary>
	internal static void RemoveUserProcRights(string user, int psid, SqlConnection cn, SqlTransaction st)
	{
		SqlCommand sqlCommand = null;
		try
		{
			sqlCommand = CreateCommand("[Server].[kProcUserRemove]", cn, st);
			sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
			sqlCommand.Parameters.AddWithValue("@User", user);
			sqlCommand.ExecuteNonQuery();
		}
		finally
		{
			if (sqlCommand != null)
			{
				sqlCommand.Dispose();
			}
		}
	}

	internal static void SaveGroupProcRights(string user, int psid, [MarshalAs(UnmanagedType.U1)] bool admin, [MarshalAs(UnmanagedType.U1)] bool start, [MarshalAs(UnmanagedType.U1)] bool view, [MarshalAs(UnmanagedType.U1)] bool viewpart, [MarshalAs(UnmanagedType.U1)] bool serverevent, SqlConnection cn, SqlTransaction st)
	{
		SqlCommand sqlCommand = null;
		try
		{
			sqlCommand = CreateCommand("[Server].[kProcGroupSave]", cn, st);
			sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
			sqlCommand.Parameters.AddWithValue("@Group", user);
			sqlCommand.Parameters.AddWithValue("@Admin", admin);
			sqlCommand.Parameters.AddWithValue("@Start", start);
			sqlCommand.Parameters.AddWithValue("@View", view);
			sqlCommand.Parameters.AddWithValue("@ViewPart", viewpart);
			sqlCommand.Parameters.AddWithValue("@ServerEvent", serverevent);
			sqlCommand.ExecuteNonQuery();
		}
		finally
		{
			if (sqlCommand != null)
			{
				sqlCommand.Dispose();
			}
		}
	}

	internal static void RemoveGroupProcRights(string user, int psid, SqlConnection cn, SqlTransaction st)
	{
		SqlCommand sqlCommand = null;
		try
		{
			sqlCommand = CreateCommand("[Server].[kProcGroupRemove]", cn, st);
			sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
			sqlCommand.Parameters.AddWithValue("@Group", user);
			sqlCommand.ExecuteNonQuery();
		}
		finally
		{
			if (sqlCommand != null)
			{
				sqlCommand.Dispose();
			}
		}
	}

	/// <summary>
	/// Loads every row that [Server].[kUserProcLoad] returns for one user into a new RightsList, on
	/// a connection it opens itself. With an attempt limit of 1, a SqlException is logged and
	/// handed to ThrowLogMessage without a second try.
	/// </summary>
	internal static RightsList GetUserProcRightList(string user)
	{
		SqlDataReader sqlDataReader;
		SqlConnection sqlConnection;
		SqlCommand sqlCommand;
		int attempt;
		string[] sub_strings;
		string full_name;
		// Created once, outside the loop. Rows added before a failure stay in it, and they are
		// what the method returns if ThrowLogMessage returns.
		RightsList rightsList = new RightsList();
		attempt = 0;
		int maxAttempts = 1;
		full_name = "K2Sql.GetUserProcRightList";
		sqlConnection = null;
		sqlCommand = null;
		sqlDataReader = null;
		while (true)
		{
			attempt++;
			try
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null)
				{
					// The reader is both closed and disposed. Its reference is then nulled, so
					// later cleanup skips it.
					sqlDataReader.Close();
					((IDisposable)sqlDataReader).Dispose();
					sqlDataReader = null;
				}
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
				sqlConnection = OpenConnection();
				sqlCommand = CreateCommand("[Server].[kUserProcLoad]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@User", user);
				// The reader holds the connection until it is closed; the finally block closes it
				// on every exit from the try.
				sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					// Columns are read by position: an int in column 0, then five bits. A NULL or
					// non-bit value makes the Get call throw. That is not a SqlException, so it
					// escapes the catch and leaves through finally.
					rightsList.Add(sqlDataReader.GetInt32(0), sqlDataReader.GetBoolean(1), sqlDataReader.GetBoolean(2), sqlDataReader.GetBoolean(3), sqlDataReader.GetBoolean(4), sqlDataReader.GetBoolean(5));
				}
			}
			catch (SqlException ex)
			{
				string[] sub_strings2 = new string[1] { Convert.ToString(ex.Message) };
				K2Server.GetLogger().LogExceptionMsg(full_name, 1L, sub_strings2, ex);
				if (attempt >= maxAttempts)
				{
					sub_strings = new string[1] { ex.Message.ToString() };
					K2Server.GetLogger().ThrowLogMessage(full_name, 24129L, sub_strings);
					break;
				}
				WaitRandom(attempt);
				continue;
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null)
				{
					sqlDataReader.Close();
					((IDisposable)sqlDataReader).Dispose();
					sqlDataReader = null;
				}
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
			}
			break;
		}
		// Returns an empty list when the procedure yields no rows.
		return rightsList;
	}

	internal static RightsList GetGroupProcRightList(string user)
	{
		SqlDataReader sqlDataReader;
		SqlConnection sqlConnection;
		SqlCommand sqlCommand;
		int attempt;
		string[] sub_strings;
		string full_name;
		RightsList rightsList = new RightsList();
		attempt = 0;
		int maxAttempts = 1;
		full_name = "K2Sql.GetGroupProcRightList";
		sqlConnection = null;
		sqlCommand = null;
		sqlDataReader = null;
		while (true)
		{
			attempt++;
			try
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null)
				{
					sqlDataReader.Close();
					((IDisposable)sqlDataReader).Dispose();
					sqlDataReader = null;
				}
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
				sqlConnection = OpenConnection();
				sqlCommand = CreateCommand("[Server].[kGroupProcLoad]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@Group", user);
				sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					// Same positional layout as the user load: an int id in column 0, then five
					// bits.
					rightsList.Add(sqlDataReader.GetInt32(0), sqlDataReader.GetBoolean(1), sqlDataReader.GetBoolean(2), sqlDataReader.GetBoolean(3), sqlDataReader.GetBoolean(4), sqlDataReader.GetBoolean(5));
				}
			}
			catch (SqlException ex)
			{
				string[] sub_strings2 = new string[1] { Convert.ToString(ex.Message) };
				K2Server.GetLogger().LogExceptionMsg(full_name, 1L, sub_strings2, ex);
				if (attempt >= maxAttempts)
				{
					sub_strings = new string[1] { ex.Message.ToString() };
					K2Server.GetLogger().ThrowLogMessage(full_name, 24129L, sub_strings);
					break;
				}
				WaitRandom(attempt);
				continue;
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null)
				{
					sqlDataReader.Close();
					((IDisposable)sqlDataReader).Dispose();
					sqlDataReader = null;
				}
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
			}
			break;
		}
		return rightsList;
	}

	/// <summary>
	/// Reverse lookup that loads all rows for one ProcSetID from [Server].[kProcUserLoad], so the
	/// key column is a string name rather than an int.
	/// </summary>
	internal static RightsList GetProcUserRightList(int psid)
	{
		SqlDataReader sqlDataReader;
		SqlConnection sqlConnection;
		SqlCommand sqlCommand;
		int attempt;
		string[] sub_strings;
		string full_name;
		RightsList rightsList = new RightsList();
		attempt = 0;
		int maxAttempts = 1;
		full_name = "K2Sql.GetProcUserRightList";
		sqlConnection = null;
		sqlCommand = null;
		sqlDataReader = null;
		while (true)
		{
			attempt++;
			try
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null)
				{
					sqlDataReader.Close();
					((IDisposable)sqlDataReader).Dispose();
					sqlDataReader = null;
				}
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
				sqlConnection = OpenConnection();
				sqlCommand = CreateCommand("[Server].[kProcUserLoad]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
				sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					// Reading column 0 with GetString selects the RightsList.Add overload that
					// takes a name. A NULL there throws outside the catch.
					rightsList.Add(sqlDataReader.GetString(0), sqlDataReader.GetBoolean(1), sqlDataReader.GetBoolean(2), sqlDataReader.GetBoolean(3), sqlDataReader.GetBoolean(4), sqlDataReader.GetBoolean(5));
				}
			}
			catch (SqlException ex)
			{
				string[] sub_strings2 = new string[1] { Convert.ToString(ex.Message) };
				K2Server.GetLogger().LogExceptionMsg(full_name, 1L, sub_strings2, ex);
				if (attempt >= maxAttempts)
				{
					sub_strings = new string[1] { ex.Message.ToString() };
					K2Server.GetLogger().ThrowLogMessage(full_name, 24129L, sub_strings);
					break;
				}
				WaitRandom(attempt);
				continue;
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null)
				{
					sqlDataReader.Close();
					((IDisposable)sqlDataReader).Dispose();
					sqlDataReader = null;
				}
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
			}
			break;
		}
		return rightsList;
	}

	/// <summary>
	/// Group version of the reverse lookup through [Server].[kProcGroupLoad]; each row adds a group
	/// name with its five flags.
	/// </summary>
	internal static RightsList GetProcGroupRightList(int psid)
	{
		SqlDataReader sqlDataReader;
		SqlConnection sqlConnection;
		SqlCommand sqlCommand;
		int attempt;
		string[] sub_strings;
		string full_name;
		RightsList rightsList = new RightsList();
		attempt = 0;
		int maxAttempts = 1;
		full_name = "K2Sql.GetProcGroupRightList";
		sqlConnection = null;
		sqlCommand = null;
		sqlDataReader = null;
		while (true)
		{
			attempt++;
			try
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null)
				{
					sqlDataReader.Close();
					((IDisposable)sqlDataReader).Dispose();
					sqlDataReader = null;
				}
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
				sqlConnection = OpenConnection();
				sqlCommand = CreateCommand("[Server].[kProcGroupLoad]", sqlConnection);
				sqlCommand.Parameters.AddWithValue("@ProcSetID", psid);
				sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					// Same layout as GetProcUserRightList: a string name in column 0 and bits in
					// columns 1 to 5.
					rightsList.Add(sqlDataReader.GetString(0), sqlDataReader.GetBoolean(1), sqlDataReader.GetBoolean(2), sqlDataReader.GetBoolean(3), sqlDataReader.GetBoolean(4), sqlDataReader.GetBoolean(5));
				}
			}
			catch (SqlException ex)
			{
				string[] sub_strings2 = new string[1] { Convert.ToString(ex.Message) };
				K2Server.GetLogger().LogExceptionMsg(full_name, 1L, sub_strings2, ex);
				if (attempt >= maxAttempts)
				{
					sub_strings = new string[1] { ex.Message.ToString() };
					K2Server.GetLogger().ThrowLogMessage(full_name, 24129L, sub_strings);
					break;
				}
				WaitRandom(attempt);
				continue;
			}
			finally
			{
				CloseConnection(sqlConnection);
				if (sqlDataReader != null)
				{
					sqlDataReader.Close();
					((IDisposable)sqlDataReader).Dispose();
					sqlDataReader = null;
				}
				if (sqlCommand != null)
				{
					((IDisposable)sqlCommand).Dispose();
					sqlCommand = null;
				}
				if (sqlConnection != null)
				{
					((IDisposable)sqlConnection).Dispose();
					sqlConnection = null;
				}
			}
			break;
		}
		// Holds every row read. An empty list means either no rows came back or a failure before
		// the first row, if ThrowLogMessage returned.
		return rightsList;
	}
}
