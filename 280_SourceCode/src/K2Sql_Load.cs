/*
 * Loads workflow definitions and runtime state from SQL Server stored procedures into in-memory
 * objects. LoadProcessFromDB reads one multi-result-set query to build a Process with its
 * activities, lines, events, escalations, fields and layers. It also writes layer binaries to a
 * per-process working folder and resolves assembly references before merging and compiling layers.
 * LoadProcInstFromDB rebuilds a ProcessInstance on top of a Process fetched by GetProcess. The
 * remaining methods fill or update the shared m_ProcVerDefault map under a Monitor lock. Each
 * loader retries on SqlException with WaitRandom between attempts and gives up after the third
 * failure.
 */
using System;

using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using SourceCode.KO;
using System.Text;
using System.Reflection;
using System.Threading;
using SourceCode.AssemblyManagement;

partial class K2Sql : K2SqlShared
{
  #region Process

  /// <summary>
  /// Returns the Process for procid, or null when kProcLoad returns no header row. The result sets
  /// must be read in exactly this order: header, activities, activity data fields, activity XML
  /// fields, outcomes, lines, events, activity escalations, process data fields, process XML
  /// fields, process escalations, event escalations, layer files, work days, exception days, event
  /// actions, layers, references, imports. Later sets look up objects built by earlier ones, and
  /// the reader only moves forward.
  /// </summary>
  internal static Process LoadProcessFromDB(int procid)
  {
    string method = "K2Sql.LoadProcess";
    SqlConnection conn = null;
    SqlCommand cmd = null;
    SqlDataReader reader = null;
    XmlFieldDefinition xfdef = null;
    DataFieldDefinition dfdef = null;
    Activity act = null;
    Activity activity = null;
    Line line = null;
    Activity src = null;
    Activity dest = null;
    Event evt = null;
    ActivityEscalation actEsc = null;
    ProcessEscalation procEsc = null;
    EventEscalation evtEsc = null;
    String tempPath = null;
    DirectoryInfo di = null;
    FileInfo[] tempFiles = null;
    FileInfo fFile = null;
    String sPath = null;
    ReferenceUpdater ru = null;
    Byte[] bData = null;

    // The attempt counter starts at 1. Attempts 1 and 2 wait and retry after a SqlException. The
    // third failure reports message 24129 and leaves the loop. Any other exception type is not
    // caught here and propagates after the finally block runs.
    for (int i = 1; ; i++)
    {
      try
      {
        // Releases any reader, command or connection still held before this attempt opens a fresh
        // connection.
        CloseConnection(conn);
        if (reader != null)
        {
          reader.Close();
          reader.Dispose();
          reader = null;
        }
        if (cmd != null)
        {
          cmd.Dispose();
          cmd = null;
        }
        if (conn != null)
        {
          conn.Dispose();
          conn = null;
        }

        conn = OpenConnection();

        cmd = CreateCommand("[Server].[kProcLoad]", conn);
        cmd.Parameters.AddWithValue("@ProcID", procid);
        // With SequentialAccess, columns within a row must be read in increasing ordinal order.
        // That is why every block below reads its columns strictly left to right and skips unused
        // ordinals instead of going back.
        reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
        Process proc;
        if (reader.Read())
        {
          proc = new Process();
          proc.m_ProcSetID = reader.GetInt32(0);
          proc.m_ID = procid;
          proc.m_Name = reader.GetString(1);
          proc.m_FullName = reader.GetString(2);
          String strDBFolder = reader.GetString(3);
          proc.m_Folder = strDBFolder;
          // Keeps the first backslash-separated segment of the folder, e.g.
          // "Sales\Orders\Approvals" gives "Sales". A folder with no backslash is used whole.
          proc.m_Root = strDBFolder.Split('\\')[0];
          proc.m_Description = reader.GetString(4);
          proc.m_MetaData = reader.GetString(5);
          proc.m_Priority = reader.GetInt32(6);
          proc.m_ExpectedDuration = reader.GetInt32(7);
          proc.m_WorkID = reader.GetInt32(8);
          proc.m_LogLevel = reader.GetByte(9);
          String strDBStringTable = reader.GetString(10);
          proc.m_Language = (Language)reader.GetByte(11);
          DateTime dt = reader.GetDateTime(12);
          proc.m_ChangeDate = dt;
          // Only the start activity's id is available at this point. It is resolved into
          // proc.m_Start after the activity result set has been read.
          int start = reader.GetInt32(13);
          Guid excep = reader.GetGuid(14);
          proc.m_Excep = excep;
          Guid startrule = reader.GetGuid(15);
          proc.m_StartRule = startrule;
          Guid finishrule = reader.GetGuid(16);
          proc.m_FinishRule = finishrule;
          proc.m_Version = reader.GetInt32(17);

          //per proc batching
          if (!reader.IsDBNull(19))
          {
            int procInstMax = reader.GetInt32(19);
            Int64 procInstTimespanTemp = reader.GetInt64(20);
            int actInstMax = reader.GetInt32(21);
            TimeSpan actInstTimespan = TimeSpan.FromTicks(reader.GetInt64(22));
            TimeSpan procInstTimespan = TimeSpan.FromTicks(procInstTimespanTemp);
            proc.m_ExecutionThreshold = new ProcSetThreshold(procInstMax, procInstTimespan, actInstMax, actInstTimespan, false);
          }
          else
          {
            proc.m_ExecutionThreshold = new ProcSetThreshold(K2Server.m_DefaultProcInstCount, K2Server.m_DefaultProcInstTimespan, K2Server.m_DefaultActInstCount, K2Server.m_DefaultActInstTimespan, true);
          }

          // Each activity row is attached to proc.m_Activities. Every later set that carries an
          // activity id relies on Find resolving against this list.
          reader.NextResult();
          while (reader.Read())
          {
            activity = new Activity(proc);
            activity.m_ID = reader.GetInt32(0);
            activity.m_Name = reader.GetString(1);
            activity.m_Description = reader.GetString(2);
            activity.m_MetaData = reader.GetString(3);
            activity.m_Priority = reader.GetInt32(4);
            activity.m_ExpectedDuration = reader.GetInt32(5);
            activity.m_Type = (ActivityType)(reader.GetInt32(6));
            activity.m_WorkID = reader.GetInt32(7);
            activity.m_Slots = reader.GetInt32(8);
            activity.m_UseTran = reader.GetBoolean(9);
            Guid precrule = reader.GetGuid(10);
            activity.m_PrecRule = precrule;
            Guid startrulea = reader.GetGuid(11);
            activity.m_StartRule = startrulea;
            Guid destrule = reader.GetGuid(12);
            activity.m_DestRule = destrule;
            Guid sucrule = reader.GetGuid(13);
            activity.m_SucRule = sucrule;
            Guid excepa = reader.GetGuid(14);
            activity.m_Excep = excepa;
            activity.m_DisplayName = reader.GetString(15);
            Guid finishrulea = reader.GetGuid(16);
            activity.m_FinishRule = finishrulea;
            proc.m_Activities.Add(activity);
          }
          proc.m_Start = proc.m_Activities.Find(start);

          reader.NextResult();
          while (reader.Read())
          {
            dfdef = new DataFieldDefinition();
            int actid = reader.GetInt32(0);
            dfdef.m_Name = reader.GetString(1);
            dfdef.m_Audit = reader.GetBoolean(2);
            dfdef.m_OnDemand = reader.GetBoolean(3);
            // Column 4 decides the target list: true adds the field to the activity's source data
            // fields, false adds it to its destination data fields.
            Boolean bIsSrcDataField = reader.GetBoolean(4);
            dfdef.m_Type = (DataType)(reader.GetByte(5));
            dfdef.LoadValueFromString(reader.GetString(6));
            dfdef.m_MetaData = reader.GetString(7);
            dfdef.m_Category = reader.GetString(8);
            dfdef.m_Hidden = reader.GetBoolean(9);
            act = proc.m_Activities.Find(actid);
            if (bIsSrcDataField)
            {
              act.m_DataFieldDefs.Add(dfdef);
            }
            else
            {
              act.m_DestDataFieldDefs.Add(dfdef);
            }
          }

          reader.NextResult();
          while (reader.Read())
          {
            xfdef = new XmlFieldDefinition();
            int actid = reader.GetInt32(0);
            xfdef.m_Name = reader.GetString(1);
            xfdef.m_Audit = reader.GetBoolean(2);
            xfdef.m_OnDemand = reader.GetBoolean(3);
            // Uses the same source and destination split as the data fields above, applied to the
            // XML field lists.
            Boolean bIsSrcDataField = reader.GetBoolean(4);
            xfdef.m_Value = reader.GetString(5);
            xfdef.m_MetaData = reader.GetString(6);
            xfdef.m_Schema = reader.GetString(7);
            xfdef.m_Xsl = reader.GetString(8);
            xfdef.m_Category = reader.GetString(9);
            xfdef.m_Hidden = reader.GetBoolean(10);
            act = proc.m_Activities.Find(actid);
            if (bIsSrcDataField)
            {
              act.m_XmlFieldDefs.Add(xfdef);
            }
            else
            {
              act.m_DestXmlFieldDefs.Add(xfdef);
            }
          }

          // Outcomes must be loaded before lines, because a line's default outcome is resolved
          // from its start activity's Outcomes.
          reader.NextResult();
          while (reader.Read())
          {
            int uniquekey = reader.GetInt32(0);
            int actid = reader.GetInt32(1);
            String sOutcomeName = reader.GetString(2);
            String sOutcomeRule = reader.GetString(3);
            String sOutcomeData = reader.GetString(4);
            Outcome outcome = new Outcome(uniquekey, sOutcomeName, sOutcomeRule, sOutcomeData);
            act = proc.m_Activities.Find(actid);
            act.Outcomes.Add(outcome);
          }

          reader.NextResult();
          while (reader.Read())
          {
            line = new Line();
            line.m_ID = reader.GetInt32(0);
            line.m_Name = reader.GetString(1);
            line.m_Description = reader.GetString(2);
            line.m_MetaData = reader.GetString(3);
            // Each line is wired into both endpoints: the start activity's m_StartLines and the
            // finish activity's m_FinishLines.
            src = proc.m_Activities.Find(reader.GetInt32(4));
            line.m_Start = src;
            src.m_StartLines.Add(line);
            dest = proc.m_Activities.Find(reader.GetInt32(5));
            line.m_Finish = dest;
            dest.m_FinishLines.Add(line);
            Guid linerule = reader.GetGuid(6);
            line.m_LineRule = linerule;
            Guid excepl = reader.GetGuid(7);
            line.m_Exception = excepl;
            // Column 9 is optional. When it is present, the outcome with that key is looked up
            // among the start activity's outcomes.
            if (!reader.IsDBNull(9))
            {
              int idefault = reader.GetInt32(9);
              line.m_Outcome = line.m_Start.Outcomes.Find(idefault);
            }
            proc.m_Lines.Add(line);
          }

          reader.NextResult();
          while (reader.Read())
          {
            int eventid = reader.GetInt32(0);
            Activity acte = proc.m_Activities.Find(reader.GetInt32(1));
            evt = new Event(acte);
            evt.m_ID = eventid;
            evt.m_Name = reader.GetString(2);
            evt.m_Description = reader.GetString(3);
            evt.m_MetaData = reader.GetString(4);
            evt.m_Priority = reader.GetInt32(5);
            evt.m_ExpectedDuration = reader.GetInt32(6);
            // Ordinal 8 is skipped, and reading continues at 9 to keep the sequential order.
            evt.m_Type = (SourceCode.KO.EventType)(reader.GetByte(7));
            Guid code = reader.GetGuid(9);
            evt.m_Code = code;
            Guid exceptev = reader.GetGuid(10);
            evt.m_Exception = exceptev;
            Guid sucrulev = reader.GetGuid(11);
            evt.m_SucRule = sucrulev;
            acte.m_Events.Add(evt);
          }

          reader.NextResult();
          while (reader.Read())
          {
            actEsc = new ActivityEscalation();
            actEsc.m_ID = reader.GetInt32(0);
            act = proc.m_Activities.Find(reader.GetInt32(1));
            actEsc.m_Activity = act;
            act.m_Escalations.Add(actEsc);
            actEsc.m_Name = reader.GetString(2);
            actEsc.m_Description = reader.GetString(3);
            actEsc.m_MetaData = reader.GetString(4);
            Guid rule = reader.GetGuid(5);
            actEsc.m_Rule = rule;
            Guid action = reader.GetGuid(6);
            actEsc.m_Action = action;
          }

          reader.NextResult();
          while (reader.Read())
          {
            dfdef = new DataFieldDefinition();
            dfdef.m_Name = reader.GetString(0);
            dfdef.m_Audit = reader.GetBoolean(1);
            dfdef.m_OnDemand = reader.GetBoolean(2);
            dfdef.m_Type = (DataType)(reader.GetByte(3));
            dfdef.LoadValueFromString(reader.GetString(4));
            dfdef.m_MetaData = reader.GetString(5);
            dfdef.m_Category = reader.GetString(6);
            dfdef.m_Hidden = reader.GetBoolean(7);
            proc.m_DataFieldDefs.Add(dfdef);
          }

          reader.NextResult();
          while (reader.Read())
          {
            xfdef = new XmlFieldDefinition();
            xfdef.m_Name = reader.GetString(0);
            xfdef.m_Audit = reader.GetBoolean(1);
            xfdef.m_OnDemand = reader.GetBoolean(2);
            xfdef.m_Value = reader.GetString(3);
            xfdef.m_MetaData = reader.GetString(4);
            xfdef.m_Schema = reader.GetString(5);
            xfdef.m_Xsl = reader.GetString(6);
            xfdef.m_Category = reader.GetString(7);
            xfdef.m_Hidden = reader.GetBoolean(8);
            proc.m_XmlFieldDefs.Add(xfdef);
          }

          reader.NextResult();
          while (reader.Read())
          {
            procEsc = new ProcessEscalation();
            procEsc.m_ID = reader.GetInt32(0);
            proc.m_Escalations.Add(procEsc);
            procEsc.m_Name = reader.GetString(1);
            procEsc.m_Description = reader.GetString(2);
            procEsc.m_MetaData = reader.GetString(3);
            Guid rule = reader.GetGuid(4);
            procEsc.m_Rule = rule;
            Guid action = reader.GetGuid(5);
            procEsc.m_Action = action;
          }

          // Event escalations come after the events set because proc.FindEvent must already be
          // able to find the owning event.
          reader.NextResult();
          while (reader.Read())
          {
            evtEsc = new EventEscalation();
            evtEsc.m_ID = reader.GetInt32(0);
            evt = proc.FindEvent(reader.GetInt32(1));
            evtEsc.m_Event = evt;
            evt.m_Escalations.Add(evtEsc);
            evtEsc.m_Name = reader.GetString(2);
            evtEsc.m_Description = reader.GetString(3);
            evtEsc.m_MetaData = reader.GetString(4);
            Guid rule = reader.GetGuid(5);
            evtEsc.m_Rule = rule;
            Guid action = reader.GetGuid(6);
            evtEsc.m_Action = action;
          }

          // The per-process working folder is K2Server.m_WorkingFolder plus "\Proc" and the id,
          // e.g. procid 42 gives "...\Proc42". It is created before the layer-file rows are
          // written into it.
          tempPath = K2Server.m_WorkingFolder + "\\Proc" + Convert.ToString(procid);
          di = new DirectoryInfo(tempPath);
          if (!di.Exists)
          {
            di.Create();
          }

          reader.NextResult();
          // Rows with an empty name, or with no image data, write nothing. Other rows overwrite
          // the file of that name in the working folder.
          while (reader.Read())
          {
            String layerName = reader.GetString(0);
            if (!String.IsNullOrEmpty(layerName))
            {
              layerName = tempPath + "\\" + layerName;
              bData = K2SqlShared.GetImage(reader, 1);
              if (bData != null)
              {
                Module1.WriteFile(layerName, bData);
              }
            }
          }

          reader.NextResult();
          while (reader.Read())
          {
            // Work-day and exception-day rows go into the static K2WorkHours store rather than
            // into proc. proc.LinkWorkHours is called later, once all sets are read.
            K2WorkHours.AddWeekDay(reader.GetInt32(0), reader.GetByte(1), reader.GetByte(2), reader.GetByte(3), reader.GetByte(4), reader.GetByte(5));
          }

          reader.NextResult();
          while (reader.Read())
          {
            K2WorkHours.AddExcepDay(reader.GetInt32(0), reader.GetByte(1), reader.GetByte(2), reader.GetByte(3), reader.GetByte(4), reader.GetByte(5), reader.GetByte(6));
          }

          //#Region Event Actions
          reader.NextResult();
          while (reader.Read())
          {
            int iEventID = reader.GetInt32(0);
            string eventActionName = reader.GetString(1);
            string eventActionMetaData = reader.GetString(2);
            bool bEventActionBatchable = reader.GetBoolean(3);
            Guid eventActionCode = reader.GetGuid(4);

            // An action whose event id matches no loaded event is skipped. Matching actions are
            // keyed by their name on the event.
            Event eventForAction = proc.FindEvent(iEventID);
            if (eventForAction != null)
            {
              EventAction eventAction = new EventAction();
              eventAction.m_Name = eventActionName;
              eventAction.m_MetaData = eventActionMetaData;
              eventAction.m_Batchable = bEventActionBatchable;
              eventAction.m_Code = eventActionCode;

              eventForAction.m_Actions.Add(eventActionName, eventAction);
            }
          }
          //#End_Region

          bool b2003LayerPresent = false;
          reader.NextResult();
          while (reader.Read())
          {
            // Layer ids are upper-cased, so rows that differ only in case share one Layer. The
            // first row for an id creates the layer and sets its parent. Later rows reuse it, and
            // an entry with an existing Guid replaces the earlier one.
            String uppid = reader.GetString(0).ToUpper();
            Layer l = null;
            if (!proc.m_Layers.ContainsKey(uppid))
            {
              l = new Layer();
              proc.m_Layers[uppid] = l;
              l.m_Parent = reader.GetString(1).ToUpper();
            }
            else
            {
              l = proc.m_Layers[uppid];
            }
            // A layer row with a null column 2 only ensures the layer exists and adds no entry.
            if (!reader.IsDBNull(2))
            {
              LayerEntry e = new LayerEntry();

              e.m_Guid = reader.GetGuid(2);
              e.m_ExtenderName = reader.GetString(3);
              e.m_ExtenderData = reader.GetString(4);
              e.m_CredentialGuid = reader.GetGuid(5);

              l[e.m_Guid] = e;

              // Have to check the extender name, because old SP5 processes don't have the 2003 layer.
              if (e.m_ExtenderName.ToUpper() == "K2_2003EXTENDER")
              {
                b2003LayerPresent = true;
              }
            }
          }

          // The process is treated as an old definition only when both a "DEFAULT" layer and an
          // entry using the 2003 extender (compared case-insensitively) were found. That flag
          // triggers the DLL rewrite below.
          if (proc.m_Layers.ContainsKey("DEFAULT") && b2003LayerPresent)
          {
            proc.m_IsOldProcDef = true;
          }

          reader.NextResult();
          while (reader.Read())
          {
            // Reference rows name a layer by id. The id is upper-cased to match the keys created
            // from the previous result set.
            Layer l = proc.m_Layers[reader.GetString(0).ToUpper()];

            String reference = reader.GetString(1);

            Boolean bIsGac = reader.GetBoolean(2);
            String location = reader.GetString(3);
            String strExtension = "";
            // Strips the .dll extension in either all-lower or all-upper case, e.g. "Filter.dll"
            // gives "Filter". This partial name is used only for the GAC lookup without a
            // location.
            String assemblyName = reference.Replace(".dll", strExtension).Replace(".DLL", strExtension);
            if (bIsGac)
            {
              // Try to look up the assembly in the GAC, first by location, eg:
              // "C:\Program Files\ReferencedLibraries\v4.0\Filter.dll"
              // "C:\Program Files\ReferencedLibraries\v4.0\Filter"
              String gacLocation = null;
              try
              {
                // With a stored location, the resolved path comes from a reflection-only load of
                // that location. Without one, it comes from a partial-name load. If neither yields
                // a location, or the file is not found, the reference text from the database is
                // kept unchanged.
                if (!String.IsNullOrEmpty(location))
                {
                  gacLocation = Assembly.ReflectionOnlyLoad(location).Location;
                }
                else
                {
                  Assembly partialAssembly = Assembly.LoadWithPartialName(assemblyName);
                  gacLocation = partialAssembly != null ? partialAssembly.Location : null;
                }
              }
              catch (FileNotFoundException) { }
              if (!String.IsNullOrEmpty(gacLocation))
              {
                reference = gacLocation;
              }
            }
            else
            {
              // A non-GAC reference points into the working folder, where the layer-file set wrote
              // the binaries.
              reference = tempPath + "\\" + reference;
            }
            l.m_References.Add(reference);
          }

          reader.NextResult();
          while (reader.Read())
          {
            Layer l = proc.m_Layers[reader.GetString(0).ToUpper()];
            l.m_Imports.Add(reader.GetString(1));
          }

          // An empty string-table value leaves proc.m_StringTable unset.
          if (!String.IsNullOrEmpty(strDBStringTable))
          {
            proc.m_StringTable = K2StringTable.GetStringTable(strDBStringTable);
          }

          proc.LinkWorkHours();

          // For old definitions, every .dll in the working folder is rewritten so that its "KO"
          // reference carries the version and public key token of the executing assembly. Files
          // are overwritten only when the updater returns a non-empty byte array.
          if (proc.m_IsOldProcDef)
          {
            di = new DirectoryInfo(tempPath);
            tempFiles = di.GetFiles();
            for (int iFile = 0; iFile < tempFiles.Length; ++iFile)
            {
              fFile = tempFiles[iFile];
              sPath = fFile.FullName;
              if (!sPath.ToLower().EndsWith(".dll"))
              {
                continue;
              }
              ru = new ReferenceUpdater(sPath);
              Assembly assemblyToUpdate = Assembly.GetExecutingAssembly();
              byte[] bytes = ru.UpdateAssemblyReference("KO", assemblyToUpdate.GetName().Version, assemblyToUpdate.GetName().GetPublicKeyToken());

              //Save updated file
              if (bytes != null && bytes.Length > 0)
              {
                Module1.WriteFile(sPath, bytes);
              }
            }
          }

          // Merging and compiling run only after all layers, references and imports are filled in
          // and any DLL rewrite is done.
          MergeLayers(proc);
          CompileLayers(proc);

          K2Server.AppDomainGet(procid);
          K2Server.AppDomainFinish(procid);

          // The finally block still runs on this return and releases the reader, command and
          // connection.
          return proc; // Success
        }
        else
        {
          Process noproc = null;
          return noproc; // Not Found
        }
      }
      catch (SqlException e)
      {
        K2Server.GetLogger().LogExceptionMsg(method, 1, new string[] { e.Message.ToString() }, e);
        if (i >= 3)
        {
          K2Server.GetLogger().ThrowLogMessage(method, 24129, new String[] { e.Message.ToString() });
          break;
        }
        else
        {
          WaitRandom(i);
        }
      }
      finally
      {
        CloseConnection(conn);
        if (reader != null)
        {
          reader.Close();
          reader.Dispose();
          reader = null;
        }
        if (cmd != null)
        {
          cmd.Dispose();
          cmd = null;
        }
        if (conn != null)
        {
          conn.Dispose();
          conn = null;
        }
      }
    }
    return null;
  }
  #endregion

