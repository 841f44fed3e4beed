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
	/// Deploys one package document: reads the XML and writes every process, activity, event, line,
	/// field, view, layer, queue and string table inside a single ReadCommitted transaction, then
	/// refreshes caches and, on a cluster, notifies the other nodes. Refs maps upper-cased assembly
	/// names to ExportAssembly entries; entries used as a process definition are removed from it,
	/// and the rest are stored as package assemblies.
	/// </summary>
	internal static List<ProcSetInfo> Export(string user, string Xml, Hashtable Refs)
	{
		// Both are declared outside the try so the catch can roll back and the finally can close
		// and dispose them, even when the failure happens before they are opened.
		SqlConnection constrg = default(SqlConnection);
		SqlTransaction traxrg = default(SqlTransaction);
		try
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(Xml);
			string naul = Module1.GetAttribute(xmldoc.DocumentElement, "Root");
			string name = Module1.GetAttribute(xmldoc.DocumentElement, "Name");
			string descr = Module1.GetAttribute(xmldoc.DocumentElement, "Desc");
			string sVer = Module1.GetAttribute(xmldoc.DocumentElement, "ClientVersion", null);
			// The licence check runs before any connection is opened, so an unsupported product
			// writes nothing.
			if (K2Server.m_License.LicensedProduct != LicenseProduct.K2Server && K2Server.m_License.LicensedProduct != LicenseProduct.K2Server_AlwaysOn)
			{
				K2Server.GetLogger().ThrowLogMessage("K2Sql.Export", 28013L, new string[] {
				K2License.GetEnumDesc(K2Server.m_License.LicensedProduct)
			});
			}
			// A missing or zero Version attribute marks the older package layout. That document is
			// converted and reloaded before any node is read, so every lookup below sees the
			// converted shape.
			if (Convert.ToInt32(Module1.GetAttribute(xmldoc.DocumentElement, "Version", "0")) == 0)
			{
				string vo = K2ExportConverter.Convert(xmldoc.OuterXml);
				xmldoc.LoadXml(vo);
			}
			constrg = OpenConnection();
			traxrg = constrg.BeginTransaction(IsolationLevel.ReadCommitted);
			// The returned id is passed to ExportProc for each process and to ExportAss for each
			// leftover assembly.
			int nulimv = Export(constrg, traxrg, user, name, descr);
			// Package-level working hours use 0 as the parent. Each process then passes this id
			// down as its own parent, and activities use the process id as theirs.
			int parenotb = ExportWorkingHours(constrg, traxrg, xmldoc.DocumentElement, 0, naul);
			List<ProcSetInfo> info = new List<ProcSetInfo>();
			IEnumerator processesxk = null;
			XmlNode processesp = xmldoc.DocumentElement.SelectSingleNode("Processes");
			// flage is true when there is no Processes node, meaning a single Proc element sits
			// directly under the root. The loop then runs only once: the break at the end of the
			// body stops it after the first pass.
			bool flage = true;
			if (processesp != null)
			{
				processesxk = processesp.GetEnumerator();
				flage = false;
			}
			// When flage is true, short-circuit evaluation skips MoveNext, so the null enumerator
			// is never touched.
			while (flage || processesxk.MoveNext())
			{
				XmlNode proc = null;
				if (flage)
					proc = xmldoc.DocumentElement.SelectSingleNode("Proc");
				else
					proc = (XmlNode)processesxk.Current;
				string proNam = Module1.GetAttribute(proc, "Name");
				string proFol = Module1.GetAttribute(proc, "Folder");
				// The full name is Folder\Name. The same form is rebuilt later for the cluster
				// broadcast, and the two must stay identical.
				string proName = proFol + @"\" + proNam;
				string SYSrg = Module1.GetAttribute(proc, "Descr");
				string categoryPath = Module1.GetAttribute(proc, "CategoryPath");
				bool deployToCategory = Convert.ToBoolean(Module1.GetAttribute(proc, "DeployToCategory", "True")); //Defaulted in case old XML file
				bool istexhs = Convert.ToBoolean(Module1.GetAttribute(proc, "DefaultVersion", "True"));
				string visrtring;
				// Only the default version sets the process-set string table, falling back to the
				// Root name. Any other version passes null.
				if (istexhs)
					visrtring = Module1.GetAttribute(proc, "StringTable", naul);
				else
					visrtring = null;
				int vifsrd = ExportProcSet(constrg, traxrg, proNam, proName, proFol, SYSrg, visrtring);
				ExportLogProcSet(constrg, traxrg, vifsrd, proNam, proName, proFol, SYSrg);
				ProcSetInfo desc = new ProcSetInfo();
				desc.Category = categoryPath;
				desc.DeployToCategory = deployToCategory;
				desc.Name = proNam;
				desc.ProcSetFullName = proName;
				info.Add(desc);
				int procafi = ExportWorkingHours(constrg, traxrg, proc, parenotb, proName);
				ArrayList woork = new ArrayList();
				// woork starts with the process working-hours id. Distinct activity ids are
				// appended later, and each one is linked to the process in ExportProcWork.
				woork.Add(procafi);
				Guid procss = new Guid(Module1.GetAttribute(proc, "Guid"));
				string metaByrrg = Module1.GetAttribute(proc, "MetaData");
				int priothab = Convert.ToInt32(Module1.GetAttribute(proc, "Priority"));
				int expDurrrrg = Convert.ToInt32(Module1.GetAttribute(proc, "ExpectedDuration"));
				string busddtx = Module1.GetAttribute(proc, "BusinessOwner");
				string techhhno = Module1.GetAttribute(proc, "TechnicalOwner");
				string stakkrt = Module1.GetAttribute(proc, "StartActivity");
				// An all-zero Guid means "no exception rule". Activities, events and lines that
				// leave theirs empty inherit this one.
				Guid expErt = new Guid(Module1.GetAttribute(proc, "Exception", "00000000000000000000000000000000"));
				Guid defaultExcepOfProcxx = expErt;
				// Any value other than "CSharp" (case-insensitive), including a missing one,
				// selects VB.
				Language langrxq = String.Compare(Module1.GetAttribute(proc, "Language"), "CSharp", true) != 0 ? Language.VB : Language.CSharp;
				Guid starRrtRuleg = new Guid(Module1.GetAttribute(proc, "StartRule", "00000000000000000000000000000000"));
				Guid finxrRuleg = new Guid(Module1.GetAttribute(proc, "FinishRule", "00000000000000000000000000000000"));
				string procreDef = Module1.GetAttribute(proc, "ProcDef");
				string defauhtrt = Module1.GetAttribute(proc, "DefaultView", null);
				bool updateExisting = Convert.ToBoolean(Module1.GetAttribute(proc, "UpdateMode", "false"));
				byte[] procDefBytxzx = new byte[0];
				if (!string.IsNullOrEmpty(procreDef))
				{
					// The key is upper-cased to match how Refs is keyed. Removing the entry here
					// keeps this definition assembly out of the general assembly loop after the
					// process loop.
					ExportAssembly assmvr = (ExportAssembly)Refs[procreDef.ToUpper()];
					procDefBytxzx = assmvr.m_Assembly;
					Refs.Remove(procreDef.ToUpper());
				}
                int procVersionID = 0;
                if (updateExisting)
                {
                    // In update mode a revision is recorded before the process row is written.
                    // procVersionID is not read again in this method.
                    procVersionID = ExportProcRev(constrg, traxrg, procss, user);
                }
                int procBdsfgcd = ExportProc(constrg, traxrg, vifsrd, nulimv, procss, metaByrrg, priothab, expDurrrrg, procafi, busddtx, techhhno, langrxq, expErt, starRrtRuleg, finxrRuleg, procDefBytxzx, istexhs);
				// Unlike the surrounding calls, this one takes no connection or transaction.
				ExportProcRights(vifsrd, user);
				ExportLogProc(constrg, traxrg, procBdsfgcd, vifsrd, metaByrrg, priothab, expDurrrrg, busddtx, techhhno, istexhs);
				XmlNode viewssg = proc.SelectSingleNode("Views");
				if (viewssg != null)
				{
					IEnumerator viewsg = viewssg.GetEnumerator();
					bool flageg = true;
					while (viewsg.MoveNext())
					{
						XmlNode view = (XmlNode)viewsg.Current;
						string viewName = Module1.GetAttribute(view, "Name");
						byte[] viewData = Encoding.UTF8.GetBytes(view.InnerText);
						bool isDefault = false;
						// A view is the default when its name matches DefaultView. If no
						// DefaultView is given, the first view is the default: flageg is cleared
						// after the first iteration.
						if ((string.IsNullOrEmpty(defauhtrt) && flageg) || string.Compare(viewName, defauhtrt, StringComparison.CurrentCultureIgnoreCase) == 0)
							isDefault = true;
						ExportProcView(constrg, traxrg, procBdsfgcd, viewName, viewData, isDefault);
						ExportLogProcView(constrg, traxrg, procBdsfgcd, viewName, viewData, isDefault);
						flageg = false;
					}
				}
				if (istexhs)
				{
                    // Only the default version is placed in the default-version cache.
                    SaveProcVerDefaultCache(proName, procBdsfgcd);
				}
				XmlNode strttctsxr = proc.SelectSingleNode("Activities");
				IEnumerator activityseg = strttctsxr.GetEnumerator();
				while (activityseg.MoveNext())
				{
					XmlNode activity = (XmlNode)activityseg.Current;
					// Activity working hours are saved with the process hours as parent. An id is
					// added to woork only when it differs from the process id, so the process link
					// is not written twice.
					int activityHot = ExportWorkingHours(constrg, traxrg, activity, procafi, proName);
					if (activityHot != procafi)
						woork.Add(activityHot);
					string tgeowNamxn = Module1.GetAttribute(activity, "Name");
                    string ftpfDescr = Module1.GetAttribute(activity, "Descr");
                    string NTFYsDoc = Module1.GetAttribute(activity, "MetaData");
					string displayName = Module1.GetAttribute(activity, "DisplayName", tgeowNamxn);
					int tgeowPriority = Convert.ToInt32(Module1.GetAttribute(activity, "Priority"));
					int trywrsxExpDuration = Convert.ToInt32(Module1.GetAttribute(activity, "ExpectedDuration"));
					int Tsddgype = Convert.ToInt32(Module1.GetAttribute(activity, "Type"));
					int syrsurSlots = Convert.ToInt32(Module1.GetAttribute(activity, "Slots"));
					bool trrsUseTsrran = Convert.ToBoolean(Module1.GetAttribute(activity, "UseTran"));
					Guid artsExxxption = new Guid(Module1.GetAttribute(activity, "Exception", "00000000000000000000000000000000"));
					Guid expPssoInAcstg = artsExxxption;
					// Exception inheritance follows the nesting. Here the activity falls back to
					// the process exception; events later fall back to the activity value, which
					// may itself be inherited.
					if (artsExxxption == Guid.Empty)
						expPssoInAcstg = defaultExcepOfProcxx;
					// With no StartActivity given, each activity is tested as it is read. The
					// first one that no Line finishes on becomes the start. The name is spliced
					// into the XPath as-is, so a name containing an apostrophe produces an invalid
					// expression, which throws and rolls back the whole deployment.
					if (stakkrt == string.Empty
						&& proc.SelectSingleNode("Lines/Line[@Finish = '" + tgeowNamxn + "']") == null)
						stakkrt = tgeowNamxn;
					// The name comparison ignores case, so "Approve" and "approve" both match
					// StartActivity.
					bool starrtgt = (string.Compare(stakkrt, tgeowNamxn, true) == 0);
					Guid FinishArthRulg = new Guid(Module1.GetAttribute(activity, "FinishRule", "00000000000000000000000000000000"));
					Guid SucdRulfdsse = new Guid(Module1.GetAttribute(activity, "SucRule", "00000000000000000000000000000000"));
					Guid coothgfggd = new Guid(Module1.GetAttribute(activity, "DestRule", "00000000000000000000000000000000"));
					Guid Startxlfsdgg = new Guid(Module1.GetAttribute(activity, "StartRule", "00000000000000000000000000000000"));
					Guid PrecRussslfsg = new Guid(Module1.GetAttribute(activity, "PrecRule", "00000000000000000000000000000000"));
					int traw = ExportAct(constrg, traxrg, procBdsfgcd, tgeowNamxn, displayName, ftpfDescr, NTFYsDoc, tgeowPriority, trywrsxExpDuration, Tsddgype, activityHot, syrsurSlots, trrsUseTsrran, PrecRussslfsg, Startxlfsdgg, coothgfggd, SucdRulfdsse, expPssoInAcstg, FinishArthRulg, starrtgt);
					ExportLogAct(constrg, traxrg, traw, procBdsfgcd, tgeowNamxn, displayName, ftpfDescr, NTFYsDoc, tgeowPriority, trywrsxExpDuration, Tsddgype, syrsurSlots, trrsUseTsrran, Module1.GetAttribute(activity, "Rect"), Convert.ToBoolean(Module1.GetAttribute(activity, "Maximized", "False")), starrtgt);
					XmlNode exxcve = activity.SelectSingleNode("Events");
					// An activity with no Events node gets an empty enumerator, so its
					// escalations, data fields, XML fields and outcomes are still written. The
					// Escalations check below works the same way.
					IEnumerator eventseg = new ArrayList().GetEnumerator();
					if (exxcve != null)
						eventseg = exxcve.GetEnumerator();
					// Event order comes from document order. The first event is numbered 1 and
					// each following one adds 1.
					int seqNum = 1;
					while (eventseg.MoveNext())
					{
						XmlNode eventVt = (XmlNode)eventseg.Current;
						// The activity-level locals are reused for each event. tgeowNamxn and the
						// rest no longer hold the activity's values after this point.
						tgeowNamxn = Module1.GetAttribute(eventVt, "Name");
						ftpfDescr = Module1.GetAttribute(eventVt, "Descr");
						NTFYsDoc = Module1.GetAttribute(eventVt, "MetaData");
						tgeowPriority = Convert.ToInt32(Module1.GetAttribute(eventVt, "Priority"));
						trywrsxExpDuration = Convert.ToInt32(Module1.GetAttribute(eventVt, "ExpectedDuration"));
						Tsddgype = Convert.ToInt32(Module1.GetAttribute(eventVt, "Type"));
						trrsUseTsrran = Convert.ToBoolean(Module1.GetAttribute(eventVt, "UseTran"));
						Guid expErtu = new Guid(Module1.GetAttribute(eventVt, "Exception", "00000000000000000000000000000000"));
						Guid expPssoInEvtx = expErtu;
						Guid eveSucdRulfdsse = new Guid(Module1.GetAttribute(eventVt, "SucRule", "00000000000000000000000000000000"));
						if (expErtu == Guid.Empty)
							expPssoInEvtx = expPssoInAcstg;
						Guid coosdry = new Guid(Module1.GetAttribute(eventVt, "Code", "00000000000000000000000000000000"));
						int event_typevw = ExportEvent(constrg, traxrg, procBdsfgcd, traw, tgeowNamxn, ftpfDescr, NTFYsDoc, tgeowPriority, trywrsxExpDuration, seqNum, Tsddgype, trrsUseTsrran, coosdry, expPssoInEvtx, eveSucdRulfdsse);
						ExportLogEvent(constrg, traxrg, event_typevw, procBdsfgcd, traw, tgeowNamxn, ftpfDescr, NTFYsDoc, tgeowPriority, trywrsxExpDuration, seqNum, Tsddgype, trrsUseTsrran);
						seqNum++;
						XmlNode actssxvcds = eventVt.SelectSingleNode("Actions");
						if (actssxvcds != null)
						{
							IEnumerator evActionssrdf = actssxvcds.GetEnumerator();
							while (evActionssrdf.MoveNext())
							{
								XmlNode evActionvdsa = (XmlNode)evActionssrdf.Current;
								string evActioNxsfam = Module1.GetAttribute(evActionvdsa, "Name");
								bool evActioBdsch = (Module1.GetAttribute(evActionvdsa, "Batched", "FALSE").ToUpper() == "TRUE" ? true : false);
								Guid coossfdry = new Guid(Module1.GetAttribute(evActionvdsa, "Code", "00000000000000000000000000000000"));
								ExportAction(constrg, traxrg, procBdsfgcd, event_typevw, evActioNxsfam, Module1.GetAttribute(evActionvdsa, "MetaData", evActioNxsfam), evActioBdsch, coossfdry, updateExisting);
								// In update mode, a cached worklist entry for this event is
								// dropped so it is reloaded with the new actions. ContainsKey is
								// checked outside the lock, so Remove is the only step that runs
								// under it.
								if (updateExisting && K2WorklistSql.m_Events.ContainsKey(event_typevw))
								{
									Monitor.Enter(K2WorklistSql.m_Events);
									try
									{
										K2WorklistSql.m_Events.Remove(event_typevw);
									}
									finally
									{
										Monitor.Exit(K2WorklistSql.m_Events);
									}
								}
							}
						}
						XmlNode exssvcc = eventVt.SelectSingleNode("Escalations");
						if (exssvcc != null)
						{
							IEnumerator evEscssdffd = exssvcc.GetEnumerator();
							while (evEscssdffd.MoveNext())
							{
								XmlNode escd = (XmlNode)evEscssdffd.Current;
								Guid coosmsdry = new Guid(Module1.GetAttribute(escd, "Action", "00000000000000000000000000000000"));
								Guid coossdcgfry = new Guid(Module1.GetAttribute(escd, "Rule", "00000000000000000000000000000000"));
								int evEscvdsad = ExportEventEsc(constrg, traxrg, procBdsfgcd, event_typevw, Module1.GetAttribute(escd, "Name"), Module1.GetAttribute(escd, "Descr"), Module1.GetAttribute(escd, "MetaData"), coossdcgfry, coosmsdry);
								ExportLogEventEsc(constrg, traxrg, evEscvdsad, procBdsfgcd, event_typevw, Module1.GetAttribute(escd, "Name"), Module1.GetAttribute(escd, "Descr"), Module1.GetAttribute(escd, "MetaData"));
							}
						}
					}
					XmlNode aceaxvcsxsr = activity.SelectSingleNode("Escalations");
					IEnumerator escsefaActue = new ArrayList().GetEnumerator();
					if (aceaxvcsxsr != null)
						escsefaActue = aceaxvcsxsr.GetEnumerator();
					while (escsefaActue.MoveNext())
					{
						XmlNode escalxvssrdf = (XmlNode)escsefaActue.Current;
						Guid escxvdsacAcCoris = new Guid(Module1.GetAttribute(escalxvssrdf, "Action", "00000000000000000000000000000000"));
						Guid corssocvxcdfs = new Guid(Module1.GetAttribute(escalxvssrdf, "Rule", "00000000000000000000000000000000"));
						int escxvdsa = ExportEsc(constrg, traxrg, procBdsfgcd, traw, Module1.GetAttribute(escalxvssrdf, "Name"), Module1.GetAttribute(escalxvssrdf, "Descr"), Module1.GetAttribute(escalxvssrdf, "MetaData"), corssocvxcdfs, escxvdsacAcCoris);
						ExportLogEsc(constrg, traxrg, escxvdsa, procBdsfgcd, traw, Module1.GetAttribute(escalxvssrdf, "Name"), Module1.GetAttribute(escalxvssrdf, "Descr"), Module1.GetAttribute(escalxvssrdf, "MetaData"));
					}
					XmlNode ydsvcsdatafsdsx = activity.SelectSingleNode("DataFields");
					// DataFields and XmlFields are required on every activity that reaches this
					// point. A missing node throws and the whole deployment rolls back.
					IEnumerator drsacdsteg = ydsvcsdatafsdsx.GetEnumerator();
					while (drsacdsteg.MoveNext())
					{
						XmlNode datagfads = (XmlNode)drsacdsteg.Current;
						ExportActDataField(constrg, traxrg, traw, Module1.GetAttribute(datagfads, "Name")
							, Convert.ToBoolean(Module1.GetAttribute(datagfads, "Hidden"))
							, Convert.ToBoolean(Module1.GetAttribute(datagfads, "Audit"))
							, Convert.ToBoolean(Module1.GetAttribute(datagfads, "OnDemand", "False"))
							, Convert.ToBoolean(Module1.GetAttribute(datagfads, "ActScope", "False"))
							, Convert.ToInt32(Module1.GetAttribute(datagfads, "Type"))
							, Module1.GetAttribute(datagfads, "Value")
							, Module1.GetAttribute(datagfads, "MetaData")
							, Module1.GetAttribute(datagfads, "Category"));
						ExportLogActDataField(constrg, traxrg, traw, Module1.GetAttribute(datagfads, "Name")
							, Convert.ToBoolean(Module1.GetAttribute(datagfads, "Hidden"))
							, Convert.ToBoolean(Module1.GetAttribute(datagfads, "Audit"))
							, Convert.ToBoolean(Module1.GetAttribute(datagfads, "OnDemand", "False"))
							, Convert.ToBoolean(Module1.GetAttribute(datagfads, "ActScope", "False"))
							, Convert.ToInt32(Module1.GetAttribute(datagfads, "Type"))
							, Module1.GetAttribute(datagfads, "Value")
							, Module1.GetAttribute(datagfads, "MetaData")
							, Module1.GetAttribute(datagfads, "Category"));
					}
					XmlNode xcvsdaatafdds = activity.SelectSingleNode("XmlFields");
					drsacdsteg = xcvsdaatafdds.GetEnumerator();
					while (drsacdsteg.MoveNext())
					{
						XmlNode xmdfdfldsfey = (XmlNode)drsacdsteg.Current;
						ExportActXmlField(constrg, traxrg, traw, Module1.GetAttribute(xmdfdfldsfey, "Name")
							, Convert.ToBoolean(Module1.GetAttribute(xmdfdfldsfey, "Hidden"))
							, Convert.ToBoolean(Module1.GetAttribute(xmdfdfldsfey, "Audit"))
							, Convert.ToBoolean(Module1.GetAttribute(xmdfdfldsfey, "OnDemand", "False"))
							, Convert.ToBoolean(Module1.GetAttribute(xmdfdfldsfey, "ActScope", "False"))
							, Module1.GetAttribute(xmdfdfldsfey, "Value", "")
							, Module1.GetAttribute(xmdfdfldsfey, "MetaData")
							, Module1.GetAttribute(xmdfdfldsfey, "Schema")
							, Module1.GetAttribute(xmdfdfldsfey, "Xsl")
							, Module1.GetAttribute(xmdfdfldsfey, "Category"));
						ExportLogActXmlField(constrg, traxrg, traw, Module1.GetAttribute(xmdfdfldsfey, "Name")
							, Convert.ToBoolean(Module1.GetAttribute(xmdfdfldsfey, "Hidden"))
							, Convert.ToBoolean(Module1.GetAttribute(xmdfdfldsfey, "Audit"))
							, Convert.ToBoolean(Module1.GetAttribute(xmdfdfldsfey, "OnDemand", "False"))
							, Convert.ToBoolean(Module1.GetAttribute(xmdfdfldsfey, "ActScope", "False"))
							, Module1.GetAttribute(xmdfdfldsfey, "MetaData")
							, Module1.GetAttribute(xmdfdfldsfey, "Schema")
							, Module1.GetAttribute(xmdfdfldsfey, "Xsl")
							, Module1.GetAttribute(xmdfdfldsfey, "Category"));
					}
					// Outcomes are collected into a table and written in one call. Nothing is
					// written when the node is missing or empty.
					DataTable dsdfsd = new DataTable("ActOutcomes");
					dsdfsd.Locale = CultureInfo.InvariantCulture;
					dsdfsd.Columns.Add("ActID");
					dsdfsd.Columns.Add("Name");
					dsdfsd.Columns.Add("DisplayName");
					dsdfsd.Columns.Add("Descr");
					XmlNode popOssutyco = activity.SelectSingleNode("Outcomes");
					if (popOssutyco != null)
					{
						IEnumerator popuOtcome = popOssutyco.GetEnumerator();
						while (popuOtcome.MoveNext())
						{
							XmlNode popOtucome = (XmlNode)popuOtcome.Current;
							dsdfsd.Rows.Add(new object[] {
							traw,
							Module1.GetAttribute(popOtucome, "Name"),
							Module1.GetAttribute(popOtucome, "DisplayName"),
							Module1.GetAttribute(popOtucome, "Descr")
						});
						}
						if (dsdfsd.Rows.Count > 0)
							ExportActOutcomes(constrg, traxrg, dsdfsd);
					}
				}
				XmlNode linesxpo = proc.SelectSingleNode("Lines");
				IEnumerator linesxpoo = linesxpo.GetEnumerator();
				while (linesxpoo.MoveNext())
				{
					XmlNode line = (XmlNode)linesxpoo.Current;
					string tgeowNamxn = Module1.GetAttribute(line, "Name");
					string ftpfDescr = Module1.GetAttribute(line, "Descr");
					string NTFYsDoc = Module1.GetAttribute(line, "MetaData");
					string startActNam = Module1.GetAttribute(line, "Start");
					string finishActNaame = Module1.GetAttribute(line, "Finish");
					Guid expErtu = new Guid(Module1.GetAttribute(line, "Exception", "00000000000000000000000000000000"));
					Guid expPssoInEvtx = expErtu;
					string outcome = Module1.GetAttribute(line, "Outcome", null);
					if (expErtu == Guid.Empty)
						expPssoInEvtx = defaultExcepOfProcxx;
					Guid lineRule = new Guid(Module1.GetAttribute(line, "LineRule", "00000000000000000000000000000000"));
					// A line with no exception inherits the process exception, not the one from
					// its start activity.
					int lineId = ExportLine(constrg, traxrg, procBdsfgcd, tgeowNamxn, ftpfDescr, NTFYsDoc, startActNam, finishActNaame, lineRule, expPssoInEvtx, outcome);
					ExportLogLine(constrg, traxrg, lineId, procBdsfgcd, tgeowNamxn, ftpfDescr, NTFYsDoc, startActNam, finishActNaame, Module1.GetAttribute(line, "Coordinates"), Module1.GetAttribute(line, "Type"), Module1.GetAttribute(line, "Lbl"), Module1.GetAttribute(line, "LblRect"), Module1.GetAttribute(line, "LblOffset"), Convert.ToBoolean(Module1.GetAttribute(line, "LblStart", "False")), Convert.ToBoolean(Module1.GetAttribute(line, "LblPos", "False")), Convert.ToInt32(Module1.GetAttribute(line, "LblStartOr", "0")), Convert.ToInt32(Module1.GetAttribute(line, "LblFinishOr", "0")), outcome);
				}
				XmlNode dadaasfdsfsf = proc.SelectSingleNode("DataFields");
				IEnumerator drsssstseg = dadaasfdsfsf.GetEnumerator();
				while (drsssstseg.MoveNext())
				{
					XmlNode data = (XmlNode)drsssstseg.Current;
					ExportProcDataField(constrg, traxrg, procBdsfgcd, Module1.GetAttribute(data, "Name")
						, Convert.ToBoolean(Module1.GetAttribute(data, "Hidden"))
						, Convert.ToBoolean(Module1.GetAttribute(data, "Audit"))
						, Convert.ToBoolean(Module1.GetAttribute(data, "OnDemand", "False"))
						, Convert.ToInt32(Module1.GetAttribute(data, "Type"))
						, Module1.GetAttribute(data, "Value")
						, Module1.GetAttribute(data, "MetaData")
						, Module1.GetAttribute(data, "Category"));
					ExportLogProcDataField(constrg, traxrg, procBdsfgcd, Module1.GetAttribute(data, "Name")
						, Convert.ToBoolean(Module1.GetAttribute(data, "Hidden"))
						, Convert.ToBoolean(Module1.GetAttribute(data, "Audit"))
						, Convert.ToBoolean(Module1.GetAttribute(data, "OnDemand", "False"))
						, Convert.ToInt32(Module1.GetAttribute(data, "Type"))
						, Module1.GetAttribute(data, "Value")
						, Module1.GetAttribute(data, "MetaData")
						, Module1.GetAttribute(data, "Category"));
				}
				XmlNode xcvdsfsdfxmldatafsdsx = proc.SelectSingleNode("XmlFields");
				drsssstseg = xcvdsfsdfxmldatafsdsx.GetEnumerator();
				while (drsssstseg.MoveNext())
				{
					XmlNode xmldata = (XmlNode)drsssstseg.Current;
					ExportProcXmlField(constrg, traxrg, procBdsfgcd, Module1.GetAttribute(xmldata, "Name")
						, Convert.ToBoolean(Module1.GetAttribute(xmldata, "Hidden"))
						, Convert.ToBoolean(Module1.GetAttribute(xmldata, "Audit"))
						, Convert.ToBoolean(Module1.GetAttribute(xmldata, "OnDemand", "False"))
						, Module1.GetAttribute(xmldata, "Value", "")
						, Module1.GetAttribute(xmldata, "MetaData")
						, Module1.GetAttribute(xmldata, "Schema")
						, Module1.GetAttribute(xmldata, "Xsl")
						, Module1.GetAttribute(xmldata, "Category"));
					ExportLogProcXmlField(constrg, traxrg, procBdsfgcd, Module1.GetAttribute(xmldata, "Name")
						, Convert.ToBoolean(Module1.GetAttribute(xmldata, "Hidden"))
						, Convert.ToBoolean(Module1.GetAttribute(xmldata, "Audit"))
						, Convert.ToBoolean(Module1.GetAttribute(xmldata, "OnDemand", "False"))
						, Module1.GetAttribute(xmldata, "MetaData")
						, Module1.GetAttribute(xmldata, "Schema")
						, Module1.GetAttribute(xmldata, "Xsl")
						, Module1.GetAttribute(xmldata, "Category"));
				}
				XmlNode ecavsscaladtssdsssfsx = proc.SelectSingleNode("Escalations");
				// A process with no Escalations node gets an empty enumerator, so ExportProcWork
				// and the update-mode RemoveProcess still run for this process.
				IEnumerator evEsdscEsacalatioefdfdsn = new ArrayList().GetEnumerator();
				if (ecavsscaladtssdsssfsx != null)
					evEsdscEsacalatioefdfdsn = ecavsscaladtssdsssfsx.GetEnumerator();
				while (evEsdscEsacalatioefdfdsn.MoveNext())
				{
					XmlNode evEscalatioefdfdsn = (XmlNode)evEsdscEsacalatioefdfdsn.Current;
					Guid coosmsdrsfsdfdfy = new Guid(Module1.GetAttribute(evEscalatioefdfdsn, "Action", "00000000000000000000000000000000"));
					Guid coossdcgfrsdfsfdy = new Guid(Module1.GetAttribute(evEscalatioefdfdsn, "Rule", "00000000000000000000000000000000"));
					int evEscvdsad = ExportProcEsc(constrg, traxrg, procBdsfgcd, Module1.GetAttribute(evEscalatioefdfdsn, "Name"), Module1.GetAttribute(evEscalatioefdfdsn, "Descr"), Module1.GetAttribute(evEscalatioefdfdsn, "MetaData"), coossdcgfrsdfsfdy, coosmsdrsfsdfdfy);
					ExportLogProcEsc(constrg, traxrg, evEscvdsad, procBdsfgcd, Module1.GetAttribute(evEscalatioefdfdsn, "Name"), Module1.GetAttribute(evEscalatioefdfdsn, "Descr"), Module1.GetAttribute(evEscalatioefdfdsn, "MetaData"));
				}
				for (int i = 0; i < woork.Count; i++)
				{
					int asdasr = (int)woork[i];
					ExportProcWork(constrg, traxrg, procBdsfgcd, asdasr);
				}
				if (updateExisting)
				{
					// In update mode the process is removed from the runtime caches with this id.
					// The removal happens before commit, so it is not undone if the transaction
					// later rolls back.
					RemoveProcess(procBdsfgcd, true);
				}
				if (flage)
					break;
			}
			//************************ ASSEMBLY NODE *********************
			IEnumerator srdst = Refs.Values.GetEnumerator();
			// Only assemblies that no process claimed as its definition remain here. They are
			// stored against the package id.
			while (srdst.MoveNext())
			{
				ExportAssembly assembezzz = (ExportAssembly)srdst.Current;
				ExportAss(constrg, traxrg, nulimv, assembezzz.m_Name, assembezzz.m_Date, assembezzz.m_Assembly);
			}
			//******************************** Layers Node ***************
			XmlNode layersHost = xmldoc.DocumentElement.SelectSingleNode("Layers");
			if (layersHost != null)
			{
				IEnumerator saddslayers = layersHost.GetEnumerator();
				while (saddslayers.MoveNext())
				{
					XmlNode layer = (XmlNode)saddslayers.Current;
					Guid strsteGuid = new Guid(Module1.GetAttribute(layer, "ProcGuid", "00000000000000000000000000000000"));
					int layerId = ExportLayer(constrg, traxrg, Module1.GetAttribute(layer, "Name"), Module1.GetAttribute(layer, "Descr"), Module1.GetAttribute(layer, "MetaData"), Module1.GetAttribute(layer, "Parent"), strsteGuid);
					XmlNode layerEntryHost = layer.SelectSingleNode("LayerEntries");
					IEnumerator layerEntries = layerEntryHost.GetEnumerator();
					while (layerEntries.MoveNext())
					{
						XmlNode layerEntry = (XmlNode)layerEntries.Current;
						Guid strssCetredentialGuid = new Guid(Module1.GetAttribute(layerEntry, "CredentialGuid", "00000000000000000000000000000000"));
						Guid layeresaEntryGuid = new Guid(Module1.GetAttribute(layerEntry, "Guid"));
						ExportLayerEntry(constrg, traxrg, layerId, layeresaEntryGuid, Module1.GetAttribute(layerEntry, "ExtenderName"), Module1.GetAttribute(layerEntry, "ExtenderData"), strssCetredentialGuid);
					}
					XmlNode referenceHosfdst = layer.SelectSingleNode("References");
					if (referenceHosfdst != null)
					{
						IEnumerator layerRefs = referenceHosfdst.GetEnumerator();
						while (layerRefs.MoveNext())
						{
							XmlNode layerRef = (XmlNode)layerRefs.Current;
							ExportLayerRef(constrg, traxrg, layerId, Module1.GetAttribute(layerRef, "Name"), Convert.ToBoolean(Module1.GetAttribute(layerRef, "GlobalAssemblyCache")), Module1.GetAttribute(layerRef, "FullName"));
						}
					}
					XmlNode importHossgfst = layer.SelectSingleNode("Imports");
					if (importHossgfst != null)
					{
						IEnumerator imports = importHossgfst.GetEnumerator();
						while (imports.MoveNext())
						{
							XmlNode import = (XmlNode)imports.Current;
							ExportLayerImp(constrg, traxrg, layerId, Module1.GetAttribute(import, "Name"));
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
					string queData = Module1.GetAttribute(queue, "Data").Trim();
					bool createOnRem = false;
					FQName fqname = null;
					// Queues without Data get a plain name. Queues with Data get a name under the
					// default security label and a path of Root joined with the queue name. fqname
					// is not used after this point.
					if (string.IsNullOrEmpty(queData))
						fqname = new FQName(queNam);
					else
						fqname = new FQName(K2Server.m_SecurityManager.GetDefaultSecurityLabel(), Path.Combine(naul, queNam));
					// Each queue is refreshed right after its row is written, still inside the
					// open transaction.
					K2DestQueue.RefreshDestQueue(ExportDestQueue(constrg, traxrg, naul, queNam, queData, 600, createOnRem));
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
					// A string table without a Name falls back to the package Root name. The same
					// fallback is repeated after commit, so both passes reach the same table.
					string stNam = Module1.GetAttribute(stringTable, "Name", naul);
					IEnumerator strings = stringTable.GetEnumerator();
					while (strings.MoveNext())
					{
						XmlNode st = (XmlNode)strings.Current;
						ExportStringTable(constrg, traxrg, stNam, Module1.GetAttribute(st, "Name"), Module1.GetAttribute(st, "Value"));
					}
				}
			}

			// Caches are refreshed and other nodes notified only after commit, so they never load
			// rows that could still roll back.
			CommitTransaction(traxrg);
			if (stringsTablesHost != null)
			{
				IEnumerator stringTables = stringsTablesHost.GetEnumerator();
				while (stringTables.MoveNext())
				{
					XmlNode stringTable = (XmlNode)stringTables.Current;
					string stNam = Module1.GetAttribute(stringTable, "Name", naul);
					K2StringTable.RefreshStringTable(stNam, true);
				}
			}
			if (K2Cluster.m_Cluster)
			{
				// processesp is null in single-Proc mode, so the single Proc element is used
				// instead.
				foreach (XmlNode proc in (processesp != null ? (IEnumerable)processesp : new XmlNode[] { xmldoc.DocumentElement.SelectSingleNode("Proc") }))
				{
					string procNam = Module1.GetAttribute(proc, "Folder") + @"\" + Module1.GetAttribute(proc, "Name");

					ArchiveX ar = new ArchiveX();
					// Each node receives one message per process, carrying the process full name.
					// Version 13 and code 8 must match what the receivers expect.
					ar.AddVersion(13);
					ar.AddInt32(8);
					ar.AddString(procNam);
					ar.Update();
					K2Cluster.BroadcastDBMessage(ar);
				}
			}
			return info;
		}
		catch (Exception xvter)
		{
			K2Server.GetLogger().LogExceptionMsg("K2Sql.Export", 1L, new string[] {
				xvter.Message
			}, xvter);
			// The original failure is logged first, then the transaction is rolled back, then a
			// new error is thrown carrying the message. The caller sees that exception, not a null
			// return.
			RollbackTransaction(traxrg);
			K2Server.GetLogger().ThrowLogMessage("K2Sql.Export", 24129L, new string[] {
				xvter.Message.ToString()
			});
		}
		finally
		{
			// The connection is closed before the transaction is disposed, and both are disposed
			// on success and on failure.
			CloseConnection(constrg);
			if (traxrg != null) ((IDisposable)traxrg).Dispose();
			if (constrg != null) ((IDisposable)constrg).Dispose();
		}
		// Reached only if ThrowLogMessage returns without throwing.
		return null;
	}//End Function Export.
}//End class K2Sql.
