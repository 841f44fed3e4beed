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
using SourceCode.PerformanceMonitoring;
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
			string naul = Utilities.GetAttribute(xmldoc.DocumentElement, "Root");
			string name = Utilities.GetAttribute(xmldoc.DocumentElement, "Name");
			string descr = Utilities.GetAttribute(xmldoc.DocumentElement, "Desc");
			string sVer = Utilities.GetAttribute(xmldoc.DocumentElement, "ClientVersion", null);
			// The licence check runs before any connection is opened, so an unsupported product
			// writes nothing.
			if (K2Server.m_License.LicensedProduct != LicenseProduct.Server && K2Server.m_License.LicensedProduct != LicenseProduct.Foundation)
			{
				K2Server.GetLogger().ThrowLogMessage("K2Sql.Export", 28013L, new string[] {
				K2License.GetEnumDesc(K2Server.m_License.LicensedProduct)
			});
			}
			// A missing or zero Version attribute marks the older package layout. That document is
			// converted and reloaded before any node is read, so every lookup below sees the
			// converted shape.
			if (Convert.ToInt32(Utilities.GetAttribute(xmldoc.DocumentElement, "Version", "0")) == 0)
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
			// directly under the root. The loop then runs only once: the break when no Escalations
			// node exists, and the break at the end of the body, both stop it after the first
			// pass.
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
				string proNam = Utilities.GetAttribute(proc, "Name");
				string proFol = Utilities.GetAttribute(proc, "Folder");
				// The full name is Folder\Name. The same form is rebuilt later for the cluster
				// broadcast, and the two must stay identical.
				string proName = proFol + @"\" + proNam;
				string SYSrg = Utilities.GetAttribute(proc, "Descr");
				string categoryPath = Utilities.GetAttribute(proc, "CategoryPath");
				bool deployToCategory = Convert.ToBoolean(Utilities.GetAttribute(proc, "DeployToCategory", "True")); //Defaulted in case old XML file
				bool istexhs = Convert.ToBoolean(Utilities.GetAttribute(proc, "DefaultVersion", "True"));
				string visrtring;
				// Only the default version sets the process-set string table, falling back to the
				// Root name. Any other version passes null.
				if (istexhs)
					visrtring = Utilities.GetAttribute(proc, "StringTable", naul);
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
				Guid procss = new Guid(Utilities.GetAttribute(proc, "Guid"));
				string metaByrrg = Utilities.GetAttribute(proc, "MetaData");
				int priothab = Convert.ToInt32(Utilities.GetAttribute(proc, "Priority"));
				int expDurrrrg = Convert.ToInt32(Utilities.GetAttribute(proc, "ExpectedDuration"));
				string busddtx = Utilities.GetAttribute(proc, "BusinessOwner");
				string techhhno = Utilities.GetAttribute(proc, "TechnicalOwner");
				string stakkrt = Utilities.GetAttribute(proc, "StartActivity");
				// An all-zero Guid means "no exception rule". Activities, events and lines that
				// leave theirs empty inherit this one.
				Guid expErt = new Guid(Utilities.GetAttribute(proc, "Exception", "00000000000000000000000000000000"));
				Guid defaultExcepOfProcxx = expErt;
				// Any value other than "CSharp" (case-insensitive), including a missing one,
				// selects VB.
				Language langrxq = String.Compare(Utilities.GetAttribute(proc, "Language"), "CSharp", true) != 0 ? Language.VB : Language.CSharp;
				Guid starRrtRuleg = new Guid(Utilities.GetAttribute(proc, "StartRule", "00000000000000000000000000000000"));
				Guid finxrRuleg = new Guid(Utilities.GetAttribute(proc, "FinishRule", "00000000000000000000000000000000"));
				string procreDef = Utilities.GetAttribute(proc, "ProcDef");
				string defauhtrt = Utilities.GetAttribute(proc, "DefaultView", null);
				bool updateExisting = Convert.ToBoolean(Utilities.GetAttribute(proc, "UpdateMode", "false"));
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
						string viewName = Utilities.GetAttribute(view, "Name");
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
					string tgeowNamxn = Utilities.GetAttribute(activity, "Name");
                    string ftpfDescr = Utilities.GetAttribute(activity, "Descr");
                    string NTFYsDoc = Utilities.GetAttribute(activity, "MetaData");
					string displayName = Utilities.GetAttribute(activity, "DisplayName", tgeowNamxn);
					int tgeowPriority = Convert.ToInt32(Utilities.GetAttribute(activity, "Priority"));
					int trywrsxExpDuration = Convert.ToInt32(Utilities.GetAttribute(activity, "ExpectedDuration"));
					int Tsddgype = Convert.ToInt32(Utilities.GetAttribute(activity, "Type"));
					int syrsurSlots = Convert.ToInt32(Utilities.GetAttribute(activity, "Slots"));
					bool trrsUseTsrran = Convert.ToBoolean(Utilities.GetAttribute(activity, "UseTran"));
					Guid artsExxxption = new Guid(Utilities.GetAttribute(activity, "Exception", "00000000000000000000000000000000"));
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
					Guid FinishArthRulg = new Guid(Utilities.GetAttribute(activity, "FinishRule", "00000000000000000000000000000000"));
					Guid SucdRulfdsse = new Guid(Utilities.GetAttribute(activity, "SucRule", "00000000000000000000000000000000"));
					Guid coothgfggd = new Guid(Utilities.GetAttribute(activity, "DestRule", "00000000000000000000000000000000"));
					Guid Startxlfsdgg = new Guid(Utilities.GetAttribute(activity, "StartRule", "00000000000000000000000000000000"));
					Guid PrecRussslfsg = new Guid(Utilities.GetAttribute(activity, "PrecRule", "00000000000000000000000000000000"));
					int traw = ExportAct(constrg, traxrg, procBdsfgcd, tgeowNamxn, displayName, ftpfDescr, NTFYsDoc, tgeowPriority, trywrsxExpDuration, Tsddgype, activityHot, syrsurSlots, trrsUseTsrran, PrecRussslfsg, Startxlfsdgg, coothgfggd, SucdRulfdsse, expPssoInAcstg, FinishArthRulg, starrtgt);
					ExportLogAct(constrg, traxrg, traw, procBdsfgcd, tgeowNamxn, displayName, ftpfDescr, NTFYsDoc, tgeowPriority, trywrsxExpDuration, Tsddgype, syrsurSlots, trrsUseTsrran, Utilities.GetAttribute(activity, "Rect"), Convert.ToBoolean(Utilities.GetAttribute(activity, "Maximized", "False")), starrtgt);
					XmlNode exxcve = activity.SelectSingleNode("Events");
					// An activity with no Events node skips its escalations, data fields, XML
					// fields and outcomes too, because continue jumps to the next activity. The
					// same holds at the Escalations check below for the parts after it.
					if (exxcve == null)
						continue;
					IEnumerator eventseg = exxcve.GetEnumerator();
					// Event order comes from document order. The first event is numbered 1 and
					// each following one adds 1.
					int seqNum = 1;
					while (eventseg.MoveNext())
					{
						XmlNode eventVt = (XmlNode)eventseg.Current;
						// The activity-level locals are reused for each event. tgeowNamxn and the
						// rest no longer hold the activity's values after this point.
						tgeowNamxn = Utilities.GetAttribute(eventVt, "Name");
						ftpfDescr = Utilities.GetAttribute(eventVt, "Descr");
						NTFYsDoc = Utilities.GetAttribute(eventVt, "MetaData");
						tgeowPriority = Convert.ToInt32(Utilities.GetAttribute(eventVt, "Priority"));
						trywrsxExpDuration = Convert.ToInt32(Utilities.GetAttribute(eventVt, "ExpectedDuration"));
						Tsddgype = Convert.ToInt32(Utilities.GetAttribute(eventVt, "Type"));
						trrsUseTsrran = Convert.ToBoolean(Utilities.GetAttribute(eventVt, "UseTran"));
						Guid expErtu = new Guid(Utilities.GetAttribute(eventVt, "Exception", "00000000000000000000000000000000"));
						Guid expPssoInEvtx = expErtu;
						Guid eveSucdRulfdsse = new Guid(Utilities.GetAttribute(eventVt, "SucRule", "00000000000000000000000000000000"));
						if (expErtu == Guid.Empty)
							expPssoInEvtx = expPssoInAcstg;
						Guid coosdry = new Guid(Utilities.GetAttribute(eventVt, "Code", "00000000000000000000000000000000"));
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
								string evActioNxsfam = Utilities.GetAttribute(evActionvdsa, "Name");
								bool evActioBdsch = (Utilities.GetAttribute(evActionvdsa, "Batched", "FALSE").ToUpper() == "TRUE" ? true : false);
								Guid coossfdry = new Guid(Utilities.GetAttribute(evActionvdsa, "Code", "00000000000000000000000000000000"));
								ExportAction(constrg, traxrg, procBdsfgcd, event_typevw, evActioNxsfam, Utilities.GetAttribute(evActionvdsa, "MetaData", evActioNxsfam), evActioBdsch, coossfdry, updateExisting);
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
								Guid coosmsdry = new Guid(Utilities.GetAttribute(escd, "Action", "00000000000000000000000000000000"));
								Guid coossdcgfry = new Guid(Utilities.GetAttribute(escd, "Rule", "00000000000000000000000000000000"));
								int evEscvdsad = ExportEventEsc(constrg, traxrg, procBdsfgcd, event_typevw, Utilities.GetAttribute(escd, "Name"), Utilities.GetAttribute(escd, "Descr"), Utilities.GetAttribute(escd, "MetaData"), coossdcgfry, coosmsdry);
								ExportLogEventEsc(constrg, traxrg, evEscvdsad, procBdsfgcd, event_typevw, Utilities.GetAttribute(escd, "Name"), Utilities.GetAttribute(escd, "Descr"), Utilities.GetAttribute(escd, "MetaData"));
							}
						}
					}
					XmlNode aceaxvcsxsr = activity.SelectSingleNode("Escalations");
					if (aceaxvcsxsr == null)
						continue;
					IEnumerator escsefaActue = aceaxvcsxsr.GetEnumerator();
					while (escsefaActue.MoveNext())
					{
						XmlNode escalxvssrdf = (XmlNode)escsefaActue.Current;
						Guid escxvdsacAcCoris = new Guid(Utilities.GetAttribute(escalxvssrdf, "Action", "00000000000000000000000000000000"));
						Guid corssocvxcdfs = new Guid(Utilities.GetAttribute(escalxvssrdf, "Rule", "00000000000000000000000000000000"));
						int escxvdsa = ExportEsc(constrg, traxrg, procBdsfgcd, traw, Utilities.GetAttribute(escalxvssrdf, "Name"), Utilities.GetAttribute(escalxvssrdf, "Descr"), Utilities.GetAttribute(escalxvssrdf, "MetaData"), corssocvxcdfs, escxvdsacAcCoris);
						ExportLogEsc(constrg, traxrg, escxvdsa, procBdsfgcd, traw, Utilities.GetAttribute(escalxvssrdf, "Name"), Utilities.GetAttribute(escalxvssrdf, "Descr"), Utilities.GetAttribute(escalxvssrdf, "MetaData"));
					}
					XmlNode ydsvcsdatafsdsx = activity.SelectSingleNode("DataFields");
					// DataFields and XmlFields are required on every activity that reaches this
					// point. A missing node throws and the whole deployment rolls back.
					IEnumerator drsacdsteg = ydsvcsdatafsdsx.GetEnumerator();
					while (drsacdsteg.MoveNext())
					{
						XmlNode datagfads = (XmlNode)drsacdsteg.Current;
						ExportActDataField(constrg, traxrg, traw, Utilities.GetAttribute(datagfads, "Name")
							, Convert.ToBoolean(Utilities.GetAttribute(datagfads, "Hidden"))
							, Convert.ToBoolean(Utilities.GetAttribute(datagfads, "Audit"))
							, Convert.ToBoolean(Utilities.GetAttribute(datagfads, "OnDemand", "False"))
							, Convert.ToBoolean(Utilities.GetAttribute(datagfads, "ActScope", "False"))
							, Convert.ToInt32(Utilities.GetAttribute(datagfads, "Type"))
							, Utilities.GetAttribute(datagfads, "Value")
							, Utilities.GetAttribute(datagfads, "MetaData")
							, Utilities.GetAttribute(datagfads, "Category"));
						ExportLogActDataField(constrg, traxrg, traw, Utilities.GetAttribute(datagfads, "Name")
							, Convert.ToBoolean(Utilities.GetAttribute(datagfads, "Hidden"))
							, Convert.ToBoolean(Utilities.GetAttribute(datagfads, "Audit"))
							, Convert.ToBoolean(Utilities.GetAttribute(datagfads, "OnDemand", "False"))
							, Convert.ToBoolean(Utilities.GetAttribute(datagfads, "ActScope", "False"))
							, Convert.ToInt32(Utilities.GetAttribute(datagfads, "Type"))
							, Utilities.GetAttribute(datagfads, "Value")
							, Utilities.GetAttribute(datagfads, "MetaData")
							, Utilities.GetAttribute(datagfads, "Category"));
					}
					XmlNode xcvsdaatafdds = activity.SelectSingleNode("XmlFields");
					drsacdsteg = xcvsdaatafdds.GetEnumerator();
					while (drsacdsteg.MoveNext())
					{
						XmlNode xmdfdfldsfey = (XmlNode)drsacdsteg.Current;
						ExportActXmlField(constrg, traxrg, traw, Utilities.GetAttribute(xmdfdfldsfey, "Name")
							, Convert.ToBoolean(Utilities.GetAttribute(xmdfdfldsfey, "Hidden"))
							, Convert.ToBoolean(Utilities.GetAttribute(xmdfdfldsfey, "Audit"))
							, Convert.ToBoolean(Utilities.GetAttribute(xmdfdfldsfey, "OnDemand", "False"))
							, Convert.ToBoolean(Utilities.GetAttribute(xmdfdfldsfey, "ActScope", "False"))
							, Utilities.GetAttribute(xmdfdfldsfey, "Value", "")
							, Utilities.GetAttribute(xmdfdfldsfey, "MetaData")
							, Utilities.GetAttribute(xmdfdfldsfey, "Schema")
							, Utilities.GetAttribute(xmdfdfldsfey, "Xsl")
							, Utilities.GetAttribute(xmdfdfldsfey, "Category"));
						ExportLogActXmlField(constrg, traxrg, traw, Utilities.GetAttribute(xmdfdfldsfey, "Name")
							, Convert.ToBoolean(Utilities.GetAttribute(xmdfdfldsfey, "Hidden"))
							, Convert.ToBoolean(Utilities.GetAttribute(xmdfdfldsfey, "Audit"))
							, Convert.ToBoolean(Utilities.GetAttribute(xmdfdfldsfey, "OnDemand", "False"))
							, Convert.ToBoolean(Utilities.GetAttribute(xmdfdfldsfey, "ActScope", "False"))
							, Utilities.GetAttribute(xmdfdfldsfey, "MetaData")
							, Utilities.GetAttribute(xmdfdfldsfey, "Schema")
							, Utilities.GetAttribute(xmdfdfldsfey, "Xsl")
							, Utilities.GetAttribute(xmdfdfldsfey, "Category"));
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
							Utilities.GetAttribute(popOtucome, "Name"),
							Utilities.GetAttribute(popOtucome, "DisplayName"),
							Utilities.GetAttribute(popOtucome, "Descr")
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
					string tgeowNamxn = Utilities.GetAttribute(line, "Name");
					string ftpfDescr = Utilities.GetAttribute(line, "Descr");
					string NTFYsDoc = Utilities.GetAttribute(line, "MetaData");
					string startActNam = Utilities.GetAttribute(line, "Start");
					string finishActNaame = Utilities.GetAttribute(line, "Finish");
					Guid expErtu = new Guid(Utilities.GetAttribute(line, "Exception", "00000000000000000000000000000000"));
					Guid expPssoInEvtx = expErtu;
					string outcome = Utilities.GetAttribute(line, "Outcome", null);
					if (expErtu == Guid.Empty)
						expPssoInEvtx = defaultExcepOfProcxx;
					Guid lineRule = new Guid(Utilities.GetAttribute(line, "LineRule", "00000000000000000000000000000000"));
					// A line with no exception inherits the process exception, not the one from
					// its start activity.
					int lineId = ExportLine(constrg, traxrg, procBdsfgcd, tgeowNamxn, ftpfDescr, NTFYsDoc, startActNam, finishActNaame, lineRule, expPssoInEvtx, outcome);
					ExportLogLine(constrg, traxrg, lineId, procBdsfgcd, tgeowNamxn, ftpfDescr, NTFYsDoc, startActNam, finishActNaame, Utilities.GetAttribute(line, "Coordinates"), Utilities.GetAttribute(line, "Type"), Utilities.GetAttribute(line, "Lbl"), Utilities.GetAttribute(line, "LblRect"), Utilities.GetAttribute(line, "LblOffset"), Convert.ToBoolean(Utilities.GetAttribute(line, "LblStart", "False")), Convert.ToBoolean(Utilities.GetAttribute(line, "LblPos", "False")), Convert.ToInt32(Utilities.GetAttribute(line, "LblStartOr", "0")), Convert.ToInt32(Utilities.GetAttribute(line, "LblFinishOr", "0")), outcome);
				}
				XmlNode dadaasfdsfsf = proc.SelectSingleNode("DataFields");
				IEnumerator drsssstseg = dadaasfdsfsf.GetEnumerator();
				while (drsssstseg.MoveNext())
				{
					XmlNode data = (XmlNode)drsssstseg.Current;
					ExportProcDataField(constrg, traxrg, procBdsfgcd, Utilities.GetAttribute(data, "Name")
						, Convert.ToBoolean(Utilities.GetAttribute(data, "Hidden"))
						, Convert.ToBoolean(Utilities.GetAttribute(data, "Audit"))
						, Convert.ToBoolean(Utilities.GetAttribute(data, "OnDemand", "False"))
						, Convert.ToInt32(Utilities.GetAttribute(data, "Type"))
						, Utilities.GetAttribute(data, "Value")
						, Utilities.GetAttribute(data, "MetaData")
						, Utilities.GetAttribute(data, "Category"));
					ExportLogProcDataField(constrg, traxrg, procBdsfgcd, Utilities.GetAttribute(data, "Name")
						, Convert.ToBoolean(Utilities.GetAttribute(data, "Hidden"))
						, Convert.ToBoolean(Utilities.GetAttribute(data, "Audit"))
						, Convert.ToBoolean(Utilities.GetAttribute(data, "OnDemand", "False"))
						, Convert.ToInt32(Utilities.GetAttribute(data, "Type"))
						, Utilities.GetAttribute(data, "Value")
						, Utilities.GetAttribute(data, "MetaData")
						, Utilities.GetAttribute(data, "Category"));
				}
				XmlNode xcvdsfsdfxmldatafsdsx = proc.SelectSingleNode("XmlFields");
				drsssstseg = xcvdsfsdfxmldatafsdsx.GetEnumerator();
				while (drsssstseg.MoveNext())
				{
					XmlNode xmldata = (XmlNode)drsssstseg.Current;
					ExportProcXmlField(constrg, traxrg, procBdsfgcd, Utilities.GetAttribute(xmldata, "Name")
						, Convert.ToBoolean(Utilities.GetAttribute(xmldata, "Hidden"))
						, Convert.ToBoolean(Utilities.GetAttribute(xmldata, "Audit"))
						, Convert.ToBoolean(Utilities.GetAttribute(xmldata, "OnDemand", "False"))
						, Utilities.GetAttribute(xmldata, "Value", "")
						, Utilities.GetAttribute(xmldata, "MetaData")
						, Utilities.GetAttribute(xmldata, "Schema")
						, Utilities.GetAttribute(xmldata, "Xsl")
						, Utilities.GetAttribute(xmldata, "Category"));
					ExportLogProcXmlField(constrg, traxrg, procBdsfgcd, Utilities.GetAttribute(xmldata, "Name")
						, Convert.ToBoolean(Utilities.GetAttribute(xmldata, "Hidden"))
						, Convert.ToBoolean(Utilities.GetAttribute(xmldata, "Audit"))
						, Convert.ToBoolean(Utilities.GetAttribute(xmldata, "OnDemand", "False"))
						, Utilities.GetAttribute(xmldata, "MetaData")
						, Utilities.GetAttribute(xmldata, "Schema")
						, Utilities.GetAttribute(xmldata, "Xsl")
						, Utilities.GetAttribute(xmldata, "Category"));
				}
				XmlNode ecavsscaladtssdsssfsx = proc.SelectSingleNode("Escalations");
				// A process with no Escalations node stops its own iteration here. That skips
				// ExportProcWork and the update-mode RemoveProcess for this process, and in
				// single-Proc mode it ends the loop.
				if (ecavsscaladtssdsssfsx == null)
				{
					if (flage)
						break;
					continue;
				}
				IEnumerator evEsdscEsacalatioefdfdsn = ecavsscaladtssdsssfsx.GetEnumerator();
				while (evEsdscEsacalatioefdfdsn.MoveNext())
				{
					XmlNode evEscalatioefdfdsn = (XmlNode)evEsdscEsacalatioefdfdsn.Current;
					Guid coosmsdrsfsdfdfy = new Guid(Utilities.GetAttribute(evEscalatioefdfdsn, "Action", "00000000000000000000000000000000"));
					Guid coossdcgfrsdfsfdy = new Guid(Utilities.GetAttribute(evEscalatioefdfdsn, "Rule", "00000000000000000000000000000000"));
					int evEscvdsad = ExportProcEsc(constrg, traxrg, procBdsfgcd, Utilities.GetAttribute(evEscalatioefdfdsn, "Name"), Utilities.GetAttribute(evEscalatioefdfdsn, "Descr"), Utilities.GetAttribute(evEscalatioefdfdsn, "MetaData"), coossdcgfrsdfsfdy, coosmsdrsfsdfdfy);
					ExportLogProcEsc(constrg, traxrg, evEscvdsad, procBdsfgcd, Utilities.GetAttribute(evEscalatioefdfdsn, "Name"), Utilities.GetAttribute(evEscalatioefdfdsn, "Descr"), Utilities.GetAttribute(evEscalatioefdfdsn, "MetaData"));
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
					Guid strsteGuid = new Guid(Utilities.GetAttribute(layer, "ProcGuid", "00000000000000000000000000000000"));
					int layerId = ExportLayer(constrg, traxrg, Utilities.GetAttribute(layer, "Name"), Utilities.GetAttribute(layer, "Descr"), Utilities.GetAttribute(layer, "MetaData"), Utilities.GetAttribute(layer, "Parent"), strsteGuid);
					XmlNode layerEntryHost = layer.SelectSingleNode("LayerEntries");
					IEnumerator layerEntries = layerEntryHost.GetEnumerator();
					while (layerEntries.MoveNext())
					{
						XmlNode layerEntry = (XmlNode)layerEntries.Current;
						Guid strssCetredentialGuid = new Guid(Utilities.GetAttribute(layerEntry, "CredentialGuid", "00000000000000000000000000000000"));
						Guid layeresaEntryGuid = new Guid(Utilities.GetAttribute(layerEntry, "Guid"));
						ExportLayerEntry(constrg, traxrg, layerId, layeresaEntryGuid, Utilities.GetAttribute(layerEntry, "ExtenderName"), Utilities.GetAttribute(layerEntry, "ExtenderData"), strssCetredentialGuid);
					}
					XmlNode referenceHosfdst = layer.SelectSingleNode("References");
					if (referenceHosfdst != null)
					{
						IEnumerator layerRefs = referenceHosfdst.GetEnumerator();
						while (layerRefs.MoveNext())
						{
							XmlNode layerRef = (XmlNode)layerRefs.Current;
							ExportLayerRef(constrg, traxrg, layerId, Utilities.GetAttribute(layerRef, "Name"), Convert.ToBoolean(Utilities.GetAttribute(layerRef, "GlobalAssemblyCache")), Utilities.GetAttribute(layerRef, "FullName"));
						}
					}
					XmlNode importHossgfst = layer.SelectSingleNode("Imports");
					if (importHossgfst != null)
					{
						IEnumerator imports = importHossgfst.GetEnumerator();
						while (imports.MoveNext())
						{
							XmlNode import = (XmlNode)imports.Current;
							ExportLayerImp(constrg, traxrg, layerId, Utilities.GetAttribute(import, "Name"));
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
					string queNam = Utilities.GetAttribute(queue, "Name");
					string queData = Utilities.GetAttribute(queue, "Data").Trim();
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
					string stNam = Utilities.GetAttribute(stringTable, "Name", naul);
					IEnumerator strings = stringTable.GetEnumerator();
					while (strings.MoveNext())
					{
						XmlNode st = (XmlNode)strings.Current;
						ExportStringTable(constrg, traxrg, stNam, Utilities.GetAttribute(st, "Name"), Utilities.GetAttribute(st, "Value"));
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
					string stNam = Utilities.GetAttribute(stringTable, "Name", naul);
					K2StringTable.RefreshStringTable(stNam, true);
				}
			}
			if (K2Cluster.m_Cluster)
			{
				// processesp is null in single-Proc mode. This loop runs only when a Processes
				// node exists.
				foreach (XmlNode proc in processesp)
				{
					string procNam = Utilities.GetAttribute(proc, "Folder") + @"\" + Utilities.GetAttribute(proc, "Name");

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
