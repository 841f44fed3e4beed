/*
 * Moves workflow log data between a SQL Server log database and an archive database in both
 * directions, and reports the outcome through events rather than return values or exceptions.
 * Archive and Restore each open their own connection and switch databases with USE. They run SQL
 * scripts embedded in the assembly, split into batches on GO lines, and do the bulk work inside
 * one transaction that is committed only at the end. Progress is raised through Info as an index
 * into ArchiveInfoList or RestoreInfoList, so a caller maps each index to a step label.
 * CancelOperation sets a per-instance flag that is checked only between steps; the next check
 * throws, the open transaction is rolled back, and Cancelled is raised instead of Error.
 */
#region Imports 
using System;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Resources;
using System.IO;
#endregion

namespace SourceCode.Workflow.Management
{
	#region Delegate declarations
	/// <summary>
	/// Signature of the Info event; its args are built only from the step index handed to OnInfo.
	/// </summary>
	public delegate void InfoEventHandler(object sender, InfoEventArgs e);
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
	#endregion

	/// <summary>
	/// The cancel flag and Params are per instance and shared by Archive and Restore, so a
	/// CancelOperation call affects whichever run is in progress on this instance.
	/// </summary>
	[Serializable()]
	public class WorkflowArchiving
	{
		#region Events
		public event InfoEventHandler Info; 
		public event EventHandler Cancelled;
		public event EventHandler Finish;
		public event ErrorEventHandler Error;
		#endregion

		#region On Event methods
		/// <summary>
		/// The label lookup happens only when Info has a subscriber, and GetValue throws for an
		/// index outside the chosen array; the callers' catch then reports that as Error.
		/// </summary>
		private void OnInfo(int id, WorkflowArchiving.Action SelectedAction)
		{
			if(Info != null)
			{
				int _id = id;
				WorkflowArchiving.Action _selectedAction = SelectedAction;
				switch(_selectedAction)
				{
					case WorkflowArchiving.Action.Archive:
						string tmp = this.m_ArchiveInfo.GetValue(_id).ToString();
						break;
					case WorkflowArchiving.Action.Restore:
					    tmp = this.m_RestoreInfo.GetValue(_id).ToString();
						break;
				}
				Info(this, new InfoEventArgs(id));
			}
		}

		private void OnCancelled()
		{
			if(Cancelled != null)
				Cancelled(this,null);
		}

		private void OnFinish()
		{
			if(Finish != null)
				Finish(this,null);
		}
		
		/// <summary>
		/// With no subscriber the message goes nowhere, so a caller must handle Error to learn why
		/// a run stopped.
		/// </summary>
		private void OnError(string error)
		{
			if(Error != null)
			{
				Params[0] = error;
				Error(this,new ErrorEventArgs(error));
			}
		}
		#endregion

		#region private helper methods
		/// <summary>
		/// Splits only on GO lines framed by CRLF and written in upper case. For example,
		/// "A\r\nGO\r\nB\r\nGO\r\n" gives "A", "B" and "", and the trimmed empty piece is dropped.
		/// A GO with LF-only endings or in lower case is not matched and stays inside one batch.
		/// </summary>
		private StringCollection SplitScript(string script)
		{
			string[] strings = Regex.Split(script,"\r\nGO\r\n");
			StringCollection list = new StringCollection();
			for(int i = 0; i < strings.GetLength(0); i++)
			{
				strings[i] = strings[i].Trim();
				if(strings[i].Length > 0 )
					list.Add(strings[i]);
			}
			return list;
		}

		/// <summary>
		/// Produces a double-quoted identifier with embedded quotes doubled, so a name my"db
		/// becomes "my""db". Null gives an empty quoted identifier.
		/// </summary>
		private static string QuoteName(string name)
		{
			if(name == null)
				return "\"\"";
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}
		#endregion	

		#region private members
		/// <summary>
		/// Selects which label array OnInfo consults.
		/// </summary>
		private enum Action
		{
			Archive,
			Restore
		}
		/// <summary>
		/// Signatures match InternalArchive and InternalRestore.
		/// </summary>
		private delegate void InternalArchiveDelegate(string ConStr, string LogDB, string ArchiveDB, DateTime FromDate, DateTime ToDate);
		private delegate void InternalRestoreDelegate(string ConStr, string LogDB, string ArchiveDB, Guid ArchiveGuid);

