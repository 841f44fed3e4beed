/*
 * Writes process definition parts (layers and their entries, references and imports, process
 * views, and process-set, process, activity, line, event, escalation and data/XML field metadata)
 * through one stored procedure per kind of record, and reads process statistics into name-to-value
 * tables. Every export method takes the caller's open connection and transaction and runs one
 * command with ExecuteNonQuery, so a failure throws back to the caller, and the caller decides
 * whether to commit or roll back the batch. The [Server] procedures write the working tables and
 * the [ServerLog] procedures write the log copy of the same definition. The statistics readers
 * open their own connection and retry on SqlException. GetProcess takes a lock on a process and
 * returns the locked item.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Threading;
using SourceCode.Workflow.Runtime;


using SourceCode.KO;
	partial class K2Sql: K2SqlShared
	{
      /// <summary>
      /// Creates a layer row through [Server].[sExportLayer] and returns the stored procedure's
      /// RETURN value as an int. The entry, reference and import methods below all take a LayerID
      /// that identifies the layer they belong to.
      /// </summary>
      internal static int ExportLayer( SqlConnection cn, SqlTransaction st, string Name, string Descr,
        string MetaData, string Parent, Guid ProcGuid)
      {
         using ( SqlCommand cmd = CreateCommand ("[Server].[sExportLayer]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@Name",       Name );
            cmd.Parameters.AddWithValue ("@Descr",      Descr );
            cmd.Parameters.AddWithValue ("@MetaData",   MetaData );
            cmd.Parameters.AddWithValue ("@Parent",     Parent );
			  cmd.Parameters.AddWithValue ("@ProcGuid",   ProcGuid );
            // An unnamed parameter with direction ReturnValue receives the integer from the
            // procedure's RETURN statement. It is not a result-set column, so ExecuteNonQuery is
            // enough to fill it.
            SqlParameter i = cmd.Parameters.Add ( "", SqlDbType.Int );
            i.Direction = ParameterDirection.ReturnValue;
            cmd.ExecuteNonQuery();
            // Convert.ToInt32 turns the boxed return value into an int. A procedure that ends with
            // a bare RETURN yields 0.
            return Convert.ToInt32 ( i.Value );
         }
      }
      
      /// <summary>
      /// Adds one entry to the layer given by LayerID. It passes the extender name and data, plus
      /// the credential Guid, as they are. Nothing is returned, so duplicates or missing layers are
      /// only reported if the procedure raises an error.
      /// </summary>
      internal static void ExportLayerEntry ( SqlConnection cn, SqlTransaction st, int LayerID, 
         Guid EntryGuid, string ExtenderName, string ExtenderData, Guid CredentialGuid)
      {
         using ( SqlCommand cmd = CreateCommand ("[Server].[sExportLayerEntry]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@LayerID",       LayerID );
            cmd.Parameters.AddWithValue ("@Guid",          EntryGuid );
            cmd.Parameters.AddWithValue ("@ExtenderName",  ExtenderName );
            cmd.Parameters.AddWithValue ("@ExtenderData",  ExtenderData );
            cmd.Parameters.AddWithValue ("@CredentialGuid",CredentialGuid );
            cmd.ExecuteNonQuery();
         }
      }

      internal static void ExportLayerRef ( SqlConnection cn, SqlTransaction st, int LayerID, 
         string Name, bool gac, string FullName)
      {
         using ( SqlCommand cmd = CreateCommand ("[Server].[sExportLayerRef]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@LayerID",  LayerID );
            cmd.Parameters.AddWithValue ("@Name",     Name );
            cmd.Parameters.AddWithValue ("@Gac",      gac );
            cmd.Parameters.AddWithValue ("@FullName", FullName );
            cmd.ExecuteNonQuery();
         }
      }


      
      /// <summary>
      /// Records one import by name for the layer LayerID, inside the caller's transaction.
      /// </summary>
      internal static void ExportLayerImp ( SqlConnection cn, SqlTransaction st, int LayerID, string Name)
      {
         using ( SqlCommand cmd = CreateCommand ("[Server].[sExportLayerImp]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@LayerID",  LayerID );
            cmd.Parameters.AddWithValue ("@Name",     Name );
            cmd.ExecuteNonQuery();
         }
      }

      /// <summary>
      /// Gives a user default rights on process set psid, but only when that set has no user rights
      /// yet. A second call for the same set therefore does nothing, even for a different user.
      /// This method opens nothing itself; the helpers it calls handle their own database access.
      /// </summary>
      internal static void ExportProcRights ( int psid, string user)
      {
         // An empty rights list is the only trigger. Any existing entry, for any user, skips the
         // whole block, including the cluster broadcast.
         if ( GetProcUserRightList ( psid). m_Items.Count == 0)
         {
            // The first flag is granted and the other four are cleared. The same pattern is then
            // written to the log rights, so both stores start out matching.
            SaveUserProcRights ( user, psid, true, false, false, false, false);
            SaveLogRights ( user, psid, true, false, false, false, false);

            // Refreshes this server's in-memory rights for the user so the new grant applies
            // without a restart.
            K2UserRights.RefreshUserRights(user);
            
            // On a clustered server the other nodes are told about the change. Without this
            // broadcast, their cached rights for this user would stay stale.
            if ( K2Cluster.m_Cluster )
            {
               // Packs a version number, an integer code and the user name in that order, and
               // finishes the archive with Update before it is broadcast. Any receiver must read
               // the fields in this same order.
               ArchiveX a = new ArchiveX();
               a.AddVersion ( 13);
               a.AddInt32 ( 4);
               a.AddString ( user);
               a.Update ();
               K2Cluster.BroadcastDBMessage ( a);
            }
         } 
      }

      internal static void   ExportProcView( SqlConnection cn, SqlTransaction st,
         int ProcID, string viewName, byte[] data, bool def)
      {
         using ( SqlCommand cmd = CreateCommand ("[Server].[sExportProcView]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ProcID", ProcID );
            cmd.Parameters.AddWithValue ("@Name",   viewName );
            // AddWithValue stores SqlDbType.NText as the parameter's value, not its type. The
            // assignment that follows replaces it with data, so the SQL type sent is inferred from
            // the byte array. The same pattern appears in the other methods that pass @Data or
            // @MetaData.
            cmd.Parameters.AddWithValue ("@Data",SqlDbType.NText).Value  = data ;
            cmd.Parameters.AddWithValue ("@Default",def );
            cmd.ExecuteNonQuery ();
         }
      }




      // Logging
      internal static void   ExportLogProcSet( SqlConnection cn, SqlTransaction st,
         int ID, string Name, string FullName, string Folder, string Descr)
      {
         // Writes the process-set record to the log schema under the caller-supplied ID, so the
         // log rows carry the IDs the caller passes rather than new ones.
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportProcSet]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ID", ID );
            cmd.Parameters.AddWithValue ("@Name",  Name );
            cmd.Parameters.AddWithValue ("@FullName",  FullName );
            cmd.Parameters.AddWithValue ("@Folder",  Folder );
            cmd.Parameters.AddWithValue ("@Descr", Descr );
            cmd.ExecuteNonQuery ();
         }
      }


      internal static void   ExportLogProc( SqlConnection cn, SqlTransaction st,
         int ID, int  ProcSetID, string MetaData, int Priority, int ExpectedDuration, string BusinessOwner, string TechnicalOwner, bool setasdefault)
      {
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportProc]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ID",       ID );
            cmd.Parameters.AddWithValue ("@ProcSetID",      ProcSetID );
            // MetaData is a string here, so the inferred parameter type is a character type.
            cmd.Parameters.AddWithValue ("@MetaData",SqlDbType.NText).Value  = MetaData ;
            cmd.Parameters.AddWithValue ("@Priority", Priority );
            cmd.Parameters.AddWithValue ("@ExpectedDuration", ExpectedDuration);
            cmd.Parameters.AddWithValue ("@BusinessOwner", BusinessOwner );
            cmd.Parameters.AddWithValue ("@TechnicalOwner", TechnicalOwner );
            cmd.Parameters.AddWithValue ("@SetDefault",   setasdefault ) ;
            cmd.ExecuteNonQuery ();
         }
      }

      /// <summary>
      /// This is the log-schema twin of ExportProcView: same parameters, sent to
      /// [ServerLog].[sExportProcView].
      /// </summary>
      internal static void   ExportLogProcView( SqlConnection cn, SqlTransaction st,
         int ProcID, string viewName, byte[] data, bool def)
      {
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportProcView]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ProcID", ProcID );
            cmd.Parameters.AddWithValue ("@Name",   viewName );
            cmd.Parameters.AddWithValue ("@Data",SqlDbType.NText).Value  = data ;
            cmd.Parameters.AddWithValue ("@Default",def );
            cmd.ExecuteNonQuery ();
         }
      }

      /// <summary>
      /// Writes one activity to the log schema. Note that parameters are added by name in an order
      /// that differs from the argument list (displayName is added last), which does not matter for
      /// named procedure parameters. rect goes through as a string, as the caller formats it.
      /// </summary>
      internal static void ExportLogAct( SqlConnection cn, SqlTransaction st,
         int id, int procID, string name, string displayName, string descr, string metaData, int priority, int expectedDuration, 
         int type, int slots, bool useTran, string rect, bool maximized, bool isStartActivity)
      {
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportAct]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ID",       id );
            cmd.Parameters.AddWithValue ("@ProcID",   procID );
            cmd.Parameters.AddWithValue ("@Name",     name );
            cmd.Parameters.AddWithValue ("@Descr",    descr );
            cmd.Parameters.AddWithValue ("@MetaData",SqlDbType.NText).Value  = metaData ;
            cmd.Parameters.AddWithValue ("@Priority", priority );
            cmd.Parameters.AddWithValue ("@ExpectedDuration",   expectedDuration );
            cmd.Parameters.AddWithValue ("@Type",     type );
            cmd.Parameters.AddWithValue ("@Slots",    slots );
            cmd.Parameters.AddWithValue ("@UseTran", useTran );
            cmd.Parameters.AddWithValue ("@Rect",     rect );
            cmd.Parameters.AddWithValue ("@Maximized", maximized );
            cmd.Parameters.AddWithValue ("@DisplayName", displayName );
            cmd.Parameters.AddWithValue ("@IsStartActivity", isStartActivity );
            cmd.ExecuteNonQuery ();
         }
      }

      internal static void ExportLogLine( SqlConnection cn, SqlTransaction st,
         int ID, int ProcID, string Name, string Descr, string MetaData, string Start, string Finish, string Coordinates, 
         string Type, string Lbl, string LblRect, string LblOffset, bool LblStart, bool LblPos, int LblStartOr, int LblFinishOr, string outcomeName)
      {
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportLine]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ID",        ID );
            cmd.Parameters.AddWithValue ("@ProcID",    ProcID );
            cmd.Parameters.AddWithValue ("@Name",      Name );
            cmd.Parameters.AddWithValue ("@Descr",     Descr );
            cmd.Parameters.AddWithValue ("@MetaData",SqlDbType.NText).Value  = MetaData ;
            cmd.Parameters.AddWithValue ("@Start",  Start );
            cmd.Parameters.AddWithValue ("@Finish", Finish );
            cmd.Parameters.AddWithValue ("@Coordinates", Coordinates );
            cmd.Parameters.AddWithValue ("@Type",        Type );
            cmd.Parameters.AddWithValue ("@Lbl",        Lbl );
            cmd.Parameters.AddWithValue ("@LblRect",     LblRect );
            cmd.Parameters.AddWithValue ("@LblOffset",  LblOffset );
            cmd.Parameters.AddWithValue ("@LblStart",   LblStart );
            cmd.Parameters.AddWithValue ("@LblPos",     LblPos );
            cmd.Parameters.AddWithValue ("@LblStartOr",    LblStartOr );
            cmd.Parameters.AddWithValue ("@LblFinishOr",   LblFinishOr );
            cmd.Parameters.AddWithValue ("@OutcomeName",   outcomeName );
            cmd.ExecuteNonQuery ();
         }
      }

      /// <summary>
      /// Writes an event to the log schema and ties it to both its process (ProcID) and its
      /// activity (ActID). Pos and Type go through as plain ints.
      /// </summary>
      internal static void ExportLogEvent ( SqlConnection cn, SqlTransaction st, 
         int ID, int ProcID, int ActID, string Name, string Descr, string MetaData, 
         int Priority, int ExpectedDuration, int Pos, int Type, bool UseTran)
      {
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportEvent]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ID",       ID );
            cmd.Parameters.AddWithValue ("@ProcID",   ProcID );
            cmd.Parameters.AddWithValue ("@ActID",    ActID );
            cmd.Parameters.AddWithValue ("@Name",     Name );
            cmd.Parameters.AddWithValue ("@Descr",    Descr );
            cmd.Parameters.AddWithValue ("@MetaData",SqlDbType.NText).Value  = MetaData ;
            cmd.Parameters.AddWithValue ("@Priority", Priority );
            cmd.Parameters.AddWithValue ("@ExpectedDuration",   ExpectedDuration );
            cmd.Parameters.AddWithValue ("@Pos",      Pos );
            cmd.Parameters.AddWithValue ("@Type",     Type );
            cmd.Parameters.AddWithValue ("@UseTran",  UseTran );
            cmd.ExecuteNonQuery ();
         }
      }

      /// <summary>
      /// Writes an escalation attached to the process as a whole, keyed only by ProcID.
      /// </summary>
      internal static void   ExportLogProcEsc( SqlConnection cn, SqlTransaction st,
         int ID, int ProcID, string Name, string Descr, string MetaData)
      {
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportProcEsc]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ID",        ID );
            cmd.Parameters.AddWithValue ("@ProcID",    ProcID );
            cmd.Parameters.AddWithValue ("@Name",      Name );
            cmd.Parameters.AddWithValue ("@Descr",     Descr );
            cmd.Parameters.AddWithValue ("@MetaData",SqlDbType.NText).Value  = MetaData ;
            cmd.ExecuteNonQuery ();
         }
      }

      /// <summary>
      /// Writes an escalation attached to an event, keyed by EventID as well as ProcID.
      /// </summary>
      internal static void   ExportLogEventEsc( SqlConnection cn, SqlTransaction st,
         int ID, int ProcID, int EventID, string Name, string Descr, string MetaData)
      {
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportEventEsc]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ID",        ID );
            cmd.Parameters.AddWithValue ("@ProcID",    ProcID );
            cmd.Parameters.AddWithValue ("@EventID",   EventID );
            cmd.Parameters.AddWithValue ("@Name",      Name );
            cmd.Parameters.AddWithValue ("@Descr",     Descr );
            cmd.Parameters.AddWithValue ("@MetaData",SqlDbType.NText).Value  = MetaData ;
            cmd.ExecuteNonQuery ();
         }
      }


      /// <summary>
      /// Writes an escalation attached to an activity, keyed by ActID as well as ProcID.
      /// </summary>
      internal static void   ExportLogEsc( SqlConnection cn, SqlTransaction st,
         int ID, int ProcID, int ActID, string Name, string Descr, string MetaData)
      {
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportEsc]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ID",        ID );
            cmd.Parameters.AddWithValue ("@ProcID",    ProcID );
            cmd.Parameters.AddWithValue ("@ActID",     ActID );
            cmd.Parameters.AddWithValue ("@Name",      Name );
            cmd.Parameters.AddWithValue ("@Descr",     Descr );
            cmd.Parameters.AddWithValue ("@MetaData",SqlDbType.NText).Value  = MetaData ;
            cmd.ExecuteNonQuery ();
         }
      }



      /// <summary>
      /// Writes one process-level data field to the log schema. The Hidden, Audit and OnDemand
      /// flags go through unchanged, and Value is the field's value in string form with its kind
      /// given by the int Type.
      /// </summary>
      internal static void   ExportLogProcDataField( SqlConnection cn, SqlTransaction st, int ProcID,
         string Name , bool Hidden, bool Audit, bool OnDemand, int Type,
         string Value, string MetaData, string Category)
      {
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportProcData]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ProcID",    ProcID );
            cmd.Parameters.AddWithValue ("@Name",      Name );
            cmd.Parameters.AddWithValue ("@Hidden",    Hidden );
            cmd.Parameters.AddWithValue ("@Audit",     Audit );
            cmd.Parameters.AddWithValue ("@OnDemand",  OnDemand );
            cmd.Parameters.AddWithValue ("@Type",      Type );
            cmd.Parameters.AddWithValue ("@Value",     Value );
            cmd.Parameters.AddWithValue ("@MetaData",SqlDbType.NText).Value   = MetaData ;
            cmd.Parameters.AddWithValue ("@Category",  Category );
            cmd.ExecuteNonQuery ();
         }
      }
      
      /// <summary>
      /// Writes the activity-level version of a data field. It is keyed by ActID instead of ProcID
      /// and adds the ActScope flag.
      /// </summary>
      internal static void   ExportLogActDataField( SqlConnection cn, SqlTransaction st, int ActID,
         string Name , bool Hidden, bool Audit, bool OnDemand, bool ActScope, 
         int Type, string Value, string MetaData, string Category)
      {
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportActData]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ActID",     ActID );
            cmd.Parameters.AddWithValue ("@Name",      Name );
            cmd.Parameters.AddWithValue ("@Hidden",    Hidden );
            cmd.Parameters.AddWithValue ("@Audit",     Audit );
            cmd.Parameters.AddWithValue ("@OnDemand",  OnDemand );
            cmd.Parameters.AddWithValue ("@ActScope",  ActScope );
            cmd.Parameters.AddWithValue ("@Type",      Type );
            cmd.Parameters.AddWithValue ("@Value",     Value );
            cmd.Parameters.AddWithValue ("@MetaData",SqlDbType.NText).Value   = MetaData ;
            cmd.Parameters.AddWithValue ("@Category",  Category );
            cmd.ExecuteNonQuery ();
         }
      }


      /// <summary>
      /// Writes a process-level XML field. Schema and Xsl go through as strings, and there is no
      /// Type or Value, unlike the data-field methods.
      /// </summary>
      internal static void   ExportLogProcXmlField( SqlConnection cn, SqlTransaction st, int ProcID,
         string Name , bool Hidden, bool Audit, bool OnDemand,
         string MetaData, string Schema, string Xsl, string Category)
      {
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportProcXml]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ProcID",    ProcID );
            cmd.Parameters.AddWithValue ("@Name",      Name );
            cmd.Parameters.AddWithValue ("@Hidden",    Hidden );
            cmd.Parameters.AddWithValue ("@Audit",     Audit );
            cmd.Parameters.AddWithValue ("@OnDemand",  OnDemand );
            cmd.Parameters.AddWithValue ("@MetaData",SqlDbType.NText).Value   = MetaData ;
            cmd.Parameters.AddWithValue ("@Schema",    Schema );
            cmd.Parameters.AddWithValue ("@Xsl",       Xsl );
            cmd.Parameters.AddWithValue ("@Category",  Category );
            cmd.ExecuteNonQuery ();
         }
      }

      /// <summary>
      /// Writes the activity-level XML field, keyed by ActID and carrying the ActScope flag.
      /// </summary>
      internal static void   ExportLogActXmlField( SqlConnection cn, SqlTransaction st, int ActID,
         string Name , bool Hidden, bool Audit, bool OnDemand, bool ActScope,
         string MetaData, string Schema, string Xsl, string Category)
      {
         using ( SqlCommand cmd = CreateCommand ("[ServerLog].[sExportActXml]", cn, st ) )
         {
            cmd.Parameters.AddWithValue ("@ActID",    ActID );
            cmd.Parameters.AddWithValue ("@Name",      Name );
            cmd.Parameters.AddWithValue ("@Hidden",    Hidden );
            cmd.Parameters.AddWithValue ("@Audit",     Audit );
            cmd.Parameters.AddWithValue ("@OnDemand",  OnDemand );
            cmd.Parameters.AddWithValue ("@ActScope",  ActScope );
            cmd.Parameters.AddWithValue ("@MetaData",SqlDbType.NText).Value   = MetaData ;
            cmd.Parameters.AddWithValue ("@Schema",    Schema );
            cmd.Parameters.AddWithValue ("@Xsl",       Xsl );
            cmd.Parameters.AddWithValue ("@Category",  Category );
            cmd.ExecuteNonQuery ();
         }
      }




      /// <summary>
      /// Runs [ServerLog].[kProcStats] over a new log connection and returns the first row as
      /// column name to Int64 value. It makes up to three attempts. If the procedure returns no
      /// row, the table comes back empty.
      /// </summary>
      internal static Hashtable GetProcStats()
      {
         // This counter is increased at the top of each pass, so the first attempt runs with
         // iRetry at 1.
         int iRetry=0;
         const string strName = "K2Sql.GetProcStats";
         SqlConnection cn = null;
         SqlCommand cmd = null;
         SqlDataReader rd = null;
         Hashtable h = new Hashtable();
         // The loop ends through break, either after a read that succeeds or after the third
         // SqlException is handed to ThrowLogMessage.
         while (true)
         {
            iRetry++;
            try
            {
               CloseConnection ( cn );
               if ( rd != null)
               {
                  rd.Close();
                  rd.Dispose();
                  rd = null;
               }
               if ( cmd != null)
               {
                  cmd.Dispose();
                  cmd = null;
               }
               if ( cn != null)
               {
                  cn.Dispose();
                  cn = null;
               }

               // A new connection is opened on every pass, so a retry does not reuse a connection
               // that has failed.
               cn = OpenLogConnection ();
               cmd = CreateCommand ("[ServerLog].[kProcStats]", cn);
               rd = cmd.ExecuteReader();
               // Only the first row is read. Any later rows are ignored.
               if(rd.Read())
               {
                  // Each column must be a bigint; other types make GetInt64 throw
                  // InvalidCastException, which is not a SqlException and so is not retried. Two
                  // columns with the same name make Hashtable.Add throw ArgumentException.
                  for(int i=0; i<rd.FieldCount; i++)
                  h.Add(rd.GetName(i), rd.GetInt64(i));
               }
               // The finally block below still runs after this break, closing the reader, the
               // command and the connection before h is returned.
               break;
            }
            catch(SqlException e)
            {
               // Every failed attempt is logged with the full exception, including the failures
               // that will be retried.
               K2Server.GetLogger().LogExceptionMsg ( strName, 1, new string[] { e.Message.ToString()}, e);
               // Worked example: attempt 1 fails with iRetry 1 and attempt 2 fails with iRetry 2,
               // so the log connection is tested and the loop runs again. Attempt 3 fails with
               // iRetry 3, so the method stops retrying and calls ThrowLogMessage with message
               // 24129.
               if(iRetry >= 3)
               {
                 K2Server.GetLogger().ThrowLogMessage ( strName, 24129, new string[] { e.Message.ToString()});
                 break;
               }
               // Between attempts, the shared log-connection check runs before the next pass opens
               // a new connection.
               K2SqlShared.TestLogConnection ();
            }
            finally
            {
               // Cleanup runs on every pass, whether it succeeded or failed, so each retry starts
               // with no open reader, command or connection.
               CloseConnection ( cn );
               if ( rd != null)
               {
                  rd.Close();
                  rd.Dispose();
                  rd = null;
               }
               if ( cmd != null)
               {
                  cmd.Dispose();
                  cmd = null;
               }
               if ( cn != null)
               {
                  cn.Dispose();
                  cn = null;
               }
            }
         }
         return h;
      }

      /// <summary>
      /// Same reading logic as GetProcStats, but it runs [Server].[kProcStats2] over the main
      /// connection from OpenConnection instead of the log connection.
      /// </summary>
      internal static Hashtable GetProcStats2()
      {
         // With MaxRetry at 0, the check iRetry >= MaxRetry is already true on the first failure,
         // because iRetry is 1 by then. So one attempt is made, and its SqlException is logged and
         // handed to ThrowLogMessage.
         int iRetry=0, MaxRetry = 0;
         const string strName = "K2Sql.GetProcStats2";
         SqlConnection cn = null;
         SqlCommand cmd = null;
         SqlDataReader rd = null;
         Hashtable h = new Hashtable();
         while (true)
         {
            iRetry++;
            try
            {
               CloseConnection ( cn );
               if ( rd != null)
               {
                  rd.Close();
                  rd.Dispose();
                  rd = null;
               }
               if ( cmd != null)
               {
                  cmd.Dispose();
                  cmd = null;
               }
               if ( cn != null)
               {
                  cn.Dispose();
                  cn = null;
               }

               cn = OpenConnection ();
               cmd = CreateCommand ("[Server].[kProcStats2]", cn);
               rd = cmd.ExecuteReader();
               if(rd.Read())
               {
                  for(int i=0; i<rd.FieldCount; i++)
                     h.Add(rd.GetName(i), rd.GetInt64(i));
               }
               break;
            }
            catch(SqlException e)
            {
               K2Server.GetLogger().LogExceptionMsg ( strName, 1, new string[] { e.Message.ToString()}, e);
               // On a failure, 1 >= 0 holds, so the branch below is taken on the first
               // SqlException.
               if ( iRetry >= MaxRetry)
               {
                  K2Server.GetLogger().ThrowLogMessage ( strName, 24129, new string[] { e.Message.ToString()});
                  break;
               }
               K2SqlShared.WaitRandom ( iRetry);
            }
            finally
            {
               CloseConnection ( cn );
               if ( rd != null)
               {
                  rd.Close();
                  rd.Dispose();
                  rd = null;
               }
               if ( cmd != null)
               {
                  cmd.Dispose();
                  cmd = null;
               }
               if ( cn != null)
               {
                  cn.Dispose();
                  cn = null;
               }
            }
         }
         return h;
      }

      /// <summary>
      /// Locks process procid through the process manager and returns the locked item. The lock is
      /// released in finally before the caller receives the object, so the caller does not hold
      /// that lock while it uses the process.
      /// </summary>
      internal static Process GetProcess ( int procid)
      {
         // The session is cast to ProcessLockSession. If the manager returns another type, the
         // cast throws InvalidCastException before any check runs.
         ProcessLockSession ses = (ProcessLockSession) K2Server.m_ProcManager.AcquireLock ( procid);
         // A failed lock is written to the log and then passed to ThrowLogMessage, both with
         // message 28011 and the process id.
         if ( !ses.IsLocked)
         {
            K2Server.GetLogger().LogMessage ( "K2Sql.GetProcess", 28011, new string[] { procid.ToString () });
            K2Server.GetLogger().ThrowLogMessage ( "K2Sql.GetProcess", 28011, new string[] { procid.ToString () });
         }
         // Wrapping the return in try/finally means the value of LockedItem is read first, and
         // only after that are the unlock and dispose run.
         try
         {
            return ses.LockedItem;
         }
         finally
         {
            // Unlock is called with false and the session is then disposed, so this lock session
            // is not used again after the method returns.
            ses.Unlock ( false);
            if ( ses != null)
            {
               ses.Dispose ();
            }
         }
      }
   }
