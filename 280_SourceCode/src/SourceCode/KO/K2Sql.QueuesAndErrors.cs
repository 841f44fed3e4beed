/*
 * Reads and writes destination queues and repairs error records by calling stored procedures in
 * the [Server] schema, one method per procedure. Every method uses the same loop: it opens a fresh
 * connection from OpenConnection, runs its procedure and returns. On a SqlException it logs the
 * error, pauses with WaitRandom and tries again until its attempt limit is reached, and after that
 * it passes the message to ThrowLogMessage. A finally block closes and disposes the reader,
 * command, transaction and connection after every attempt, so no connection or command is carried
 * between attempts or between calls. Three methods (the next queue item, queue removal and error
 * repair) run their procedure inside a transaction, which the finally block commits unless that
 * attempt was rolled back. GetDestQueue by root and name chains GetDestQueueID and GetDestQueue by
 * ID, and an ID of 0 means no queue.
 */
using SourceCode.KO;
    using SourceCode.Data;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Workflow.Runtime;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    internal partial class K2Sql : K2SqlShared
    {
        /// <summary>
        /// Stores a destination queue through ExportDestQueue on a newly opened connection and
        /// returns the ID that ExportDestQueue reports. No command is ever created in this method,
        /// so the command checks here always find null.
        /// </summary>
        internal static int CreateDestQueue(string root, string name, string data, int interval, bool isdynamic)
        {
            SqlConnection connection = null;
            SqlCommand command = null;
            int queueId = 0;
            int num = 0;
            // Attempt limit. num is incremented before each attempt, so the test num < num2 allows
            // a retry only after attempts 1 and 2. Attempt 3 goes straight to ThrowLogMessage.
            int num2 = 3;
            string procName = "K2Sql.CreateDestQueue";
            while (true)
            {
                num++;
                try
                {
                    // Releases anything an earlier attempt left before a fresh connection opens.
                    // The finally block has normally nulled these already, so on an ordinary pass
                    // these checks do nothing.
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
                    connection = OpenConnection();
                    // ExportDestQueue does the work on this connection. Its result is returned at
                    // once, and the finally block then closes and disposes the connection.
                    queueId = ExportDestQueue(connection, null, root, name, data, interval, isdynamic);
                    return queueId;
                }
                catch (SqlException exception)
                {
                    // Every failed attempt is logged, including attempts that are then retried.
                    K2Server.GetLogger().LogExceptionMsg(procName, 1L, new string[] { exception.Message.ToString() }, exception);
                    if (num < num2)
                    {
                        // Pauses before the next try and passes the current attempt number to
                        // WaitRandom.
                        K2SqlShared.WaitRandom(num);
                        continue;
                    }
                    // After the last allowed attempt, the database message is passed to
                    // ThrowLogMessage.
                    K2Server.GetLogger().ThrowLogMessage(procName, 0x5e41L, new string[] { exception.Message.ToString() });
                    break;
                }
                finally
                {
                    // Runs after return, continue and break alike, so each attempt releases its
                    // connection before the next attempt opens one.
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
            // Reached only when the loop breaks after the last failed attempt and ThrowLogMessage
            // returns. queueId is still 0 then, because it is set only by a successful
            // ExportDestQueue call, which returns at once.
            return queueId;
        }

        /// <summary>
        /// Resolves a queue by root and name in two database round trips: GetDestQueueID first,
        /// then the load by ID. An ID of 0 gives null. GetDestQueueID also returns 0 when its
        /// attempts are used up and ThrowLogMessage returns.
        /// </summary>
        internal static DestQueue GetDestQueue(string root, string name)
        {
            int id = GetDestQueueID(root, name);
            if (id == 0)
            {
                return null;
            }
            return GetDestQueue(id);
        }

        /// <summary>
        /// Loads one queue by ID from kDestQueue, which is read as two result sets: a single queue
        /// row, then rows whose first column is passed to AddUser. Up to three attempts are made,
        /// as in CreateDestQueue.
        /// </summary>
        internal static DestQueue GetDestQueue(int id)
        {
            SqlConnection connection = null;
            SqlCommand command = null;
            SqlDataReader reader = null;
            DestQueue queue = null;
            int num = 0;
            int num2 = 3;
            string procName = "K2Sql.GetDestQueue";
            while (true)
            {
                num++;
                try
                {
                    CloseConnection(connection);
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                        reader = null;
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
                    connection = OpenConnection();
                    command = K2SqlShared.CreateCommand("[Server].[kDestQueue]", connection);
                    command.Parameters.AddWithValue("@ID", id);
                    reader = command.ExecuteReader();
                    // No row for this ID: break leaves the loop, and queue is returned as it
                    // stands. On a first attempt queue is still null at this point.
                    if (!reader.Read())
                    {
                        break;
                    }
                    // Columns are read by position, so the procedure must return root, name, data,
                    // interval, dynamic flag and date as ordinals 0 to 5 in that order.
                    queue = new DestQueue
                    {
                        m_ID = id,
                        m_Root = reader.GetString(0),
                        m_Name = reader.GetString(1),
                        m_Data = reader.GetString(2),
                        m_Interval = reader.GetInt32(3),
                        m_Dynamic = reader.GetBoolean(4),
                        m_Date = reader.GetDateTime(5)
                    };
                    // Moves to the second result set. Each of its rows adds the string in column 0
                    // to the queue through AddUser.
                    reader.NextResult();
                    while (reader.Read())
                    {
                        queue.AddUser(reader.GetString(0));
                    }
                    try
                    {
                        // Only a queue with empty data is checked. Its name is parsed by
                        // constructing an FQName, whose result is discarded. If that succeeds, the
                        // queue is marked as not dynamic, whatever the row said.
                        if (string.IsNullOrEmpty(queue.m_Data))
                        {
                            new FQName(queue.m_Name);
                            queue.m_Dynamic = false;
                        }
                    }
                    catch (Exception exception)
                    {
                        // If constructing the FQName throws, the exception is logged and the queue
                        // is still returned, with the dynamic flag as read from the row. This
                        // catch takes every exception type, so nothing raised in this block
                        // reaches the retry catch.
                        K2Server.GetLogger().LogExceptionMsg("K2Sql.GetDestQueue", 1L, new string[] { exception.Message }, exception);
                        return queue;
                    }
                    return queue;
                }
                catch (SqlException exception2)
                {
                    K2Server.GetLogger().LogExceptionMsg(procName, 1L, new string[] { exception2.Message.ToString() }, exception2);
                    if (num < num2)
                    {
                        K2SqlShared.WaitRandom(num);
                        continue;
                    }
                    K2Server.GetLogger().ThrowLogMessage(procName, 0x5e41L, new string[] { exception2.Message.ToString() });
                    break;
                }
                finally
                {
                    CloseConnection(connection);
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                        reader = null;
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
            return queue;
        }

        /// <summary>
        /// Asks kDestQueueNext for the next item of a queue. It passes this server's ID, the queue
        /// ID and the current local time, and reads one row holding an item ID and a date. The call
        /// runs inside a transaction that the finally block commits unless the attempt failed.
        /// </summary>
        internal static K2DestQueueItem GetNextDestQueueItem(int id)
        {
            SqlConnection connection = null;
            SqlCommand command = null;
            SqlDataReader reader = null;
            SqlTransaction transaction = null;
            int num = 0;
            int num2 = 3;
            SqlException exception = null;
            K2DestQueueItem item = null;
            // Decides in the finally block whether this attempt's transaction is committed.
            bool commitRollback = true;
            string procName = "K2Sql.GetNextDestQueueItem";
            while (true)
            {
                num++;
                try
                {
                    CloseConnection(connection);
                    if (reader != null)
                    {
                        reader.Dispose();
                        reader = null;
                    }
                    if (command != null)
                    {
                        command.Dispose();
                        command = null;
                    }
                    if (transaction != null)
                    {
                        transaction.Dispose();
                        transaction = null;
                    }
                    if (connection != null)
                    {
                        connection.Dispose();
                        connection = null;
                    }
                    connection = OpenConnection();
                    // A new transaction is begun on every attempt's new connection and covers only
                    // the kDestQueueNext call.
                    transaction = K2SqlShared.BeginTransaction(connection);
                    // Set true before the procedure runs, so every outcome that does not throw a
                    // SqlException ends in a commit: a row, no row, or an item ID of 0.
                    commitRollback = true;
                    command = K2SqlShared.CreateCommand("[Server].[kDestQueueNext]", connection, transaction);
                    command.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                    command.Parameters.AddWithValue("@ID", id);
                    // DateTime.Now is local time, and a fresh value is taken on each attempt.
                    DateTime time = DateTime.Now;
                    command.Parameters.AddWithValue("@Date", time);
                    // SingleRow is enough here, because only the first row is read.
                    reader = command.ExecuteReader(CommandBehavior.SingleRow);
                    // An empty result set breaks with item still null. The finally block still
                    // commits the transaction.
                    if (!reader.Read())
                    {
                        break;
                    }
                    int num3 = reader.GetInt32(0);
                    // An item ID of 0 means there is no item. null is returned, and the finally
                    // block commits before the method actually returns.
                    if (num3 == 0)
                    {
                        return null;
                    }
                    // A row whose first column is 42 yields an item with ID 42 and the date from
                    // column 1. break then leaves the loop, and the finally block commits.
                    DateTime time2 = reader.GetDateTime(1);
                    item = new K2DestQueueItem(num3, time2);
                    break;
                }
                catch (SqlException exception2)
                {
                    exception = exception2;
                    // The reader is closed before the rollback, which runs on the same connection.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    // Once an attempt fails, this flag is false until the next attempt begins. The
                    // finally block then only closes and disposes, and does not commit, for that
                    // failed attempt.
                    commitRollback = false;
                    K2SqlShared.RollbackTransaction(transaction);
                    K2Server.GetLogger().LogExceptionMsg(procName, 1L, new string[] { exception.Message.ToString() }, exception);
                    if (num < num2)
                    {
                        K2SqlShared.WaitRandom(num);
                        continue;
                    }
                    K2Server.GetLogger().ThrowLogMessage(procName, 0x5e41L, new string[] { exception.Message.ToString() });
                    break;
                }
                finally
                {
                    // The reader is closed before the commit because the commit runs on the same
                    // connection. Closing it a second time after the catch has closed it is
                    // harmless.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    if (commitRollback)
                    {
                        K2SqlShared.CommitTransaction(transaction);
                    }
                    CloseConnection(connection);
                    if (reader != null)
                    {
                        reader.Dispose();
                        reader = null;
                    }
                    if (command != null)
                    {
                        command.Dispose();
                        command = null;
                    }
                    if (transaction != null)
                    {
                        transaction.Dispose();
                        transaction = null;
                    }
                    if (connection != null)
                    {
                        connection.Dispose();
                        connection = null;
                    }
                }
            }
            // Holds the item from a successful row, or null after an empty result set or after all
            // attempts have failed.
            return item;
        }

        /// <summary>
        /// Runs kDestQueueRemove for the given queue ID inside a transaction, with up to three
        /// attempts.
        /// </summary>
        internal static void RemoveDestQueue(int dqid)
        {
            SqlConnection connection = null;
            SqlTransaction transaction = null;
            SqlCommand command = null;
            int num = 0;
            int num2 = 3;
            bool commitRollback = true;
            string procName = "RemoveDestQueue";
            while (true)
            {
                num++;
                try
                {
                    CloseConnection(connection);
                    if (command != null)
                    {
                        command.Dispose();
                        command = null;
                    }
                    if (transaction != null)
                    {
                        transaction.Dispose();
                        transaction = null;
                    }
                    if (connection != null)
                    {
                        connection.Dispose();
                        connection = null;
                    }
                    connection = OpenConnection();
                    transaction = K2SqlShared.BeginTransaction(connection);
                    commitRollback = true;
                    command = K2SqlShared.CreateCommand("[Server].[kDestQueueRemove]", connection, transaction);
                    command.Parameters.AddWithValue("@QueueID", dqid);
                    // On success, return runs the finally block, which commits because
                    // commitRollback is still true.
                    command.ExecuteNonQuery();
                    return;
                }
                catch (SqlException exception)
                {
                    // Set false so that the finally block does not commit a transaction that was
                    // just rolled back. The next attempt sets it to true again before running the
                    // procedure.
                    commitRollback = false;
                    K2SqlShared.RollbackTransaction(transaction);
                    K2Server.GetLogger().LogExceptionMsg(procName, 1L, new string[] { exception.Message.ToString() }, exception);
                    if (num < num2)
                    {
                        K2SqlShared.WaitRandom(num);
                        continue;
                    }
                    K2Server.GetLogger().ThrowLogMessage(procName, 0x5e41L, new string[] { exception.Message.ToString() });
                    // After the last attempt, ThrowLogMessage is called. If it returns, the method
                    // ends without committing.
                    return;
                }
                finally
                {
                    if (commitRollback)
                    {
                        K2SqlShared.CommitTransaction(transaction);
                    }
                    CloseConnection(connection);
                    if (command != null)
                    {
                        command.Dispose();
                        command = null;
                    }
                    if (transaction != null)
                    {
                        transaction.Dispose();
                        transaction = null;
                    }
                    if (connection != null)
                    {
                        connection.Dispose();
                        connection = null;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the queue's interval through kDestQueueIntervalSave, using dq.m_ID and
        /// dq.m_Interval.
        /// </summary>
        internal static void SaveDestQueueInterval(DestQueue dq)
        {
            SqlConnection connection = null;
            SqlCommand command = null;
            int num = 0;
            // One attempt only: after attempt 1 the test 1 < 1 is false. So any SqlException goes
            // straight to ThrowLogMessage, with no WaitRandom pause.
            int num2 = 1;
            string procName = "K2Sql.SaveDestQueueInterval";
            while (true)
            {
                num++;
                try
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
                    connection = OpenConnection();
                    command = K2SqlShared.CreateCommand("[Server].[kDestQueueIntervalSave]", connection);
                    // A null dq throws a NullReferenceException here. The SqlException catch does
                    // not handle it, so it leaves the method after the finally block runs.
                    command.Parameters.AddWithValue("@QueueID", dq.m_ID);
                    command.Parameters.AddWithValue("@Interval", dq.m_Interval);
                    command.ExecuteNonQuery();
                    return;
                }
                catch (SqlException exception)
                {
                    K2Server.GetLogger().LogExceptionMsg(procName, 1L, new string[] { exception.Message.ToString() }, exception);
                    if (num < num2)
                    {
                        K2SqlShared.WaitRandom(num);
                        continue;
                    }
                    K2Server.GetLogger().ThrowLogMessage(procName, 0x5e41L, new string[] { exception.Message.ToString() });
                    return;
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
        }

        /// <summary>
        /// Looks up a queue ID by root and name with kDestQueueID and returns the scalar result as
        /// an int. GetDestQueue(string, string) reads 0 as no queue.
        /// </summary>
        internal static int GetDestQueueID(string root, string name)
        {
            SqlConnection connection = null;
            SqlCommand command = null;
            int num = 0;
            int num2 = 3;
            string procName = "K2Sql.GetDestQueueID";
            while (true)
            {
                num++;
                try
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
                    connection = OpenConnection();
                    command = K2SqlShared.CreateCommand("[Server].[kDestQueueID]", connection);
                    command.Parameters.AddWithValue("@Root", root);
                    command.Parameters.AddWithValue("@Name", name);
                    // Returning from inside try still runs the finally block, which closes the
                    // connection after the scalar has been read.
                    return K2SqlShared.ExecuteScalar(command);
                }
                catch (SqlException exception)
                {
                    K2Server.GetLogger().LogExceptionMsg(procName, 1L, new string[] { exception.Message.ToString() }, exception);
                    if (num < num2)
                    {
                        K2SqlShared.WaitRandom(num);
                        continue;
                    }
                    K2Server.GetLogger().ThrowLogMessage(procName, 0x5e41L, new string[] { exception.Message.ToString() });
                    break;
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
            // Reached only after the last attempt fails and ThrowLogMessage returns. Callers then
            // get 0, the same value that means not found.
            return 0;
        }

        /// <summary>
        /// Returns the integers in column 0 of the rows kDestQueues returns for the given Dynamic
        /// parameter. The list is created once at the start and never replaced, so the result can
        /// be empty but is never null.
        /// </summary>
        internal static List<int> GetDestQueues(bool Dynamic)
        {
            SqlConnection connection = null;
            SqlCommand command = null;
            SqlDataReader reader = null;
            List<int> list = new List<int>();
            int num = 0;
            int num2 = 3;
            string procName = "K2Sql.GetDestQueues";
            while (true)
            {
                num++;
                try
                {
                    CloseConnection(connection);
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                        reader = null;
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
                    connection = OpenConnection();
                    command = K2SqlShared.CreateCommand("[Server].[kDestQueues]", connection);
                    command.Parameters.AddWithValue("@Dynamic", Dynamic);
                    reader = command.ExecuteReader();
                    // Rows are added as they are read. A retry starts from an empty list, so IDs
                    // read before a failure are not added twice.
                    list.Clear();
                    while (reader.Read())
                    {
                        list.Add(reader.GetInt32(0));
                    }
                    // All rows have been read. break lets the finally block release the reader and
                    // the connection.
                    break;
                }
                catch (SqlException exception)
                {
                    K2Server.GetLogger().LogExceptionMsg(procName, 1L, new string[] { exception.Message.ToString() }, exception);
                    if (num < num2)
                    {
                        K2SqlShared.WaitRandom(num);
                        continue;
                    }
                    K2Server.GetLogger().ThrowLogMessage(procName, 0x5e41L, new string[] { exception.Message.ToString() });
                    break;
                }
                finally
                {
                    CloseConnection(connection);
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                        reader = null;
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
            return list;
        }

        /// <summary>
        /// Uses the current local time as the next update time.
        /// </summary>
        internal static void RefreshDestQueue(int qid)
        {
            DateTime time = DateTime.Now;
            RefreshDestQueue(qid, time);
        }

        /// <summary>
        /// Sends the queue ID and the next update time to kDestQueueRefresh. With num2 = 1 there is
        /// a single attempt, so a SqlException is logged and then passed to ThrowLogMessage with no
        /// retry.
        /// </summary>
        internal static void RefreshDestQueue(int qid, DateTime next)
        {
            SqlConnection connection = null;
            SqlCommand command = null;
            int num = 0;
            int num2 = 1;
            string procName = "K2Sql.kDestQueueRefresh";
            while (true)
            {
                num++;
                try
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
                    connection = OpenConnection();
                    command = K2SqlShared.CreateCommand("[Server].[kDestQueueRefresh]", connection);
                    command.Parameters.AddWithValue("@ID", qid);
                    command.Parameters.AddWithValue("@NextUpdate", next);
                    command.ExecuteNonQuery();
                    return;
                }
                catch (SqlException exception)
                {
                    K2Server.GetLogger().LogExceptionMsg(procName, 1L, new string[] { exception.Message.ToString() }, exception);
                    if (num < num2)
                    {
                        K2SqlShared.WaitRandom(num);
                        continue;
                    }
                    K2Server.GetLogger().ThrowLogMessage(procName, 0x5e41L, new string[] { exception.Message.ToString() });
                    return;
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
        }

        /// <summary>
        /// Reads kErrors for the given ID into a flat ArrayList that holds two boxed ints per row:
        /// column 0, then column 1. For example, rows (5, 7) and (6, 9) give [5, 7, 6, 9], so
        /// callers must read the list in pairs.
        /// </summary>
        internal static ArrayList GetErrors(int eid)
        {
            SqlConnection connection = null;
            SqlCommand command = null;
            SqlDataReader reader = null;
            ArrayList list = new ArrayList();
            int num = 0;
            // One attempt only. Unlike in GetDestQueues, the list is not cleared at the start of
            // an attempt. With a single attempt, rows are read only once.
            int num2 = 1;
            string procName = "K2Sql.GetErrors";
            while (true)
            {
                num++;
                try
                {
                    CloseConnection(connection);
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                        reader = null;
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
                    connection = OpenConnection();
                    command = K2SqlShared.CreateCommand("[Server].[kErrors]", connection);
                    command.Parameters.AddWithValue("@ID", eid);
                    reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        list.Add(reader.GetInt32(0));
                        list.Add(reader.GetInt32(1));
                    }
                    break;
                }
                catch (SqlException exception)
                {
                    K2Server.GetLogger().LogExceptionMsg(procName, 1L, new string[] { exception.Message.ToString() }, exception);
                    if (num < num2)
                    {
                        K2SqlShared.WaitRandom(num);
                        continue;
                    }
                    K2Server.GetLogger().ThrowLogMessage(procName, 0x5e41L, new string[] { exception.Message.ToString() });
                    break;
                }
                finally
                {
                    CloseConnection(connection);
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                        reader = null;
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
            // Returned as filled so far. The list is empty when no rows came back.
            return list;
        }

        /// <summary>
        /// Runs kRepairCode for an error ID and a code string and returns the scalar result. A
        /// result of 0 is passed to ThrowLogMessage with its own message number, and the 0 is
        /// returned only if that call returns.
        /// </summary>
        internal static int RepairCode(int eid, string code)
        {
            SqlConnection connection = null;
            SqlCommand command = null;
            int num = 0;
            // Result holder. In this method num3, not num2, is the attempt limit, and it is set to
            // 1 for a single attempt.
            int num2 = 0;
            int num3 = 1;
            string procName = "K2Sql.RepairCode";
            while (true)
            {
                num++;
                try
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
                    connection = OpenConnection();
                    command = K2SqlShared.CreateCommand("[Server].[kRepairCode]", connection);
                    command.Parameters.AddWithValue("@ErrorID", eid);
                    command.Parameters.AddWithValue("@Code", code);
                    num2 = K2SqlShared.ExecuteScalar(command);
                    if (num2 == 0)
                    {
                        // Called inside try: anything it raises other than a SqlException skips
                        // the retry catch and leaves the method after the finally block runs.
                        K2Server.GetLogger().ThrowLogMessage("K2Sql.RepairCode", 0x6da1L, null);
                    }
                    return num2;
                }
                catch (SqlException exception)
                {
                    K2Server.GetLogger().LogExceptionMsg(procName, 1L, new string[] { exception.Message.ToString() }, exception);
                    if (num < num3)
                    {
                        K2SqlShared.WaitRandom(num);
                        continue;
                    }
                    K2Server.GetLogger().ThrowLogMessage(procName, 0x5e41L, new string[] { exception.Message.ToString() });
                    break;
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
            // Reached only after the failed attempt, and only if ThrowLogMessage returns. num2 is
            // still 0 at that point.
            return num2;
        }

        /// <summary>
        /// Records a repair and then calls kRepairError. LogProcAuditCreate fills x with the
        /// instance ID, the user, the current time and the localized ErrorRepaired text, and
        /// LogProcInstRevision fills x2 for the process ID. Their bytes are then sent to
        /// kRepairError with the IDs inside a transaction.
        /// </summary>
        internal static void RepairError(int pid, int errid, int procid, string user)
        {
            SqlConnection connection = null;
            SqlTransaction transaction = null;
            SqlCommand command = null;
            // The using blocks dispose x2 and then x only after the loop's finally block has
            // committed and closed the connection.
            using (ArchiveX x = new ArchiveX())
            {
                using (ArchiveX x2 = new ArchiveX())
                {
                    SqlException exception = null;
                    int num = 0;
                    int num2 = 1;
                    string procName = "K2Sql.RepairError";
                    bool commitRollback = true;
                    DateTime time = DateTime.Now;
                    LogProcAuditCreate(pid, user, time, Global.m_RM.GetString("ErrorRepaired"), x);
                    LogProcInstRevision(procid, x2);
                    // Update and Reset are called on both archives before the loop. The bytes that
                    // GetBytes returns afterwards are sent as LogData and LogRevData, and they are
                    // built once, not again per attempt.
                    x.Update();
                    x.Reset();
                    x2.Update();
                    x2.Reset();
                    while (true)
                    {
                        num++;
                        try
                        {
                            CloseConnection(connection);
                            if (command != null)
                            {
                                command.Dispose();
                                command = null;
                            }
                            if (transaction != null)
                            {
                                transaction.Dispose();
                                transaction = null;
                            }
                            if (connection != null)
                            {
                                connection.Dispose();
                                connection = null;
                            }
                            connection = OpenConnection();
                            // commitRollback is not reset here. With num2 = 1 there is only one
                            // attempt, so its initial value of true decides the commit on success.
                            transaction = K2SqlShared.BeginTransaction(connection);
                            command = K2SqlShared.CreateCommand("[Server].[kRepairError]", connection, transaction);
                            command.Parameters.AddWithValue("@ProcID", procid);
                            command.Parameters.AddWithValue("@ProcInstID", pid);
                            command.Parameters.AddWithValue("@ID", errid);
                            // The procedure receives the Active status value and this server's ID
                            // along with the three IDs.
                            command.Parameters.AddWithValue("@ProcStatus", ProcInstStatus.Active);
                            command.Parameters.AddWithValue("@ServerID", K2Server.m_ServerID);
                            // AddWithValue first sets the parameter's value to the SqlDbType.Image
                            // enum. The assignment then replaces it with the archive bytes, so
                            // only the bytes are sent.
                            command.Parameters.AddWithValue("@LogData", SqlDbType.Image).Value = x.GetBytes();
                            command.Parameters.AddWithValue("@LogRevData", SqlDbType.Image).Value = x2.GetBytes();
                            // The scalar result is not used. On success, return runs the finally
                            // block, which commits.
                            K2SqlShared.ExecuteScalar(command);
                            return;
                        }
                        catch (SqlException exception2)
                        {
                            exception = exception2;
                            commitRollback = false;
                            K2SqlShared.RollbackTransaction(transaction);
                            K2Server.GetLogger().LogExceptionMsg(procName, 1L, new string[] { exception.Message.ToString() }, exception);
                            if (num < num2)
                            {
                                K2SqlShared.WaitRandom(num);
                                continue;
                            }
                            K2Server.GetLogger().ThrowLogMessage(procName, 0x5e41L, new string[] { exception.Message.ToString() });
                            return;
                        }
                        finally
                        {
                            // Commits on success. After a failure the transaction has already been
                            // rolled back and commitRollback is false.
                            if (commitRollback)
                            {
                                K2SqlShared.CommitTransaction(transaction);
                            }
                            CloseConnection(connection);
                            if (command != null)
                            {
                                command.Dispose();
                                command = null;
                            }
                            if (transaction != null)
                            {
                                transaction.Dispose();
                                transaction = null;
                            }
                            if (connection != null)
                            {
                                connection.Dispose();
                                connection = null;
                            }
                        }
                    }
                }
            }
        }
    }
