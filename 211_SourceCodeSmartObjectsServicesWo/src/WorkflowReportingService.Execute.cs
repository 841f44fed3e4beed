/*
 * Runs each service object in the request through a switch on its type. Each case calls either a
 * Svc helper or a List method, and afterwards either a DataTable or a SQL query is published to
 * the host. The choice between the two lives in the _useSqlExecution field, which cases read and
 * overwrite along with base.IsSqlExecute and base.SqlQueryExecute, and that choice carries over
 * from one object to the next. The configured sqlExecute, the user name and the identity container
 * string are resolved once at the top and shared by every case.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
	public sealed partial class WorkflowReportingService : ServiceAssemblyBase, IHostableType
	{
		/// <summary>
		/// Returns nothing. The host sees the outcome only through ServicePackage.ResultTable,
		/// ServicePackage.IsSuccessful, base.IsSqlExecute and base.SqlQueryExecute, all of which
		/// are set inside the loop. An exception from any step reaches the caller with IsSuccessful
		/// already true if an earlier object finished.
		/// </summary>
		public override void Execute()
		{
			// Declared once for the whole call, so a case that does not assign it leaves the
			// previous service object's table in place. That older table is then published again
			// for the current object. It is null until some case assigns it, so a first object
			// that returns no table publishes null in table mode.
			DataTable dataTable = null;
			ServiceAuthenticationInfo serviceAuthentication = base.Service.ServiceConfiguration.ServiceAuthentication;
			// This is the only object that the SQL branch at the end of each pass hands to the
			// host. Cases that write base.SqlQueryExecute.SqlQuery change whatever object that
			// property holds at that moment instead.
			SourceCode.SmartObjects.Services.ServiceSDK.Objects.SqlExecute sqlExecute = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.SqlExecute();
			// GetConfigData fills this object before any case runs. The cases below only set its
			// SqlQuery, so all its other settings come from here.
			GetConfigData(sqlExecute);
			// This name goes unchanged to GetIdentityContainers and, as the user argument, to
			// every List method below.
			string userName = base.Service.ServiceConfiguration.ServiceAuthentication.UserName;
			// Resolved once per call and shared by every service object and List method below.
			// Every report therefore sees the same user name and the same identity container
			// string.
			string identityContainersAsString = GetIdentityContainersAsString(GetIdentityContainers(userName));
			// Objects are handled in order. An exception from any case ends the whole call, and
			// objects not yet reached are not processed.
			foreach (ServiceObject serviceObject in base.Service.ServiceObjects)
			{
				// A C# string switch is ordinal and case-sensitive, so the type must match exactly
				// as written. Both PascalCase and camelCase names are in use here.
				switch (serviceObject.Type)
				{
				// These Svc-based reports dispatch on the first method's name only; any further
				// methods on the object are not looked at. Setting IsSqlExecute before the call
				// puts the Svc into query mode.
				case "UserPerformanceReport":
					// UserPerformanceReport, WorkflowParticipant and WorkflowActivityDestination
					// set the base flag but never copy it into _useSqlExecution. The end of the
					// loop therefore publishes according to whatever the field held before this
					// object. With the field false, the table branch runs and publishes dataTable
					// even though IsSqlExecute is now true.
					base.IsSqlExecute = true;
					// Nothing from this call is stored in dataTable, which keeps the table an
					// earlier object left, or null.
					UserPerformanceSvc.Execute(this, serviceObject.Methods[0].Name);
					break;
				case "WorkflowInstanceReport":
					// The Svc decides the mode itself. Copying base.IsSqlExecute into
					// _useSqlExecution afterwards lets the end of the loop publish either the
					// table or the query according to that decision.
					dataTable = ProcessInstanceSvc.Execute(this, serviceObject.Methods[0].Name);
					_useSqlExecution = base.IsSqlExecute;
					break;
				case "ActivityInstanceReport":
					// The returned table is stored even when the Svc has chosen SQL mode. It is
					// then not published for this object but stays in dataTable, where a later
					// object that produces no table of its own would publish it.
					dataTable = ActivityInstanceSvc.Execute(this, serviceObject.Methods[0].Name);
					_useSqlExecution = base.IsSqlExecute;
					break;
				case "WorkflowParticipant":
					base.IsSqlExecute = true;
					WorkflowParticipantSvc.Execute(this, serviceObject.Methods[0].Name);
					break;
				case "WorkflowActivityDestination":
					base.IsSqlExecute = true;
					WorkflowActivityDestinationSvc.Execute(this, serviceObject.Methods[0].Name);
					break;
				case "WorkflowAggregateReport":
					// WorkflowAggregateReport, UserOverviewReport and WorkflowAction follow the
					// WorkflowInstanceReport pattern: the table goes into dataTable and the mode
					// is copied from the Svc's decision.
					dataTable = WorkflowAggregateSvc.Execute(this, serviceObject.Methods[0].Name);
					_useSqlExecution = base.IsSqlExecute;
					break;
				case "EventInstanceReport":
					// No table is returned by this Svc, so dataTable keeps its earlier value. Only
					// the mode is taken from the Svc.
					EventInstanceSvc.Execute(this, serviceObject.Methods[0].Name);
					_useSqlExecution = base.IsSqlExecute;
					break;
				case "ActivityInstanceDestinationReport":
					// Like EventInstanceReport, this case and the IPC and Escalations cases after
					// it assign no table, so they take only the mode from the Svc.
					ActivityInstanceDestinationSvc.Execute(this, serviceObject.Methods[0].Name);
					_useSqlExecution = base.IsSqlExecute;
					break;
				case "IPCReport":
					// Example: objects [WorkflowInstanceReport returning T1 in table mode,
					// IPCReport in table mode] publish T1 on both passes, because this case leaves
					// dataTable holding T1.
					IPCSvc.Execute(this, serviceObject.Methods[0].Name);
					_useSqlExecution = base.IsSqlExecute;
					break;
				case "EscalationsReport":
					EscalationsSvc.Execute(this, serviceObject.Methods[0].Name);
					_useSqlExecution = base.IsSqlExecute;
					break;
				case "UserOverviewReport":
					dataTable = UserOverviewSvc.Execute(this, serviceObject.Methods[0].Name);
					_useSqlExecution = base.IsSqlExecute;
					break;
				case "WorkflowAction":
					dataTable = WorkflowActionSvc.Execute(this, serviceObject.Methods[0].Name);
					_useSqlExecution = base.IsSqlExecute;
					break;
				case "processData":
					// processData and processDataAudit take only the mode; dataTable is left as it
					// was.
					ProcessDataSvc.Execute(this, serviceObject.Methods[0].Name);
					_useSqlExecution = base.IsSqlExecute;
					break;
				case "processDataAudit":
					ProcessDataAuditSvc.Execute(this, serviceObject.Methods[0].Name);
					_useSqlExecution = base.IsSqlExecute;
					break;
				case "processDefinition":
					// Every method listed on the object must be ListProcessDefinitions, or the
					// call throws and stops. If the name appears more than once, each entry runs
					// and the last table assigned wins.
					foreach (Method method in serviceObject.Methods)
					{
						// Method names are matched with ==, which is ordinal and case-sensitive,
						// so a name that differs only in case falls through to the throw.
						if (method.Name == "ListProcessDefinitions")
						{
							// On the SQL path the List call is made for the query text it leaves
							// in sqlReturnString, which is read on the next line. Its returned
							// table is not used.
							if (_useSqlExecution)
							{
								ListProcessDefinitions(serviceObject, userName, identityContainersAsString);
								// sqlReturnString is set by the List call, so this read must come
								// after it; read any earlier, it would give whatever an earlier
								// List call in this request left there.
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								// Clearing the flag and the pending query makes the host take
								// ResultTable instead of running a query prepared earlier in this
								// call.
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								// In table mode the returned table replaces anything an earlier
								// object left in dataTable.
								dataTable = ListProcessDefinitions(serviceObject, userName, identityContainersAsString);
							}
							// For a matching method, continue skips the throw below.
							continue;
						}
						// The message comes from a resource format that receives the unmatched
						// method name.
						throw new Exception(string.Format(Resources.exProcessDefinition, method.Name));
					}
					// The empty catch swallows any exception from ApplyFilter. A failing filter
					// leaves dataTable unfiltered, and the object is still published and marked
					// successful.
					try
					{
						// Only a table built in memory is filtered. On the SQL path no table is
						// produced for this object.
						if (!_useSqlExecution)
						{
							// The filter always comes from the first method, whichever method
							// produced the table.
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					// Leaves the type switch and goes on to the publishing step, which still runs
					// inside the foreach for this object.
					break;
				case "processSets":
					// processSets mirrors processDefinition. Only ListProcessSets is accepted, the
					// SQL path puts the query text into the local sqlExecute, the table path
					// clears the base flag and the pending query first, and the filter runs only
					// in table mode.
					foreach (Method method2 in serviceObject.Methods)
					{
						if (method2.Name == "ListProcessSets")
						{
							if (_useSqlExecution)
							{
								ListProcessSets(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListProcessSets(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						// Uses the same exProcessDefinition resource message as processDefinition,
						// formatted with the unmatched name.
						throw new Exception(string.Format(Resources.exProcessDefinition, method2.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processOverview":
					foreach (Method method3 in serviceObject.Methods)
					{
						if (method3.Name == "ListProcesses")
						{
							if (_useSqlExecution)
							{
								ListProcesses(serviceObject, userName, identityContainersAsString);
								// This path writes the query text to base.SqlQueryExecute, not to
								// the local sqlExecute.
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListProcesses(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						// This case and the two XML audit cases build their message from
						// exProcessOverview rather than exProcessDefinition.
						throw new Exception(string.Format(Resources.exProcessOverview, method3.Name));
					}
					try
					{
						// This filter has no mode check. In SQL mode it runs on the dataTable an
						// earlier object left, or on null, and the result goes back into
						// dataTable. The SQL branch at the end does not publish it, but a later
						// table-less object in table mode would.
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "processInstance":
					foreach (Method method4 in serviceObject.Methods)
					{
						if (method4.Name == "ListProcessInstances")
						{
							if (_useSqlExecution)
							{
								// The General variant is called here; the process type below maps
								// the same method name to ListProcessInstances instead.
								ListProcessInstancesGeneral(serviceObject, userName, identityContainersAsString);
								// Adds @ViewFlow to the pending query's parameters as well as
								// setting the query text. GetViewFlowValue is evaluated at this
								// point, once per matching method.
								base.SqlQueryExecute.Parameters.Add(new SqlParameter("@ViewFlow", GetViewFlowValue()));
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								// In table mode no @ViewFlow parameter is added, and
								// GetViewFlowValue is not called.
								dataTable = ListProcessInstancesGeneral(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						// The message text is built inline with the method name, rather than taken
						// from Resources.
						throw new Exception("Method '" + method4.Name + "' not implemented for service object type ProcessInstance.");
					}
					try
					{
						// Like the processOverview filter, this runs with no mode check, so it
						// also runs when this object ended in SQL mode.
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "process":
					foreach (Method method5 in serviceObject.Methods)
					{
						if (method5.Name == "ListProcessInstances")
						{
							// This type always runs in table mode, whatever configuration or
							// earlier objects chose. Because _useSqlExecution stays false
							// afterwards, every later object in the same call that checks the
							// field also takes the table path.
							_useSqlExecution = false;
							// Example: with _useSqlExecution true and objects [processInstance,
							// process], the first pass publishes sqlExecute as the query. On the
							// second pass this line drops that query, so the host ends with
							// IsSqlExecute false and process's filtered table in ResultTable.
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessInstances(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception("Method '" + method5.Name + "' not implemented for service object type Process.");
					}
					try
					{
						// The matching method always forces table mode, so this filter always acts
						// on a table produced for this object.
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				// Table-only type; the comment on the "process" case applies here too.
				case "activity":
					foreach (Method method6 in serviceObject.Methods)
					{
						if (method6.Name == "ListActivityInstances")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							// ListActivityInstances serves this type, while activityInstance below
							// maps the same method name to ListActivityInstancesGeneral.
							dataTable = ListActivityInstances(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception("Method '" + method6.Name + "' not implemented for service object type Activity.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "activityInstance":
					foreach (Method method7 in serviceObject.Methods)
					{
						if (method7.Name == "ListActivityInstances")
						{
							if (_useSqlExecution)
							{
								ListActivityInstancesGeneral(serviceObject, userName, identityContainersAsString);
								// Like processInstance, the query text goes to
								// base.SqlQueryExecute, but no @ViewFlow parameter is added here.
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListActivityInstancesGeneral(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method7.Name + "' not implemented for service object type ActivityInstance.");
					}
					try
					{
						// There is no mode check here, so in SQL mode this filters the dataTable
						// left by an earlier object.
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				// Table-only type; the comment on the "process" case applies here too.
				case "event":
					foreach (Method method8 in serviceObject.Methods)
					{
						if (method8.Name == "ListEventInstances")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							// ListEventInstances builds this table; eventInstance below maps the
							// same method name to ListEventInstancesGeneral.
							dataTable = ListEventInstances(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception("Method '" + method8.Name + "' not implemented for service object type Event.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "eventInstance":
					foreach (Method method9 in serviceObject.Methods)
					{
						if (method9.Name == "ListEventInstances")
						{
							if (_useSqlExecution)
							{
								ListEventInstancesGeneral(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListEventInstancesGeneral(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method9.Name + "' not implemented for service object type EventInstance.");
					}
					try
					{
						// The filter has a mode check here, so in SQL mode dataTable stays exactly
						// as the previous object left it.
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processXML":
					foreach (Method method10 in serviceObject.Methods)
					{
						if (method10.Name == "ListProcessXML")
						{
							if (_useSqlExecution)
							{
								// processXML writes its query text to base.SqlQueryExecute,
								// whereas activityData and the cases after it write to the local
								// sqlExecute.
								ListProcessXML(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								// Unlike most neighbouring cases, table mode here does not clear
								// IsSqlExecute or SqlQueryExecute. The end of the loop still
								// publishes ResultTable because _useSqlExecution is false.
								dataTable = ListProcessXML(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method10.Name + "' not implemented for service object type ProcessXML.");
					}
					try
					{
						// Filters only in table mode, the only path that produced a table for this
						// object.
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "activityData":
					foreach (Method method11 in serviceObject.Methods)
					{
						if (method11.Name == "ListActivityData")
						{
							if (_useSqlExecution)
							{
								ListActivityData(serviceObject, userName, identityContainersAsString);
								// Writes the query text to the local sqlExecute, which is handed
								// to the host at the end of the loop.
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								// Table mode here leaves IsSqlExecute and SqlQueryExecute as they
								// were; only _useSqlExecution decides which result is published.
								dataTable = ListActivityData(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method11.Name + "' not implemented for service object type ActivityData.");
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				// activitySlotData, activityXML, activitySlotXML and activityInstanceDestination
				// repeat the activityData pattern. The SQL path writes the local sqlExecute, the
				// table path leaves the base flag and query untouched, and the filter runs only in
				// table mode.
				case "activitySlotData":
					foreach (Method method12 in serviceObject.Methods)
					{
						if (method12.Name == "ListActivitySlotData")
						{
							if (_useSqlExecution)
							{
								ListActivitySlotData(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								dataTable = ListActivitySlotData(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method12.Name + "' not implemented for service object type ActivitySlotData.");
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "activityXML":
					foreach (Method method13 in serviceObject.Methods)
					{
						if (method13.Name == "ListActivityXML")
						{
							if (_useSqlExecution)
							{
								ListActivityXML(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								dataTable = ListActivityXML(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method13.Name + "' not implemented for service object type ActivityXML.");
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "activitySlotXML":
					foreach (Method method14 in serviceObject.Methods)
					{
						if (method14.Name == "ListActivitySlotXML")
						{
							if (_useSqlExecution)
							{
								ListActivitySlotXML(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								dataTable = ListActivitySlotXML(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method14.Name + "' not implemented for service object type ActivitySlotXML.");
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "activityInstanceDestination":
					foreach (Method method15 in serviceObject.Methods)
					{
						if (method15.Name == "ListActivityInstanceDestinations")
						{
							if (_useSqlExecution)
							{
								ListActivityInstanceDestinations(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								dataTable = ListActivityInstanceDestinations(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method15.Name + "' not implemented for service object type ActivityInstanceDestination.");
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				// activityDataAudit, processInstanceAudit and activityInstanceAudit follow
				// activityData on both paths, but their filter has no mode check. In SQL mode it
				// therefore runs on the previous object's dataTable and stores the filtered copy
				// back there.
				case "activityDataAudit":
					foreach (Method method16 in serviceObject.Methods)
					{
						if (method16.Name == "ListActivityDataAudit")
						{
							if (_useSqlExecution)
							{
								ListActivityDataAudit(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								dataTable = ListActivityDataAudit(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method16.Name + "' not implemented for service object type ActivityInstanceDestination.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "processInstanceAudit":
					foreach (Method method17 in serviceObject.Methods)
					{
						if (method17.Name == "ListProcessInstanceAudit")
						{
							if (_useSqlExecution)
							{
								ListProcessInstanceAudit(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								dataTable = ListProcessInstanceAudit(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method17.Name + "' not implemented for service object type ActivityInstanceDestination.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "activityInstanceAudit":
					foreach (Method method18 in serviceObject.Methods)
					{
						if (method18.Name == "ListActivityInstanceAudit")
						{
							if (_useSqlExecution)
							{
								ListActivityInstanceAudit(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								dataTable = ListActivityInstanceAudit(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method18.Name + "' not implemented for service object type ActivityInstanceDestination.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				// The two XML audit types write their query text to base.SqlQueryExecute, clear
				// the base flag and query in table mode, and filter only in table mode.
				case "processInstanceXMLAudit":
					foreach (Method method19 in serviceObject.Methods)
					{
						if (method19.Name == "ListProcessInstanceXMLAudit")
						{
							if (_useSqlExecution)
							{
								ListProcessInstanceXMLAudit(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListProcessInstanceXMLAudit(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessOverview, method19.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "activityInstanceXMLAudit":
					foreach (Method method20 in serviceObject.Methods)
					{
						if (method20.Name == "ListActivityInstanceXMLAudit")
						{
							if (_useSqlExecution)
							{
								ListActivityInstanceXMLAudit(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListActivityInstanceXMLAudit(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessOverview, method20.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				// The three escalation data types match the audit group above: the local
				// sqlExecute on the SQL path, no reset on the table path, and a filter with no
				// mode check.
				case "activityEscalationData":
					foreach (Method method21 in serviceObject.Methods)
					{
						if (method21.Name == "ListActivityEscalationData")
						{
							if (_useSqlExecution)
							{
								ListActivityEscalationData(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								dataTable = ListActivityEscalationData(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method21.Name + "' not implemented for service object type ActivityInstanceDestination.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "eventEscalationData":
					foreach (Method method22 in serviceObject.Methods)
					{
						if (method22.Name == "ListEventEscalationData")
						{
							if (_useSqlExecution)
							{
								ListEventEscalationData(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								dataTable = ListEventEscalationData(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method22.Name + "' not implemented for service object type ActivityInstanceDestination.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "processEscalationData":
					foreach (Method method23 in serviceObject.Methods)
					{
						if (method23.Name == "ListProcessEscalationData")
						{
							if (_useSqlExecution)
							{
								ListProcessEscalationData(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								dataTable = ListProcessEscalationData(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception("Method '" + method23.Name + "' not implemented for service object type ActivityInstanceDestination.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				// processStatistics, activityStatistics and userPerformance mix the patterns. The
				// SQL path writes the local sqlExecute, the table path clears the base flag and
				// query before the call, and the filter has no mode check.
				case "processStatistics":
					foreach (Method method24 in serviceObject.Methods)
					{
						if (method24.Name == "ListProcessStatistics")
						{
							if (_useSqlExecution)
							{
								ListProcessStatistics(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListProcessStatistics(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method24.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				// Graph reports always run in table mode, like the "process" case, and keep table
				// mode in force for later objects in this call.
				case "processStatisticsGraph":
					foreach (Method method25 in serviceObject.Methods)
					{
						// The accepted method name is ListProcessStatisticGraph, while the
						// function called is ListProcessStatisticsGraph; the ordinal match uses
						// the method name exactly as written here.
						if (method25.Name == "ListProcessStatisticGraph")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessStatisticsGraph(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method25.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "activityStatistics":
					foreach (Method method26 in serviceObject.Methods)
					{
						if (method26.Name == "ListActivityStatistics")
						{
							if (_useSqlExecution)
							{
								ListActivityStatistics(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListActivityStatistics(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method26.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				// Same rule as processStatisticsGraph: forced to table mode.
				case "activityStatisticsGraph":
					foreach (Method method27 in serviceObject.Methods)
					{
						if (method27.Name == "ListActivityStatisticsGraph")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListActivityStatisticsGraph(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method27.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "userPerformance":
					foreach (Method method28 in serviceObject.Methods)
					{
						if (method28.Name == "ListUserPerformance")
						{
							if (_useSqlExecution)
							{
								ListUserPerformance(serviceObject, userName, identityContainersAsString);
								sqlExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListUserPerformance(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method28.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				// Same rule as processStatisticsGraph: forced to table mode.
				case "userPerformanceGraph":
					foreach (Method method29 in serviceObject.Methods)
					{
						if (method29.Name == "ListUserPerformanceGraph")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListUserPerformanceGraph(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method29.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				// processInformation, ProcessActivityInstances, ProcessGraph, IntervalGraph and
				// ActivityGraph write their query text to base.SqlQueryExecute, clear the base
				// flag and query in table mode, and filter with no mode check.
				case "processInformation":
					foreach (Method method30 in serviceObject.Methods)
					{
						if (method30.Name == "ListProcessInformation")
						{
							if (_useSqlExecution)
							{
								ListProcessInformation(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListProcessInformation(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method30.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "ProcessActivityInstances":
					foreach (Method method31 in serviceObject.Methods)
					{
						if (method31.Name == "ListProcessActivityInstances")
						{
							if (_useSqlExecution)
							{
								// ProcessActivityInstances calls ListProcessActivityInstances,
								// while the ProcessActivityInstancesAll type maps the same method
								// name to ListProcessActivityInstancesAll.
								ListProcessActivityInstances(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListProcessActivityInstances(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method31.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "ProcessActivityInstancesAll":
					foreach (Method method32 in serviceObject.Methods)
					{
						// This object accepts several method names, each mapped to its own List
						// call, and any other name throws. When several methods are listed they
						// run in order, and the last table assigned is the one published.
						switch (method32.Name)
						{
						case "ListProcessActivityInstances":
							// Here the table branch is tested first with a negated check, while
							// the Graph methods below test SQL mode first and break early. Both
							// shapes give the same result for each mode.
							if (!_useSqlExecution)
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListProcessActivityInstancesAll(serviceObject, userName, identityContainersAsString);
							}
							else
							{
								ListProcessActivityInstancesAll(serviceObject, userName, identityContainersAsString);
								// The same @ViewFlow parameter as in processInstance, added only
								// on the SQL path.
								base.SqlQueryExecute.Parameters.Add(new SqlParameter("@ViewFlow", GetViewFlowValue()));
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							break;
						case "ListProcessActivityInstancesGraph":
							if (_useSqlExecution)
							{
								// On the SQL path the List call is used only for the text it
								// leaves in sqlReturnString. The break skips the table-mode reset
								// that follows.
								ListProcessActivityInstancesAllGraph(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
								break;
							}
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessActivityInstancesAllGraph(serviceObject, userName, identityContainersAsString);
							break;
						case "ListActivityInstancesAllGraph":
							if (_useSqlExecution)
							{
								ListActivityInstancesAllGraph(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
								// This break ends only this arm of the inner switch, not the
								// foreach, so the next listed method still runs.
								break;
							}
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListActivityInstancesAllGraph(serviceObject, userName, identityContainersAsString);
							break;
						case "ListProcessActivityInstancesGraphDuration":
							if (_useSqlExecution)
							{
								ListProcessActivityInstancesAllGraphDuration(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
								break;
							}
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							// The GraphDuration method name maps to
							// ListProcessActivityInstancesAllGraphDuration. Like the other Graph
							// names, it breaks out early on the SQL path, so the reset above is
							// not run there.
							dataTable = ListProcessActivityInstancesAllGraphDuration(serviceObject, userName, identityContainersAsString);
							break;
						case "ListActivityInstancesAll":
							if (!_useSqlExecution)
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListActivityInstancesAll(serviceObject, userName, identityContainersAsString);
							}
							else
							{
								// On the SQL path this method uses ListActivityInstancesAll for
								// the query text.
								ListActivityInstancesAll(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							break;
						default:
							// Any method name not listed above throws with the resource message
							// and stops the whole call.
							throw new Exception(string.Format(Resources.exProcessDefinition, method32.Name));
						}
					}
					// Runs once after all methods, on the last table assigned. Example: methods
					// [ListProcessActivityInstances, ListActivityInstancesAll] in table mode leave
					// the ListActivityInstancesAll table, filtered by the first method's
					// SqlFilter. In SQL mode the filter still runs on the older dataTable.
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "ProcessGraph":
					foreach (Method method33 in serviceObject.Methods)
					{
						if (method33.Name == "ListProcessGraph")
						{
							if (_useSqlExecution)
							{
								ListProcessGraph(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListProcessGraph(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method33.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "IntervalGraph":
					foreach (Method method34 in serviceObject.Methods)
					{
						if (method34.Name == "ListIntervalGraph")
						{
							if (_useSqlExecution)
							{
								ListIntervalGraph(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListIntervalGraph(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method34.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "ActivityGraph":
					foreach (Method method35 in serviceObject.Methods)
					{
						if (method35.Name == "ListActivityGraph")
						{
							if (_useSqlExecution)
							{
								ListActivityGraph(serviceObject, userName, identityContainersAsString);
								base.SqlQueryExecute.SqlQuery = sqlReturnString;
							}
							else
							{
								_useSqlExecution = false;
								base.IsSqlExecute = false;
								base.SqlQueryExecute = null;
								dataTable = ListActivityGraph(serviceObject, userName, identityContainersAsString);
							}
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method35.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				// The remaining types through itemReference all run in table mode unconditionally.
				// Each one clears the flag and the pending query, as the "process" case does.
				case "processActivities":
					foreach (Method method36 in serviceObject.Methods)
					{
						if (method36.Name == "ListProcessActivities")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							// Example: if an earlier object left _useSqlExecution true, this line
							// turns it off for the rest of the call, so a following
							// activityInstance object takes its table path too.
							dataTable = ListProcessActivities(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method36.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "processVersionCount":
					foreach (Method method37 in serviceObject.Methods)
					{
						if (method37.Name == "ListProcessVersionCount")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessVersionCount(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method37.Name));
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "userWorkload":
					foreach (Method method38 in serviceObject.Methods)
					{
						if (method38.Name == "ListUserWorkload")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListUserWorkload(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method38.Name));
					}
					try
					{
						// _useSqlExecution was set to false by the only matching method, so for a
						// recognised method this check passes. An unrecognised name throws before
						// reaching it.
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "userWorkloadDetail":
					foreach (Method method39 in serviceObject.Methods)
					{
						if (method39.Name == "ListUserWorkloadDetail")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListUserWorkloadDetail(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method39.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "userWorkloadMeasure":
					foreach (Method method40 in serviceObject.Methods)
					{
						if (method40.Name == "ListUserWorkloadMeasure")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListUserWorkloadMeasure(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method40.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				// The performance comparison reports are table-only. Each accepts exactly one
				// method name, and any other name throws.
				case "processPerformanceDayOnDay":
					foreach (Method method41 in serviceObject.Methods)
					{
						if (method41.Name == "ListProcessPerformanceDayOnDay")
						{
							// Clearing base.SqlQueryExecute drops any query that an earlier object
							// in this call handed to the host, so after this pass only this table
							// is published.
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessPerformanceDayOnDay(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method41.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processPerformanceWeekOnWeek":
					foreach (Method method42 in serviceObject.Methods)
					{
						if (method42.Name == "ListProcessPerformanceWeekOnWeek")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessPerformanceWeekOnWeek(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method42.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processPerformanceMonthOnMonth":
					foreach (Method method43 in serviceObject.Methods)
					{
						if (method43.Name == "ListProcessPerformanceMonthOnMonth")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessPerformanceMonthOnMonth(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method43.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processPerformanceYearOnYear":
					foreach (Method method44 in serviceObject.Methods)
					{
						if (method44.Name == "ListProcessPerformanceYearOnYear")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessPerformanceYearOnYear(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method44.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processPerformanceDayOnDayActivity":
					foreach (Method method45 in serviceObject.Methods)
					{
						if (method45.Name == "ListProcessPerformanceDayOnDayActivity")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessPerformanceDayOnDayActivity(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method45.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processPerformanceWeekOnWeekActivity":
					foreach (Method method46 in serviceObject.Methods)
					{
						if (method46.Name == "ListProcessPerformanceWeekOnWeekActivity")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessPerformanceWeekOnWeekActivity(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method46.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processPerformanceMonthOnMonthActivity":
					foreach (Method method47 in serviceObject.Methods)
					{
						if (method47.Name == "ListProcessPerformanceMonthOnMonthActivity")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessPerformanceMonthOnMonthActivity(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method47.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processPerformanceYearOnYearActivity":
					foreach (Method method48 in serviceObject.Methods)
					{
						if (method48.Name == "ListProcessPerformanceYearOnYearActivity")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessPerformanceYearOnYearActivity(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method48.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processPerformanceDayOnDayDetail":
					foreach (Method method49 in serviceObject.Methods)
					{
						if (method49.Name == "ListProcessPerformanceDayOnDayDetail")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessPerformanceDayOnDayDetail(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method49.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processPerformanceWeekOnWeekDetail":
					foreach (Method method50 in serviceObject.Methods)
					{
						if (method50.Name == "ListProcessPerformanceWeekOnWeekDetail")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessPerformanceWeekOnWeekDetail(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method50.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processPerformanceMonthOnMonthDetail":
					foreach (Method method51 in serviceObject.Methods)
					{
						if (method51.Name == "ListProcessPerformanceMonthOnMonthDetail")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessPerformanceMonthOnMonthDetail(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method51.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "processPerformanceYearOnYearDetail":
					foreach (Method method52 in serviceObject.Methods)
					{
						if (method52.Name == "ListProcessPerformanceYearOnYearDetail")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListProcessPerformanceYearOnYearDetail(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method52.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				// The worklist statistics reports are table-only and follow the same single-method
				// rule.
				case "worklistStatistics":
					foreach (Method method53 in serviceObject.Methods)
					{
						if (method53.Name == "ListWorklistStatistics")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListWorklistStatistics(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method53.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				case "worklistStatisticsItems":
					foreach (Method method54 in serviceObject.Methods)
					{
						if (method54.Name == "ListWorklistStatisticsItems")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListWorklistStatisticsItems(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception(string.Format(Resources.exProcessDefinition, method54.Name));
					}
					try
					{
						if (!_useSqlExecution)
						{
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
					}
					catch
					{
					}
					break;
				// The workflow status reports are table-only. Their filter runs without a mode
				// check, since the method has just forced table mode.
				case "workflowStatus":
					foreach (Method method55 in serviceObject.Methods)
					{
						if (method55.Name == "ListWorkflowStatus")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListWorkflowStatus(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception("Method '" + method55.Name + "' not implemented for service object type ListWorkflowStatus.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "workflowProcessStatus":
					foreach (Method method56 in serviceObject.Methods)
					{
						if (method56.Name == "ListWorkflowProcessStatus")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListWorkflowProcessStatus(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception("Method '" + method56.Name + "' not implemented for service object type WorkflowProcessStatus.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "workflowDestinationStatus":
					foreach (Method method57 in serviceObject.Methods)
					{
						if (method57.Name == "ListWorkflowDestinationStatus")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListWorkflowDestinationStatus(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception("Method '" + method57.Name + "' not implemented for service object type WorkflowDestinationStatus.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "workflowActivityStatus":
					foreach (Method method58 in serviceObject.Methods)
					{
						if (method58.Name == "ListWorkflowActivityStatus")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListWorkflowActivityStatus(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception("Method '" + method58.Name + "' not implemented for service object type WorkflowActivityStatus.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "workflowEventStatus":
					foreach (Method method59 in serviceObject.Methods)
					{
						if (method59.Name == "ListWorkflowEventStatus")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListWorkflowEventStatus(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception("Method '" + method59.Name + "' not implemented for service object type WorkflowEventStatus.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "workflowPriority":
					foreach (Method method60 in serviceObject.Methods)
					{
						if (method60.Name == "ListWorkflowPriority")
						{
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListWorkflowPriority(serviceObject, userName, identityContainersAsString);
							continue;
						}
						throw new Exception("Method '" + method60.Name + "' not implemented for service object type ActivityInstanceDestination.");
					}
					try
					{
						dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
					}
					catch
					{
					}
					break;
				case "itemReference":
					// This type accepts four method names, and each one returns a table.
					foreach (Method method61 in serviceObject.Methods)
					{
						switch (method61.Name)
						{
						case "ListProcessInstanceIDs":
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							// Each of the four names replaces dataTable. With two methods listed,
							// only the second table reaches the publishing step, though the first
							// was filtered as well.
							dataTable = ListProcessInstanceIDs(serviceObject, userName, identityContainersAsString);
							// The break leaves only the inner switch, so the filter that follows
							// still runs for this method.
							break;
						case "ProcessInstanceIDsString":
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ProcessInstanceIDsString(serviceObject, userName, identityContainersAsString);
							break;
						case "ListPrimaryProcessInstanceIDs":
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = ListPrimaryProcessInstanceIDs(serviceObject, userName, identityContainersAsString);
							break;
						case "PrimaryProcessInstanceIDsString":
							_useSqlExecution = false;
							base.IsSqlExecute = false;
							base.SqlQueryExecute = null;
							dataTable = PrimaryProcessInstanceIDsString(serviceObject, userName, identityContainersAsString);
							break;
						default:
							// An unknown name throws before the filter step, so tables assigned by
							// earlier methods in this loop are not published.
							throw new Exception("Method '" + method61.Name + "' not implemented for service object type ItemReference.");
						}
						// Here the filter runs inside the loop, straight after each method, rather
						// than once after all methods. It still takes SqlFilter from the first
						// method, so every table is filtered by that one filter.
						try
						{
							// The empty catch skips a failing filter, and the loop moves on to the
							// next method with the unfiltered table.
							dataTable = ApplyFilter(dataTable, serviceObject.Methods[0].SqlFilter);
						}
						catch
						{
						}
					}
					// Leaves the type switch and goes on to the publishing step below.
					break;
				}
				// This runs once per service object, inside the loop. With several objects, each
				// pass overwrites ResultTable or SqlQueryExecute, and the last object decides what
				// the host receives. A Type that matches no case reaches here without any error,
				// using whatever mode and table earlier passes left behind.
				if (!_useSqlExecution)
				{
					// In table mode this is dataTable as the case left it, possibly filtered.
					base.ServicePackage.ResultTable = dataTable;
				}
				else
				{
					// Keeps IsSqlExecute in step with the field, because the table-mode branches
					// above clear it.
					base.IsSqlExecute = true;
					// Hands the host the sqlExecute object that GetConfigData configured at the
					// top of this method. Cases that write to sqlExecute.SqlQuery supply its query
					// text through this assignment.
					base.SqlQueryExecute = sqlExecute;
				}
				// This is set after each object rather than once at the end. If a later object
				// throws, the flag has already been set by the earlier ones.
				base.ServicePackage.IsSuccessful = true;
			}
		}
	}
}