		/// <summary>
		/// Labels by step index: 0 and 1 cover database setup, 2 is index dropping, 3 is design
		/// data, 4 to 32 are one per exported table, 33 is the index rebuild and 34 the workspace
		/// scripts. The Export labels are correct only if Archive.sql emits its batch pairs in this
		/// order.
		/// </summary>
		private string[] m_ArchiveInfo = {"Initialize Log Database", "Initialize Archive Database",
										  "Dropping Indexes", "Update Design data",
										  "Export _ActInst","Export _ActInstAudit",
										  "Export _ActInstData","Export _ActInstDataAudit",
										  "Export _ActInstDest","Export _ActInstDestData",
										  "Export _ActInstDestDataAudit", "Export _ActInstDestXml",
										  "Export _ActInstDestXmlAudit","Export _ActInstSlot",
										  "Export _ActInstSlotData","Export _ActInstSlotDataAudit",
										  "Export _ActInstSlotXml","Export _ActInstSlotXmlAudit",
										  "Export _ActInstXml","Export _ActInstXmlAudit",		
										  "Export _EscInst","Export _EventEscInst",
										  "Export _EventInst","Export _IPC",
										  "Export _LineInst","Export _Participate",
										  "Export _ProcInstAudit","Export _ProcInstData",
										  "Export _ProcInstDataAudit","Export _ProcInstXml", 
										  "Export _ProcInstXmlAudit","Export _ProcEscInst", 
										  "Export _ProcInst", "Creating Indexes",
										  "Running Workspace Scripts"};
		/// <summary>
		/// The restore loop starts reporting at 2, so its first batch pair shows "Update _Archive
		/// Information" and each later pair maps to the next Import label, ending at index 31.
		/// </summary>
		private string[] m_RestoreInfo = {"Verifying Log Database","Verifying Archive Database",
											 "Update _Archive Information","Import _ActInst",
											 "Import _ActInstAudit","Import _ActInstData",
											 "Import _ActInstDataAudit", "Import _ActInstDest",
											 "Import _ActInstDestData", "Import _ActInstDestDataAudit",
											 "Import _ActInstDestXml","Import _ActInstDestXmlAudit",
											 "Import _ActInstSlot", "Import _ActInstSlotData",
											 "Import _ActInstSlotDataAudit", "Import _ActInstSlotXml",
											 "Import _ActInstSlotXmlAudit", "Import _ActInstXml",
											 "Import _ActInstXmlAudit", "Import _EscInst",
											 "Import _EventInst", "Import _EventEscInst",
											 "Import _IPC", "Import _LineInst",
											 "Import _Participate", "Import _ProcInstAudit",
											 "Import _ProcInstData", "Import _ProcInstDataAudit",
											 "Import _ProcInstXml", "Import _ProcInstXmlAudit",
											 "Import _ProcEscInst", "Import _ProcInst"}; 
		/// <summary>
		/// Two-slot scratch area overwritten at each step with the latest user, database, SQL text,
		/// row count or error; slot 1 holds the name from GetDBUserName.
		/// </summary>
		private string[] Params = {"",""};
		#endregion

		#region Public Properties
		/// <summary>
		/// Returns the live array, so a caller that edits it changes the labels OnInfo looks up.
		/// </summary>
		public string[] ArchiveInfoList{get{return m_ArchiveInfo;}}
		public string[] RestoreInfoList{get{return m_RestoreInfo;}}
		#endregion
		#region private helper methods
		/// <summary>
		/// Runs the batches in order on the given command, inheriting its connection, current
		/// database and transaction. The first failing batch throws, and earlier batches stay
		/// applied unless the caller rolls back.
		/// </summary>
		private void ExecuteScript(SqlCommand cd, string script)
		{
			int RowsAffected;
			StringCollection sc = SplitScript(script);
			for(int i = 0; i < sc.Count; i++)
			{
				Params[0] = script;
				cd.CommandText = sc[i];
				RowsAffected = 0;
				RowsAffected = cd.ExecuteNonQuery();

				Params[0] = RowsAffected.ToString();
			}
		}
		#endregion

		#region private members
		/// <summary>
		/// Reset to false at the start of each run, so a cancel issued before a run starts is
		/// discarded.
		/// </summary>
		bool _cancel = false;
		#endregion

		#region public methods
		/// <summary>
		/// Does not interrupt running SQL. Commands use a timeout of 0, so a long batch finishes
		/// before the next CheckCancel sees the flag.
		/// </summary>
		public void CancelOperation()
		{
			_cancel = true;
		}

