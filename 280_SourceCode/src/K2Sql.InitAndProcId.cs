/*
 * Wraps stored procedures for K2Sql: startup, looking up a process ID by name and version, reading
 * a procedure-built integer map for a PIID, and running an export inside a caller's transaction.
 * GetProcID reads the m_ProcVerDefault cache first when Version is 0 and only queries the database
 * on a miss. GetProcID and GetLIMInfo share one retry loop: up to three attempts, each
 * SqlException logged, WaitRandom between attempts, and the reader, command and connection closed
 * and disposed in finally after every attempt. Export opens nothing itself and works entirely on
 * the connection and transaction it is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

internal partial class K2Sql : K2SqlShared
{
      internal static void Init(string con, string logcon) {
            // The shared setup runs first, then LoadProcVerDefaults; GetProcID consults
            // m_ProcVerDefault whenever it is called with Version 0.
            K2SqlShared.Init(con, logcon);
            K2Sql.LoadProcVerDefaults();
      }
      internal static int GetProcID(string Name, int Version, bool throwOnError) {
            SqlCommand command = null;
            SqlConnection connection = null;
            int id = 0;
            int tries = 0;

            // Version 0 means the default version. The cache key is the upper-cased name, so
            // "Order" and "ORDER" find the same entry, and a null result falls through to the
            // database query with @Ver 0.
            if (Version == 0)
            {
                  object objID;

                  // m_ProcVerDefault is static and shared, so reads are taken under its lock.
                  lock (m_ProcVerDefault)
                  {
                        objID = m_ProcVerDefault[Name.ToUpper()];
                  }

                  if (objID != null)
                  {
                        return (int)objID;
                  }
            }

            const int MaxTries = 3;
            const string METHODNAME = "K2Sql.GetProcID";

            do
            {
                  tries++;
                  try
                  {
                        CloseConnection(connection);
                        if (command != null)
                        {
                              using (command) { }
                              command = null;
                        }

                        if (connection != null)
                        {
                              using (connection) { }
                              connection = null;
                        }

                        connection = OpenConnection();
                        command = CreateCommand("[Server].[kProcID]", connection);
                        command.Parameters.AddWithValue("@ProcName", Name);
                        command.Parameters.AddWithValue("@Ver", Version);
                        // Success leaves the loop at once; a returned 0 is not an error here but
                        // is handled after the loop.
                        id = ExecuteScalar(command);
                        break;
                  }
                  catch (SqlException e)
                  {
                        K2Server.GetLogger().LogExceptionMsg(METHODNAME, 1, new string[] { e.Message.ToString() }, e);
                        // Trace with three failures: attempt 1 waits WaitRandom(1), attempt 2
                        // waits WaitRandom(2), attempt 3 logs message 24129 through
                        // ThrowLogMessage; the break is reached only if that call returns.
                        if (tries >= MaxTries)
                        {
                              K2Server.GetLogger().ThrowLogMessage(METHODNAME, 24129, new string[] { e.Message.ToString() });
                              break;
                        }
                        else
                        {
                              WaitRandom(tries);
                        }
                  }
                  finally
                  {
                        CloseConnection(connection);
                        if (command != null)
                        {
                              command.Dispose();
                              command = null;
                        }
                        if (connection != null)
                        {
                              connection.Dispose();
                              connection = null;
                        }
                  }
            }
            while (true);

            // id is still 0 when the procedure found nothing or every attempt failed without
            // throwing. With throwOnError the name is logged and raised under 25223; otherwise the
            // caller gets 0.
            if ((id == 0) && throwOnError)
            {
                  K2Server.GetLogger().LogMessage("EvlaRix.GetProcess", 25223, new string[] { Name });
                  K2Server.GetLogger().ThrowLogMessage("EvlaRix.GetProcess", 25223, new string[] { Name });
            }

            return id;
      }


     
      unsafe internal static System.Collections.Generic.Dictionary<int, int> GetLIMInfo(int piid, int ver, int* targetProcID)
      {
            Dictionary<int, int> toReturn = new Dictionary<int, int>();

            int tries = 0;

            const int MaxTries = 3;
            const string METHODNAME = "K2Sql.GetLIMInfo";
            SqlConnection connection = null;
            SqlCommand command = null;
            SqlDataReader r = null;

            do
            {
                  tries++;
                  try
                  {
                        CloseConnection(connection);
                        if (r != null)
                        {
                              r.Close();
                              using (r) { }
                              r = null;
                        }
                        if (command != null)
                        {
                              using (command) { }
                              command = null;
                        }
                        if (connection != null)
                        {
                              using (connection) { }
                              connection = null;
                        }
                        connection = OpenConnection();
                        command = CreateCommand("[Server].[kLIMInfoGet]", connection);
                        command.Parameters.AddWithValue("@PIID", piid);
                        command.Parameters.AddWithValue("@Ver", ver);
                        if (ver <= 0)
                        {
                              int procID = *targetProcID;

                              if (procID > 0)
                              {
                                    command.Parameters.AddWithValue("@ProcId", procID);
                              }
                        }
                        // SequentialAccess means columns must be read in ascending order, which is
                        // why column 0 is always read before column 1.
                        r = command.ExecuteReader(CommandBehavior.SequentialAccess);

                        if (r.Read())
                        {
                              int procId = r.GetInt32(0);
                              // A negative first column is a signal rather than an ID: for -1,
                              // *targetProcID becomes -1 and an empty dictionary is returned, with
                              // finally still releasing the reader, command and connection.
                              if (procId < 0)
                              {
                                    *targetProcID = procId;
                                    return toReturn;
                              }
                              else
                              {
                                    *targetProcID = r.GetInt32(1);
                              }

                              // The second result set maps column 0 to column 1 per row; a
                              // repeated key overwrites, so the last row for that key wins.
                              if (r.NextResult())
                              {
                                    while (r.Read())
                                    {
                                          toReturn[r.GetInt32(0)] = r.GetInt32(1);
                                    }
                              }
                        }
                        // If the first result set had no row, *targetProcID is left as passed in
                        // and the dictionary comes back empty.
                        break;
                  }
                  catch (SqlException e)
                  {
                        K2Server.GetLogger().LogExceptionMsg(METHODNAME, 1, new string[] { e.Message.ToString() }, e);
                        if (tries >= MaxTries)
                        {
                              K2Server.GetLogger().ThrowLogMessage(METHODNAME, 24129, new string[] { e.Message.ToString() });
                              break;
                        }
                        else
                        {
                              WaitRandom(tries);
                        }
                  }
                  finally
                  {
                        CloseConnection(connection);
                        if (r != null)
                        {
                              r.Close();
                              r.Dispose();
                              r = null;
                        }
                        if (command != null)
                        {
                              command.Dispose();
                              command = null;
                        }
                        if (connection != null)
                        {
                              connection.Dispose();
                              connection = null;
                        }
                  }
            }
            while (true);
            return toReturn;
      }


      /// <summary>
      /// Runs [Server].[sExport] on the caller's connection and transaction and returns the
      /// procedure's RETURN value; committing, rolling back and closing stay with the caller.
      /// </summary>
      internal static int Export(SqlConnection cn, SqlTransaction st, string user, string VersionLabel, string VersionDesc)
      {
            SqlCommand command = null;
            int ret;


            try
            {

                  command = CreateCommand("[Server].[sExport]", cn, st);
                  command.Parameters.AddWithValue("@VersionLabel", VersionLabel);
                  command.Parameters.AddWithValue("@VersionDesc", VersionDesc);
                  command.Parameters.AddWithValue("@User", user);

                  // The local server time, not UTC, is what the procedure receives as @Date.
                  DateTime dt = System.DateTime.Now;
                  command.Parameters.AddWithValue("@Date", dt);
                  // A ReturnValue-direction parameter captures the procedure's RETURN value;
                  // Convert.ToInt32 reads it after ExecuteNonQuery completes.
                  SqlParameter outParam = command.Parameters.Add("", SqlDbType.Int);
                  outParam.Direction = ParameterDirection.ReturnValue;

                  command.ExecuteNonQuery();
                  ret = Convert.ToInt32(outParam.Value);

            }
            finally
            {
                  // Only the command is disposed here; cn and st belong to the caller and stay
                  // open.
                  if (command != null) command.Dispose();
            }
            return ret;
      }
}