  #region ProcessInstance

  /// <summary>
  /// Builds a ProcessInstance from kProcInstLoad, or returns null when no row matches the instance
  /// id. The Process is fetched through GetProcess, not read from this query. Object linking and
  /// any process-version switch are done after the retry loop finishes.
  /// </summary>
  internal static ProcessInstance LoadProcInstFromDB(SourceCode.Threading.ProcInstLockItemData procInstData)
  {
    ProcessInstance result = null;

    string method = "K2Sql::LoadProcInst";
    SqlConnection conn = null;
    SqlCommand cmd = null;
    SqlDataReader reader = null;

    for (int i = 1; ; i++)
    {
      try
      {
        CloseConnection(conn);
        if (reader != null)
        {
          reader.Close();
          reader.Dispose();
          reader = null;
        }
        if (cmd != null)
        {
          cmd.Dispose();
          cmd = null;
        }
        if (conn != null)
        {
          conn.Dispose();
          conn = null;
        }

        conn = OpenConnection();

        cmd = CreateCommand("[Server].[kProcInstLoad]", conn);
        cmd.Parameters.AddWithValue("@ProcInstID", procInstData.ProcInstID);

        reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);

        if (reader.Read())
        {
          int procID1 = reader.GetInt32(0);
          int execProcID = reader.GetInt32(1);
          // A non-zero column 1 takes precedence over column 0, e.g. 5 and 7 give 7, while 5 and 0
          // give 5.
          int procID = (execProcID != 0) ? execProcID : procID1;

          Process proc;
          // A non-zero ProcID in procInstData selects the Process definition used to build the
          // instance. m_ExecutingProcID still records the id derived from the database, so the
          // check after the loop can detect a mismatch.
          if (procInstData.ProcID != 0)
          {
            proc = GetProcess(procInstData.ProcID);
          }
          else
          {
            proc = GetProcess(procID);
          }

          result = new ProcessInstance(proc);
          result.m_LIMMap = procInstData.LIMMap;
          result.m_ID = procInstData.ProcInstID;
          result.m_ExecutingProcID = procID;
          result.m_Status = (ProcInstStatus)(reader.GetByte(2));
          DateTime dt = reader.GetDateTime(3);
          result.m_StartDate = dt;
          String sDBOriginator = reader.GetString(4);
          result.m_Originator = new User(sDBOriginator);
          result.m_Priority = reader.GetInt32(5);
          result.m_ExpectedDuration = reader.GetInt32(6);
          result.m_Folio = reader.GetString(7);

          result.Load(GetArchiveX(reader, 8));

          result._Version = reader.GetInt32(9); //Version

          Guid sGUID = reader.GetGuid(10);
          result.m_Guid = sGUID;

          //Delegate
          byte bDelegated = (byte)(reader.GetBoolean(11) ? 1 : 0);
          result.m_Delegated = bDelegated == 1;
          if (bDelegated == 1)
          {
            result.m_DelegateUser = result.m_Originator;
          }
          else
          {
            result.m_DelegateUser = null;
          }
        }
        else
        {
          ProcessInstance noprocinst = null;
          return noprocinst;
        }
        // Leaves the retry loop after a successful read. The finally block still disposes the
        // reader, command and connection.
        break;
      }
      catch (SqlException e)
      {
        K2Server.GetLogger().LogExceptionMsg(method, 1, new string[] { e.Message.ToString() }, e);
        if (i >= 3)
        {
          K2Server.GetLogger().ThrowLogMessage(method, 24129, new String[] { e.Message.ToString() });
          break;
        }
        else
        {
          WaitRandom(i);
        }
      }
      finally
      {
        CloseConnection(conn);
        if (reader != null)
        {
          reader.Close();
          reader.Dispose();
          reader = null;
        }
        if (cmd != null)
        {
          cmd.Dispose();
          cmd = null;
        }
        if (conn != null)
        {
          conn.Dispose();
          conn = null;
        }
      }
    }
    // Runs after the connection is released. Reaching here without an early null return means the
    // loop ended with a loaded result or by the retry limit.
    result._State.LinkObjects(result);