		/// <summary>
		/// The outer handlers choose Cancelled by reading the flag, not the exception type. Any
		/// error raised after the flag is set is therefore reported as Cancelled.
		/// </summary>
		private void CheckCancel()
		{	
			if(_cancel)
				throw( new Exception("The operation was cancelled"));
		}
		/// <summary>
		/// When the command carries a transaction, USE runs inside it. The original exception is
		/// replaced by a message naming only the database.
		/// </summary>
		private void UseDB(SqlCommand cd, string db)
		{
			int RowsAffected;
			try
			{
				Params[0]= db;
				cd.CommandText = "USE " + QuoteName(db);
				RowsAffected = cd.ExecuteNonQuery();
			}
			catch( Exception e)
			{
				throw(new Exception("There was an error connecting to " + db));
			}
		}
		#endregion
		/// <summary>
		/// Runs synchronously on the caller's thread. Setup of the log and archive databases
		/// commits in separate transactions before the main one, so it persists even if the later
		/// export fails.
		/// </summary>
		private void InternalArchive(string ConStr, string LogDB, string ArchiveDB, DateTime FromDate, DateTime ToDate)
		{
			try
			{
				_cancel = false;

				SqlConnection cn = new SqlConnection();
				SqlCommand cd = new SqlCommand();
				cd.Connection = cn;
				// A timeout of 0 means the export batches never time out, as for restore.
				cd.CommandTimeout = 0;

				string CreateScript = null;

				#region Connnect to Server

				try
				{
					Params[0] = System.Environment.UserName;	

					cn.ConnectionString = ConStr;
					cn.Open();
					
					Params[0] = cn.Database;
					Params[1] = (GetDBUserName(cn.ConnectionString));
				}
				catch(Exception e)
				{
					// Keeps only the message of the connection failure.
					throw(new Exception(e.Message));
				}
				#endregion Connect to Server

				UseDB(cd, LogDB);

				#region Check for _ArchiveTo in LogDB
				cd.CommandText = "SELECT COUNT(*) FROM sysobjects WHERE name = '_ArchiveTo'";
				// The log database is initialized only when both the _ArchiveTo table and the Guid
				// setting are absent.
				Int32 table = (Int32)cd.ExecuteScalar();

				cd.CommandText = "SELECT Value FROM _Setting WHERE Name = 'Guid'";
				string Guid = (string)cd.ExecuteScalar();

				if(Guid == null && table == 0)
				{
					// This new Guid is written into the log database and then into a fresh archive
					// database, tying the pair together.
					Guid = System.Guid.NewGuid().ToString();
					CreateScript = GetResourceString("SourceCode.Workflow.Management.Archiving.InitLogDB.sql");
					CreateScript = CreateScript.Replace("@Guid",Guid);
					try
					{
						// SqlCommand must carry the transaction explicitly while one is pending on
						// its connection.
						cd.Transaction = cn.BeginTransaction();
						ExecuteScript(cd, CreateScript);
						cd.Transaction.Commit();
					}
					catch(Exception e)
					{
						cd.Transaction.Rollback();
						throw(new Exception("The following error occured while initializing the Log Database: " + e.Message.ToString()));							
					}
				}
				#endregion

				CheckCancel();
				OnInfo(0,Action.Archive);

				UseDB(cd, ArchiveDB);

				#region Check for _ArchiveFrom in the Archive Database
				cd.CommandText = "SELECT COUNT(*) FROM sysobjects WHERE name = '_ArchiveFrom'";
				table = (Int32)cd.ExecuteScalar();
				if(table == 0)
				{
					CreateScript = GetResourceString("SourceCode.Workflow.Management.Archiving.Create.sql");
					CreateScript = CreateScript.Replace("@Guid",Guid);

					try 
					{
						cd.Transaction = cn.BeginTransaction();
						ExecuteScript(cd, CreateScript);
						cd.Transaction.Commit();

					}
					catch(Exception e)
					{
						cd.Transaction.Rollback();
						throw(new Exception("The following error occured while creating the Archive Database: " + e.Message.ToString()));							
					}
				}
				else
				{
					cd.CommandText = "SELECT Value FROM _Setting WHERE Name = 'Guid'";
					string ArchiveGuid = (string)cd.ExecuteScalar();
					// Compared case-insensitively; an archive database with no Guid setting is
					// accepted.
					if(ArchiveGuid != null && string.Compare(Guid,ArchiveGuid,true) != 0)
						throw(new Exception("The Archive Database contains archives from another K2 Log Database. Operation cancelled."));
				}
				#endregion

				CheckCancel();
				OnInfo(1, Action.Archive);

				#region Strip Indexes
				string archiveid = null;
				try
				{
					// One transaction spans index dropping, design data, export, the index rebuild
					// and the SP scripts, and commits only at the end of this block.
					cd.Transaction = cn.BeginTransaction();
					UseDB(cd, ArchiveDB);
					//Drop any Indexes made by Indexing Service
					StringCollection script_list = new StringCollection();
					// The [_] brackets make the underscores literal, so only IX_ indexes on tables
					// whose names start with an underscore are listed.
					cd.CommandText = "SELECT OBJECT_NAME(ID), Name FROM SYSINDEXES WHERE NAME LIKE 'IX[_]%' AND OBJECT_NAME(ID)LIKE '[_]%'";
					SqlDataReader dr = cd.ExecuteReader();

					while(dr.Read())
						script_list.Add("DROP INDEX " + dr.GetString(0) + "." + dr.GetString(1)); 
					
					// The reader must be closed before other commands run on the same connection,
					// so the DROP statements are collected first.
					dr.Close();
					
					for( int i = 0; i < script_list.Count; i++)
					{
						cd.CommandText = script_list[i];
						cd.ExecuteNonQuery();
					}

					OnInfo(2,Action.Archive);
					
					#endregion //strip indexes

					#region Export DesignData
					UseDB(cd, LogDB);
					CreateScript = GetResourceString("SourceCode.Workflow.Management.Archiving.DesignData.sql");
					CreateScript = CreateScript.Replace("@ArchiveDB", QuoteName(ArchiveDB));
					ExecuteScript(cd,CreateScript);
					OnInfo(3,Action.Archive);
					#endregion
					
					#region Write _ArchiveFrom
					Guid ArchiveGuid = System.Guid.NewGuid();
					string ArchiveGUID = ArchiveGuid.ToString();
					// Records this archive run with the dates written as year, month and day
					// joined by " - " with no zero padding; SELECT @@IDENTITY returns the new
					// row's ID, which becomes @ArchiveID below.
					cd.CommandText = "INSERT " + QuoteName(ArchiveDB) + ".._ArchiveFrom VALUES(" +
						"'" + ArchiveGUID + "', " +
						"'" + (LogDB == null ? "" : LogDB.Replace("'", "''")) + "', " +
						"GETDATE(), " +
						"'" + FromDate.Year + " - " + FromDate.Month + " - " + FromDate.Day  + "', " +
						"'" + ToDate.Year + " - " + ToDate.Month + " - " + ToDate.Day + "'" + 
						",0" +
						") " +
						"SELECT @@IDENTITY";
					archiveid = cd.ExecuteScalar().ToString();
				
				//now Archive data!
					CreateScript = GetResourceString("SourceCode.Workflow.Management.Archiving.Archive.sql");
					CreateScript = CreateScript.Replace("@ArchiveDB", QuoteName(ArchiveDB));

					CreateScript = CreateScript.Replace("@ArchiveID",archiveid);

					// Times are dropped, and ToDate moves to midnight of the following day. A
					// ToDate at 15:00 on day D becomes the start of day D+1, so all of day D is
					// included.
					FromDate = new DateTime(FromDate.Year,FromDate.Month, FromDate.Day);
					ToDate = new DateTime(ToDate.Year, ToDate.Month, ToDate.Day);
					ToDate = ToDate.AddDays(1);
					CreateScript = CreateScript.Replace("@FromDate", "'" + FromDate.Year + " - " + FromDate.Month + " - "  + FromDate.Day +"'");
					CreateScript = CreateScript.Replace("@ToDate", "'" + ToDate.Year + " - " + ToDate.Month + " - "  + ToDate.Day +"'");
				
					StringCollection scripts = SplitScript(CreateScript);
			
					for(int i = 0; i < scripts.Count; i++)
					{
						cd.CommandText = scripts[i];
						cd.ExecuteNonQuery();
						// Each pair of batches counts as one step: batches 0 and 1 report 4, and
						// batches 2 and 3 report 5. Batch 57 reaches 32, the last Export label.
						if(i % 2 == 1)
						{
							CheckCancel();
							OnInfo((i-1) / 2 + 4, Action.Archive);
						}
					}

					#region Write _ArchiveInfo
					CreateScript = GetResourceString("SourceCode.Workflow.Management.Archiving.ArchiveInfo.sql");
					CreateScript = CreateScript.Replace("@ArchiveDB", QuoteName(ArchiveDB));
					CreateScript = CreateScript.Replace("@LogDB", QuoteName(LogDB));
					CreateScript = CreateScript.Replace("@ArchiveGuid", ArchiveGUID);
					// Undoes the extra day so _ArchiveInfo stores the inclusive end date the
					// caller gave.
					ToDate = ToDate.AddDays(-1);

					CreateScript = CreateScript.Replace("@FromDate", "'" + FromDate.Year + " - " + FromDate.Month + " - "  + FromDate.Day +"'");
					CreateScript = CreateScript.Replace("@ToDate", "'" + ToDate.Year + " - " + ToDate.Month + " - "  + ToDate.Day +"'");
					ExecuteScript(cd,CreateScript);
					#endregion Write _ArchiveInfo

					#region Rebuild Indexes
					CheckCancel();
					UseDB(cd, ArchiveDB);
					ExecuteScript(cd,GetResourceString("SourceCode.Workflow.Management.Archiving.Indexes.sql"));
					OnInfo(33, Action.Archive);
					#endregion

					#region Retrieve Archived Workspace Tables
					UseDB(cd,ArchiveDB);

					CreateScript = GetResourceString("SourceCode.Workflow.Management.Archiving.Tbl.sql");
					ExecuteScript(cd,CreateScript);
					OnInfo(34, Action.Archive);
					#endregion
					#endregion

					#region Create SP
					CheckCancel();
					CreateScript = GetResourceString("SourceCode.Workflow.Management.Archiving.SP.sql");
					ExecuteScript(cd,CreateScript);
					#endregion

					cd.Transaction.Commit();
					OnFinish();
				}
				catch(Exception e)
				{
					// Rolls back everything since BeginTransaction, then hands the exception to
					// the outer handler for reporting.
					cd.Transaction.Rollback();
					throw(e);
				}
			}
			catch(Exception e)
			{
				if(_cancel)
					OnCancelled();
				else
					OnError(e.Message.ToString());					
			}
		}

