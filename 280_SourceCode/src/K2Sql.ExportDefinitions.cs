/*
 * Writes the parts of an exported definition into the database, one command per part. Each command
 * is built by CreateCommand from a routine name plus the caller's connection and transaction. Most
 * methods that return an int read that value from a return-value parameter after ExecuteNonQuery.
 * Those integers feed the ID arguments of later calls, as ExportWorkingHours shows by passing the
 * ExportWork result to every week-day and exception-day insert. Each method disposes only its own
 * command and leaves the connection and transaction to the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

internal partial class K2Sql : K2SqlShared
{
    internal static int ExportAss(SqlConnection cn, SqlTransaction st, int exid, string name, DateTime date, byte[] assembly)
    {
        int num;
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportRef]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ExportID", exid);
            sqlCommand.Parameters.AddWithValue("@Name", name);
            sqlCommand.Parameters.AddWithValue("@Date", date);
            sqlCommand.Parameters.AddWithValue("@Assembly", SqlDbType.Image).Value = assembly;
            // The empty-named parameter with ReturnValue direction captures the routine's return
            // value. It is only filled in once ExecuteNonQuery has run, so it must be read after
            // the call, never before.
            SqlParameter value = sqlCommand.Parameters.Add("", SqlDbType.Int);
            value.Direction = ParameterDirection.ReturnValue;
            sqlCommand.ExecuteNonQuery();
            num = Convert.ToInt32(value.Value);
        }
        return num;
    }

    /// <summary>
    /// Creates a working-hours record from the WorkingHours element under node and returns the new
    /// record's ID. If node has no WorkingHours child, or that child has no WeekDays child, it
    /// returns parentid unchanged, so a caller can pass a fallback work ID and get it back. An
    /// exception partway, such as a FormatException from a non-numeric attribute, propagates with
    /// no cleanup here, and rows already written stay unless the caller undoes them.
    /// </summary>
    internal static int ExportWorkingHours(SqlConnection cn, SqlTransaction st, XmlNode node, int parentid, string name)
    {
        XmlNode xmlNode = node.SelectSingleNode("WorkingHours");
        if (xmlNode == null)
        {
            return parentid;
        }
        XmlNode xmlNode2 = xmlNode.SelectSingleNode("WeekDays");
        if (xmlNode2 == null)
        {
            return parentid;
        }
        // The work record must be created before any day rows, because every ExportWeekDay and
        // ExportExcepDay call below needs its ID. The name argument is used only for this record.
        int result = ExportWork(cn, st, name);
        checked
        {
            // Iterates every child node of WeekDays and writes one row per child. Each attribute
            // goes through Convert.ToInt32, so a null from GetAttribute becomes 0, while
            // non-numeric text throws FormatException. For example, a child with Day="1",
            // StartHour="8", StartMinute="30", FinishHour="17" and FinishMinute="0" becomes
            // ExportWeekDay(cn, st, result, 1, 8, 30, 17, 0).
            foreach (XmlNode xmlNode3 in xmlNode2)
            {
                ExportWeekDay(cn, st, result, Convert.ToInt32(Module1.GetAttribute(xmlNode3, "Day")), Convert.ToInt32(Module1.GetAttribute(xmlNode3, "StartHour")), Convert.ToInt32(Module1.GetAttribute(xmlNode3, "StartMinute")), Convert.ToInt32(Module1.GetAttribute(xmlNode3, "FinishHour")), Convert.ToInt32(Module1.GetAttribute(xmlNode3, "FinishMinute")));
            }
            // Exception days are read from a sibling of WeekDays under WorkingHours, not from
            // inside WeekDays. Unlike week days, they carry a Month in addition to the day and
            // time fields.
            XmlNode xmlNode4 = xmlNode.SelectSingleNode("ExcepDays");
            foreach (XmlNode xmlNode5 in xmlNode4)
            {
                // Uses the same conversion rules as the week-day loop. For example, Month="3",
                // Day="4", StartHour="9", StartMinute="0", FinishHour="13" and FinishMinute="0"
                // becomes ExportExcepDay(cn, st, result, 3, 4, 9, 0, 13, 0).
                ExportExcepDay(cn, st, result, Convert.ToInt32(Module1.GetAttribute(xmlNode5, "Month")), Convert.ToInt32(Module1.GetAttribute(xmlNode5, "Day")), Convert.ToInt32(Module1.GetAttribute(xmlNode5, "StartHour")), Convert.ToInt32(Module1.GetAttribute(xmlNode5, "StartMinute")), Convert.ToInt32(Module1.GetAttribute(xmlNode5, "FinishHour")), Convert.ToInt32(Module1.GetAttribute(xmlNode5, "FinishMinute")));
            }
            // The new work ID is returned even when WeekDays or ExcepDays had no children. A
            // present but empty WeekDays element therefore still yields a fresh work record with
            // no day rows.
            return result;
        }
    }

    /// <summary>
    /// Creates a process-set entry from its short and full names, folder, description and string
    /// table, and returns the routine's integer return value.
    /// </summary>
    internal static int ExportProcSet(SqlConnection cn, SqlTransaction st, string Name, string FullName, string Folder, string Descr, string stringtable)
    {
        int num;
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportProcSet]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@Name", Name);
            sqlCommand.Parameters.AddWithValue("@FullName", FullName);
            sqlCommand.Parameters.AddWithValue("@Folder", Folder);
            sqlCommand.Parameters.AddWithValue("@Descr", Descr);
            // A null string table is sent as DBNull.Value because ADO.NET treats a parameter whose
            // Value is a C# null as not supplied, rather than as SQL NULL. Only this argument gets
            // that mapping in this method; the other strings are added as they are.
            sqlCommand.Parameters.AddWithValue("@StringTable", stringtable == null ? (object)DBNull.Value : stringtable);
            SqlParameter value = sqlCommand.Parameters.Add("", SqlDbType.Int);
            value.Direction = ParameterDirection.ReturnValue;
            sqlCommand.ExecuteNonQuery();
            num = Convert.ToInt32(value.Value);
        }
        return num;
    }

    internal static int ExportProcRev(SqlConnection cn, SqlTransaction st, Guid ProcGuid, string user)
    {
        int num;
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportProcRev]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@Guid", SqlDbType.UniqueIdentifier).Value = ProcGuid;
            sqlCommand.Parameters.AddWithValue("@User", user);
            SqlParameter value = sqlCommand.Parameters.Add("", SqlDbType.Int);
            value.Direction = ParameterDirection.ReturnValue;
            sqlCommand.ExecuteNonQuery();
            num = Convert.ToInt32(value.Value);
        }
        return num;
    }

    /// <summary>
    /// Writes one process under a process set and an export, and returns the routine's integer
    /// return value. The data covers metadata text, priority, expected duration, work ID, owners,
    /// language, exception and rule GUIDs, project source bytes and a set-as-default flag.
    /// </summary>
    internal static int ExportProc(SqlConnection cn, SqlTransaction st, int ProcSetID, int ExportID, Guid ProcGuid, string MetaData, int Priority, int ExpectedDuration, int WorkID, string BusinessOwner, string TechnicalOwner, Language Lang, Guid Excep, Guid StartRule, Guid FinishRule, byte[] projectSource, bool setasdefault)
    {
        int num;
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportProc]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ProcSetID", ProcSetID);
            sqlCommand.Parameters.AddWithValue("@ExportID", ExportID);
            sqlCommand.Parameters.AddWithValue("@Guid", SqlDbType.UniqueIdentifier).Value = ProcGuid;
            sqlCommand.Parameters.AddWithValue("@MetaData", SqlDbType.NText).Value = MetaData;
            sqlCommand.Parameters.AddWithValue("@Priority", Priority);
            sqlCommand.Parameters.AddWithValue("@ExpectedDuration", ExpectedDuration);
            sqlCommand.Parameters.AddWithValue("@WorkID", WorkID);
            sqlCommand.Parameters.AddWithValue("@BusinessOwner", BusinessOwner);
            sqlCommand.Parameters.AddWithValue("@TechnicalOwner", TechnicalOwner);
            // Lang is an enum, so SqlParameter infers the database type from the enum's underlying
            // integer type. The numeric value is sent, not the member's name.
            sqlCommand.Parameters.AddWithValue("@Language", Lang);
            sqlCommand.Parameters.AddWithValue("@Excep", Excep);
            // The export date comes from the local clock at the moment of the call rather than
            // from an argument. Two processes written in one run may therefore get different
            // dates, whereas ExportAss stores whatever date its caller supplies.
            DateTime now = DateTime.Now;
            sqlCommand.Parameters.AddWithValue("@ExportDate", now);
            sqlCommand.Parameters.AddWithValue("@StartRule", StartRule);
            sqlCommand.Parameters.AddWithValue("@FinishRule", FinishRule);
            sqlCommand.Parameters.AddWithValue("@ProjectSource", SqlDbType.Image).Value = projectSource;
            sqlCommand.Parameters.AddWithValue("@SetDefault", setasdefault);
            SqlParameter value = sqlCommand.Parameters.Add("", SqlDbType.Int);
            value.Direction = ParameterDirection.ReturnValue;
            sqlCommand.ExecuteNonQuery();
            num = Convert.ToInt32(value.Value);
        }
        return num;
    }

    /// <summary>
    /// Writes one activity of the process given by procID and returns the routine's integer return
    /// value. Every Guid argument and flag is sent exactly as given, with no defaults or checks
    /// applied here. displayName is added after the rule parameters even though it is third in the
    /// signature.
    /// </summary>
    internal static int ExportAct(SqlConnection cn, SqlTransaction st, int procID, string name, string displayName, string descr, string metaData, int priority, int expectedDuration, int type, int workID, int slots, bool useTran, Guid precRule, Guid startRule, Guid destRule, Guid sucRule, Guid excep, Guid finishRule, bool isStartActivity)
    {
        int num;
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportAct]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ProcID", procID);
            sqlCommand.Parameters.AddWithValue("@Name", name);
            sqlCommand.Parameters.AddWithValue("@Descr", descr);
            sqlCommand.Parameters.AddWithValue("@MetaData", SqlDbType.NText).Value = metaData;
            sqlCommand.Parameters.AddWithValue("@Priority", priority);
            sqlCommand.Parameters.AddWithValue("@ExpectedDuration", expectedDuration);
            sqlCommand.Parameters.AddWithValue("@Type", type);
            sqlCommand.Parameters.AddWithValue("@WorkID", workID);
            sqlCommand.Parameters.AddWithValue("@Slots", slots);
            sqlCommand.Parameters.AddWithValue("@UseTran", useTran);
            sqlCommand.Parameters.AddWithValue("@PrecRule", precRule);
            sqlCommand.Parameters.AddWithValue("@StartRule", startRule);
            sqlCommand.Parameters.AddWithValue("@DestRule", destRule);
            sqlCommand.Parameters.AddWithValue("@SucRule", sucRule);
            sqlCommand.Parameters.AddWithValue("@Excep", excep);
            sqlCommand.Parameters.AddWithValue("@DisplayName", displayName);
            sqlCommand.Parameters.AddWithValue("@FinishRule", finishRule);
            sqlCommand.Parameters.AddWithValue("@IsStartActivity", isStartActivity);
            SqlParameter value = sqlCommand.Parameters.Add("", SqlDbType.Int);
            value.Direction = ParameterDirection.ReturnValue;
            sqlCommand.ExecuteNonQuery();
            num = Convert.ToInt32(value.Value);
        }
        return num;
    }

    /// <summary>
    /// Writes one line of the process given by procID and returns the routine's integer result. The
    /// line carries start and finish as strings, a line-rule GUID, an exception GUID and an outcome
    /// name alongside name, description and metadata.
    /// </summary>
    internal static int ExportLine(SqlConnection cn, SqlTransaction st, int procID, string name, string descr, string metadata, string start, string finish, Guid lineRule, Guid excep, string outcomeName)
    {
        int num;
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportLine]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ProcID", procID);
            sqlCommand.Parameters.AddWithValue("@Name", name);
            sqlCommand.Parameters.AddWithValue("@Descr", descr);
            sqlCommand.Parameters.AddWithValue("@MetaData", SqlDbType.NText).Value = metadata;
            sqlCommand.Parameters.AddWithValue("@Start", start);
            sqlCommand.Parameters.AddWithValue("@Finish", finish);
            sqlCommand.Parameters.AddWithValue("@LineRule", lineRule);
            sqlCommand.Parameters.AddWithValue("@Excep", excep);
            sqlCommand.Parameters.AddWithValue("@OutcomeName", outcomeName);
            SqlParameter value = sqlCommand.Parameters.Add("", SqlDbType.Int);
            value.Direction = ParameterDirection.ReturnValue;
            sqlCommand.ExecuteNonQuery();
            num = Convert.ToInt32(value.Value);
        }
        return num;
    }

    /// <summary>
    /// Writes one event that carries both a process ID and an activity ID, and returns the
    /// routine's integer result. Pos, Type and the Code GUID are passed through unchanged.
    /// </summary>
    internal static int ExportEvent(SqlConnection cn, SqlTransaction st, int ProcID, int ActID, string Name, string Descr, string MetaData, int Priority, int ExpectedDuration, int Pos, int Type, bool UseTran, Guid Code, Guid Excep, Guid SucRule)
    {
        int num;
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportEvent]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ProcID", ProcID);
            sqlCommand.Parameters.AddWithValue("@ActID", ActID);
            sqlCommand.Parameters.AddWithValue("@Name", Name);
            sqlCommand.Parameters.AddWithValue("@Descr", Descr);
            sqlCommand.Parameters.AddWithValue("@MetaData", SqlDbType.NText).Value = MetaData;
            sqlCommand.Parameters.AddWithValue("@Priority", Priority);
            sqlCommand.Parameters.AddWithValue("@ExpectedDuration", ExpectedDuration);
            sqlCommand.Parameters.AddWithValue("@Pos", Pos);
            sqlCommand.Parameters.AddWithValue("@Type", Type);
            sqlCommand.Parameters.AddWithValue("@UseTran", UseTran);
            sqlCommand.Parameters.AddWithValue("@Code", Code);
            sqlCommand.Parameters.AddWithValue("@Excep", Excep);
            sqlCommand.Parameters.AddWithValue("@SucRule", SucRule);
            SqlParameter value = sqlCommand.Parameters.Add("", SqlDbType.Int);
            value.Direction = ParameterDirection.ReturnValue;
            sqlCommand.ExecuteNonQuery();
            num = Convert.ToInt32(value.Value);
        }
        return num;
    }

    /// <summary>
    /// Writes a process-level escalation, made of a rule GUID and an action GUID plus name,
    /// description and metadata, and returns the routine's integer result. ExportEventEsc and
    /// ExportEsc take the same fields and add one more ID, each calling its own routine.
    /// </summary>
    internal static int ExportProcEsc(SqlConnection cn, SqlTransaction st, int ProcID, string Name, string Descr, string MetaData, Guid Rule, Guid Action)
    {
        int num;
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportProcEsc]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ProcID", ProcID);
            sqlCommand.Parameters.AddWithValue("@Name", Name);
            sqlCommand.Parameters.AddWithValue("@Descr", Descr);
            sqlCommand.Parameters.AddWithValue("@MetaData", SqlDbType.NText).Value = MetaData;
            sqlCommand.Parameters.AddWithValue("@Rule", Rule);
            sqlCommand.Parameters.AddWithValue("@Action", Action);
            SqlParameter value = sqlCommand.Parameters.Add("", SqlDbType.Int);
            value.Direction = ParameterDirection.ReturnValue;
            sqlCommand.ExecuteNonQuery();
            num = Convert.ToInt32(value.Value);
        }
        return num;
    }

    /// <summary>
    /// Same shape as ExportProcEsc, except that EventID is also sent alongside ProcID and the
    /// command targets a separate routine.
    /// </summary>
    internal static int ExportEventEsc(SqlConnection cn, SqlTransaction st, int ProcID, int EventID, string Name, string Descr, string MetaData, Guid Rule, Guid Action)
    {
        int num;
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportEventEsc]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ProcID", ProcID);
            sqlCommand.Parameters.AddWithValue("@EventID", EventID);
            sqlCommand.Parameters.AddWithValue("@Name", Name);
            sqlCommand.Parameters.AddWithValue("@Descr", Descr);
            sqlCommand.Parameters.AddWithValue("@MetaData", SqlDbType.NText).Value = MetaData;
            sqlCommand.Parameters.AddWithValue("@Rule", Rule);
            sqlCommand.Parameters.AddWithValue("@Action", Action);
            SqlParameter value = sqlCommand.Parameters.Add("", SqlDbType.Int);
            value.Direction = ParameterDirection.ReturnValue;
            sqlCommand.ExecuteNonQuery();
            num = Convert.ToInt32(value.Value);
        }
        return num;
    }

    /// <summary>
    /// Same shape as ExportProcEsc, except that ActID is also sent alongside ProcID and the command
    /// targets a separate routine.
    /// </summary>
    internal static int ExportEsc(SqlConnection cn, SqlTransaction st, int ProcID, int ActID, string Name, string Descr, string MetaData, Guid Rule, Guid Action)
    {
        int num;
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportEsc]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ProcID", ProcID);
            sqlCommand.Parameters.AddWithValue("@ActID", ActID);
            sqlCommand.Parameters.AddWithValue("@Name", Name);
            sqlCommand.Parameters.AddWithValue("@Descr", Descr);
            sqlCommand.Parameters.AddWithValue("@MetaData", SqlDbType.NText).Value = MetaData;
            sqlCommand.Parameters.AddWithValue("@Rule", Rule);
            sqlCommand.Parameters.AddWithValue("@Action", Action);
            SqlParameter value = sqlCommand.Parameters.Add("", SqlDbType.Int);
            value.Direction = ParameterDirection.ReturnValue;
            sqlCommand.ExecuteNonQuery();
            num = Convert.ToInt32(value.Value);
        }
        return num;
    }

    /// <summary>
    /// Sends every row of outcomesTable in one command as a table-valued parameter, so all outcomes
    /// go in one round trip instead of one call per row. Marking the parameter Structured is what
    /// makes ADO.NET send the DataTable as a table. The DataTable's columns are matched by position
    /// to the table type the routine declares. No return value is read.
    /// </summary>
    internal static void ExportActOutcomes(SqlConnection cn, SqlTransaction st, DataTable outcomesTable)
    {
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportActivityOutcomes]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ActOutcomes", outcomesTable).SqlDbType = SqlDbType.Structured;
            sqlCommand.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Writes one process-level data field: its name, the Hidden, Audit and OnDemand flags, a type
    /// code, a value string, metadata text and a category. No return value is read, so the caller
    /// gets no ID back for the field.
    /// </summary>
    internal static void ExportProcDataField(SqlConnection cn, SqlTransaction st, int ProcID, string Name, bool Hidden, bool Audit, bool OnDemand, int Type, string Value, string MetaData, string Category)
    {
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportProcData]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ProcID", ProcID);
            sqlCommand.Parameters.AddWithValue("@Name", Name);
            sqlCommand.Parameters.AddWithValue("@Hidden", Hidden);
            sqlCommand.Parameters.AddWithValue("@Audit", Audit);
            sqlCommand.Parameters.AddWithValue("@OnDemand", OnDemand);
            sqlCommand.Parameters.AddWithValue("@Type", Type);
            sqlCommand.Parameters.AddWithValue("@Value", Value);
            sqlCommand.Parameters.AddWithValue("@MetaData", SqlDbType.NText).Value = MetaData;
            sqlCommand.Parameters.AddWithValue("@Category", Category);
            sqlCommand.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Carries the same fields as ExportProcDataField but is keyed by ActID instead of ProcID. It
    /// adds the ActScope flag and sends everything to a separate routine.
    /// </summary>
    internal static void ExportActDataField(SqlConnection cn, SqlTransaction st, int ActID, string Name, bool Hidden, bool Audit, bool OnDemand, bool ActScope, int Type, string Value, string MetaData, string Category)
    {
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportActData]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ActID", ActID);
            sqlCommand.Parameters.AddWithValue("@Name", Name);
            sqlCommand.Parameters.AddWithValue("@Hidden", Hidden);
            sqlCommand.Parameters.AddWithValue("@Audit", Audit);
            sqlCommand.Parameters.AddWithValue("@OnDemand", OnDemand);
            sqlCommand.Parameters.AddWithValue("@ActScope", ActScope);
            sqlCommand.Parameters.AddWithValue("@Type", Type);
            sqlCommand.Parameters.AddWithValue("@Value", Value);
            sqlCommand.Parameters.AddWithValue("@MetaData", SqlDbType.NText).Value = MetaData;
            sqlCommand.Parameters.AddWithValue("@Category", Category);
            sqlCommand.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Writes one process-level XML field. Unlike ExportProcDataField there is no type code. The
    /// value is set through the same placeholder-then-assign pattern as MetaData, and schema and
    /// XSL strings follow it.
    /// </summary>
    internal static void ExportProcXmlField(SqlConnection cn, SqlTransaction st, int ProcID, string Name, bool Hidden, bool Audit, bool OnDemand, string Value, string MetaData, string Schema, string Xsl, string Category)
    {
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportProcXml]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ProcID", ProcID);
            sqlCommand.Parameters.AddWithValue("@Name", Name);
            sqlCommand.Parameters.AddWithValue("@Hidden", Hidden);
            sqlCommand.Parameters.AddWithValue("@Audit", Audit);
            sqlCommand.Parameters.AddWithValue("@OnDemand", OnDemand);
            sqlCommand.Parameters.AddWithValue("@Value", SqlDbType.NText).Value = Value;
            sqlCommand.Parameters.AddWithValue("@MetaData", SqlDbType.NText).Value = MetaData;
            sqlCommand.Parameters.AddWithValue("@Schema", Schema);
            sqlCommand.Parameters.AddWithValue("@Xsl", Xsl);
            sqlCommand.Parameters.AddWithValue("@Category", Category);
            sqlCommand.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// The activity counterpart of ExportProcXmlField: ActID replaces ProcID and the ActScope flag
    /// is added, with every other field sent the same way.
    /// </summary>
    internal static void ExportActXmlField(SqlConnection cn, SqlTransaction st, int ActID, string Name, bool Hidden, bool Audit, bool OnDemand, bool ActScope, string Value, string MetaData, string Schema, string Xsl, string Category)
    {
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportActXml]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ActID", ActID);
            sqlCommand.Parameters.AddWithValue("@Name", Name);
            sqlCommand.Parameters.AddWithValue("@Hidden", Hidden);
            sqlCommand.Parameters.AddWithValue("@Audit", Audit);
            sqlCommand.Parameters.AddWithValue("@OnDemand", OnDemand);
            sqlCommand.Parameters.AddWithValue("@ActScope", ActScope);
            sqlCommand.Parameters.AddWithValue("@Value", SqlDbType.NText).Value = Value;
            sqlCommand.Parameters.AddWithValue("@MetaData", SqlDbType.NText).Value = MetaData;
            sqlCommand.Parameters.AddWithValue("@Schema", Schema);
            sqlCommand.Parameters.AddWithValue("@Xsl", Xsl);
            sqlCommand.Parameters.AddWithValue("@Category", Category);
            sqlCommand.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Creates a destination-queue entry and returns its integer return value. Unlike the other
    /// methods, the return-value parameter is named "ID", read back by that name and unboxed with a
    /// direct cast. The cast works because a routine's return value arrives as a boxed int.
    /// </summary>
    internal static int ExportDestQueue(SqlConnection cn, SqlTransaction st, string Root, string Name, string Data, int Interval, bool Dynamic)
    {
        int result;
        checked
        {
            int num;
            using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportDestQueue]", cn, st))
            {
                sqlCommand.Parameters.AddWithValue("@Root", Root);
                sqlCommand.Parameters.AddWithValue("@Name", Name);
                sqlCommand.Parameters.AddWithValue("@Data", SqlDbType.NText).Value = Data;
                sqlCommand.Parameters.AddWithValue("@Interval", Interval);
                // NextUpdate is the local time at the moment of the call, not that time plus
                // Interval. Interval is sent as a separate value, and no sum of the two is
                // computed here.
                DateTime now = DateTime.Now;
                sqlCommand.Parameters.AddWithValue("@NextUpdate", now);
                sqlCommand.Parameters.AddWithValue("@Dynamic", Dynamic);
                sqlCommand.Parameters.Add("ID", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                sqlCommand.ExecuteNonQuery();
                num = (int)sqlCommand.Parameters["ID"].Value;
            }
            result = num;
        }
        return result;
    }

    /// <summary>
    /// Writes one named string value under a root, and no result is read. Value is added as it is,
    /// so a null Value is treated by ADO.NET as not supplied rather than as SQL NULL. This differs
    /// from the string-table argument of ExportProcSet, which is mapped to DBNull.
    /// </summary>
    internal static void ExportStringTable(SqlConnection cn, SqlTransaction st, string Root, string Name, string Value)
    {
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportStringTable]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@Root", Root);
            sqlCommand.Parameters.AddWithValue("@Name", Name);
            sqlCommand.Parameters.AddWithValue("@Value", Value);
            sqlCommand.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Creates a working-hours record from a name alone and returns the routine's return value.
    /// ExportWorkingHours calls this first and passes the result as WorkID to every day row it
    /// writes afterwards.
    /// </summary>
    internal static int ExportWork(SqlConnection cn, SqlTransaction st, string Name)
    {
        int num;
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportWork]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@Name", Name);
            SqlParameter value = sqlCommand.Parameters.Add("", SqlDbType.Int);
            value.Direction = ParameterDirection.ReturnValue;
            sqlCommand.ExecuteNonQuery();
            num = Convert.ToInt32(value.Value);
        }
        return num;
    }

    /// <summary>
    /// Writes one week-day time span for the given work ID. Hours and minutes go straight to the
    /// routine with no range checks here, so whatever the XML attributes convert to in
    /// ExportWorkingHours is what gets stored.
    /// </summary>
    internal static void ExportWeekDay(SqlConnection cn, SqlTransaction st, int WorkID, int Day, int StartHour, int StartMinute, int FinishHour, int FinishMinute)
    {
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportWorkWeek]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@WorkID", WorkID);
            sqlCommand.Parameters.AddWithValue("@Day", Day);
            sqlCommand.Parameters.AddWithValue("@StartHour", StartHour);
            sqlCommand.Parameters.AddWithValue("@StartMinute", StartMinute);
            sqlCommand.Parameters.AddWithValue("@FinishHour", FinishHour);
            sqlCommand.Parameters.AddWithValue("@FinishMinute", FinishMinute);
            sqlCommand.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Works like ExportWeekDay but sends Month ahead of Day, and targets a separate routine. Its
    /// values are likewise not range-checked before sending.
    /// </summary>
    internal static void ExportExcepDay(SqlConnection cn, SqlTransaction st, int WorkID, int Month, int Day, int StartHour, int StartMinute, int FinishHour, int FinishMinute)
    {
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportWorkExcep]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@WorkID", WorkID);
            sqlCommand.Parameters.AddWithValue("@Month", Month);
            sqlCommand.Parameters.AddWithValue("@Day", Day);
            sqlCommand.Parameters.AddWithValue("@StartHour", StartHour);
            sqlCommand.Parameters.AddWithValue("@StartMinute", StartMinute);
            sqlCommand.Parameters.AddWithValue("@FinishHour", FinishHour);
            sqlCommand.Parameters.AddWithValue("@FinishMinute", FinishMinute);
            sqlCommand.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Sends a process ID and a work ID together in a single call, with no result read. The work ID
    /// is of the kind ExportWork and ExportWorkingHours return.
    /// </summary>
    internal static void ExportProcWork(SqlConnection cn, SqlTransaction st, int ProcID, int WorkID)
    {
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportProcWork]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ProcID", ProcID);
            sqlCommand.Parameters.AddWithValue("@WorkID", WorkID);
            sqlCommand.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Writes one action for an event of a process, sending Batchable, Code and Update as given.
    /// MetaData is added here as a plain value, without the placeholder-then-assign step the other
    /// methods use for it.
    /// </summary>
    internal static void ExportAction(SqlConnection cn, SqlTransaction st, int ProcID, int EventID, string Name, string MetaData, bool Batchable, Guid Code, bool Update)
    {
        using (SqlCommand sqlCommand = CreateCommand("[Server].[sExportEventAction]", cn, st))
        {
            sqlCommand.Parameters.AddWithValue("@ProcID", ProcID);
            sqlCommand.Parameters.AddWithValue("@EventID", EventID);
            sqlCommand.Parameters.AddWithValue("@Name", Name);
            sqlCommand.Parameters.AddWithValue("@MetaData", MetaData);
            sqlCommand.Parameters.AddWithValue("@Batchable", Batchable);
            sqlCommand.Parameters.AddWithValue("@Code", Code);
            sqlCommand.Parameters.AddWithValue("@Update", Update);
            sqlCommand.ExecuteNonQuery();
        }
    }
}