    // When a LIM map is supplied and the caller asked for a different process id than the stored
    // one, e.g. stored 7 and requested 9, all instances for the LIM are loaded and open items
    // counted. The instance is then flagged as updated and switched to the requested id.
    if (result.m_LIMMap != null && procInstData.ProcID != 0 && result.m_ExecutingProcID != procInstData.ProcID)
    {
      result.LoadAllInstancesForLIM();
      result.CountOpenItems();
      result.m_ProcIDUpdated = true;
      result.m_ExecutingProcID = procInstData.ProcID;
    }

    return result;
  }

  /// <summary>
  /// Convenience overload that wraps the plain instance id in a ProcInstLockItemData and delegates
  /// to the main loader.
  /// </summary>
  internal static ProcessInstance LoadProcInstFromDB(Int32 piid)
  {
    return LoadProcInstFromDB(new SourceCode.Threading.ProcInstLockItemData(piid));
  }
  #endregion

  #region ProcVerDefault

  /// <summary>
  /// Rebuilds the whole m_ProcVerDefault map from kProcVerDefaults, mapping upper-cased full names
  /// to default versions. It uses the same three-attempt retry as the other loaders.
  /// </summary>
  internal static void LoadProcVerDefaults()
  {
    string method = "K2Sql.LoadProcVerDefaults";
    SqlConnection conn = null;
    SqlCommand cmd = null;
    SqlDataReader reader = null;
    SqlException excep = null;
    for (int i = 1; ; i++)
    {
      try
      {
        CloseConnection(conn);
        if (reader != null)
        {
          reader.Close();
          reader.Dispose();
          reader = null;
        }
        if (cmd != null)
        {
          cmd.Dispose();
          cmd = null;
        }
        if (conn != null)
        {
          conn.Dispose();
          conn = null;
        }

        conn = OpenConnection();

        cmd = CreateCommand("[Server].[kProcVerDefaults]", conn);
        reader = cmd.ExecuteReader();

        // Clear and refill happen inside one lock on the map. Code that locks the same object
        // therefore never sees a partly filled map.
        Monitor.Enter(m_ProcVerDefault);
        try
        {
          m_ProcVerDefault.Clear();
          while (reader.Read())
          {
            // Keys are upper-cased, so callers must upper-case names before looking them up.
            m_ProcVerDefault.Add(reader.GetString(0).ToUpper(), reader.GetInt32(1));
          }
        }
        finally
        {
          Monitor.Exit(m_ProcVerDefault);
        }

        break;
      }
      catch (SqlException e)
      {
        excep = e;
        K2Server.GetLogger().LogExceptionMsg(method, 1, new string[] { excep.Message.ToString() }, excep);
        if (i >= 3)
        {
          K2Server.GetLogger().ThrowLogMessage(method, 24129, new String[] { excep.Message.ToString() });
          break;
        }
        else
        {
          WaitRandom(i);
        }
      }
      finally
      {
        CloseConnection(conn);
        if (reader != null)
        {
          reader.Close();
          reader.Dispose();
          reader = null;
        }
        if (cmd != null)
        {
          cmd.Dispose();
          cmd = null;
        }
        if (conn != null)
        {
          conn.Dispose();
          conn = null;
        }
      }
    }
  }

  /// <summary>
  /// Fetches the default version for one process full name and stores it in m_ProcVerDefault under
  /// its upper-cased name. The database call is retried like the other loaders. The map update
  /// happens after the loop, once the connection is released.
  /// </summary>
  internal static void RefreshProcVerDefault(String fullname)
  {
    string method = "K2Sql.RefreshProcVerDefault";
    SqlConnection conn = null;
    SqlCommand cmd = null;
    int defversion = 0;
    SqlException excep = null;
    for (int i = 1; ; i++)
    {
      try
      {
        CloseConnection(conn);
        if (cmd != null)
        {
          cmd.Dispose();
          cmd = null;
        }
        if (conn != null)
        {
          conn.Dispose();
          conn = null;
        }

        conn = OpenConnection();

        cmd = CreateCommand("[Server].[kProcVerDefault]", conn);
        cmd.Parameters.AddWithValue("@FullName", fullname);
        // defversion starts at 0 and keeps that value unless this call completes.
        defversion = ExecuteScalar(cmd);
        break;
      }
      catch (SqlException e)
      {
        excep = e;
        K2Server.GetLogger().LogExceptionMsg(method, 1, new string[] { excep.Message.ToString() }, excep);
        if (i >= 3)
        {
          K2Server.GetLogger().ThrowLogMessage(method, 24129, new String[] { excep.Message.ToString() });
          break;
        }
        else
        {
          WaitRandom(i);
        }
      }
      finally
      {
        CloseConnection(conn);
        if (cmd != null)
        {
          cmd.Dispose();
          cmd = null;
        }
        if (conn != null)
        {
          conn.Dispose();
          conn = null;
        }
      }
  }

    String nameupp = fullname.ToUpper();
    Monitor.Enter(m_ProcVerDefault);
    try
    {
      // Remove followed by Add replaces any existing entry for the name, or inserts a new one,
      // inside the same lock used by LoadProcVerDefaults.
      m_ProcVerDefault.Remove(nameupp);
      m_ProcVerDefault.Add(nameupp, defversion);
    }
    finally
    {
      Monitor.Exit(m_ProcVerDefault);
    }
  }
}
#endregion