		/// <summary>
		/// Does not throw for SQL or setup failures; the result arrives as Finish, Error or
		/// Cancelled.
		/// </summary>
		public void Archive(string ConStr, string LogDB, string ArchiveDB, DateTime FromDate, DateTime ToDate)
		{
			InternalArchive(ConStr, LogDB, ArchiveDB, FromDate, ToDate);
		}

		/// <summary>
		/// Unlike archiving, nothing is created here; the Guid must already exist in both
		/// databases, and the whole import runs in one transaction.
		/// </summary>
		private void InternalRestore(string ConStr, string LogDB, string ArchiveDB, Guid ArchiveGuid)
		{
			try
			{
				_cancel = false;

				SqlConnection cn = new SqlConnection();
				SqlCommand cd = new SqlCommand();
				cd.Connection = cn;
				cd.CommandTimeout = 0;

				string CreateScript = null;
				#region Connect to Server

				try
				{
					Params[0] = (System.Environment.UserName);
	
					cn.ConnectionString = ConStr;
					cn.Open();
					
					Params[0] = cn.Database;
					Params[1] = (GetDBUserName(cn.ConnectionString));
				}
				catch
				{
					throw( new Exception("Unable to connect to SQL Server"));
				}
				#endregion

				UseDB(cd, LogDB);

				#region Check for The ArchiveGuid
				// Guid.ToString yields only hex digits and hyphens, so the literal needs no
				// escaping.
				cd.CommandText = "SELECT COUNT(*) FROM _ArchiveTo WHERE Guid = '" + ArchiveGuid.ToString() + "'";
				
				Int32 table = 0;
				try
				{
					table = (Int32) cd.ExecuteScalar();
				}
				catch { }

				// A failed query, such as a missing _ArchiveTo table, leaves the count at 0 and is
				// reported as the Guid not being found.
				if(table == 0)
				{
					throw( new Exception("Unable to find the ArchiveGuid in " + LogDB));
				}
				
				#endregion
				
				CheckCancel();
				OnInfo(0,Action.Restore);

				UseDB(cd, ArchiveDB);
				
				#region Check for The ArchiveGuid in ArchiveDB
				cd.CommandText = "SELECT ID FROM _ArchiveFrom WHERE Guid = '" + ArchiveGuid.ToString() + "'";
				Int32 ArchiveID = 0;
				try
				{
					// No matching row, an ID that is not a 32-bit int, or a failed query each
					// leave ArchiveID at 0.
					ArchiveID = (Int32) cd.ExecuteScalar();
				}
				catch { }

				if(ArchiveID == 0)
				{ 
					throw( new Exception("Unable to find the ArchiveGuid in " + ArchiveDB));
				}
				#endregion

				CheckCancel();
				OnInfo(1,Action.Restore);
				try
				{
					cd.Transaction = cn.BeginTransaction();
					UseDB(cd,ArchiveDB);

					CreateScript = GetResourceString("SourceCode.Workflow.Management.Archiving.Import.sql");
					CreateScript = CreateScript.Replace("@LogDB", QuoteName(LogDB));
					CreateScript = CreateScript.Replace("@ArchiveID",ArchiveID.ToString());
	                CreateScript = CreateScript.Replace("@ArchiveGuid",ArchiveGuid.ToString());

					StringCollection scripts = SplitScript(CreateScript);
					
					for(int i = 0; i < scripts.Count; i++)
					{
						cd.CommandText = scripts[i];
						Params[0] = cd.CommandText;
						Params[0] = cd.ExecuteNonQuery().ToString();
					
						if(i % 2 == 1)
						{
							CheckCancel();
							// Batches 0 and 1 report 2, and batches 58 and 59 report 31, the last
							// label.
							OnInfo((i-1)/2+2, Action.Restore);
						}
					}
					cd.Transaction.Commit();
					OnFinish();
				}
				catch(Exception e)
				{
					cd.Transaction.Rollback();
					throw(e);
				}
			}
			catch(Exception e)
			{
				if(_cancel == true)
					OnCancelled();
				else
					OnError(e.Message.ToString());
			}
		}

