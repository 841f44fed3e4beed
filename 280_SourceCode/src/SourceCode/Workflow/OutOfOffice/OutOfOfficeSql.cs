/*
 * Persists a user's out-of-office settings in SQL Server: the user's status, worklist shares, the
 * work types and work type exceptions tied to a share, and the users each is shared with. Every
 * public operation follows the same pattern: it opens a fresh connection through K2SqlShared, runs
 * one stored procedure or text command, and makes up to three attempts when a SqlException occurs,
 * logging each failure and pausing between attempts. Deletes that run under a transaction commit
 * in the finally block only when no SqlException was caught. Reads rebuild object graphs from
 * joined rows, and GetActionerShares calls GetWorkTypes and GetWorkTypeExceptions for each share
 * it reads.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;
using System.Collections.Generic;


namespace SourceCode.Workflow.OutOfOffice
{
	/// <summary>
	/// Data access for out-of-office settings, built on K2Sql. The private constructor means
	/// callers obtain the one shared object through Instance.
	/// </summary>
	internal class OutOfOfficeSql : K2Sql
	{
		/// <summary>
		/// Creates the shared object on the first call and returns that same object on every later
		/// call.
		/// </summary>
		public static OutOfOfficeSql Instance()
		{
			if (singleton==null)
			{
				singleton=new OutOfOfficeSql();
			}
			return singleton;
		}

		/// <summary>
		/// Returns the user's status as the string form of the scalar from kProcGetUserStatus. A
		/// SqlException is logged and retried, for three attempts in all. After the third failure
		/// ThrowLogMessage is called, and if control comes back, the break leaves the loop and the
		/// method returns null. Other exception types, such as the NullReferenceException raised
		/// when the scalar is null, are not caught and are not retried.
		/// </summary>
		public string GetActionerStatus(string user_name)
		{
			SqlConnection conn=null;
			SqlCommand cmd=null;
			int retries=0;

			string excep_source="OutOfOfficeSql::GetUserStatus";
			int max_retries=3;

			// The loop runs until an attempt returns or the retry limit is reached; retries counts
			// attempts starting at 1.
			while(true)
			{
				retries=retries+1;

				try
				{
					// Clears any connection and command still held so each attempt starts on newly
					// created objects.
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					cmd=K2SqlShared.CreateCommand("[Server].[kProcGetUserStatus]", conn);
				
					cmd.Parameters.AddWithValue("@UserName", user_name);

					// ExecuteScalar gives the first column of the first row, and ToString turns it
					// into the returned status string.
					return cmd.ExecuteScalar().ToString();
				}
				catch(SqlException se)
				{
					// Each failed attempt is logged with its SQL message, including attempts that
					// will be retried.
					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					// On the third attempt (retries == 3) the failure is reported through
					// ThrowLogMessage instead of being retried.
					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					// Pauses before the next attempt, passing the attempt count to
					// K2SqlShared.WaitRandom.
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					// Runs after every attempt, including the successful return, so the connection
					// and command never outlive the method call.
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Writes the user's status through kProcSetUserStatus. Retries, logging and cleanup work
		/// as in GetActionerStatus. The status is boxed as a ValueType and handed straight to
		/// AddWithValue, so its SQL type is inferred from its runtime type.
		/// </summary>
		public void SetActionerStatus(string user_name, ValueType status)
		{
			SqlCommand cmd=null;
			SqlConnection conn=null;
			int retries=0;

			string excep_source="OutOfOfficeSql::GetUserStatus";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					cmd=K2SqlShared.CreateCommand("[Server].[kProcSetUserStatus]", conn);
				
					cmd.Parameters.AddWithValue("@UserName", user_name);
					cmd.Parameters.AddWithValue("@Status", status);

					cmd.ExecuteNonQuery();
					return;
				}
				catch(SqlException se)
				{
					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
		}

		/// <summary>
		/// Deletes the user's share settings through kProcDeleteShareSettings, inside a transaction
		/// opened on the same connection.
		/// </summary>
		public void DeleteShareSettings(string user_name)
		{
			SqlConnection conn=null;
			SqlTransaction trans=null;
			SqlCommand cmd=null;
			int retries=0;
			bool commit=true;

			string excep_source="OutOfOfficeSql::DeleteShareSettings";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;
				// commit is reset on every attempt, so a retry that follows a failed attempt still
				// commits when it succeeds.
				commit=true;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (trans!=null)
					{
						trans.Dispose();
						trans=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					// The command is enlisted in this transaction, which is why the commit or
					// rollback below governs what the procedure changed.
					trans=K2SqlShared.BeginTransaction(conn);
					cmd=K2SqlShared.CreateCommand("[Server].[kProcDeleteShareSettings]", conn, trans);
				
					cmd.Parameters.AddWithValue("@UserName", user_name);
				
					cmd.ExecuteNonQuery();
					return;
				}
				catch(SqlException se)
				{
					// Clearing commit keeps the finally block from committing a transaction that
					// has just been rolled back.
					commit=false;
					K2SqlShared.RollbackTransaction(trans);

					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					// On success the return inside try passes through here with commit still true,
					// so the commit happens after ExecuteNonQuery and before the connection is
					// closed.
					if (commit)
					{
						K2SqlShared.CommitTransaction(trans);
					}
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (trans!=null)
					{
						trans.Dispose();
						trans=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
		}

		/// <summary>
		/// Stores a worklist share of the user and returns its id. Open start or end dates are
		/// stored as NULL.
		/// </summary>
		public int UpdateWorklistShare(WorklistShare worklist_share)
		{
			// Unlike most methods here, each attempt declares its own connection and the command
			// is disposed by the using block, so only the connection needs cleanup in finally.
			string excep_source="OutOfOfficeSql::UpdateWorklistShare";
			int retries=0;
			while(true)
			{
				retries=retries+1;
				SqlConnection conn=null;
				try
				{
					conn=K2SqlShared.OpenConnection();
					using (SqlCommand cmd=K2SqlShared.CreateCommand("[Server].[kProcUpdateActionerShare]", conn))
					{
						cmd.Parameters.AddWithValue("@UserName", worklist_share.m_UserName);
						// A null ID is sent as DBNull, so the procedure receives SQL NULL for the
						// ID; the int it returns becomes the result.
						cmd.Parameters.AddWithValue("@ID", (object)worklist_share.m_ID ?? DBNull.Value);
						cmd.Parameters.AddWithValue("@StartDate", (object)worklist_share.m_StartDate ?? DBNull.Value);
						cmd.Parameters.AddWithValue("@EndDate", (object)worklist_share.m_EndDate ?? DBNull.Value);
						// The share type enum goes to the procedure as its underlying int.
						cmd.Parameters.AddWithValue("@Type", (int)worklist_share.m_ShareType);
						// The scalar is parsed with int.Parse; a null or non-numeric result throws
						// an exception that is not a SqlException, so it is not retried.
						return int.Parse(cmd.ExecuteScalar().ToString());
					}
				}
				catch(SqlException se)
				{
					// Logs every failed attempt; from the third attempt onward the failure is
					// passed to ThrowLogMessage.
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, new string[] {se.Message}, se);
					if (retries>=3)
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, new string[] {se.Message});
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					// Closes and disposes this attempt's connection whether it returned or failed.
					K2SqlShared.CloseConnection(conn);
					if (conn!=null)
						conn.Dispose();
				}
			}
		}

		public int UpdateWorkType(string user_name, WorkType work_type, ValueType share_id)
		{
			SqlCommand cmd=null;
			SqlConnection conn=null;
			int result=0;
			ArchiveX archive=null;
			SqlException se=null;

			// The outer try/finally disposes the archive after the retry loop ends, whether it
			// ended by success, break or exception.
			try
			{
				int retries=0;

				string excep_source="OutOfOfficeSql::UpdateWorkType";
				int max_retries=3;

				while(true)
				{
					retries=retries+1;

					try
					{
						K2SqlShared.CloseConnection(conn);
						if (cmd!=null)
						{
							cmd.Dispose();
							cmd=null;
						}
						if (conn!=null)
						{
							conn.Dispose();
							conn=null;
						}

						conn=K2SqlShared.OpenConnection();
						cmd=K2SqlShared.CreateCommand("[Server].[kProcUpdateWorkType]", conn);
				
						// A new archive is built on each attempt and tagged with version 13 before
						// the criteria are written.
						archive=new ArchiveX();
						archive.AddVersion(13);

						// The criteria write themselves into the archive, and Update is called
						// before GetBytes so the bytes reflect what was saved.
						work_type.WorklistCriteria.Save(archive);
						archive.Update();

						cmd.Parameters.AddWithValue("@UserName", user_name);
						cmd.Parameters.AddWithValue("@ID", work_type.m_ID);
						cmd.Parameters.AddWithValue("@Name", work_type.Name);
						cmd.Parameters.AddWithValue("@Criteria", archive.GetBytes());
					
						// ValueType is a reference type, so a missing share ID shows up as null
						// here.
						if (share_id==null)
						{
							cmd.Parameters.AddWithValue("@ActionerShareID", DBNull.Value);
						}
						else
						{
							cmd.Parameters.AddWithValue("@ActionerShareID", share_id);
						}

						// The returned ID is parsed from the scalar, and break leaves the loop
						// with result set.
						result=int.Parse(cmd.ExecuteScalar().ToString());
						break;
					}
					catch(SqlException ex)
					{
						se=ex;

						string[] param=new string[] {se.Message.ToString()};
						K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

						if (retries>=max_retries)
						{
							string[] param_1=new string[] {se.Message.ToString()};
							K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
							break;
						}
						K2SqlShared.WaitRandom(retries);
					}
					finally
					{
						K2SqlShared.CloseConnection(conn);
						if (cmd!=null)
						{
							cmd.Dispose();
							cmd=null;
						}
						if (conn!=null)
						{
							conn.Dispose();
							conn=null;
						}
					}
				}
			}
			finally
			{
				if (archive!=null)
				{
					archive.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Saves one exception of a work type and returns its ID from kProcUpdateException. The
		/// exception's criteria are serialized into an ArchiveX the same way as in UpdateWorkType.
		/// The archive is disposed once, after the loop ends.
		/// </summary>
		public int UpdateWorkTypeException(int work_type_id, WorkTypeException exception)
		{
			SqlCommand cmd=null;
			SqlConnection conn=null;
			int result=0;
			ArchiveX archive=null;
			
			try
			{
				int retries=0;

				string excep_source="OutOfOfficeSql::UpdateException";
				int max_retries=3;

				while(true)
				{
					retries=retries+1;

					try
					{
						K2SqlShared.CloseConnection(conn);
						if (cmd!=null)
						{
							cmd.Dispose();
							cmd=null;
						}
						if (conn!=null)
						{
							conn.Dispose();
							conn=null;
						}

						conn=K2SqlShared.OpenConnection();
						cmd=K2SqlShared.CreateCommand("[Server].[kProcUpdateException]", conn);
				
						archive=new ArchiveX();
						archive.AddVersion(13);

						exception.WorklistCriteria.Save(archive);
						archive.Update();

						cmd.Parameters.AddWithValue("@ID", exception.m_ID);
						cmd.Parameters.AddWithValue("@WorkTypeID", work_type_id);
						cmd.Parameters.AddWithValue("@Name", exception.Name);
						cmd.Parameters.AddWithValue("@Criteria", archive.GetBytes());

						// The scalar is parsed as the exception's ID; if the attempts are used up
						// and ThrowLogMessage returns, 0 is returned instead.
						result=int.Parse(cmd.ExecuteScalar().ToString());
						break;
					}
					catch(SqlException se)
					{
						string[] param=new string[] {se.Message.ToString()};
						K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

						if (retries>=max_retries)
						{
							string[] param_1=new string[] {se.Message.ToString()};
							K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
							break;
						}
						K2SqlShared.WaitRandom(retries);
					}
					finally
					{
						K2SqlShared.CloseConnection(conn);
						if (cmd!=null)
						{
							cmd.Dispose();
							cmd=null;
						}
						if (conn!=null)
						{
							conn.Dispose();
							conn=null;
						}
					}
				}
			}
			finally
			{
				if (archive!=null)
				{
					archive.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Saves one user that a work type is shared with: the destination's ID and name go to
		/// kProcUpdateWorkTypeShare together with the work type ID, and the procedure's scalar is
		/// parsed as the returned row ID.
		/// </summary>
		public int UpdateWorkTypeShare(int work_type_id, Destination destination)
		{
			SqlCommand cmd=null;
			SqlConnection conn=null;
			int result=0;
			int retries=0;

			string excep_source="OutOfOfficeSql::UpdateWorkTypeShare";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					cmd=K2SqlShared.CreateCommand("[Server].[kProcUpdateWorkTypeShare]", conn);
				
					cmd.Parameters.AddWithValue("@ID", destination.m_ID);
					cmd.Parameters.AddWithValue("@WorkTypeID", work_type_id);
					cmd.Parameters.AddWithValue("@UserName", destination.Name);
					
					result=int.Parse(cmd.ExecuteScalar().ToString());
					break;
				}
				catch(SqlException se)
				{
					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Same as UpdateWorkTypeShare, but it links the destination to a work type exception
		/// through kProcUpdateExceptionShare.
		/// </summary>
		public int UpdateWorkTypeExceptionShare(int exception_id, Destination destination)
		{
			SqlCommand cmd=null;
			SqlConnection conn=null;
			int result=0;
			int retries=0;

			string excep_source="OutOfOfficeSql::UpdateExceptionShare";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					cmd=K2SqlShared.CreateCommand("[Server].[kProcUpdateExceptionShare]", conn);
				
					cmd.Parameters.AddWithValue("@ID", destination.m_ID);
					cmd.Parameters.AddWithValue("@ExceptionID", exception_id);
					cmd.Parameters.AddWithValue("@UserName", destination.Name);

					result=int.Parse(cmd.ExecuteScalar().ToString());
					break;
				}
				catch(SqlException se)
				{
					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Deletes a work type through kProcDeleteWorkType inside a transaction. The commit and
		/// rollback handling follows DeleteShareSettings: commit is reset on each attempt, and the
		/// transaction is rolled back and left uncommitted when a SqlException is caught.
		/// </summary>
		public void DeleteWorkType(int work_type_id)
		{
			SqlConnection conn=null;
			SqlTransaction trans=null;
			SqlCommand cmd=null;
			int retries=0;
			bool commit=true;

			string excep_source="OutOfOfficeSql::DeleteWorkType";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;
				commit=true;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (trans!=null)
					{
						trans.Dispose();
						trans=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					trans=K2SqlShared.BeginTransaction(conn);
					cmd=K2SqlShared.CreateCommand("[Server].[kProcDeleteWorkType]", conn, trans);
				
					cmd.Parameters.AddWithValue("@WorkTypeID", work_type_id);

					cmd.ExecuteNonQuery();
					return;
				}
				catch(SqlException se)
				{
					// The rollback runs before logging, so the failed attempt's changes are undone
					// before any retry begins.
					commit=false;
					K2SqlShared.RollbackTransaction(trans);

					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					if (commit)
					{
						K2SqlShared.CommitTransaction(trans);
					}
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (trans!=null)
					{
						trans.Dispose();
						trans=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
		}

		/// <summary>
		/// Removes a share through kProcUnshare for the given user and actioner share ID. It runs
		/// in a transaction that is committed in finally only if the attempt raised no
		/// SqlException.
		/// </summary>
		public void UnshareWorkList(string user_name, int actioner_share_id)
		{
			SqlConnection conn=null;
			SqlCommand cmd=null;
			SqlTransaction trans=null;
			int retries=0;
			bool commit=true;

			string excep_source="OutOfOfficeSql::UnshareWorkList";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;
				commit=true;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (trans!=null)
					{
						trans.Dispose();
						trans=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					trans=K2SqlShared.BeginTransaction(conn);
					cmd=K2SqlShared.CreateCommand("[Server].[kProcUnshare]", conn, trans);
				
					cmd.Parameters.AddWithValue("@UserName", user_name);
					cmd.Parameters.AddWithValue("@ActionerShareID", actioner_share_id);

					cmd.ExecuteNonQuery();
					return;
				}
				catch(SqlException se)
				{
					commit=false;
					K2SqlShared.RollbackTransaction(trans);

					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					if (commit)
					{
						K2SqlShared.CommitTransaction(trans);
					}
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (trans!=null)
					{
						trans.Dispose();
						trans=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
		}

		/// <summary>
		/// Deletes a single WorkTypeShare row by ID with a parameterized text command. CommandType
		/// is set to Text so the statement is not treated as a procedure name.
		/// </summary>
		public void DeleteWorkTypeShare(int id)
		{
			SqlCommand cmd=null;
			SqlConnection conn=null;
			int retries=0;

			string excep_source="OutOfOfficeSql::DeleteWorkTypeShare";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					// ROWLOCK is a SQL Server table hint that asks for row-level locks while the
					// row is deleted.
					cmd=K2SqlShared.CreateCommand("DELETE [Server].[WorkTypeShare] WITH (ROWLOCK) WHERE ID = @ID", conn);
					cmd.CommandType=CommandType.Text;
					cmd.Parameters.AddWithValue("@ID", id);
					
					cmd.ExecuteNonQuery();
					return;
				}
				catch(SqlException se)
				{
					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
		}

		/// <summary>
		/// Deletes a single WorkTypeExceptionShare row by ID with a parameterized text command,
		/// using the same retry pattern as DeleteWorkTypeShare.
		/// </summary>
		public void DeleteWorkTypeExceptionShare(int id)
		{
			SqlCommand cmd=null;
			SqlConnection conn=null;
			int retries=0;

			string excep_source="OutOfOfficeSql::DeleteWorkTypeExceptionShare";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					cmd=K2SqlShared.CreateCommand("DELETE [Server].[WorkTypeExceptionShare] WITH (ROWLOCK) WHERE ID = @ID", conn);
					cmd.CommandType=CommandType.Text;
					cmd.Parameters.AddWithValue("@ID", id);

					cmd.ExecuteNonQuery();
					return;
				}
				catch(SqlException se)
				{
					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
                    K2SqlShared.CloseConnection(conn);
                    if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
		}

		/// <summary>
		/// Builds one batch of DELETE statements that drops rows no longer in use. The link rows go
		/// first, for work types that no longer exist. Then, for the given work type, the batch
		/// drops shares, exception shares and exceptions whose IDs are not in the comma-separated
		/// lists passed in. A null list throws at Split inside ToIdList before any SQL runs.
		/// </summary>
		public void RemoveOrphans(int work_type_id, string work_type_shares, string work_type_exceptions, string work_type_exception_shares)
		{
			SqlConnection conn=null;
			SqlCommand cmd=null;

			// Each list is rebuilt from the integers it contains, so only digits, signs and commas
			// reach the SQL text that is appended below.
			work_type_shares=ToIdList(work_type_shares);
			work_type_exception_shares=ToIdList(work_type_exception_shares);
			work_type_exceptions=ToIdList(work_type_exceptions);

			// This first statement always runs and does not depend on work_type_id.
			StringBuilder sb=new StringBuilder("DELETE [Server].[ActionerShareWorkType] WITH (ROWLOCK) WHERE WorkTypeID NOT IN(SELECT ID FROM [Server].[WorkType])");
			// An empty list leaves its DELETE out entirely, so that table keeps all its rows for
			// the work type instead of losing every row.
			if (work_type_shares.Length>0)
			{
				sb.Append("; DELETE [Server].[WorkTypeShare] WITH (ROWLOCK) WHERE WorkTypeID = ").Append(work_type_id).Append(" AND ID NOT IN(").Append(work_type_shares).Append(")");
			}
			// Exception shares are matched through their exception's WorkTypeID, because their
			// rows carry only WorkTypeExceptionID.
			if (work_type_exception_shares.Length>0)
			{
				sb.Append("; DELETE [Server].[WorkTypeExceptionShare] WITH (ROWLOCK) WHERE WorkTypeExceptionID IN (SELECT ID FROM [Server].[WorkTypeException] WITH (ROWLOCK) WHERE WorkTypeID = ").Append(work_type_id).Append(") AND ID NOT IN(").Append(work_type_exception_shares).Append(")");
			}
			// Exceptions are removed after their shares in the same batch.
			if (work_type_exceptions.Length>0)
			{
				sb.Append("; DELETE [Server].[WorkTypeException] WITH (ROWLOCK) WHERE WorkTypeId = ").Append(work_type_id).Append(" AND ID NOT IN(").Append(work_type_exceptions).Append(");");
			}

			int retries=0;

			string excep_source="OutOfOfficeSql::RemoveOrphans";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					
					// The whole batch is sent as a single text command, so all of its statements
					// run in one round trip.
					cmd=K2SqlShared.CreateCommand(sb.ToString(), conn);
					cmd.CommandType=CommandType.Text;
					cmd.ExecuteNonQuery();
					break;
				}
				catch(SqlException se)
				{
					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
		}

		/// <summary>
		/// Keeps only the comma-separated parts that parse as int after trimming and joins them
		/// with commas. For example, " 3, x,5," gives "3,5", and "" or "a,b" gives "".
		/// </summary>
		private static string ToIdList(string ids)
		{
			StringBuilder list=new StringBuilder();
			foreach (string part in ids.Split(','))
			{
				int id;
				// int.TryParse normalizes each value, so " 007" is appended as "7".
				if (int.TryParse(part.Trim(), out id))
				{
					if (list.Length>0)
					{
						list.Append(",");
					}
					list.Append(id);
				}
			}
			return list.ToString();
		}

		/// <summary>
		/// Runs kProcUpdateInstanceTables for one work type, with the same three-attempt retry and
		/// cleanup as the other methods.
		/// </summary>
		public void UpdateInstances(int work_type_id)
		{
			SqlConnection conn=null;
			SqlCommand cmd=null;
			int retries=0;

			string excep_source="OutOfOfficeSql::UpdateInstances";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();					
					cmd=K2SqlShared.CreateCommand("[Server].[kProcUpdateInstanceTables]", conn);

					cmd.Parameters.AddWithValue("@WorkTypeID", work_type_id);
					cmd.ExecuteNonQuery();
					return;
				}
				catch(SqlException se)
				{
					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
		}
		
		/// <summary>
		/// Passes a date type and an actioner share ID to kProcUpdateShare. Nothing is read back
		/// from the procedure.
		/// </summary>
		public void UpdateShare(int date_type, int share_id)
		{
			SqlCommand cmd=null;
			SqlConnection conn=null;
			int retries=0;

			string excep_source="OutOfOfficeSql::UpdateShare";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					cmd=K2SqlShared.CreateCommand("[Server].[kProcUpdateShare]", conn);

					cmd.Parameters.AddWithValue("@DateType", date_type);
					cmd.Parameters.AddWithValue("@ActionerShareID", share_id);
					cmd.ExecuteNonQuery();
					
					return;
				}
				catch(SqlException se)
				{
					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
		}

		/// <summary>
		/// Reads the work types of one share for the user. kProcGetWorkTypes returns one row per
		/// work type and destination pair, so a work type with two destinations arrives as two rows
		/// and is built once. Columns 0 to 2 hold the ID, name and criteria; columns 3 to 5 hold a
		/// destination's ID, name and type.
		/// </summary>
		public ICollection GetWorkTypes(string user_name, int share_id)
		{
			SqlDataReader reader=null;
			SqlCommand cmd=null;
			SqlConnection conn=null;
			Destination destination=null;
			WorkType current=null;
			int current_id;
			// SortedList is keyed by work type ID, so the returned Values are ordered by ascending
			// ID whatever order the rows arrive in.
			SortedList worktypes=new SortedList();
			SqlException se=null;
			ArchiveX archive=null;

			int retries=0;

			string excep_source="OutOfOfficeSql::GetWorkTypes";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					cmd=K2SqlShared.CreateCommand("[Server].[kProcGetWorkTypes]", conn);
					reader=null;
					try
					{
						cmd.Parameters.AddWithValue("@UserName", user_name);
						cmd.Parameters.AddWithValue("@ActionerShareID", share_id);

						reader=cmd.ExecuteReader();
				
						// Each row either starts a new work type or only adds another destination
						// to one already seen.
						while(reader.Read())
						{
							current_id=reader.GetInt32(0);
							if (!worktypes.ContainsKey(current_id))
							{
								current=new WorkType();
								current.m_ID=current_id;
								current.m_Name=reader.GetString(1);

								// A zero-size archive means no criteria were stored, so m_Criteria
								// keeps its default state.
								archive=K2SqlShared.GetArchiveX(reader, 2);
								if (archive.Size!=0)
								{
									current.m_Criteria.Load(archive);
								}
								worktypes.Add(current_id, current);
							}
							// Column 3 is null when the work type has no destination on this row,
							// so no Destination is added for it.
							if (reader.GetValue(3)!=DBNull.Value)
							{
								destination=new Destination();
								destination.m_ID=reader.GetInt32(3);
								destination.m_Name=reader.GetString(4);
								destination.DestinationType=(DestinationType)reader.GetInt32(5);
								((WorkType)worktypes[current_id]).Destinations.Add(destination);
							}
						}
					}
					finally
					{
						// The reader is disposed before the connection is closed in the outer
						// finally.
						if (reader!=null)
						{
							reader.Dispose();
						}
					}
					break;
				}
				catch(SqlException sqle)
				{
					se=sqle;
					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
			// Returns the values collection of the SortedList; it is empty when the procedure
			// returned no rows.
			return worktypes.Values;
		}

		/// <summary>
		/// Reads the exceptions of one work type from kProcGetWorkTypeExceptions, keyed and ordered
		/// by exception ID. Rows have the same column layout as in GetWorkTypes, and destinations
		/// are collected per exception in the same way.
		/// </summary>
		public ICollection GetWorkTypeExceptions(int work_type_id)
		{
			SqlDataReader reader=null;
			SqlConnection conn=null;
			SqlCommand cmd=null;
			Destination destination=null;
			WorkTypeException current=null;
			int current_id;
			SortedList exceptions=new SortedList();
			SqlException se=null;
			ArchiveX archive=null;

			int retries=0;

			string excep_source="OutOfOfficeSql::GetWorkTypeExceptions";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					cmd=K2SqlShared.CreateCommand("[Server].[kProcGetWorkTypeExceptions]", conn);
					reader=null;
					try
					{
						cmd.Parameters.AddWithValue("@WorkTypeID", work_type_id);

						reader=cmd.ExecuteReader();
				
						while(reader.Read())
						{
							current_id=reader.GetInt32(0);
							if (!exceptions.ContainsKey(current_id))
							{
								current=new WorkTypeException();
								current.m_ID=current_id;
								current.m_Name=reader.GetString(1);

								archive=K2SqlShared.GetArchiveX(reader, 2);
								if (archive.Size!=0)
								{
									current.m_Criteria.Load(archive);
								}
								exceptions.Add(current_id, current);
							}
							// Exceptions without a destination on this row add nothing to
							// Destinations.
							if (reader.GetValue(3)!=DBNull.Value)
							{
								destination=new Destination();
								destination.m_ID=reader.GetInt32(3);
								destination.m_Name=reader.GetString(4);
								destination.DestinationType=(DestinationType)reader.GetInt32(5);
								((WorkTypeException)exceptions[current_id]).Destinations.Add(destination);
							}
						}
					}
					finally
					{
						if (reader!=null)
						{
							reader.Dispose();
						}
					}
					break;
				}
				catch(SqlException sqle)
				{
					se=sqle;
					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
			// The values are ordered by exception ID and are empty when no rows were returned.
			return exceptions.Values;
		}

		/// <summary>
		/// Builds the user's complete sharing settings for the given type. Each share row from
		/// kProcGetActionerShares becomes a WorklistShare, and each share is filled with its work
		/// types and each work type with its exceptions. This makes one query for the shares, one
		/// per share for work types, and one per work type for exceptions.
		/// </summary>
		public WorklistShares GetActionerShares(string user_name, int type)
		{
			SqlDataReader reader=null;
			SqlCommand cmd=null;
			SqlConnection conn=null;
			WorklistShare ws;
			IEnumerator worktypes;
			IEnumerator worktypeexceptions=null;
			SqlException se=null;
			WorkType item_worktype=null;
			worktypes=null;
			WorkTypeException item_worktypeexception=null;

			WorklistShares ws_list=new WorklistShares();

			int retries=0;

			string excep_source="OutOfOfficeSql::GetSharingSettings";
			int max_retries=3;

			while(true)
			{
				retries=retries+1;

				try
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}

					conn=K2SqlShared.OpenConnection();
					cmd=K2SqlShared.CreateCommand("[Server].[kProcGetActionerShares]", conn);
					reader=null;
					try
					{
						cmd.Parameters.AddWithValue("@UserName", user_name);
						cmd.Parameters.AddWithValue("@Type", type);

						reader=cmd.ExecuteReader();
				
						while(reader.Read())
						{
							ws=new WorklistShare();
							ws.m_ID=reader.GetInt32(0);

							// A NULL start date is read back as DateTime.MinValue, so an open
							// start comes back as MinValue rather than null.
							if (reader.GetValue(1)==DBNull.Value)
							{
								ws.StartDate=DateTime.MinValue;
							}
							else
							{
								ws.StartDate=reader.GetDateTime(1);
							}
				
							// A NULL end date is mapped the same way, to DateTime.MinValue.
							if (reader.GetValue(2)==DBNull.Value)
							{
								ws.EndDate=DateTime.MinValue;
							}
							else
							{
								ws.EndDate=reader.GetDateTime(2);
							}

							// Column 3 is cast straight to ShareType, so an integer with no
							// matching enum member is kept as that number.
							ws.ShareType= (ShareType)reader.GetInt32(3);

							ws.m_UserName=user_name;
				
							// GetWorkTypes opens its own connection while this reader is still
							// open on the outer one.
							worktypes=GetWorkTypes(user_name, (int)ws.m_ID).GetEnumerator();
							while(worktypes.MoveNext())
							{
								item_worktype=(WorkType)worktypes.Current;
								// Exceptions are loaded per work type and added to it before the
								// work type is added to the share.
								worktypeexceptions=GetWorkTypeExceptions((int)item_worktype.m_ID).GetEnumerator();
								while(worktypeexceptions.MoveNext())
								{
									item_worktypeexception=(WorkTypeException)worktypeexceptions.Current;
									item_worktype.WorkTypeExceptions.Add(item_worktypeexception);
								}
								ws.WorkTypes.Add(item_worktype);
							}
							ws_list.Add(ws);
						}
					}
					finally
					{
						if (reader!=null)
						{
							reader.Dispose();
						}
					}
					break;
				}
				catch(SqlException sqle)
				{
					se=sqle;
					string[] param=new string[] {se.Message.ToString()};
					K2Server.GetLogger().LogExceptionMsg(excep_source, 1, param, se);

					if (retries>=max_retries)
					{
						string[] param_1=new string[] {se.Message.ToString()};
						K2Server.GetLogger().ThrowLogMessage(excep_source, 24129, param_1);
						break;
					}
					K2SqlShared.WaitRandom(retries);
				}
				finally
				{
					K2SqlShared.CloseConnection(conn);
					if (cmd!=null)
					{
						cmd.Dispose();
						cmd=null;
					}
					if (conn!=null)
					{
						conn.Dispose();
						conn=null;
					}
				}
			}
			// Holds every share read, and is empty when the user has no shares of this type.
			return ws_list;
		}

		/// <summary>
		/// Private, so the only way to get an instance is through Instance.
		/// </summary>
		private OutOfOfficeSql()
		{
		}

		/// <summary>
		/// Set on the first call to Instance and returned by every later call.
		/// </summary>
		private static OutOfOfficeSql singleton=null;
	}
}
