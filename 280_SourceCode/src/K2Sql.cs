/*
 * Writes a workflow package, given as XML, into the database inside one ReadCommitted transaction,
 * and returns a ProcSetInfo for each process it writes. Export checks the license, converts a
 * Version 0 document, records the export, and then for each process writes its process set,
 * process row, views, activities, lines, fields, escalations and working-hours links. It then
 * writes the assemblies left in Refs, the layers, the destination queues and the string tables.
 * Most definition rows are paired with a matching ExportLog call. After the commit, it refreshes
 * the string-table caches and, on a cluster, broadcasts one message for each process.
 */
using SourceCode.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime.Worklist;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;

using SourceCode.Workflow.Runtime;
using SourceCode.Licensing;
using System.IO;

internal partial class K2Sql : K2SqlShared
{
	/// <summary>
	/// Parses Xml and writes every node through the Export helpers on one shared connection and
	/// transaction. Refs maps upper-cased assembly names to ExportAssembly objects. Each
	/// process-definition assembly is taken out of Refs, and whatever remains is exported as a
	/// plain assembly. Any failure logs the error, rolls the whole transaction back and raises a
	/// logged message. The connection and transaction are disposed on every path.
	/// </summary>
	internal static List<ProcSetInfo> Export(string user, string Xml, Hashtable Refs)
	{
		// Both start as null, so the catch and finally blocks can still run when a failure happens
		// before the connection is opened.
		SqlConnection cn = default(SqlConnection);
		SqlTransaction trans = default(SqlTransaction);
		try
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(Xml);
			string root = Module1.GetAttribute(xmldoc.DocumentElement, "Root");
			string name = Module1.GetAttribute(xmldoc.DocumentElement, "Name");
			string descr = Module1.GetAttribute(xmldoc.DocumentElement, "Desc");
			string sVer = Module1.GetAttribute(xmldoc.DocumentElement, "ClientVersion", null);
			// Only the LicenseProduct.K2Server and K2Server_AlwaysOn licenses may deploy. The
			// check runs before any database work, so an unlicensed call opens no connection.
			if (K2Server.m_License.LicensedProduct != LicenseProduct.K2Server && K2Server.m_License.LicensedProduct != LicenseProduct.K2Server_AlwaysOn)
			{
				K2Server.GetLogger().ThrowLogMessage("K2Sql.Export", 28013L, new string[] {
				K2License.GetEnumDesc(K2Server.m_License.LicensedProduct)
			});
			}
			// A missing Version attribute defaults to "0". Such a document is passed through
			// K2ExportConverter and reloaded, so everything below reads the converted layout.
			if (Convert.ToInt32(Module1.GetAttribute(xmldoc.DocumentElement, "Version", "0")) == 0)
			{
				string vo = K2ExportConverter.Convert(xmldoc.OuterXml);
				xmldoc.LoadXml(vo);
			}
			cn = OpenConnection();
			// Every write until CommitTransaction runs in this one transaction. A failure in any
			// process, layer, queue or string table therefore undoes the whole package.
			trans = cn.BeginTransaction(IsolationLevel.ReadCommitted);
			// exportId is the id of the export record. It is passed to every ExportProc call and
			// to every ExportAss call.
			int exportId = Export(cn, trans, user, name, descr);
			// Package-level working hours are saved with parent 0 and are keyed by root. The id is
			// returned as the parent for each process's working hours.
			int packageWorkId = ExportWorkingHours(cn, trans, xmldoc.DocumentElement, 0, root);
			List<ProcSetInfo> info = new List<ProcSetInfo>();
			IEnumerator processes = null;
			XmlNode processesHost = xmldoc.DocumentElement.SelectSingleNode("Processes");
			// singleProc is true when there is no Processes node, meaning a single Proc element sits
			// directly under the root. The loop then runs only once: the break at the end of the
			// body stops it after the first pass.
			bool singleProc = true;
			if (processesHost != null)
			{
				processes = processesHost.GetEnumerator();
				singleProc = false;
			}
			// When singleProc is true, short-circuit evaluation skips MoveNext, so the null enumerator
			// is never touched.
			while (singleProc || processes.MoveNext())
			{
				XmlNode proc = null;
				if (singleProc)
					proc = xmldoc.DocumentElement.SelectSingleNode("Proc");
				else
					proc = (XmlNode)processes.Current;
				string proNam = Module1.GetAttribute(proc, "Name");
				string proFol = Module1.GetAttribute(proc, "Folder");
				// The full process name is Folder plus a backslash plus Name. For example, Folder
				// "Sales" and Name "Order" give "Sales\Order". This is the key used for working
				// hours, the default-version cache and the cluster message.
				string proName = proFol + @"\" + proNam;
				string proDescr = Module1.GetAttribute(proc, "Descr");
				string categoryPath = Module1.GetAttribute(proc, "CategoryPath");
				bool deployToCategory = Convert.ToBoolean(Module1.GetAttribute(proc, "DeployToCategory", "True")); //Defaulted in case old XML file
				bool defaultVersion = Convert.ToBoolean(Module1.GetAttribute(proc, "DefaultVersion", "True"));
				string stringTableName;
				// Only a default version sets a string table, taken from StringTable with root as
				// the fallback. A non-default version passes null to ExportProcSet.
				if (defaultVersion)
					stringTableName = Module1.GetAttribute(proc, "StringTable", root);
				else
					stringTableName = null;
				int procSetId = ExportProcSet(cn, trans, proNam, proName, proFol, proDescr, stringTableName);
				ExportLogProcSet(cn, trans, procSetId, proNam, proName, proFol, proDescr);
				// One ProcSetInfo is added for each process handled, in document order. It carries
				// the category placement the caller gets back.
				ProcSetInfo desc = new ProcSetInfo();
				desc.Category = categoryPath;
				desc.DeployToCategory = deployToCategory;
				desc.Name = proNam;
				desc.ProcSetFullName = proName;
				info.Add(desc);
				int procWorkId = ExportWorkingHours(cn, trans, proc, packageWorkId, proName);
				ArrayList workIds = new ArrayList();
				// workIds starts with the process working-hours id. Distinct activity ids are
				// appended later, and each one is linked to the process in ExportProcWork.
				workIds.Add(procWorkId);
				// Guid has no default here, so a missing or malformed Guid attribute throws and
				// rolls back the whole export.
				Guid procGuid = new Guid(Module1.GetAttribute(proc, "Guid"));
				string procMetaData = Module1.GetAttribute(proc, "MetaData");
				int procPriority = Convert.ToInt32(Module1.GetAttribute(proc, "Priority"));
				int procExpDuration = Convert.ToInt32(Module1.GetAttribute(proc, "ExpectedDuration"));
				string businessOwner = Module1.GetAttribute(proc, "BusinessOwner");
				string technicalOwner = Module1.GetAttribute(proc, "TechnicalOwner");
				string startActivity = Module1.GetAttribute(proc, "StartActivity");
				Guid procExcep = new Guid(Module1.GetAttribute(proc, "Exception", "00000000000000000000000000000000"));
				Guid defaultExcepOfProc = procExcep;
				// The language check is case-insensitive. "CSharp" or "csharp" selects C#, and any
				// other value, including an empty one, selects VB.
				Language lang = String.Compare(Module1.GetAttribute(proc, "Language"), "CSharp", true) != 0 ? Language.VB : Language.CSharp;
				Guid procStartRule = new Guid(Module1.GetAttribute(proc, "StartRule", "00000000000000000000000000000000"));
				Guid procFinishRule = new Guid(Module1.GetAttribute(proc, "FinishRule", "00000000000000000000000000000000"));
				string procDef = Module1.GetAttribute(proc, "ProcDef");
				string defaultView = Module1.GetAttribute(proc, "DefaultView", null);
				bool updateExisting = Convert.ToBoolean(Module1.GetAttribute(proc, "UpdateMode", "false"));
				byte[] procDefBytes = new byte[0];
				if (!string.IsNullOrEmpty(procDef))
				{
					// The process-definition assembly is looked up by its upper-cased name and
					// then removed from Refs. The assembly loop after the processes therefore does
					// not write it a second time through ExportAss.
					ExportAssembly exportAssembly = (ExportAssembly)Refs[procDef.ToUpper()];
					procDefBytes = exportAssembly.m_Assembly;
					Refs.Remove(procDef.ToUpper());
				}
                int procVersionID = 0;
                // In update mode, ExportProcRev runs for the process Guid and user before the new
                // process row is written by ExportProc.
                if (updateExisting)
                {
                    procVersionID = ExportProcRev(cn, trans, procGuid, user);
                }
                int procId = ExportProc(cn, trans, procSetId, exportId, procGuid, procMetaData, procPriority, procExpDuration, procWorkId, businessOwner, technicalOwner, lang, procExcep, procStartRule, procFinishRule, procDefBytes, defaultVersion);
				ExportProcRights(procSetId, user);
				ExportLogProc(cn, trans, procId, procSetId, procMetaData, procPriority, procExpDuration, businessOwner, technicalOwner, defaultVersion);
				XmlNode viewsHost = proc.SelectSingleNode("Views");
				if (viewsHost != null)
				{
					IEnumerator views = viewsHost.GetEnumerator();
					bool firstView = true;
					while (views.MoveNext())
					{
						XmlNode view = (XmlNode)views.Current;
						string viewName = Module1.GetAttribute(view, "Name");
						byte[] viewData = Encoding.UTF8.GetBytes(view.InnerText);
						bool isDefault = false;
						// A view is the default when its name matches DefaultView. If no
						// DefaultView is given, the first view is the default: firstView is cleared
						// after the first iteration.
						if ((string.IsNullOrEmpty(defaultView) && firstView) || string.Compare(viewName, defaultView, StringComparison.CurrentCultureIgnoreCase) == 0)
							isDefault = true;
						// Each view is stored as the UTF-8 bytes of the node's inner text, in both
						// the definition table and the log table.
						ExportProcView(cn, trans, procId, viewName, viewData, isDefault);
						ExportLogProcView(cn, trans, procId, viewName, viewData, isDefault);
						firstView = false;
					}
				}
				// Only a default version updates the default-version cache, mapping the full
				// process name to the new procId. This happens before the transaction commits.
				if (defaultVersion)
				{
                    SaveProcVerDefaultCache(proName, procId);
				}
				XmlNode activitiesHost = proc.SelectSingleNode("Activities");
				IEnumerator activities = activitiesHost.GetEnumerator();
				while (activities.MoveNext())
				{
					XmlNode activity = (XmlNode)activities.Current;
					// Activity working hours are saved with the process hours as parent. An id is
					// added to workIds only when it differs from the process id, so the process link
					// is not written twice.
					int actWorkId = ExportWorkingHours(cn, trans, activity, procWorkId, proName);
					if (actWorkId != procWorkId)
						workIds.Add(actWorkId);
					string nodeName = Module1.GetAttribute(activity, "Name");
                    string nodeDescr = Module1.GetAttribute(activity, "Descr");
                    string metaData = Module1.GetAttribute(activity, "MetaData");
					// DisplayName falls back to the activity Name when it is absent.
					string displayName = Module1.GetAttribute(activity, "DisplayName", nodeName);
					int priority = Convert.ToInt32(Module1.GetAttribute(activity, "Priority"));
					int expDuration = Convert.ToInt32(Module1.GetAttribute(activity, "ExpectedDuration"));
					int type = Convert.ToInt32(Module1.GetAttribute(activity, "Type"));
					int slots = Convert.ToInt32(Module1.GetAttribute(activity, "Slots"));
					bool useTran = Convert.ToBoolean(Module1.GetAttribute(activity, "UseTran"));
					Guid actExcep = new Guid(Module1.GetAttribute(activity, "Exception", "00000000000000000000000000000000"));
					// An activity's effective exception Guid is its own. When that is Guid.Empty,
					// it inherits the process's Exception Guid instead.
					Guid actEffectiveExcep = actExcep;
					if (actExcep == Guid.Empty)
						actEffectiveExcep = defaultExcepOfProc;
					// When StartActivity is empty, the first activity that is not the Finish of
					// any Line becomes the start. For example, with activities A and B and a line
					// A to B, A has no incoming line and is chosen. Once set, startActivity stays
					// the same for the remaining activities.
					if (startActivity == string.Empty
						&& proc.SelectSingleNode("Lines/Line[@Finish = '" + nodeName + "']") == null)
						startActivity = nodeName;
					// The start-activity match ignores case.
					bool isStartActivity = (string.Compare(startActivity, nodeName, true) == 0);
					Guid finishRule = new Guid(Module1.GetAttribute(activity, "FinishRule", "00000000000000000000000000000000"));
					Guid sucRule = new Guid(Module1.GetAttribute(activity, "SucRule", "00000000000000000000000000000000"));
					Guid destRule = new Guid(Module1.GetAttribute(activity, "DestRule", "00000000000000000000000000000000"));
					Guid startRule = new Guid(Module1.GetAttribute(activity, "StartRule", "00000000000000000000000000000000"));
					Guid precRule = new Guid(Module1.GetAttribute(activity, "PrecRule", "00000000000000000000000000000000"));
					int actId = ExportAct(cn, trans, procId, nodeName, displayName, nodeDescr, metaData, priority, expDuration, type, actWorkId, slots, useTran, precRule, startRule, destRule, sucRule, actEffectiveExcep, finishRule, isStartActivity);
					ExportLogAct(cn, trans, actId, procId, nodeName, displayName, nodeDescr, metaData, priority, expDuration, type, slots, useTran, Module1.GetAttribute(activity, "Rect"), Convert.ToBoolean(Module1.GetAttribute(activity, "Maximized", "False")), isStartActivity);
					XmlNode eventsHost = activity.SelectSingleNode("Events");
					// An activity with no Events node gets an empty enumerator, so its
					// escalations, data fields, XML fields and outcomes are still written. The
					// Escalations check below works the same way.
					IEnumerator events = new ArrayList().GetEnumerator();
					if (eventsHost != null)
						events = eventsHost.GetEnumerator();
					// Event sequence numbers restart at 1 for each activity and rise by one per
					// event, so three events get 1, 2 and 3.
					int seqNum = 1;
					while (events.MoveNext())
					{
						XmlNode evt = (XmlNode)events.Current;
						// The activity-level locals are reused for each event. nodeName and the
						// rest no longer hold the activity's values after this point.
						nodeName = Module1.GetAttribute(evt, "Name");
						nodeDescr = Module1.GetAttribute(evt, "Descr");
						metaData = Module1.GetAttribute(evt, "MetaData");
						priority = Convert.ToInt32(Module1.GetAttribute(evt, "Priority"));
						expDuration = Convert.ToInt32(Module1.GetAttribute(evt, "ExpectedDuration"));
						type = Convert.ToInt32(Module1.GetAttribute(evt, "Type"));
						useTran = Convert.ToBoolean(Module1.GetAttribute(evt, "UseTran"));
						Guid excep = new Guid(Module1.GetAttribute(evt, "Exception", "00000000000000000000000000000000"));
						Guid effectiveExcep = excep;
						Guid eventSucRule = new Guid(Module1.GetAttribute(evt, "SucRule", "00000000000000000000000000000000"));
						// Exception inheritance runs from event to activity to process. An event
						// with Guid.Empty takes the activity's effective exception, which may
						// itself come from the process.
						if (excep == Guid.Empty)
							effectiveExcep = actEffectiveExcep;
						Guid eventCode = new Guid(Module1.GetAttribute(evt, "Code", "00000000000000000000000000000000"));
						int eventId = ExportEvent(cn, trans, procId, actId, nodeName, nodeDescr, metaData, priority, expDuration, seqNum, type, useTran, eventCode, effectiveExcep, eventSucRule);
						ExportLogEvent(cn, trans, eventId, procId, actId, nodeName, nodeDescr, metaData, priority, expDuration, seqNum, type, useTran);
						seqNum++;
						XmlNode actionsHost = evt.SelectSingleNode("Actions");
						if (actionsHost != null)
						{
							IEnumerator actions = actionsHost.GetEnumerator();
							while (actions.MoveNext())
							{
								XmlNode action = (XmlNode)actions.Current;
								string actionName = Module1.GetAttribute(action, "Name");
								// Batched is true only when the attribute upper-cases to "TRUE",
								// so "true" and "True" both count. An action's MetaData defaults
								// to its Name.
								bool actionBatched = (Module1.GetAttribute(action, "Batched", "FALSE").ToUpper() == "TRUE" ? true : false);
								Guid actionCode = new Guid(Module1.GetAttribute(action, "Code", "00000000000000000000000000000000"));
								ExportAction(cn, trans, procId, eventId, actionName, Module1.GetAttribute(action, "MetaData", actionName), actionBatched, actionCode, updateExisting);
								// In update mode, any cached entry for this event is removed from
								// the shared K2WorklistSql.m_Events collection. The removal
								// happens while holding a Monitor lock on that collection.
								if (updateExisting && K2WorklistSql.m_Events.ContainsKey(eventId))
								{
									Monitor.Enter(K2WorklistSql.m_Events);
									try
									{
										K2WorklistSql.m_Events.Remove(eventId);
									}
									finally
									{
										Monitor.Exit(K2WorklistSql.m_Events);
									}
								}
							}
						}
						XmlNode eventEscalationsHost = evt.SelectSingleNode("Escalations");
						if (eventEscalationsHost != null)
						{
							IEnumerator eventEscalations = eventEscalationsHost.GetEnumerator();
							while (eventEscalations.MoveNext())
							{
								XmlNode escalation = (XmlNode)eventEscalations.Current;
								Guid escAction = new Guid(Module1.GetAttribute(escalation, "Action", "00000000000000000000000000000000"));
								Guid escRule = new Guid(Module1.GetAttribute(escalation, "Rule", "00000000000000000000000000000000"));
								// Event escalations are keyed by procId and eventId. The activity
								// and process escalations below use actId and procId instead.
								int escId = ExportEventEsc(cn, trans, procId, eventId, Module1.GetAttribute(escalation, "Name"), Module1.GetAttribute(escalation, "Descr"), Module1.GetAttribute(escalation, "MetaData"), escRule, escAction);
								ExportLogEventEsc(cn, trans, escId, procId, eventId, Module1.GetAttribute(escalation, "Name"), Module1.GetAttribute(escalation, "Descr"), Module1.GetAttribute(escalation, "MetaData"));
							}
						}
					}
					XmlNode actEscalationsHost = activity.SelectSingleNode("Escalations");
					IEnumerator actEscalations = new ArrayList().GetEnumerator();
					if (actEscalationsHost != null)
						actEscalations = actEscalationsHost.GetEnumerator();
					while (actEscalations.MoveNext())
					{
						XmlNode escalation = (XmlNode)actEscalations.Current;
						Guid escAction = new Guid(Module1.GetAttribute(escalation, "Action", "00000000000000000000000000000000"));
						Guid escRule = new Guid(Module1.GetAttribute(escalation, "Rule", "00000000000000000000000000000000"));
						int escId = ExportEsc(cn, trans, procId, actId, Module1.GetAttribute(escalation, "Name"), Module1.GetAttribute(escalation, "Descr"), Module1.GetAttribute(escalation, "MetaData"), escRule, escAction);
						ExportLogEsc(cn, trans, escId, procId, actId, Module1.GetAttribute(escalation, "Name"), Module1.GetAttribute(escalation, "Descr"), Module1.GetAttribute(escalation, "MetaData"));
					}
					// Each activity data field goes to the definition table and the log table with
					// the same values. OnDemand and ActScope default to False.
					XmlNode actDataFieldsHost = activity.SelectSingleNode("DataFields");
					IEnumerator actFields = actDataFieldsHost.GetEnumerator();
					while (actFields.MoveNext())
					{
						XmlNode data = (XmlNode)actFields.Current;
						ExportActDataField(cn, trans, actId, Module1.GetAttribute(data, "Name")
							, Convert.ToBoolean(Module1.GetAttribute(data, "Hidden"))
							, Convert.ToBoolean(Module1.GetAttribute(data, "Audit"))
							, Convert.ToBoolean(Module1.GetAttribute(data, "OnDemand", "False"))
							, Convert.ToBoolean(Module1.GetAttribute(data, "ActScope", "False"))
							, Convert.ToInt32(Module1.GetAttribute(data, "Type"))
							, Module1.GetAttribute(data, "Value")
							, Module1.GetAttribute(data, "MetaData")
							, Module1.GetAttribute(data, "Category"));
						ExportLogActDataField(cn, trans, actId, Module1.GetAttribute(data, "Name")
							, Convert.ToBoolean(Module1.GetAttribute(data, "Hidden"))
							, Convert.ToBoolean(Module1.GetAttribute(data, "Audit"))
							, Convert.ToBoolean(Module1.GetAttribute(data, "OnDemand", "False"))
							, Convert.ToBoolean(Module1.GetAttribute(data, "ActScope", "False"))
							, Convert.ToInt32(Module1.GetAttribute(data, "Type"))
							, Module1.GetAttribute(data, "Value")
							, Module1.GetAttribute(data, "MetaData")
							, Module1.GetAttribute(data, "Category"));
					}
					XmlNode actXmlFieldsHost = activity.SelectSingleNode("XmlFields");
					actFields = actXmlFieldsHost.GetEnumerator();
					while (actFields.MoveNext())
					{
						XmlNode xmldata = (XmlNode)actFields.Current;
						ExportActXmlField(cn, trans, actId, Module1.GetAttribute(xmldata, "Name")
							, Convert.ToBoolean(Module1.GetAttribute(xmldata, "Hidden"))
							, Convert.ToBoolean(Module1.GetAttribute(xmldata, "Audit"))
							, Convert.ToBoolean(Module1.GetAttribute(xmldata, "OnDemand", "False"))
							, Convert.ToBoolean(Module1.GetAttribute(xmldata, "ActScope", "False"))
							, Module1.GetAttribute(xmldata, "Value", "")
							, Module1.GetAttribute(xmldata, "MetaData")
							, Module1.GetAttribute(xmldata, "Schema")
							, Module1.GetAttribute(xmldata, "Xsl")
							, Module1.GetAttribute(xmldata, "Category"));
						// The log copy of an activity XML field gets no Value argument. The
						// definition copy's Value defaults to an empty string.
						ExportLogActXmlField(cn, trans, actId, Module1.GetAttribute(xmldata, "Name")
							, Convert.ToBoolean(Module1.GetAttribute(xmldata, "Hidden"))
							, Convert.ToBoolean(Module1.GetAttribute(xmldata, "Audit"))
							, Convert.ToBoolean(Module1.GetAttribute(xmldata, "OnDemand", "False"))
							, Convert.ToBoolean(Module1.GetAttribute(xmldata, "ActScope", "False"))
							, Module1.GetAttribute(xmldata, "MetaData")
							, Module1.GetAttribute(xmldata, "Schema")
							, Module1.GetAttribute(xmldata, "Xsl")
							, Module1.GetAttribute(xmldata, "Category"));
					}
					// An activity's outcomes are gathered into an invariant-culture DataTable and
					// written in one ExportActOutcomes call. The call is made only when the
					// Outcomes node exists and holds at least one row.
					DataTable outcomesTable = new DataTable("ActOutcomes");
					outcomesTable.Locale = CultureInfo.InvariantCulture;
					outcomesTable.Columns.Add("ActID");
					outcomesTable.Columns.Add("Name");
					outcomesTable.Columns.Add("DisplayName");
					outcomesTable.Columns.Add("Descr");
					XmlNode outcomesHost = activity.SelectSingleNode("Outcomes");
					if (outcomesHost != null)
					{
						IEnumerator outcomes = outcomesHost.GetEnumerator();
						while (outcomes.MoveNext())
						{
							XmlNode outcome = (XmlNode)outcomes.Current;
							outcomesTable.Rows.Add(new object[] {
							actId,
							Module1.GetAttribute(outcome, "Name"),
							Module1.GetAttribute(outcome, "DisplayName"),
							Module1.GetAttribute(outcome, "Descr")
						});
						}
						if (outcomesTable.Rows.Count > 0)
							ExportActOutcomes(cn, trans, outcomesTable);
					}
				}
				// Lines refer to their start and finish activities by name, not by id. A line with
				// Guid.Empty as its exception takes the process's Exception Guid.
				XmlNode linesHost = proc.SelectSingleNode("Lines");
				IEnumerator lines = linesHost.GetEnumerator();
				while (lines.MoveNext())
				{
					XmlNode line = (XmlNode)lines.Current;
					string nodeName = Module1.GetAttribute(line, "Name");
					string nodeDescr = Module1.GetAttribute(line, "Descr");
					string metaData = Module1.GetAttribute(line, "MetaData");
					string startActNam = Module1.GetAttribute(line, "Start");
					string finishActNaame = Module1.GetAttribute(line, "Finish");
					Guid excep = new Guid(Module1.GetAttribute(line, "Exception", "00000000000000000000000000000000"));
					Guid effectiveExcep = excep;
					string outcome = Module1.GetAttribute(line, "Outcome", null);
					if (excep == Guid.Empty)
						effectiveExcep = defaultExcepOfProc;
					Guid lineRule = new Guid(Module1.GetAttribute(line, "LineRule", "00000000000000000000000000000000"));
					int lineId = ExportLine(cn, trans, procId, nodeName, nodeDescr, metaData, startActNam, finishActNaame, lineRule, effectiveExcep, outcome);
					// The drawing attributes (Coordinates, Lbl, LblRect, LblOffset, LblStart,
					// LblPos, LblStartOr and LblFinishOr) go only to the log table. The Lbl ints
					// default to 0, and the Lbl flags default to False.
					ExportLogLine(cn, trans, lineId, procId, nodeName, nodeDescr, metaData, startActNam, finishActNaame, Module1.GetAttribute(line, "Coordinates"), Module1.GetAttribute(line, "Type"), Module1.GetAttribute(line, "Lbl"), Module1.GetAttribute(line, "LblRect"), Module1.GetAttribute(line, "LblOffset"), Convert.ToBoolean(Module1.GetAttribute(line, "LblStart", "False")), Convert.ToBoolean(Module1.GetAttribute(line, "LblPos", "False")), Convert.ToInt32(Module1.GetAttribute(line, "LblStartOr", "0")), Convert.ToInt32(Module1.GetAttribute(line, "LblFinishOr", "0")), outcome);
				}
				// Process data fields have no ActScope flag. The fields and values are otherwise
				// the same as for activity data fields.
				XmlNode procDataFieldsHost = proc.SelectSingleNode("DataFields");
				IEnumerator procFields = procDataFieldsHost.GetEnumerator();
				while (procFields.MoveNext())
				{
					XmlNode data = (XmlNode)procFields.Current;
					ExportProcDataField(cn, trans, procId, Module1.GetAttribute(data, "Name")
						, Convert.ToBoolean(Module1.GetAttribute(data, "Hidden"))
						, Convert.ToBoolean(Module1.GetAttribute(data, "Audit"))
						, Convert.ToBoolean(Module1.GetAttribute(data, "OnDemand", "False"))
						, Convert.ToInt32(Module1.GetAttribute(data, "Type"))
						, Module1.GetAttribute(data, "Value")
						, Module1.GetAttribute(data, "MetaData")
						, Module1.GetAttribute(data, "Category"));
					ExportLogProcDataField(cn, trans, procId, Module1.GetAttribute(data, "Name")
						, Convert.ToBoolean(Module1.GetAttribute(data, "Hidden"))
						, Convert.ToBoolean(Module1.GetAttribute(data, "Audit"))
						, Convert.ToBoolean(Module1.GetAttribute(data, "OnDemand", "False"))
						, Convert.ToInt32(Module1.GetAttribute(data, "Type"))
						, Module1.GetAttribute(data, "Value")
						, Module1.GetAttribute(data, "MetaData")
						, Module1.GetAttribute(data, "Category"));
				}
				XmlNode procXmlFieldsHost = proc.SelectSingleNode("XmlFields");
				procFields = procXmlFieldsHost.GetEnumerator();
				while (procFields.MoveNext())
				{
					XmlNode xmldata = (XmlNode)procFields.Current;
					ExportProcXmlField(cn, trans, procId, Module1.GetAttribute(xmldata, "Name")
						, Convert.ToBoolean(Module1.GetAttribute(xmldata, "Hidden"))
						, Convert.ToBoolean(Module1.GetAttribute(xmldata, "Audit"))
						, Convert.ToBoolean(Module1.GetAttribute(xmldata, "OnDemand", "False"))
						, Module1.GetAttribute(xmldata, "Value", "")
						, Module1.GetAttribute(xmldata, "MetaData")
						, Module1.GetAttribute(xmldata, "Schema")
						, Module1.GetAttribute(xmldata, "Xsl")
						, Module1.GetAttribute(xmldata, "Category"));
					ExportLogProcXmlField(cn, trans, procId, Module1.GetAttribute(xmldata, "Name")
						, Convert.ToBoolean(Module1.GetAttribute(xmldata, "Hidden"))
						, Convert.ToBoolean(Module1.GetAttribute(xmldata, "Audit"))
						, Convert.ToBoolean(Module1.GetAttribute(xmldata, "OnDemand", "False"))
						, Module1.GetAttribute(xmldata, "MetaData")
						, Module1.GetAttribute(xmldata, "Schema")
						, Module1.GetAttribute(xmldata, "Xsl")
						, Module1.GetAttribute(xmldata, "Category"));
				}
				XmlNode procEscalationsHost = proc.SelectSingleNode("Escalations");
				// A process with no Escalations node gets an empty enumerator, so ExportProcWork
				// and the update-mode RemoveProcess still run for this process.
				IEnumerator procEscalations = new ArrayList().GetEnumerator();
				if (procEscalationsHost != null)
					procEscalations = procEscalationsHost.GetEnumerator();
				while (procEscalations.MoveNext())
				{
					XmlNode escalation = (XmlNode)procEscalations.Current;
					Guid escAction = new Guid(Module1.GetAttribute(escalation, "Action", "00000000000000000000000000000000"));
					Guid escRule = new Guid(Module1.GetAttribute(escalation, "Rule", "00000000000000000000000000000000"));
					int escId = ExportProcEsc(cn, trans, procId, Module1.GetAttribute(escalation, "Name"), Module1.GetAttribute(escalation, "Descr"), Module1.GetAttribute(escalation, "MetaData"), escRule, escAction);
					ExportLogProcEsc(cn, trans, escId, procId, Module1.GetAttribute(escalation, "Name"), Module1.GetAttribute(escalation, "Descr"), Module1.GetAttribute(escalation, "MetaData"));
				}
				// Each collected working-hours id is linked to the process. For example, process
				// hours 10 and activities returning 10 and 12 give workIds [10, 12], which means
				// two ExportProcWork calls.
				for (int i = 0; i < workIds.Count; i++)
				{
					int workId = (int)workIds[i];
					ExportProcWork(cn, trans, procId, workId);
				}
				// In update mode, RemoveProcess runs with the new procId after all of that
				// process's rows have been written.
				if (updateExisting)
				{
					RemoveProcess(procId, true);
				}
				// In single-Proc mode, the loop stops here after the first pass.
				if (singleProc)
					break;
			}
			//************************ ASSEMBLY NODE *********************
			IEnumerator assemblies = Refs.Values.GetEnumerator();
			while (assemblies.MoveNext())
			{
				ExportAssembly exportAssembly = (ExportAssembly)assemblies.Current;
				ExportAss(cn, trans, exportId, exportAssembly.m_Name, exportAssembly.m_Date, exportAssembly.m_Assembly);
			}
			//******************************** Layers Node ***************
			XmlNode layersHost = xmldoc.DocumentElement.SelectSingleNode("Layers");
			if (layersHost != null)
			{
				IEnumerator layers = layersHost.GetEnumerator();
				while (layers.MoveNext())
				{
					XmlNode layer = (XmlNode)layers.Current;
					Guid procGuid = new Guid(Module1.GetAttribute(layer, "ProcGuid", "00000000000000000000000000000000"));
					// A layer's ProcGuid is optional. Its LayerEntries node is read for every
					// layer, while References and Imports are read only when present.
					int layerId = ExportLayer(cn, trans, Module1.GetAttribute(layer, "Name"), Module1.GetAttribute(layer, "Descr"), Module1.GetAttribute(layer, "MetaData"), Module1.GetAttribute(layer, "Parent"), procGuid);
					XmlNode layerEntryHost = layer.SelectSingleNode("LayerEntries");
					IEnumerator layerEntries = layerEntryHost.GetEnumerator();
					while (layerEntries.MoveNext())
					{
						XmlNode layerEntry = (XmlNode)layerEntries.Current;
						Guid credentialGuid = new Guid(Module1.GetAttribute(layerEntry, "CredentialGuid", "00000000000000000000000000000000"));
						// A LayerEntry Guid has no default, so a missing or malformed value throws
						// and rolls back the export.
						Guid layerEntryGuid = new Guid(Module1.GetAttribute(layerEntry, "Guid"));
						ExportLayerEntry(cn, trans, layerId, layerEntryGuid, Module1.GetAttribute(layerEntry, "ExtenderName"), Module1.GetAttribute(layerEntry, "ExtenderData"), credentialGuid);
					}
					XmlNode referencesHost = layer.SelectSingleNode("References");
					if (referencesHost != null)
					{
						IEnumerator layerRefs = referencesHost.GetEnumerator();
						while (layerRefs.MoveNext())
						{
							XmlNode layerRef = (XmlNode)layerRefs.Current;
							ExportLayerRef(cn, trans, layerId, Module1.GetAttribute(layerRef, "Name"), Convert.ToBoolean(Module1.GetAttribute(layerRef, "GlobalAssemblyCache")), Module1.GetAttribute(layerRef, "FullName"));
						}
					}
					XmlNode importsHost = layer.SelectSingleNode("Imports");
					if (importsHost != null)
					{
						IEnumerator imports = importsHost.GetEnumerator();
						while (imports.MoveNext())
						{
							XmlNode import = (XmlNode)imports.Current;
							ExportLayerImp(cn, trans, layerId, Module1.GetAttribute(import, "Name"));
						}
					}
				}
			}
			//************************** Destination Queues ************
			XmlNode queuesHost = xmldoc.DocumentElement.SelectSingleNode("DestinationQueues");
			if (queuesHost != null)
			{
				IEnumerator queues = queuesHost.GetEnumerator();
				while (queues.MoveNext())
				{
					XmlNode queue = (XmlNode)queues.Current;
					string queNam = Module1.GetAttribute(queue, "Name");
					// Queue data is trimmed before use. Each queue is written under root, and the
					// id ExportDestQueue returns is passed to K2DestQueue.RefreshDestQueue.
					string queData = Module1.GetAttribute(queue, "Data").Trim();
					bool createOnRem = false;
					FQName fqname = null;
					if (string.IsNullOrEmpty(queData))
						fqname = new FQName(queNam);
					else
						fqname = new FQName(K2Server.m_SecurityManager.GetDefaultSecurityLabel(), Path.Combine(root, queNam));
					K2DestQueue.RefreshDestQueue(ExportDestQueue(cn, trans, root, queNam, queData, 600, createOnRem));
				}
			}
			//************************** StringTables ************
			XmlNode stringsTablesHost = xmldoc.DocumentElement.SelectSingleNode("StringTables");
			if (stringsTablesHost != null)
			{
				IEnumerator stringTables = stringsTablesHost.GetEnumerator();
				while (stringTables.MoveNext())
				{
					XmlNode stringTable = (XmlNode)stringTables.Current;
					// A string table with no Name is stored under root. Each child node is one
					// string entry, written as a Name and Value pair.
					string stNam = Module1.GetAttribute(stringTable, "Name", root);
					IEnumerator strings = stringTable.GetEnumerator();
					while (strings.MoveNext())
					{
						XmlNode st = (XmlNode)strings.Current;
						ExportStringTable(cn, trans, stNam, Module1.GetAttribute(st, "Name"), Module1.GetAttribute(st, "Value"));
					}
				}
			}

			// After the commit, no rollback is possible. Everything below runs only for a package
			// that was saved in full.
			CommitTransaction(trans);
			// String-table caches are refreshed only after the commit, so a rolled-back export
			// never refreshes one.
			if (stringsTablesHost != null)
			{
				IEnumerator stringTables = stringsTablesHost.GetEnumerator();
				while (stringTables.MoveNext())
				{
					XmlNode stringTable = (XmlNode)stringTables.Current;
					string stNam = Module1.GetAttribute(stringTable, "Name", root);
					K2StringTable.RefreshStringTable(stNam, true);
				}
			}
			// On a cluster, one ArchiveX message is broadcast for each process. The message holds
			// the fixed values 13 and 8, followed by the process's full Folder\Name.
			if (K2Cluster.m_Cluster)
			{
				// processesHost is null in single-Proc mode, so the single Proc element is used
				// instead.
				foreach (XmlNode proc in (processesHost != null ? (IEnumerable)processesHost : new XmlNode[] { xmldoc.DocumentElement.SelectSingleNode("Proc") }))
				{
					string procNam = Module1.GetAttribute(proc, "Folder") + @"\" + Module1.GetAttribute(proc, "Name");

					ArchiveX ar = new ArchiveX();
					ar.AddVersion(13);
					ar.AddInt32(8);
					ar.AddString(procNam);
					ar.Update();
					K2Cluster.BroadcastDBMessage(ar);
				}
			}
			return info;
		}
		catch (Exception ex)
		{
			// The original exception is logged with its stack, the transaction is rolled back, and
			// a new logged message carrying the error text is raised to the caller.
			K2Server.GetLogger().LogExceptionMsg("K2Sql.Export", 1L, new string[] {
				ex.Message
			}, ex);
			RollbackTransaction(trans);
			K2Server.GetLogger().ThrowLogMessage("K2Sql.Export", 24129L, new string[] {
				ex.Message.ToString()
			});
		}
		finally
		{
			// The connection is closed, and then the transaction and connection are disposed. The
			// null checks cover a failure that happens before either object was created.
			CloseConnection(cn);
			if (trans != null) ((IDisposable)trans).Dispose();
			if (cn != null) ((IDisposable)cn).Dispose();
		}
		// Reached only when the catch block ends without an exception leaving the method, and null
		// is then returned.
		return null;
	}//End Function Export.
}//End class K2Sql.
