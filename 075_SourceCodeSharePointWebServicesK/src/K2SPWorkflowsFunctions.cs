/*
 * Drives SharePoint workflow instances from XML context data: it starts workflows, applies or
 * queues modifications, alters, completes or redirects tasks, and sets permissions on task items.
 * Methods parse the XML with XPath to find serial numbers, list and item GUIDs and activity IDs,
 * then find the workflow and its tasks through the object model. When a workflow is busy, a task
 * is locked, or no task matches, the work is queued with AddWorkItemForK2WorkflowFailover instead,
 * using a WorkflowData payload built by GetXML. Some entry points log and rethrow failures; others
 * log and swallow them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.Workflow;
using SharePoint = Microsoft.SharePoint;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
	/// <summary>
	/// Every member is static and the only shared values are constants and the thread-culture
	/// property, so calls share nothing but the SharePoint objects passed in.
	/// </summary>
	public class K2SPWorkflowsFunctions
	{
		/// <summary>
		/// These SPException error codes are compared against ErrorCode in the task-altering
		/// methods; a match turns a failed AlterTask into a queued work item instead of an error.
		/// </summary>
		private const int lockedTaskErrorCode = -2146232832;
		/// <summary>
		/// Only TaskCleanup treats this code as retryable, together with the locked code.
		/// </summary>
		private const int saveConflictTaskErrorCode = -2130246326;
		private const int itemDoesNotExistErrorCode = -2130575338;

		/// <summary>
		/// Reads the calling thread's UI culture on each access, so the value follows whichever
		/// culture the current request thread has.
		/// </summary>
		public static CultureInfo CultInfo
		{
			get{return System.Threading.Thread.CurrentThread.CurrentUICulture;}
		}

		/// <summary>
		/// Applies whichever modification is listed first on the workflow, so it relies on the
		/// workflow exposing at least one modification.
		/// </summary>
		[Obsolete]
		public static void ModifyWorkflow(SourceCode.SharePoint.Common.SPObject spObject, string contextData)
		{
			SPWorkflowManager workflowManager = spObject.SPSite.WorkflowManager;
			SPWorkflowModification modification = spObject.SPWorkflow.Modifications[0];
			workflowManager.ModifyWorkflow(spObject.SPWorkflow, modification, contextData);
		}

		/// <summary>
		/// Looks up the modification by GUID and hands the context data straight to the workflow
		/// manager; no state checks happen here, so callers such as the four-GUID overload check
		/// first that the workflow is suspended.
		/// </summary>
		public static void ModifyWorkflow(SourceCode.SharePoint.Common.SPObject spObject, Guid modificationId, string ContextData)
		{
			SPWorkflowManager workflowManager = spObject.SPSite.WorkflowManager;
			SPWorkflowModification modification = spObject.SPWorkflow.Modifications[modificationId];
			workflowManager.ModifyWorkflow(spObject.SPWorkflow, modification, ContextData);
		}

		/// <summary>
		/// Chooses between applying a modification now and queuing it. When the context data marks
		/// the workflow as ending and some tasks are still open, those tasks are queued for
		/// completion first. After that, a busy workflow is queued through ScheduleWorkflow, a
		/// suspended workflow with at least one modification is modified at once through the GUID
		/// overload, and anything else throws. Every exception is logged and rethrown.
		/// </summary>
		public static void ModifyWorkflow(SourceCode.SharePoint.Common.SPObject spObject, Guid workflowInstanceId, Guid modificationId, string ContextData)
		{
			try
			{
				// Busy is sampled once, before any tasks are queued, and that single value decides
				// the branch below.
				bool isWorkflowBusy = SourceCode.SharePoint.Common.Workflow.IsWorkflowBusy(spObject, ContextData);

				// Open tasks are queued for completion only when the workflow is ending; otherwise
				// they are left as they are.
				if (!SourceCode.SharePoint.Common.Workflow.IsAllSPTasksComplete(spObject) &&
					SourceCode.SharePoint.Common.Workflow.IsK2WorkflowEnding(ContextData))
				{
					K2SPWorkflowsFunctions.CompleteAllTasks(spObject, ContextData);
				}

				// The lock flag and internal state are logged before the branch, so a rejected
				// modification can be matched to the state that caused it.
				using (Logger contextLogger = new Logger())
				{
					string logEntry = "K2 Workflow IsLocked: " + spObject.SPWorkflow.IsLocked.ToString() + Environment.NewLine;
					logEntry += "K2 Workflow State: " + spObject.SPWorkflow.InternalState.ToString();
					contextLogger.LogInformation(SourceTypes.BackgroundWork, logEntry);
				}

				if (isWorkflowBusy)
				{
					K2SPWorkflowsFunctions.ScheduleWorkflow(spObject, ContextData);
				}
				else if ((spObject.SPWorkflow.InternalState == SPWorkflowState.Suspended) &&
						((spObject.SPWorkflow.Modifications).Count > 0))
				{
					K2SPWorkflowsFunctions.ModifyWorkflow(spObject, modificationId, ContextData);
				}
				else
					throw new Exception("The SharePoint workflow was not in a valid state to be modified.");
			}
			catch (Exception ex)
			{

				Shared.WriteInfo("ModifyWorkflow", "Error: " + ex.Message);

				// A bare throw keeps the original stack trace for the caller.
				throw;
			}
		}

		/// <summary>
		/// Runs the same decision as the four-GUID overload, then returns an empty string when the
		/// context data marks the workflow as ending, or otherwise the task page URL from
		/// GetWorkflowTaskUrl.
		/// </summary>
		public static string ModifyWorkflow(SourceCode.SharePoint.Common.SPObject spObject, Guid workflowInstanceId, Guid modificationId, string contextData, string metaData)
		{
			try
			{
				K2SPWorkflowsFunctions.ModifyWorkflow(spObject, workflowInstanceId, modificationId, contextData);
				if (SourceCode.SharePoint.Common.Workflow.IsK2WorkflowEnding(contextData))
				{
					return String.Empty;
				}

				return K2SPWorkflowsFunctions.GetWorkflowTaskUrl(spObject, contextData);
			}
			catch (Exception ex)
			{

				Shared.WriteInfo("ModifyWorkflow", "Error: " + ex.Message);

				throw;
			}
		}

		/// <summary>
		/// Always queues the modification without checking the workflow state, then returns the
		/// same result as the five-argument ModifyWorkflow: empty when ending, otherwise the task
		/// URL.
		/// </summary>
		public static string ScheduleModifyWorkflow(SourceCode.SharePoint.Common.SPObject spObject, string contextData)
		{
			try
			{
				K2SPWorkflowsFunctions.ScheduleWorkflow(spObject, contextData);
				if (SourceCode.SharePoint.Common.Workflow.IsK2WorkflowEnding(contextData))
				{
					return String.Empty;
				}

				return K2SPWorkflowsFunctions.GetWorkflowTaskUrl(spObject, contextData);
			}
			catch (Exception ex)
			{

				Shared.WriteInfo("ScheduleModifyWorkflow", "Error: " + ex.Message);

				throw;
			}

		}

		/// <summary>
		/// Builds a WorkflowData payload from the instance ID, the ID of the first listed
		/// modification and the context data. It adds the payload as a work item stamped with the
		/// current UTC time, using the shared work item type and batch IDs, with the workflow
		/// author as creator. Modifications[0] is read both here and in the log message, so the
		/// workflow must have at least one modification.
		/// </summary>
		private static void ScheduleWorkflow(SourceCode.SharePoint.Common.SPObject spObject, string contextData)
		{
			SourceCode.SharePoint.Workflow.WorkflowData workFlowData = new WorkflowData(spObject.SPWorkflow.InstanceId, spObject.SPWorkflow.Modifications[0].Id, contextData);

			SourceCode.SharePoint.Common.Workflow.AddWorkItemForK2WorkflowFailover(spObject,
																				  System.DateTime.UtcNow,
																				  SourceCode.SharePoint.Common.Workflow.WorkItemTypeId,
																				   true,
																				   Guid.Empty,
																				   SourceCode.SharePoint.Common.Workflow.BatchId,
																				   spObject.SPWorkflow.Author,
																				   null,
																				   workFlowData.GetXML(),
																				   Guid.Empty);
			using (Logger logger = new Logger())
			{
				logger.LogInformation(SourceTypes.BackgroundWork, "Adding item to K2SPWorkItemJobDefinition queue. Details: " + Environment.NewLine +
					"WorkflowInstanceId: " + spObject.SPWorkflow.InstanceId + Environment.NewLine +
					"ModificationId: " + spObject.SPWorkflow.Modifications[0].Id + Environment.NewLine +
					"ContextDate: " + contextData);
			}
		}

		/// <summary>
		/// Queues one AlterSPTask work item for each task whose TaskStatus extended property is
		/// missing or is not "Complete" in any letter case; no task is altered directly. For
		/// example, three tasks with statuses Complete, InProgress and none produce two work items.
		/// Each payload carries an empty modification ID plus the task list ID and task item ID, so
		/// the worker can find the task again.
		/// </summary>
		private static void CompleteAllTasks(SourceCode.SharePoint.Common.SPObject spObject, string ContextData)
		{

			foreach (SPWorkflowTask task in spObject.SPWorkflow.Tasks)
			{
				Boolean taskComplete = false;
				Hashtable extProps = SPWorkflowTask.GetExtendedPropertiesAsHashtable(task);
				if (extProps.Contains("TaskStatus"))
				{
					// A missing TaskStatus leaves taskComplete false, so tasks without the
					// property count as open.
					taskComplete = extProps["TaskStatus"].ToString().Equals("Complete", StringComparison.InvariantCultureIgnoreCase);
				}
				if (!taskComplete)
				{
					WorkflowData workFlowData = new WorkflowData(spObject.SPWorkflow.InstanceId, Guid.Empty, String.Empty);
					workFlowData.K2SPWorkItemType = K2SPWorkItemType.AlterSPTask;
					workFlowData.TaskListId = task.ParentList.ID.ToString();
					workFlowData.TaskId = task.ID.ToString();
					workFlowData.ContextData = ContextData;

					SourceCode.SharePoint.Common.Workflow.AddWorkItemForK2WorkflowFailover(spObject,
																						  System.DateTime.UtcNow,
																						  SourceCode.SharePoint.Common.Workflow.WorkItemTypeId,
																						   true,
																						   Guid.Empty,
																						   SourceCode.SharePoint.Common.Workflow.BatchId,
																						   spObject.SPWorkflow.Author,
																						   null,
																						   workFlowData.GetXML(),
																						   Guid.Empty);
				}
			}
		}

		/// <summary>
		/// Returns the text of the first SerialNr element anywhere under the WorkflowData root.
		/// When there is no such element, SelectSingleNode yields null and the InnerText access
		/// throws.
		/// </summary>
		private static string GetSerialNumber(string contextData)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, LoadXml does not fetch external DTDs or entities named in the
			// context data.
			doc.XmlResolver = null;
			doc.LoadXml(contextData);
			return doc.SelectSingleNode("WorkflowData//SerialNr").InnerText.ToString();
		}

		/// <summary>
		/// Builds the address of WorkflowTask.aspx under the web's /_layouts/k2 folder. It appends
		/// the serial number, instance ID, list ID, parent item unique ID and task list ID as query
		/// parameters.
		/// </summary>
		private static string GetWorkflowTaskUrl(SourceCode.SharePoint.Common.SPObject spObject, string contextData)
		{
			try
			{
				string k2sharepointpage = spObject.SPWeb.Url.ToString() + "/_layouts/k2";

				string filters = "/WorkflowTask.aspx?SerialNumber=" + GetSerialNumber(contextData) +
				"&WorkflowInstanceId=" + spObject.SPWorkflow.InstanceId.ToString() +
					"&ListId=" + spObject.SPWorkflow.ListId.ToString() +
					"&ItemId=" + spObject.SPWorkflow.ParentItem.UniqueId.ToString() +
					"&TaskListId=" + spObject.SPWorkflow.TaskListId.ToString();

				return k2sharepointpage + filters;
			}
			catch (Exception ex)
			{
				// Any failure, such as context data with no SerialNr, is logged here, and the
				// method returns a fixed message instead of throwing, so callers receive text
				// rather than a URL.
				Shared.WriteInfo("GetTaskItemUrl", "Error: " + ex.Message);
				return "not defined - error in getting listitem url";
			}
		}

		/// <summary>
		/// Queues an AlterSPTask work item instead of altering the task now. A fresh SPObject is
		/// given the caller's site, web, list, item and workflow, so the queued item records the
		/// same context. When workflowTask is null, which is the case AlterSPTask hits when no
		/// serial number matched, the payload carries no task list or task ID, only the context
		/// data. The method always returns true.
		/// </summary>
		public static bool SheduleAlterSPTask(SourceCode.SharePoint.Common.SPObject spObject, Guid workflowInstanceId, Guid modificationId, string contextData, SPWorkflowTask workflowTask)
		{
			using (SourceCode.SharePoint.Common.SPObject JobObject = new SourceCode.SharePoint.Common.SPObject())
			{
				JobObject.SPSite = spObject.SPSite;
				JobObject.SPWeb = spObject.SPWeb;

				// The list is taken from the item's parent list, so spObject.SPListItem must be
				// set before this call.
				JobObject.SPList = spObject.SPListItem.ParentList;
				JobObject.SPListItem = spObject.SPListItem;
				JobObject.SPWorkflow = spObject.SPWorkflow;

				WorkflowData workFlowData = new WorkflowData(workflowInstanceId, Guid.Empty, contextData);
				workFlowData.K2SPWorkItemType = K2SPWorkItemType.AlterSPTask;
				workFlowData.ContextData = contextData;
				if (workflowTask != null)
				{
					workFlowData.TaskListId = workflowTask.ParentList.ID.ToString();
					workFlowData.TaskId = workflowTask.ID.ToString();
				}

				SourceCode.SharePoint.Common.Workflow.AddWorkItemForK2WorkflowFailover(JobObject,
																					  System.DateTime.UtcNow,
																					  SourceCode.SharePoint.Common.Workflow.WorkItemTypeId,
																					   true,
																					   Guid.Empty,
																					   SourceCode.SharePoint.Common.Workflow.BatchId,
																					   spObject.SPWorkflow.Author,
																					   null,
																					   workFlowData.GetXML(),
																					   Guid.Empty);
			}
			return true;
		}

		/// <summary>
		/// Pushes an outcome from the context data onto the task whose SerialNr extended property
		/// matches the SerialNr under ActInsDestination. It returns true only when AlterTask
		/// succeeds. A busy workflow, a locked task, or no matching task leads to a queued
		/// AlterSPTask work item and a false result. Any other error is logged and also returns
		/// false, without queuing.
		/// </summary>
		public static bool AlterSPTask(SourceCode.SharePoint.Common.SPObject spObject, Guid workflowInstanceId, Guid modificationId, string contextData)
		{
			bool retVal = false;

			try
			{
				bool isSPWorkflowBusyFlag = false;
				SPWorkflowTask stilltask = null;

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(contextData);

				// ActInsDestination must contain ActivityInstanceType, ActionResult and SerialNr
				// children; if one is missing, InnerText on null throws, and the outer catch
				// returns false without queuing.
				XmlNode ActInsDestination = doc.SelectSingleNode("/WorkflowData/ActInsDestination");
				string ActivityInstanceType = ActInsDestination.SelectSingleNode("ActivityInstanceType").InnerText;
				string actionResult = ActInsDestination.SelectSingleNode("ActionResult").InnerText;
				string serialNr = ActInsDestination.SelectSingleNode("SerialNr").InnerText;

				Hashtable SPTaskProperties = new Hashtable();
				// "SingleInstance", in any letter case, writes only ActionResult and ContextData
				// and leaves the task open. Any other value, including an empty one, also writes
				// IsFinish=true and TaskStatus=Complete.
				if (!ActivityInstanceType.Equals("SingleInstance", StringComparison.InvariantCultureIgnoreCase))
				{
					SPTaskProperties["IsFinish"] = "true";
					SPTaskProperties["TaskStatus"] = "Complete";
				}
				SPTaskProperties["ActionResult"] = actionResult;
				SPTaskProperties["ContextData"] = contextData;

				foreach (SPWorkflowTask task in spObject.SPWorkflow.Tasks)
				{
					// Each task visited must have a SerialNr property. A missing key returns null
					// from the Hashtable and ToString throws, which sends control to the outer
					// catch and skips the queue step.
					string taskSerialNr = SPWorkflowTask.GetExtendedPropertiesAsHashtable(task)["SerialNr"].ToString();
					// The comparison is ordinal and case-sensitive. Only the first matching task
					// is handled, because every path inside this block breaks out of the loop.
					if (serialNr.Equals(taskSerialNr))
					{
						Shared.WriteInfo("AlterSPTask", "Start AlterSPTask - Serial: " + taskSerialNr);
						stilltask = task;
						try
						{
							// The busy check comes before AlterTask, so a busy workflow is queued
							// instead of altered.
							if (SourceCode.SharePoint.Common.Workflow.IsSPWorkflowBusy(spObject.SPWorkflow, contextData))
							{
								isSPWorkflowBusyFlag = true;
							}
							else
							{
								SPWorkflowTask.AlterTask(task, SPTaskProperties, true);
								retVal = true;
							}
							break;
						}
						catch (SPException sPException)
						{
							// Only the locked code leads to queuing. Any other SharePoint error
							// code ends the loop with no log entry and no work item.
							if (sPException.ErrorCode == K2SPWorkflowsFunctions.lockedTaskErrorCode)
							{
								Shared.WriteWarning("AlterSPTask", String.Format("Task locked . Adding Task Item:{0} to worklist.", task.ID));
								isSPWorkflowBusyFlag = true;
							}
							break;
						}
						catch (Exception ex)
						{
							Shared.WriteWarning("AlterSPTask", "AlterSPTask Exception: " + ex.ToString());
							break;
						}
					}
				}
				// A null stilltask means no task matched the serial number; the request is still
				// queued, with no task IDs in the payload.
				if (isSPWorkflowBusyFlag || stilltask == null)
				{
					SheduleAlterSPTask(spObject, workflowInstanceId, modificationId, contextData, stilltask);
				}
			}
			catch (Exception ex)
			{
				Shared.WriteError("AlterSPTask", "AlterSPTask Exception: " + ex.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Marks as Complete each open task of the workflow whose ActivityInstanceID extended
		/// property equals the activity ID in the context data. If a matching task is locked or
		/// hits a save conflict, the whole cleanup is queued once, after the loop, through
		/// ScheduleTaskCleanup using the SPObject opened here. Other SharePoint errors are
		/// rethrown; they stop the loop and skip the queue step. Every failure ends in the warning
		/// log at the bottom, so callers never see an exception.
		/// </summary>
		public static void TaskCleanup(SourceCode.SharePoint.Common.SPObject spObject, string contextData)
		{
			try
			{
				string weburl = string.Empty;
				string listid = string.Empty;
				string listitemid = string.Empty;
				string contenttypeid = string.Empty;
				string tasklistid = string.Empty;
				string workflowInstanceId = string.Empty;
				string modificationId = string.Empty;
				string activityBeingCompleted = string.Empty;

				// GetWorkflowData logs and swallows parse errors and leaves unread values empty.
				// Passing an empty string to new Guid then throws, and the error lands in the
				// catch below.
				GetWorkflowData(ref weburl, ref listid, ref listitemid, ref contenttypeid, ref tasklistid, ref workflowInstanceId, ref modificationId, ref activityBeingCompleted, contextData);

				using (SourceCode.SharePoint.Common.SPObject obj = new SourceCode.SharePoint.Common.SPObject())
				{
					// The site and web are opened from the URL in the context data, not taken from
					// any caller object.
					obj.SPSite = new SPSite(weburl);

					obj.SPWeb = obj.SPSite.OpenWeb();

					obj.SPList = obj.SPWeb.Lists[new Guid(tasklistid)];

					SPWorkflow workflow = null;
					bool SheduleToWorker = false;
					// The workflow is found through the list GUID, the item's unique ID and the
					// instance GUID, all taken from the context data.
					if (listid.Length > 0)
					{
						workflow = obj.SPWeb.Lists[new Guid(listid)].GetItemByUniqueId(new Guid(listitemid)).Workflows[new Guid(workflowInstanceId)];
					}
					else
					{
						SPContentType ct = obj.SPWeb.ContentTypes[Int32.Parse(contenttypeid)];
					}

					foreach (SPWorkflowTask task in workflow.Tasks)
					{
						Hashtable extendedData = SPWorkflowTask.GetExtendedPropertiesAsHashtable(task);

						// Each task must carry ActivityInstanceID and SerialNr extended
						// properties. A missing key returns null, and ToString throws, which
						// aborts the whole cleanup into the warning log.
						string activityId = extendedData["ActivityInstanceID"].ToString();
						string serialNr = extendedData["SerialNr"].ToString();


						if (activityId.Equals(activityBeingCompleted))
						{
							Boolean taskComplete = false;
							extendedData = SPWorkflowTask.GetExtendedPropertiesAsHashtable(task);
							if (extendedData.Contains("TaskStatus"))
							{
								taskComplete = extendedData["TaskStatus"].ToString().Equals("Complete", StringComparison.InvariantCultureIgnoreCase);
							}
							if (!taskComplete)
							{
								// Writes Complete into Comments, TaskStatus and Outcome, sets
								// IsFinished, and clears ActionResult.
								Hashtable SPTaskProperties = new Hashtable();
								SPTaskProperties["Comments"] = "Complete";
								SPTaskProperties["TaskStatus"] = "Complete";
								SPTaskProperties["Outcome"] = "Complete";
								SPTaskProperties["IsFinished"] = "true";
								SPTaskProperties["ActionResult"] = String.Empty;

								try
								{
									SPWorkflowTask.AlterTask(task, SPTaskProperties, true);
								}
								catch (SPException sPException)
								{
									Shared.WriteWarning("SPWorkflowTaskCleanup", String.Format("Task locked . Adding Task Item:{0} to worklist.", task.ID));
									// The locked and save-conflict codes only set the flag, so the
									// loop goes on with the remaining tasks. Any other code is
									// rethrown, which stops the loop before the flag is acted on.
									if ((sPException.ErrorCode == K2SPWorkflowsFunctions.lockedTaskErrorCode) ||
										(sPException.ErrorCode == K2SPWorkflowsFunctions.saveConflictTaskErrorCode))
									{
										SheduleToWorker = true;
									}
									else
									{
										throw sPException;
									}
								}
							}
						}

					}
					// The cleanup is queued at most once per call, after every matching task has
					// been tried.
					if (SheduleToWorker)
					{
						ScheduleTaskCleanup(obj, contextData);
					}
				}


			}
			catch (Exception ex)
			{
				Shared.WriteWarning("SPTaskCleanup", "SPWorkflowTaskCleanup: " + ex.ToString());
			}
		}

		/// <summary>
		/// Rebuilds the list, item and workflow on the given SPObject from the IDs in the context
		/// data, overwriting whatever the caller had set. It then queues a TaskCleanup work item
		/// that carries the instance ID, the modification ID and the original context data.
		/// spObject.SPWeb must already be set. Unlike TaskCleanup this method catches nothing, so
		/// an empty or malformed ID reaches the caller as an exception.
		/// </summary>
		public static void ScheduleTaskCleanup(SourceCode.SharePoint.Common.SPObject spObject, string contextData)
		{
			string weburl = string.Empty;
			string listid = string.Empty;
			string listitemid = string.Empty;
			string contenttypeid = string.Empty;
			string tasklistid = string.Empty;
			string workflowInstanceId = string.Empty;
			string modificationId = string.Empty;
			string activityBeingCompleted = string.Empty;

			GetWorkflowData(ref weburl, ref listid, ref listitemid, ref contenttypeid, ref tasklistid, ref workflowInstanceId, ref modificationId, ref activityBeingCompleted, contextData);

			spObject.SPList = spObject.SPWeb.Lists[new Guid(listid)];
			spObject.SPListItem = spObject.SPList.GetItemByUniqueId(new Guid(listitemid));
			spObject.SPWorkflow = spObject.SPListItem.Workflows[new Guid(workflowInstanceId)];

			// new Guid throws on an empty string, so ModificationID must be present and well
			// formed in the context data.
			WorkflowData workFlowData = new WorkflowData(new Guid(workflowInstanceId), new Guid(modificationId), contextData);
			workFlowData.K2SPWorkItemType = K2SPWorkItemType.TaskCleanup;

			SourceCode.SharePoint.Common.Workflow.AddWorkItemForK2WorkflowFailover(spObject,
																				  System.DateTime.UtcNow,
																				  SourceCode.SharePoint.Common.Workflow.WorkItemTypeId,
																				   true,
																				   Guid.Empty,
																				   SourceCode.SharePoint.Common.Workflow.BatchId,
																				   spObject.SPWorkflow.Author,
																				   null,
																				   workFlowData.GetXML(),
																				   Guid.Empty);
		}

		/// <summary>
		/// Older cleanup path driven by an SPData XML document and an activity ID supplied by the
		/// caller. Matching open tasks are altered to Complete. A locked task gets its own
		/// AlterSPTask work item, with an empty modification ID and empty context data. Every error
		/// is logged as a warning and the method never throws.
		/// </summary>
		[Obsolete]
		public static void SPWorkflowTaskCleanup(string ActivityBeingCompleted, string K2IntegrationData)
		{
			try
			{
				string siteUrl = string.Empty;
				string listId = string.Empty;
				string contenttype = string.Empty;
				string itemid = string.Empty;
				string workflowid = string.Empty;
				string tasklistid = string.Empty;

				// The argument count selects the seven-parameter overload. Its positions map to
				// siteUrl, listId, contenttype, itemid, workflowid and tasklistid in that order.
				GetWorkflowData(ref siteUrl, ref listId, ref contenttype, ref itemid, ref workflowid, ref tasklistid, K2IntegrationData);

				using (SPSite spSite = new SPSite(siteUrl))
				{
					using (SPWeb spWeb = spSite.OpenWeb())
					{
						SPWorkflow workflow = null;
						if (listId.Length > 0)
						{
							workflow = spWeb.Lists[new Guid(listId)].GetItemByUniqueId(new Guid(itemid)).Workflows[new Guid(workflowid)];
						}
						else
						{
							SPContentType ct = spWeb.ContentTypes[Int32.Parse(contenttype)];
						}

						SPList taskList = spWeb.Lists[new Guid(tasklistid)];

						Hashtable SPTaskProperties = null;

						string activityInstanceId = string.Empty;

						foreach (SPWorkflowTask task in workflow.Tasks)
						{
							string ActivityId = string.Empty;
							Hashtable extendedData = SPWorkflowTask.GetExtendedPropertiesAsHashtable(task);
							// A task matches on ActivityInstanceID, or on ActivityName when that
							// key is absent. For example, a task with only ActivityName "Approve"
							// matches when ActivityBeingCompleted is "Approve". A task with
							// neither key gets an empty ID and matches only an empty argument.
							if (extendedData.Contains("ActivityInstanceID"))
							{
								ActivityId = extendedData["ActivityInstanceID"].ToString();
							}
							else if (extendedData.Contains("ActivityName"))
							{
								ActivityId = extendedData["ActivityName"].ToString();
							}

							string props = (string)task["ExtendedProperties"];
							if (ActivityId.Equals(ActivityBeingCompleted))
							{
								Boolean taskComplete = false;
								extendedData = SPWorkflowTask.GetExtendedPropertiesAsHashtable(task);
								if (extendedData.Contains("TaskStatus"))
								{
									taskComplete = extendedData["TaskStatus"].ToString().Equals("Complete", StringComparison.InvariantCultureIgnoreCase);
								}
								if (!taskComplete)
								{
									SPTaskProperties = new Hashtable();
									SPTaskProperties["Comments"] = "Complete";
									SPTaskProperties["TaskStatus"] = "Complete";
									SPTaskProperties["Outcome"] = "Complete";
									SPTaskProperties["IsFinished"] = "true";
									SPTaskProperties["ActionResult"] = String.Empty;

									SPListItem taskItem = task;

									try
									{
										SPWorkflowTask.AlterTask(taskItem, SPTaskProperties, true);
									}
									catch (SPException sPException)
									{

										// Only the locked code queues work. Other SharePoint error
										// codes fall through without logging, and the loop moves
										// to the next task.
										if (sPException.ErrorCode == K2SPWorkflowsFunctions.lockedTaskErrorCode)
										{

											Shared.WriteWarning("SPWorkflowTaskCleanup", String.Format("Task locked . Adding Task Item:{0} to worklist.", taskItem.ID));
											using (SourceCode.SharePoint.Common.SPObject spObject = new SourceCode.SharePoint.Common.SPObject())
											{
												spObject.SPSite = spSite;
												spObject.SPWeb = spWeb;

												spObject.SPList = taskList;
												spObject.SPListItem = task;
												spObject.SPWorkflow = workflow;

												// The payload holds only the instance ID and the
												// work item type; the task itself is placed on
												// spObject.SPListItem rather than in the payload.
												WorkflowData workFlowData = new WorkflowData(new Guid(workflowid), Guid.Empty, string.Empty);

												workFlowData.K2SPWorkItemType = K2SPWorkItemType.AlterSPTask;

												SourceCode.SharePoint.Common.Workflow.AddWorkItemForK2WorkflowFailover(spObject,
																									  System.DateTime.UtcNow,
																									  SourceCode.SharePoint.Common.Workflow.WorkItemTypeId,
																									   true,
																									   Guid.Empty,
																									   SourceCode.SharePoint.Common.Workflow.BatchId,
																									   spObject.SPWorkflow.Author,
																									   null,
																									   workFlowData.GetXML(),
																									   Guid.Empty);
											}
										}

									}
									catch (Exception ex)
									{
										Shared.WriteWarning("SPWorkflowTaskCleanup", "SPWorkflowTaskCleanup: " + ex.ToString());
									}
								}
							}

						}
					}
				}
			}
			catch (Exception ex)
			{
				Shared.WriteWarning("SPWorkflowTaskCleanup", "SPWorkflowTaskCleanup: " + ex.ToString());
			}
		}

		/// <summary>
		/// Reads six values from children of the SPData root element. Malformed XML makes LoadXml
		/// throw before the try, so that error reaches the caller. A missing element throws inside
		/// the try and is logged, leaving that value and every later one unchanged; WebURL is read
		/// last.
		/// </summary>
		[Obsolete]
		private static void GetWorkflowData(ref string weburl, ref string listid, ref string contenttypeid, ref string itemid, ref string workflowid, ref string tasklistid, string K2IntegrationData)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(K2IntegrationData);

			try
			{
				Shared.WriteInfo("K2 SharePoint Workflow Integration", "GetWorkflowData: " + Environment.NewLine + K2IntegrationData);

				listid = doc.SelectSingleNode("/SPData/ListId").InnerText;

				contenttypeid = doc.SelectSingleNode("/SPData/ListId").InnerText;

				itemid = doc.SelectSingleNode("/SPData/ItemUniqueId").InnerText;

				workflowid = doc.SelectSingleNode("/SPData/WorkflowId").InnerText;

				tasklistid = doc.SelectSingleNode("/SPData/TaskListId").InnerText;

				weburl = doc.SelectSingleNode("/SPData/WebURL").InnerText;
			}
			catch (Exception ex)
			{
				Shared.WriteInfo("K2 SharePoint Workflow Integration", "GetWorkflowData Exception : " + Environment.NewLine + ex.ToString());
			}
		}

		/// <summary>
		/// Starts, on spObject.SPListItem, the association named by the first ProcessFullName
		/// element in the event data. The whole event data is passed as initiation data, and the
		/// new instance is stored on spObject.SPWorkflow. Before starting, it turns on manual,
		/// asynchronous manual and auto-start flags on the fetched association object. Both catch
		/// blocks rethrow new exceptions that carry only the original message.
		/// </summary>
		public static void StartSPWorkflow(SourceCode.SharePoint.Common.SPObject spObject, string eventData)
		{
			try
			{
				XmlDocument eventdataDoc = new XmlDocument();
				eventdataDoc.XmlResolver = null;
				eventdataDoc.LoadXml(eventData);

				string arg = eventdataDoc.SelectSingleNode("//ProcessFullName").InnerText;

				// The association is looked up by name using the thread's current culture, which
				// can differ from the UI culture that CultInfo returns.
				spObject.SPWorkflowAssociation = spObject.SPList.WorkflowAssociations.GetAssociationByName(arg, System.Globalization.CultureInfo.CurrentCulture);


				spObject.SPWorkflowAssociation.AllowAsyncManualStart = true;
				spObject.SPWorkflowAssociation.AllowManual = true;
				spObject.SPWorkflowAssociation.AutoStartChange = true;
				spObject.SPWorkflowAssociation.AutoStartCreate = true;
				spObject.SPWorkflow = spObject.SPSite.WorkflowManager.StartWorkflow(spObject.SPListItem, spObject.SPWorkflowAssociation, eventData, true);
			}
			catch (System.Net.WebException ex)
			{
				throw new System.Net.WebException(ex.Message);
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}

		/// <summary>
		/// Reassigns the task whose SerialNr matches SerialNo to Destination by setting both
		/// Redirect and AssignedToUser, then reapplies item permissions through
		/// SetPermissionsWithElevatedPrivileges. The workflow is found in the root web of a new
		/// SPSite opened from the caller's site ID, while the permission step uses spObject's own
		/// web. Every error is logged as a warning and none is rethrown.
		/// </summary>
		public static void RedirectWorklistTask(SourceCode.SharePoint.Common.SPObject spObject, string WorkflowGuid, string ListGuid, string Tasklistid, string ItemuniqueGuid, string SerialNo, string Destination, string RedirectDetails)
		{

			try
			{
				string workflowInstanceId = WorkflowGuid;
				string listId = ListGuid;
				string tasklistId = Tasklistid;
				string listItemId = ItemuniqueGuid;
				string serialNr = SerialNo;

				using (SPSite spSite = new SPSite(spObject.SPSite.ID))
				{
					SPWorkflow workflowInstance = spSite.RootWeb.Lists[new Guid(listId)].GetItemByUniqueId(new Guid(listItemId)).Workflows[new Guid(workflowInstanceId)];

					Hashtable SPTaskProperties = null;

					foreach (SPWorkflowTask task in workflowInstance.Tasks)
					{
						string props = (string)task["ExtendedProperties"];
						Hashtable extendedData = SPWorkflowTask.GetExtendedPropertiesAsHashtable(task);
						// Every task needs a SerialNr property. The comparison is ordinal, and the
						// loop continues after a match, so all tasks sharing the serial number are
						// redirected.
						if (extendedData["SerialNr"].ToString().Equals(serialNr))
						{
							SPTaskProperties = new Hashtable();
							SPTaskProperties["Redirect"] = Destination;
							SPTaskProperties["AssignedToUser"] = Destination;
							try
							{
								// A failed alteration is logged, and permissions are not reset
								// for that task.
								SPWorkflowTask.AlterTask(task, SPTaskProperties, true);
							}
							catch (Exception alterEx)
							{
								Shared.WriteWarning("RedirectWorklistTask", "RedirectWorklistTask: " + alterEx.ToString());
								continue;
							}

							// spObject's list, item and workflow are replaced with the redirected
							// workflow, because the permission step reads
							// spObject2.SPWorkflow.Tasks and spObject2.SPList.ID. That step walks
							// every task, not just the redirected one.
							spObject.SPList = spObject.SPWeb.Lists[new Guid(listId)];
							spObject.SPListItem = spObject.SPList.GetItemByUniqueId(new Guid(listItemId));
							spObject.SPWorkflow = spObject.SPListItem.Workflows[new Guid(workflowInstanceId)];

							K2SPWorkflowsFunctions.SetPermissionsWithElevatedPrivileges(spObject, new Guid(tasklistId));
						}
					}
				}
			}
			catch (Exception ex)
			{
				Shared.WriteWarning("RedirectWorklistTask", "RedirectWorklistTask: " + ex.ToString());
			}

		}

		/// <summary>
		/// Parses WorkflowData XML: six values come from the SPWorkflow child element, and
		/// activityBeingCompleted comes from the ID attribute of the Activity element. Any failure,
		/// including malformed XML, is logged and swallowed. Values read before the failure stay
		/// set, and the rest keep the values the caller passed in.
		/// </summary>
		private static void GetWorkflowData(ref string siteUrl, ref string listId, ref string listItemId, ref string contentTypeId, ref string taskListId, ref string workflowInstanceId, ref string modificationId, ref string activityBeingCompleted, string contextData)
		{
			try
			{
				Shared.WriteInfo("K2 SharePoint Workflow Integration", "Get WorkflowData: " + Environment.NewLine + contextData);

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(contextData);

				siteUrl = doc.SelectSingleNode("/WorkflowData/SPWorkflow/SiteUrl").InnerText;
				listId = doc.SelectSingleNode("/WorkflowData/SPWorkflow/ListId").InnerText;
				listItemId = doc.SelectSingleNode("/WorkflowData/SPWorkflow/ListItemId").InnerText;
				taskListId = doc.SelectSingleNode("/WorkflowData/SPWorkflow/TaskListId").InnerText;
				workflowInstanceId = doc.SelectSingleNode("/WorkflowData/SPWorkflow/WorkflowInstanceId").InnerText;
				modificationId = doc.SelectSingleNode("/WorkflowData/SPWorkflow/ModificationID").InnerText;
				// A missing ID attribute makes the indexer return null and InnerText throw, which
				// leaves activityBeingCompleted unchanged.
				activityBeingCompleted = doc.SelectSingleNode("/WorkflowData/Activity").Attributes["ID"].InnerText;

			}
			catch (Exception ex)
			{
				Shared.WriteInfo("K2 SharePoint Workflow Integration", "GetWorkflowData Exception : " + Environment.NewLine + ex.ToString());
			}
		}

		/// <summary>
		/// A linear, case-sensitive search on each field's display title; an empty collection
		/// returns false.
		/// </summary>
		private static bool CheckFieldExists(string fieldTitle, SPFieldCollection spFields)
		{
			foreach (SPField spField in spFields)
			{
				if (fieldTitle == spField.Title)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds any of five fields that is missing by title: ListTitle, K2ServerName and
		/// SharePointIntegrationServiceSiteURL as required text, Folio as optional text, and
		/// MetaDataDetail as an optional note. Existing fields are left untouched, so repeated
		/// calls add nothing.
		/// </summary>
		private static void CheckAllFieldsExist(SPList list)
		{
			SPFieldCollection spFields = list.Fields;

			if (!K2SPWorkflowsFunctions.CheckFieldExists("ListTitle", spFields))
			{

				list.Fields.Add("ListTitle", SPFieldType.Text, true);
			}

			if (!K2SPWorkflowsFunctions.CheckFieldExists("K2ServerName", spFields))
			{

				list.Fields.Add("K2ServerName", SPFieldType.Text, true);
			}

			if (!K2SPWorkflowsFunctions.CheckFieldExists("SharePointIntegrationServiceSiteURL", spFields))
			{

				list.Fields.Add("SharePointIntegrationServiceSiteURL", SPFieldType.Text, true);
			}

			if (!K2SPWorkflowsFunctions.CheckFieldExists("Folio", spFields))
			{

				list.Fields.Add("Folio", SPFieldType.Text, false);
			}

			if (!K2SPWorkflowsFunctions.CheckFieldExists("MetaDataDetail", spFields))
			{

				list.Fields.Add("MetaDataDetail", SPFieldType.Note, false);
			}
		}

		/// <summary>
		/// Inside RunWithElevatedPrivileges, reopens the site and web by ID so that the changes are
		/// made through elevated objects; spObject2 only supplies IDs, the task collection and the
		/// list ID. For each task with a non-empty AssignedToUser, it breaks inheritance on the
		/// task item and grants the assignee, and the Manager when one is set, a single role
		/// definition. A failure in the manager grant is discarded; any other error ends the loop
		/// and is logged as a warning.
		/// </summary>
		public static void SetPermissionsWithElevatedPrivileges(SourceCode.SharePoint.Common.SPObject spObject2, Guid TaskListId)
		{
			SPSecurity.RunWithElevatedPrivileges(delegate()
			{
				try
				{
					using (SourceCode.SharePoint.Common.SPObject spObject = new SourceCode.SharePoint.Common.SPObject())
					{
						spObject.SPSite = new SPSite(spObject2.SPWeb.Site.ID);
						spObject.SPWeb = spObject.SPSite.OpenWeb(spObject2.SPWeb.ID);

						foreach (SPWorkflowTask t in spObject2.SPWorkflow.Tasks)
						{
							Hashtable extendedProps = SPWorkflowTask.GetExtendedPropertiesAsHashtable(t);
							string assignedTo = extendedProps["AssignedToUser"].ToString();
							string managerassignedTo = string.Empty;
							if (assignedTo != string.Empty)
							{
								if (assignedTo.Contains(":"))
								{
									// The value keeps only its second colon-separated segment. For
									// example, "abc:xyz" becomes "xyz", and "a:b:c" becomes "b".
									assignedTo = assignedTo.Split(':')[1];
								}

								// A Manager key must exist whenever AssignedToUser is non-empty;
								// otherwise ToString on null throws and stops the whole loop.
								managerassignedTo = extendedProps["Manager"].ToString();
								spObject.SPList = spObject.SPWeb.Lists[TaskListId];
								SPListItem item = spObject.SPList.GetItemById(t.ID);

								List<WebServices.K2SPObjects.K2SPListItem> K2ListItems = new List<WebServices.K2SPObjects.K2SPListItem>(1);
								WebServices.K2SPObjects.K2SPListItem k2ListItem = WebServices.K2SPObjects.K2SPListItem.CreateObject(item);
								// ParentList is the list of the workflow's item, taken from
								// spObject2, and not the task list; SetListItemPermissions uses
								// its ID to set spObject.SPList.
								k2ListItem.ParentList = K2SPListsFunctions.GetList(spObject, spObject2.SPList.ID, false, false);
								K2ListItems.Add(k2ListItem);

								// EnsureUser resolves the login on the elevated web and adds the
								// user to that web when the user is not already known there.
								SPUser spUser = spObject.SPWeb.EnsureUser(assignedTo);

								WebServices.K2SPObjects.K2SPPrincipal Principal = WebServices.K2SPObjects.K2SPPrincipal.CreateObject(spUser, spUser);

								// The role definition is chosen by the fixed string passed to
								// GetSPRoleDefinitionByName2, and the same array is used for both
								// the assignee and the manager.
								WebServices.K2SPObjects.K2SPRoleDefinition[] RoleDefinitions = {WebServices.K2SPObjects.K2SPRoleDefinition.CreateObject(
				                                                                             K2SPUsersGroupsFunctions.GetSPRoleDefinitionByName2(
				                                                                             spObject, "1073741827"),false,false)
				                                                        };
								// Inheritance is broken without copying the existing assignments,
								// so the item keeps only what SetListItemPermissions adds next.
								item.BreakRoleInheritance(false);

								K2SPWorkflowsFunctions.SetListItemPermissions(item, spObject, K2ListItems,
								  Principal, RoleDefinitions, false);
								try
								{
									if (managerassignedTo != string.Empty)//team task
									{
										Principal = K2SPUsersGroupsFunctions.GetPrincipalFromLoginName(spObject, managerassignedTo);
										K2SPWorkflowsFunctions.SetListItemPermissions(item, spObject, K2ListItems,
										  Principal, RoleDefinitions, false);

									}
								}
								catch
								{
								}
							}
						}
					}

				}
				catch (Exception ex)
				{
					Shared.WriteWarning("SetPermissionsWithElevatedPrivileges", "SetPermissionsWithElevatedPrivileges: " + ex.ToString());
				}
			});
		}

		/// <summary>
		/// Counterpart without elevation: it grants the Contributor typed role definition to each
		/// task's assignee and manager, working on spObject2's web directly. Here the Manager
		/// value, not AssignedToUser, is cut to its second colon-separated segment. The assignee is
		/// resolved with GetPrincipalFromLoginName rather than EnsureUser. There is no outer catch,
		/// so errors outside the manager grant reach the caller.
		/// </summary>
		public static void SetPermissions(SourceCode.SharePoint.Common.SPObject spObject2, Guid TaskListId, string contextData, string SPIntegrationData)
		{
			using (SourceCode.SharePoint.Common.SPObject spObject = new SourceCode.SharePoint.Common.SPObject())
			{
				spObject.SPWeb = spObject2.SPWeb;

				foreach (SPWorkflowTask t in spObject2.SPWorkflow.Tasks)
				{
					Hashtable extendedProps = SPWorkflowTask.GetExtendedPropertiesAsHashtable(t);
					string props = (string)t["ExtendedProperties"];
					string assignedTo = extendedProps["AssignedToUser"].ToString();
					if (assignedTo != string.Empty)
					{

						// A Manager key must exist on every task that has an assignee; otherwise
						// ToString on null throws out of the method.
						string managerassignedTo = extendedProps["Manager"].ToString();
						if (managerassignedTo.Contains(":"))
						{
							managerassignedTo = managerassignedTo.Split(':')[1];
						}

						spObject.SPList = spObject.SPWeb.Lists[TaskListId];
						SPListItem item = spObject.SPList.GetItemById(t.ID);

						List<WebServices.K2SPObjects.K2SPListItem> K2ListItems = new List<WebServices.K2SPObjects.K2SPListItem>(1);
						WebServices.K2SPObjects.K2SPListItem k2ListItem = WebServices.K2SPObjects.K2SPListItem.CreateObject(item);
						k2ListItem.ParentList = K2SPListsFunctions.GetList(spObject, spObject2.SPList.ID, false, false);
						K2ListItems.Add(k2ListItem);

						WebServices.K2SPObjects.K2SPPrincipal Principal = K2SPUsersGroupsFunctions.GetPrincipalFromLoginName(spObject, assignedTo);

						WebServices.K2SPObjects.K2SPRoleDefinition[] RoleDefinitions = {WebServices.K2SPObjects.K2SPRoleDefinition.CreateObject(
				                                                                    K2SPUsersGroupsFunctions.GetSPRoleDefinitionByTypedName(
				                                                                    spObject, "Contributor"),false,false)
				                                                       };
						item.BreakRoleInheritance(false);

						K2SPWorkflowsFunctions.SetListItemPermissions(item, spObject, K2ListItems,
						  Principal, RoleDefinitions, false);
						try
						{
							if (managerassignedTo != string.Empty)//team task
							{
								Principal = K2SPUsersGroupsFunctions.GetPrincipalFromLoginName(spObject, managerassignedTo);
								K2SPWorkflowsFunctions.SetListItemPermissions(item, spObject, K2ListItems,
								  Principal, RoleDefinitions, false);

							}
						}
						catch
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Grants Principal each role definition on item2, once for every entry in K2ListItems. The
		/// principal is resolved by ID only once. An existing user assignment found by
		/// GetSPRoleAssignment gains only the bindings it lacks. With no existing assignment, the
		/// first definition creates one, and the later definitions are bound to that same
		/// assignment, which is then added again. For example, R1 and R2 with no assignment: R1
		/// creates it, and R2 is bound to it. As side effects, spObject.SPList and
		/// spObject.SPListItem are overwritten.
		/// </summary>
		public static void SetListItemPermissions(SPListItem item2, SourceCode.SharePoint.Common.SPObject spObject, List<WebServices.K2SPObjects.K2SPListItem> K2ListItems,
	WebServices.K2SPObjects.K2SPPrincipal Principal, WebServices.K2SPObjects.K2SPRoleDefinition[] RoleDefinitions, bool CopyRoleAssignments)
		{
			SPPrincipal spPrincipal = K2SPUsersGroupsFunctions.GetSPPrincipal(spObject, Principal.ID);
			foreach (WebServices.K2SPObjects.K2SPListItem K2ListItem in K2ListItems)
			{
				spObject.SPList = spObject.SPWeb.Lists[K2ListItem.ParentList.ID];
				spObject.SPListItem = item2;

				SPRoleAssignment roleAssignment = K2SPUsersGroupsFunctions.GetSPRoleAssignment(spObject,
				  WebServices.K2SPObjects.K2SPObjectType.User, spPrincipal.ID);
				// The existing assignment is looked up before inheritance is broken, and
				// CopyRoleAssignments decides whether the inherited entries survive the break.
				spObject.SPListItem.BreakRoleInheritance(CopyRoleAssignments);

				foreach (WebServices.K2SPObjects.K2SPRoleDefinition RoleDefinition in RoleDefinitions)
				{
					SPRoleDefinition spRoleDefinition = K2SPUsersGroupsFunctions.GetSPRoleDefinition(spObject, RoleDefinition.ID);
					if (roleAssignment != null)
					{
						if (spRoleDefinition != null && !roleAssignment.RoleDefinitionBindings.Contains(spRoleDefinition))
						{
							roleAssignment.RoleDefinitionBindings.Add(spRoleDefinition);
							spObject.SPListItem.RoleAssignments.Add(roleAssignment);
						}
					}
					else
					{
						roleAssignment = new SPRoleAssignment(spPrincipal);
						roleAssignment.RoleDefinitionBindings.Add(spRoleDefinition);
						spObject.SPListItem.RoleAssignments.Add(roleAssignment);
					}
				}
			}
		}

		/// <summary>
		/// Hides the list and switches off content types, email assignment, attachments,
		/// deployment, folder creation, minor versions, moderation, versioning, forced checkout and
		/// the quick launch entry. The changes are only made on the list object; list.Update is not
		/// called here.
		/// </summary>
		private static void SetFieldProperties(SPList list)
		{
			list.Hidden = true;
			list.ContentTypesEnabled = false;
			list.EnableAssignToEmail = false;
			list.EnableAttachments = false;
			list.EnableDeployingList = false;
			list.EnableFolderCreation = false;
			list.EnableMinorVersions = false;
			list.EnableModeration = false;
			list.EnableVersioning = false;
			list.ForceCheckout = false;
			list.OnQuickLaunch = false;
		}

		/// <summary>
		/// Grants roleDefId to the single login on the list items handled by
		/// SetPermissionForUsersForListItems. Any negative roleDefId skips the call entirely.
		/// </summary>
		public static void SetOriginatorPermission(
			SourceCode.SharePoint.Common.SPObject spObject,
			string loginName,
			int roleDefId)
		{
			if (roleDefId > -1)
			{
				string[] users = new string[] { loginName };
				K2SPPermissionsFunctions.SetPermissionForUsersForListItems(spObject, users, roleDefId);
			}
		}

		/// <summary>
		/// Same logic as SetOriginatorPermission: a single-user grant, skipped when roleDefId is
		/// negative.
		/// </summary>
		public static void SetParticipantPermission(
			SourceCode.SharePoint.Common.SPObject spObject,
			string loginName,
			int roleDefId)
		{
			if (roleDefId > -1)
			{
				string[] users = new string[] { loginName };
				K2SPPermissionsFunctions.SetPermissionForUsersForListItems(spObject, users, roleDefId);
			}
		}

		/// <summary>
		/// Replaces every user permission on spObject.SPListItem with one grant of roleDefId to the
		/// site group named Viewers. RevokeAllUsersListItemPermissions runs first, then
		/// SetListItemPermissions adds the group. A negative roleDefId skips everything.
		/// </summary>
		public static void SetNonParticipantsPermission(SourceCode.SharePoint.Common.SPObject spObject, int roleDefId)
		{
			if (roleDefId > -1)
			{
				List<WebServices.K2SPObjects.K2SPListItem> K2ListItems = new List<WebServices.K2SPObjects.K2SPListItem>();
				List<WebServices.K2SPObjects.K2SPRoleDefinition> RoleDefinitions = new List<WebServices.K2SPObjects.K2SPRoleDefinition>();
				WebServices.K2SPObjects.K2SPPrincipal Principal = null;

				// The using block disposes spObject.SPSite at the end, so the caller's site object
				// is disposed after this call. spObject.SPWeb is also replaced with a web opened
				// from that site.
				using (spObject.SPSite)
				{
					spObject.SPWeb = spObject.SPSite.OpenWeb();
					SPGroup spGroup = spObject.SPWeb.SiteGroups["Viewers"];
					SPGroup group = spGroup;
					// The group and the role definition are both resolved through the newly opened
					// web, not through any web the caller had set.
					SPRoleDefinition spRoleDef = spObject.SPWeb.RoleDefinitions.GetById(roleDefId);

					K2ListItems.Add(WebServices.K2SPObjects.K2SPListItem.CreateObject(spObject.SPListItem));
					RoleDefinitions.Add(WebServices.K2SPObjects.K2SPRoleDefinition.CreateObject(spRoleDef, false, false));
					Principal = WebServices.K2SPObjects.K2SPPrincipal.CreateObject(group, spGroup);
					K2SPPermissionsFunctions.RevokeAllUsersListItemPermissions(spObject, K2ListItems);

					K2SPPermissionsFunctions.SetListItemPermissions(spObject, K2ListItems, Principal, RoleDefinitions.ToArray(), false);
				}
			}
		}
	}
}