		public void Restore(string ConStr, string LogDB, string ArchiveDB, Guid ArchiveGuid)
		{
			InternalRestore(ConStr, LogDB, ArchiveDB, ArchiveGuid);
		}
		#region Resource Helper Methods
		
		/// <summary>
		/// Retrieves a resource embeded within a DLL
		/// </summary>
		/// <param name="res">Name of Resource</param>
		/// <returns>Contents of Resources</returns>
		private string GetResourceString(string res)
		{
			// Names are namespace-qualified resource paths. A missing resource gives a null
			// stream, which the StreamReader constructor rejects, and the run ends in Error.
			Assembly Asm = Assembly.GetExecutingAssembly();
			StreamReader sr = new StreamReader(Asm.GetManifestResourceStream(res));
			return sr.ReadToEnd();
		}
		/// <summary>
		/// Parses a conn string and returns the UserName
		/// </summary>
		/// <param name="ConnString">Connection String</param>
		/// <returns>The user Name, or if SSPI, returns the env user name</returns>
		private string GetDBUserName(string ConnString)
		{
			// A connection string containing "sspi" anywhere after its first character, ignoring
			// case, yields the Windows user name.
			if(ConnString.ToLower().IndexOf("sspi") > 0)
				return System.Environment.UserName.Trim();
			else
			{
				string[] items = ConnString.Split(Char.Parse(";"));
				string userid = "";
				foreach(string item in items)
				{ 
					// Segments must begin exactly with "uid=" or "userid=", ignoring case.
					// "Server=s;uid=u1;pwd=x" gives "u1", while " uid=u1" or "User ID=u1" gives an
					// empty string.
					if(item.ToLower().StartsWith("uid=") || item.ToLower().StartsWith("userid="))
					{
						userid = item.Split(char.Parse("="))[1].ToString();
						break;
					}
				}
				return userid;
			}
		}
		#endregion Resource Helper Methods
	}

	#region Supporting Classes
	/// <summary>
	/// Serializable holder for a server, process, port, ID and connection string, with no behavior
	/// of its own.
	/// </summary>
	[Serializable()]
	public class IPCErrorDetail
	{
		private string _server;
		public string Server
		{
			get{return _server;}
			set{_server = value;}
		}
		private string _process;
		public string Process
		{
			get{return _process;}
			set{_process = value;}
		}
		private int _port;
		public int Port
		{
			get{return _port;}
			set{_port = value;}
		}
		private int _id;
		public int ID
		{
			get{return _id;}
			set{_id = value;}
		}
		private string _connectionString;
		public string ConnectionString
		{
			get{return _connectionString;}
			set{_connectionString = value;}
		}
	}
	#endregion
}
