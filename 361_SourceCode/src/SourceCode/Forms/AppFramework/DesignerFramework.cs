/*
 * Collects designer items (SmartObjects, views, forms, style profiles, workflows and categories)
 * from several management clients and turns them into lists, tree-node XML or grid XML for the
 * designer UI. Each client is created lazily and wired to the one connection that the Connection
 * getter takes from the forms manager supplied by ConnectionClass, so the first client touched
 * opens the shared connection for the rest. Query methods build filter Criteria, fall back to the
 * current user when none is given and pass the explorers they get to XML writers. Mixed-item
 * methods gather each kind whose designer is switched on in app settings, then sort by the user's
 * tree settings or by modified date. Grid output asks the authorization client for rights on every
 * item and its category in one call and turns the returned bit masks into Can* attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using SourceCode.Categories.Client;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.DesignerMetadata;
using SourceCode.Forms.Management.Filters;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Management;
using Expression = SourceCode.Forms.Management.Filters.Expression;
using PropertyExpression = SourceCode.Forms.Management.Filters.PropertyExpression;
using SourceCode.WebDesigner.Management;
using Newtonsoft.Json;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Rendering.Web;
using System.IdentityModel.Policy;
using System.Xml;
using System.Xml.Xsl;
using SourceCode.Framework.Client;
using SourceCode.Authorization;
using SourceCode.Authorization.Client;
using SourceCode.Authorization.Interfaces;
using SourceCode.Authorization.Common;
using SourceCode.Designer.Client;
using System.Configuration;
using System.Web;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Forms.Utilities.DataAccess;
using SourceCode.Forms.AppFramework.ControlCreation;
using SourceCode.Forms.Theming;
using SourceCode.Forms.Utilities.Icons;
using SourceCode.Forms.Utilities.Validation;

namespace SourceCode.Forms.AppFramework
{
	/// <summary>
	/// Holds per-instance state: the lazily built clients and the cached current user live as long
	/// as the instance, so one instance reuses a single connection and one user lookup across all
	/// of its calls.
	/// </summary>
	public class DesignerFramework
	{
		/// <summary>
		/// Assigned only inside the Connection getter, from the forms manager's own connection;
		/// every other client property copies this value into its own Connection.
		/// </summary>
		private BaseAPIConnection _connection;
		private CategoryServer _categoryClient;
		/// <summary>
		/// Filled by the Connection getter from ConnectionClass the first time the connection is
		/// needed, so once the connection exists the FormsManager getter finds this already set and
		/// skips its own construction branch.
		/// </summary>
		private FormsManager _formsManager;
		private SmartObjectManagementServer _smartObjectManager;
		private BeltaTiaManagementClient _beltaTiaManager;
		private WorkflowManagementServer _workflowManager;

		/// <summary>
		/// Cached account name of the signed-in user; stays null until CurrentUser is first read.
		/// </summary>
		private string _currentUser;

		/// <summary>
		/// Default size of the "recent" lists, and the number of entries UpdateRecentUserCategories
		/// keeps in the stored recent-category list.
		/// </summary>
		private const int RecentItemCount = 20;

		/// <summary>
		/// Class identifiers combined with an object name or category path to build the
		/// authorization lookup keys in ListToGridData; each kind of item is paired with its own
		/// identifier, and category paths always use ClassId_Category.
		/// </summary>
		System.Guid ClassId_Category = new System.Guid("2872142E-25DF-4DB9-B80E-A72DF8235E9C");
		System.Guid ClassId_SmartObject = new System.Guid("3EDB0C3C-07E2-45A8-B254-C62ADA5FF90F");
		System.Guid ClassId_View = new System.Guid("45D0BFEE-408F-4762-B971-4270B980B279");
		System.Guid ClassId_Form = new System.Guid("2AC3C9A9-B07D-4678-A657-90DA8405BD7E");
		System.Guid ClassId_StyleProfile = new System.Guid("8ADC16C9-DF81-4665-AEDB-BD8CFA775429");


		/// <summary>
		/// Lazily takes the forms manager from ConnectionClass and adopts that manager's
		/// connection, so the forms manager and every client created later share one connection.
		/// </summary>
		private BaseAPIConnection Connection
		{
			get
			{
				if (null == _connection)
				{
					// Setting _formsManager here as well as _connection keeps the FormsManager
					// property from building a second manager after the connection has been
					// obtained.
					_formsManager = ConnectionClass.GetFormsManager();
					_connection = this._formsManager.Connection;
				}

				return _connection;
			}
		}

		/// <summary>
		/// Created on first use and bound to the shared connection; used for the category managers
		/// and explorers in the breadcrumb and category-item methods.
		/// </summary>
		private CategoryServer CategoryClient
		{
			get
			{
				if (_categoryClient == null)
				{
					_categoryClient = new CategoryServer();
					_categoryClient.Connection = Connection;
				}

				return _categoryClient;
			}
		}

		/// <summary>
		/// Client for the framework-method calls that return process lists as JSON text; created on
		/// first use on the shared connection.
		/// </summary>
		private BeltaTiaManagementClient BeltaTiaManager
		{
			get
			{
				if (null == _beltaTiaManager)
				{
					_beltaTiaManager = new BeltaTiaManagementClient();
					_beltaTiaManager.Connection = Connection;
				}
				return _beltaTiaManager;
			}
		}

		/// <summary>
		/// Workflow management client used for deployed process sets and version lists; created on
		/// first use on the shared connection.
		/// </summary>
		private WorkflowManagementServer WorkflowManager
		{
			get
			{
				if(_workflowManager == null)
				{
					_workflowManager = new WorkflowManagementServer();
					_workflowManager.Connection = Connection;
				}
				return _workflowManager;
			}
		}

		/// <summary>
		/// Looked up once from ConnectionClass and cached; if the lookup returns null nothing is
		/// cached and the next read asks again.
		/// </summary>
		public string CurrentUser
		{
			get
			{
				if (_currentUser == null)
				{
					_currentUser = ConnectionClass.GetCurrentUser();
				}

				return _currentUser;
			}
		}

		/// <summary>
		/// SmartObject management client, created on first use on the shared connection.
		/// </summary>
		private SmartObjectManagementServer SmartObjectManager
		{
			get
			{
				if (_smartObjectManager == null)
				{
					_smartObjectManager = new SmartObjectManagementServer();
					_smartObjectManager.Connection = Connection;
				}

				return _smartObjectManager;
			}
		}

		/// <summary>
		/// When the Connection getter has already run, it has filled _formsManager, so this branch
		/// only runs on an instance whose connection has not been opened yet.
		/// </summary>
		private FormsManager FormsManager
		{
			get
			{
				if (_formsManager == null)
				{
					_formsManager = new FormsManager();
					_formsManager.Connection = Connection;
				}

				return _formsManager;
			}
		}


		#region SmartObjects

		/// <summary>
		/// A SmartObject can carry several types, so this is a membership test over the Types
		/// collection rather than an equality check; it returns false for an empty collection and
		/// stops at the first Internal match.
		/// </summary>
		public bool IsInternalSO(SmartObjectInfo so)
		{
			bool result = false;
			foreach (SmartObjectInfoType type in so.Types)
			{
				if (type == SmartObjectInfoType.Internal)
				{
					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Same membership scan as IsInternalSO, looking for the System type; an object can be both
		/// System and Internal, and callers test for Internal first where both matter.
		/// </summary>
		public bool IsSystemSO(SmartObjectInfo so)
		{
			bool result = false;
			foreach (SmartObjectInfoType type in so.Types)
			{
				if (type == SmartObjectInfoType.System)
				{
					result = true;
					break;
				}
			}

			return result;
		}

		#endregion

		#region Categories

		/// <summary>
		/// Backing field for the CategoryHelper property; the helper is built on the shared
		/// connection.
		/// </summary>
		private CategoryHelper _categoryHelper;

		/// <summary>
		/// Lazily creates the category helper on the shared connection; it resolves category ids,
		/// paths and CategoryHelper.Category objects for the recent, breadcrumb and delete methods.
		/// </summary>
		private CategoryHelper CategoryHelper
		{
			get
			{
				if (_categoryHelper == null)
				{
					_categoryHelper = new CategoryHelper(Connection);
				}
				return _categoryHelper;
			}
		}

		/// <summary>
		/// Cached list of system category paths, filled from app settings on first use; later
		/// changes to the setting are not seen by this instance.
		/// </summary>
		private List<string> _systemCategories;

		/// <summary>
		/// Splits the semicolon-separated setting into paths. With the setting absent the coalesce
		/// gives an empty string, and splitting that yields a list with one empty entry. For
		/// example "System;System\Shared" becomes two entries.
		/// </summary>
		private List<string> SystemCategories
		{
			get
			{
				if (_systemCategories == null)
				{
					_systemCategories = new List<string>((ConfigurationManager.AppSettings["Forms.Designer.SystemCategories"] ?? "").Split(';'));
				}
				return _systemCategories;
			}
		}

		/// <summary>
		/// Exact, case-sensitive match of the whole path against the configured list; a sub-path of
		/// a system category does not match unless it is listed itself.
		/// </summary>
		public bool IsSystemCategory(string path)
		{
			return SystemCategories.Contains(path);
		}
		#endregion

		#region Workflows

		/// <summary>
		/// With a positive count it calls the per-limit service method with user and count;
		/// otherwise it calls the per-user method with the user alone. The JSON text returned is
		/// deserialized into ProcessInfo objects and sorted oldest-modified first. An empty user
		/// falls back to CurrentUser.
		/// </summary>
		private List<ProcessInfo> GetUserProcesses(string user, int count = 0)
		{
			if (string.IsNullOrEmpty(user))
			{
				user = CurrentUser;
			}

			List<ProcessInfo> list = new List<ProcessInfo>(0);
			
			// Both the method name and the argument array depend on count, so the service receives
			// either two arguments (user, count) or one (user), matching the method chosen.
			object values = BeltaTiaManager.ExecuteFrameworkMethod(FrameworkMethodInfoConstants.Hosts.SmartForms, FrameworkMethodInfoConstants.Id.Process, FrameworkMethodInfoConstants.ClassId.Processdataservice, (count > 0 ? FrameworkMethodInfoConstants.Method.GetProcessesPerLimit : FrameworkMethodInfoConstants.Method.GetProcessesPerUser), string.Empty, (count > 0 ? new object[] { user, count } : new object[] { user }));
			string tmpJSON = values.ToString();
			list.AddRange(JsonConvert.DeserializeObject<List<ProcessInfo>>(tmpJSON));
			
			// Sorts in place by ModifiedDate ascending, so the oldest change comes first;
			// mixed-item callers re-sort with their own comparers afterwards.
			list.Sort(delegate(ProcessInfo x, ProcessInfo y)
				{
					return x.ModifiedDate.CompareTo(y.ModifiedDate);
				});
			return list;
		}

		/// <summary>
		/// Always passes CurrentUser; a count of 0 selects the per-user service method with no
		/// limit.
		/// </summary>
		public List<ProcessInfo> GetUserProcesses(int count = 0)
		{
			return GetUserProcesses(CurrentUser, count);
		}

		/// <summary>
		/// Uses RecentItemCount, so the per-limit service method is asked for at most 20 processes.
		/// </summary>
		private List<ProcessInfo> GetRecentUserProcesses(string user)
		{
			return GetRecentUserProcesses(user, RecentItemCount);
		}

		/// <summary>
		/// Recent processes come from the same per-limit call as user processes; no separate
		/// recency order is applied here beyond the ModifiedDate sort.
		/// </summary>
		private List<ProcessInfo> GetRecentUserProcesses(string user, int count)
		{
			return GetUserProcesses(user, count);
		}

		/// <summary>Gets the Process Info</summary>
		/// <param name="systemName">The System Name of the process</param>
		/// <returns>ProcessInfo object of the process</returns>
		public ProcessInfo GetProcess(string systemName)
		{
			List<ProcessInfo> list = new List<ProcessInfo>(0);
			if(!list.Any())
			{
				// Looks the name up through the per-names service method; the single name is
				// wrapped in a string array because that method takes a list of names.
				list = JsonConvert.DeserializeObject<List<ProcessInfo>>(this.BeltaTiaManager.ExecuteFrameworkMethod(FrameworkMethodInfoConstants.Hosts.SmartForms, FrameworkMethodInfoConstants.Id.Process, FrameworkMethodInfoConstants.ClassId.Processdataservice, FrameworkMethodInfoConstants.Method.GetProcessesPerNames, string.Empty, new object[] { new string[] { systemName } }).ToString());
				// When the service returns no match, falls back to the deployed process set from
				// workflow management and converts it with ProcessInfoJSON, whose result always
				// has Id 0; returns null when neither source knows the name.
				if(!list.Any())
				{
					ProcessSet process = WorkflowManager.GetProcSet(systemName);
					if(process != null)
					{
						return DesignerFramework.ProcessInfoJSON(process);
					}
					return null;
				}
			}
			// The first entry is returned when the service reports more than one match.
			return list[0];
		}

		/// <summary>
		/// GetProcessDefinitionPerVersion
		/// </summary>
		/// <param name="processId"></param>
		/// <param name="processVersion"></param>
		/// <returns>IProcessDefinition</returns>
		public SourceCode.Designer.Client.IProcessInfo GetProcessDefinitionPerVersion(int processId, string processVersion)
		{
			// Passes straight through to the management client; the version string is handed on
			// unchanged.
			return BeltaTiaManager.GetProcessDefinitionPerVersion(processId, processVersion);
		}

		/// <summary>Gets the Process Info</summary>
		/// <param name="systemName">The System Name of the process</param>
		/// <returns>ProcessInfo object of the process</returns>
		public ProcessInfo GetDeployedProcess(string systemName)
		{
			// Skips the process data service and reads only the deployed process set, so the
			// returned ProcessInfo is always built by ProcessInfoJSON with Id 0, not locked and
			// not legacy.
			var process = WorkflowManager.GetProcSet(systemName);
			if (process != null)
			{
				return DesignerFramework.ProcessInfoJSON(process);
			}
			return null;
		}

		/// <summary>Gets the Process Info</summary>
		/// <param name="ID">The process ID</param>
		/// <returns>ProcessInfo object of the process</returns>
		public ProcessInfo GetProcess(int ID)
		{
			List<ProcessInfo> list = new List<ProcessInfo>(0);
			
			// Uses the per-ids service method with a one-element id array and parses the JSON list
			// it returns.
			list = JsonConvert.DeserializeObject<List<ProcessInfo>>(BeltaTiaManager.ExecuteFrameworkMethod(FrameworkMethodInfoConstants.Hosts.SmartForms, FrameworkMethodInfoConstants.Id.Process, FrameworkMethodInfoConstants.ClassId.Processdataservice, FrameworkMethodInfoConstants.Method.GetProcessesPerIds, string.Empty, new object[] { new int[] { ID } }).ToString());

			// Returns the first match, or null when the service knows no process with that id.
			if (list.Any())
			{
				return list[0];
			}
			return null;
		}
		
		/// <summary>Gets the Process Info</summary>
		/// <param name="ID">The process ID</param>
		/// <returns>ProcessInfo object of the process</returns>
		public List<ProcessHistoryInfo> GetProcessHistory(int ID)
		{
			List<ProcessHistoryInfo> list = new List<ProcessHistoryInfo>(0);
			
			// Fetches history through the per-ids history method, again wrapping the single id in
			// an array.
			list = JsonConvert.DeserializeObject<List<ProcessHistoryInfo>>(BeltaTiaManager.ExecuteFrameworkMethod(FrameworkMethodInfoConstants.Hosts.SmartForms, FrameworkMethodInfoConstants.Id.Process, FrameworkMethodInfoConstants.ClassId.Processdataservice, FrameworkMethodInfoConstants.Method.GetProcessHistoryPerIds, string.Empty, new object[] { new int[] { ID } }).ToString());

			// An empty history comes back as null rather than as an empty list, so callers must
			// check for null.
			if (list.Any())
			{
				return list;
			}
			return null;
		}

		/// <summary>Gets the Process info for a Array of Ids</summary>
		public string GetNonLegacyProcessInfoList(int[] ids)
		{
			// A null or empty id array returns an empty string without calling the service, not an
			// empty Workflows element.
			if (ids == null || ids.Length == 0)
            {
                return String.Empty;
            }

			List<ProcessInfo> list = new List<ProcessInfo>(0);
			
			object result = BeltaTiaManager.ExecuteFrameworkMethod(FrameworkMethodInfoConstants.Hosts.SmartForms, FrameworkMethodInfoConstants.Id.Process, FrameworkMethodInfoConstants.ClassId.Processdataservice, FrameworkMethodInfoConstants.Method.GetProcessesPerIds, string.Empty, new object[] { ids });
			// Parses the JSON list from the per-ids service call before handing it to the shared
			// XML writer.
			list.AddRange(JsonConvert.DeserializeObject<List<ProcessInfo>>(result.ToString()));

			return GetProcessInfoList(list);
		}

		/// <summary>
		/// Writes one Workflow element per process inside a Workflows root, carrying id, version,
		/// names, status, created and modified details, share type, lock holder and legacy flag.
		/// Input order is kept.
		/// </summary>
		public string GetProcessInfoList(List<ProcessInfo> processes)
		{
			StringBuilder sb = new StringBuilder();
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				writer.WriteStartElement("Workflows");
                foreach (var workflow in processes)
                {
                    writer.WriteStartElement("Workflow");
					writer.WriteAttributeString("ID", workflow.Id.ToString());
					writer.WriteAttributeString("Version", workflow.Version);
                    // Workflows in this list are never flagged as system objects, so IsSystem is
                    // always "false".
                    writer.WriteAttributeString("IsSystem", false.ToString().ToLowerInvariant());
                    // The short name is the text after the last backslash. LastIndexOf returns -1
                    // when there is none, so +1 starts at 0 and the whole name is kept;
                    // "Dept\HR\Leave" becomes "Leave" and "Leave" stays "Leave".
                    writer.WriteElementString("Name", workflow.Name.Substring(workflow.Name.LastIndexOf(@"\") + 1));
                    writer.WriteElementString("SystemName", workflow.Name);
                    writer.WriteElementString("Description", workflow.Description);
                    writer.WriteElementString("Status", workflow.Status);
					writer.WriteStartElement("Modified");
					// "g" gives a culture-dependent short date and time for display, while
					// DateValue uses the round-trip "o" format so clients can parse and sort it.
					writer.WriteAttributeString("Date", workflow.ModifiedDate.ToString("g"));
					writer.WriteAttributeString("DateValue", workflow.ModifiedDate.ToString("o"));
					// If no display name is found for the account, the raw account name is written
					// instead; either way it is HTML-encoded before going into the CDATA section.
					string modifiedBy = ConnectionClass.GetUserDisplayName(workflow.ModifiedBy);
					writer.WriteCData(HttpUtility.HtmlEncode((modifiedBy != null ? modifiedBy : workflow.ModifiedBy)));
					writer.WriteEndElement();
					writer.WriteStartElement("Created");
					writer.WriteAttributeString("Date", workflow.CreatedDate.ToString("g"));
					writer.WriteAttributeString("DateValue", workflow.CreatedDate.ToString("o"));
					string createdBy = ConnectionClass.GetUserDisplayName(workflow.CreatedBy);
					writer.WriteCData(HttpUtility.HtmlEncode((createdBy != null ? createdBy : workflow.CreatedBy)));
					writer.WriteEndElement();
					writer.WriteElementString("ShareType", workflow.ShareType.GetHashCode().ToString());
					
					// A locked workflow gets a LockedBy element whose self attribute says whether
					// the current user holds the lock (case-insensitive match) and whose CDATA is
					// the holder's display name; an unlocked one gets an empty LockedBy element,
					// so the element is always present.
					if (workflow.IsLocked)
					{
						writer.WriteStartElement("LockedBy");
						writer.WriteAttributeString("self", String.Equals(CurrentUser, workflow.LockedBy, StringComparison.InvariantCultureIgnoreCase).ToString().ToLower());
						writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(workflow.LockedBy)));
						writer.WriteEndElement();
					}
					else
					   writer.WriteElementString("LockedBy", string.Empty);

					writer.WriteElementString("Legacy", workflow.Legacy.ToString());
					
					writer.WriteEndElement();
                }
				writer.WriteEndElement();
            }

			// Logs the whole XML at debug level, so large lists produce large log entries.
			Forms.Utilities.Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetProcessInfoList", String.Format("Return '{0}'", sb.ToString()), LogType.Debug);
           
			return sb.ToString();
		}
        
		/// <summary>
		/// Writes one tree node per process; menuContext is copied onto every node. When expose is
		/// set, forms for all processes are fetched in one batched call first and used to mark
		/// nodes that have children. includeNodes decides whether the nodes are wrapped in a nodes
		/// element or written as siblings with no wrapper.
		/// </summary>
		public string GetProcessInfoTreeData(List<ProcessInfo> processes, bool expose, bool includeNodes, string menuContext)
        {
            StringBuilder sb = new StringBuilder();

            //gets a dictionary with all the forms for the processes
			Dictionary<string, Dictionary<System.Guid, FormInfo>> formsForProcesses = null;
			// The form lookup only runs when expose is set, so without it no node gets a
			// haschildren attribute.
			if (expose) 
			{
				List<string> processNames = new List<string>(processes.Count);
                foreach (var workflow in processes)
                {
					processNames.Add(workflow.Name);
				}
				formsForProcesses = this.GetFormsForProcesses(processNames);
			}

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
                if (includeNodes)
                {
					writer.WriteStartElement("nodes");
                }

                foreach (var workflow in processes)
                {
					// output data for tree xml
					writer.WriteStartElement("node");
					writer.WriteAttributeString("id", workflow.Id.ToString());
					writer.WriteAttributeString("text", workflow.Name.Substring(workflow.Name.LastIndexOf(@"\") + 1));
					writer.WriteAttributeString("name", workflow.Name);
                    writer.WriteAttributeString("description", workflow.Description);
                    writer.WriteAttributeString("datatype", "workflow");
                    writer.WriteAttributeString("icon", "workflow");
                    writer.WriteAttributeString("type", "workflow");
                    writer.WriteAttributeString("menuContext", menuContext);
					writer.WriteAttributeString("sharetype", workflow.ShareType.GetHashCode().ToString());
					writer.WriteAttributeString("systemname", workflow.Name);

					//has forms binded to the process
					if (expose && formsForProcesses != null)
					{
						Dictionary<Guid, FormInfo> forms = null;
						formsForProcesses.TryGetValue(workflow.Name, out forms);
						if (forms != null && forms.Count > 0)
						{
							writer.WriteAttributeString("haschildren", "true");
						}
					}
                    
                    // Locked nodes show "self" for the current user or the holder's HTML-encoded
                    // display name; unlocked nodes still get an empty lockedby attribute, so the
                    // attribute is always present.
                    if (workflow.IsLocked)
                    {
						writer.WriteAttributeString("lockedby", HttpUtility.HtmlEncode(String.Equals(CurrentUser, workflow.LockedBy, StringComparison.InvariantCultureIgnoreCase) ? "self" : ConnectionClass.GetUserDisplayName(workflow.LockedBy)));
                    }
                    else
						writer.WriteAttributeString("lockedby", String.Empty);

					writer.WriteAttributeString("legacy", workflow.Legacy.ToString());
					

					writer.WriteEndElement();
				}

                if (includeNodes)
                {
					writer.WriteEndElement();
                }
			}

			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetProcessInfoTreeData", String.Format("Return '{0}'", sb.ToString()), LogType.Debug);
            return sb.ToString();
		}

		/// <summary>Gets the Process info for a Array of Ids</summary>
		public string GetNonLegacyProcessInfoTreeData(int[] ids, bool expose, bool includeNodes, string menuContext)
		{
			// A null or empty id array returns an empty string, without a nodes wrapper even when
			// includeNodes is set.
			if (ids == null || ids.Length == 0)
            {
                return String.Empty;
            }

			List<ProcessInfo> list = new List<ProcessInfo>(0);
			
			// All ids go to the service in one per-ids call, and the parsed list keeps the order
			// the service returns.
			object result = BeltaTiaManager.ExecuteFrameworkMethod(FrameworkMethodInfoConstants.Hosts.SmartForms, FrameworkMethodInfoConstants.Id.Process, FrameworkMethodInfoConstants.ClassId.Processdataservice, FrameworkMethodInfoConstants.Method.GetProcessesPerIds, string.Empty, new object[] { ids });
			list.AddRange(JsonConvert.DeserializeObject<List<ProcessInfo>>(result.ToString()));

			return GetProcessInfoTreeData(list, expose, includeNodes, menuContext);
		}

		/// <summary>
		/// Looks up the process's category id first because the delete method takes it together
		/// with the id and the current account. The service reply is converted to text: an empty
		/// reply counts as success and any text as failure.
		/// </summary>
		public bool DeleteProcess(int processID)
		{
			int catId = CategoryHelper.GetProcessCategoryId(processID);

			if (String.IsNullOrEmpty(this.BeltaTiaManager.ExecuteFrameworkMethod(FrameworkMethodInfoConstants.Hosts.SmartForms, FrameworkMethodInfoConstants.Id.Process, FrameworkMethodInfoConstants.ClassId.Processdataservice, FrameworkMethodInfoConstants.Method.DeleteProcessById, string.Empty, new object[] { processID, ConnectionClass.GetCurrentUser(), catId }).ToString()))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Resolves the name through GetProcess(string), so the process data service is tried first
		/// and the deployed process set second; an unknown name returns false without calling
		/// delete.
		/// </summary>
		public bool DeleteProcess(string processName)
		{
			ProcessInfo process = GetProcess(processName);
			if (process != null)
			{
				return DeleteProcess((int)process.Id);
			}
			return false;
		}

		#endregion

		#region Smart Forms

		/// <summary>Gets the SmartForms that belong to the current user.  Gets SmartForms that the user owns, modified or created.</summary>
		/// <returns>FormExplorer object contain the SmartForms as a MemberCollection</returns>
		public FormExplorer GetUserForms(int count)
		{
			// Passes a null user, which GetUserForms(string, int) replaces with CurrentUser.
			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetUserForms count", String.Format("count={0}", count), LogType.Trace);
			return GetUserForms(null, count);
		}

		/// <summary>Gets the SmartForms that belong to the supplied user.  Gets SmartForms that the user owns, modified or created.</summary>
		/// <param name="user">The User's account name including domain</param>
		/// <returns>FormExplorer object contain the SmartForms as a MemberCollection</returns>
		public FormExplorer GetUserForms(string user)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetUserForms User", String.Format("count={0}", user), LogType.Trace);
			// A count of 0 is passed straight into the criteria's page size; how the forms manager
			// treats a page size of 0 decides how many forms come back.
			return GetUserForms(user, 0);
		}

		/// <summary>Gets the SmartForms that belong to the supplied user.  Gets SmartForms that the user owns, modified or created.</summary>
		/// <param name="user">The User's account name including domain</param>
		/// <param name="count">The maxmum number of forms that need to be returned</param>
		/// <returns>FormExplorer object contain the SmartForms as a MemberCollection</returns>
		public FormExplorer GetUserForms(string user, int count)
		{
			// Builds Hidden != true AND (created by OR modified by OR owned by the user), sorts by
			// display name ascending and uses count as the page size. Only when CurrentUser is
			// also empty does the user clause drop out, leaving the hidden filter alone.
			if (string.IsNullOrEmpty(user))
			{
				user = CurrentUser;
			}

			// Include
			Expression excLabels = new NotEquals(new PropertyExpression(FilterProperty.Hidden), new ValueExpression(true));

			// Filter
			Criteria criteria = null;
			// After the fallback to CurrentUser the user can only still be empty if the
			// current-user lookup itself gave nothing back.
			if (!string.IsNullOrEmpty(user))
			{
				ValueExpression userFilterValue = new ValueExpression(user);
				Expression filterCreatedBy = new Equals(new PropertyExpression(FilterProperty.CreateUser), userFilterValue);
				Expression filterModifiedBy = new Equals(new PropertyExpression(FilterProperty.ModifyUser), userFilterValue);
				Expression filterOwner = new Equals(new PropertyExpression(FilterProperty.Owner), userFilterValue);
				Expression condition = new Or(filterCreatedBy, filterModifiedBy, filterOwner);
				Expression all = new And(excLabels, condition);
				criteria = new Criteria(All: all);
			}
			else
			{
				criteria = new Criteria(All: excLabels);
			}
			// Ordering is done by the forms manager through the sorter; this method does not
			// reorder the explorer it gets back.
			criteria.Sorters.Add(new Sorter(SortProperty.DisplayName, SortDirection.Ascending));
			
			// Paging
			criteria.PageSize = count;

			FormExplorer explorer = FormsManager.GetForms(criteria);
			return explorer;
		}

		/// <summary>Gets the SmartForms that belong to the current user.  Gets SmartForms that the user owns, modified or created.</summary>
		/// <returns>FormExplorer object contain the SmartForms as a MemberCollection</returns>
		public FormExplorer GetRecentUserForms(int count)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetRecentUserForms count", String.Format("count={0}", count), LogType.Trace);
			// A null user becomes CurrentUser in the two-argument overload.
			return GetRecentUserForms(null, count);
		}

		/// <summary>Gets the SmartForms that have been recently opened by the user. Obsolete SmartForms are not included.</summary>
		/// <param name="count">The maxmum number of forms that need to be returned</param>
		/// <returns>FormExplorer object contain the SmartForms as a MemberCollection</returns>
		public FormExplorer GetRecentUserForms(string user)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetRecentUserForms user", String.Format("count={0}", user), LogType.Trace);
			// Uses RecentItemCount, so at most 20 forms are requested.
			return GetRecentUserForms(user, RecentItemCount);
		}

		/// <summary>Gets the SmartForms that have been recently opened by the user. Obsolete SmartForms are not included.</summary>
		/// <param name="user">The User's account name including domain</param>
		/// <param name="count">The maxmum number of forms that need to be returned</param>
		/// <returns>FormExplorer object contain the SmartForms as a MemberCollection</returns>
		public FormExplorer GetRecentUserForms(string user, int count)
		{
			// Unlike GetUserForms, this filters on IsLabel == false instead of Hidden, drops the
			// owner clause (creator or modifier only) and sorts by LastOpenDate descending, so the
			// most recently opened forms come first. The count goes into the Criteria constructor.
			if (string.IsNullOrEmpty(user))
			{
				user = CurrentUser;
			}

			Criteria criteria = null;

			// Filter
			Expression notLabel = new Equals(new PropertyExpression(FilterProperty.IsLabel), new ValueExpression(false));
			if (!string.IsNullOrEmpty(user))
			{
				ValueExpression userFilterValue = new ValueExpression(user);
				Expression filterCreatedBy = new Equals(new PropertyExpression(FilterProperty.CreateUser), userFilterValue);
				Expression filterModifiedBy = new Equals(new PropertyExpression(FilterProperty.ModifyUser), userFilterValue);
				Expression condition = new Or(filterCreatedBy, filterModifiedBy);
				Expression all = new And(notLabel, condition);
				criteria = new Criteria(count, 0, all);
			}
			else
			{
				criteria = new Criteria(count, 0, notLabel);
			}
			criteria.Sorters.Add(new Sorter(SortProperty.LastOpenDate, SortDirection.Descending));

			FormExplorer result = FormsManager.GetForms(criteria);
			// The null-conditional operators let the log line run even when the result or its
			// Forms collection is null.
			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetRecentUserForms user count", String.Format("Return result.Forms.Count:{0}", result?.Forms?.Count), LogType.Trace);
			return result;
		}
        
		/// <summary>
        /// Gets the forms for a process.
        /// Will return a dictionary with the processNames as a key and a dictionary with the forms as a value.
        /// </summary>
        /// <param name="processName">The the process name the forms is associated with.</param>
        /// <returns></returns>
        public Dictionary<string, Dictionary<System.Guid, FormInfo>> GetFormsForProcess(string processName)
        {
            // Wraps the single name in an array; the result is still keyed by process name, so a
            // caller reads the single entry by that name.
            return GetFormsForProcesses(new string[] { processName });
        }

        /// <summary>
        /// Gets the forms for a the processes.
        /// Will return a dictionary with the processNames as a key and a dictionary with the forms as a value.
        /// </summary>
        /// <param name="processNames">The process names the forms is associated with.</param>
        /// <returns></returns>
        public Dictionary<string, Dictionary<System.Guid, FormInfo>> GetFormsForProcesses(IEnumerable<string> processNames)
        {
			// Sends the names to the forms manager in batches of 1000 and merges the results into
			// one dictionary keyed case-insensitively by legacy process name, with each inner
			// dictionary keyed by form Guid. An empty sequence makes no call and returns an empty
			// dictionary; a null one is rejected by ThrowHelper.
			ThrowHelper.CheckNull(nameof(processNames), processNames);

            Dictionary<string, Dictionary<System.Guid, FormInfo>> result = new Dictionary<string, Dictionary<System.Guid, FormInfo>>(StringComparer.OrdinalIgnoreCase);
            var processNamesList = processNames.ToList();
            // The loop runs while the batch start is below the count: 2500 names give i = 0, 1 and
            // 2 with batches of 1000, 1000 and 500, and i = 3 stops because 3000 is not below
            // 2500.
            for (int i = 0; i * 1000 < processNamesList.Count; i++)
            {
                var currentProcessNames = processNamesList.Skip(i * 1000).Take(1000);
                // Each batch becomes one Or with an Equals predicate per name, ANDed below with
                // the non-label filter.
                Or processesCondition = new Or();
                foreach (var item in currentProcessNames)
                {
                    processesCondition.Predicates.Add(new Equals(new PropertyExpression(FilterProperty.LegacyProcessName), new ValueExpression(item)));
                }

                Equals isNotLabel = new Equals(new PropertyExpression(FilterProperty.IsLabel), new ValueExpression(false));
                Expression condition = new And(isNotLabel, processesCondition);
                Criteria criteria = new Criteria(All: condition);
                // Grouping by legacy process name makes each returned group key the process name
                // that the result dictionary is keyed on.
                criteria.Groupers.Add(new Grouper(GroupProperty.LegacyProcessName));
                foreach (var group in this.FormsManager.GetForms(criteria).Groups.ToArray())
                {
                    foreach (var form in group.Members.ToArray())
                    {
                        // Groups from later batches, or keys that differ only in case, merge into
                        // the same inner dictionary; a form met twice keeps the last FormInfo seen
                        // for its Guid.
                        if (!result.ContainsKey(group.Key))
                        {
                            result[group.Key] = new Dictionary<System.Guid, FormInfo> { { form.Guid, form } };
                        }
                        else
                        {
                            result[group.Key][form.Guid] = form;
                        }
                    }
                }
            }
            return result;
        }

		/// <summary>Converts a FormExplorer object to an XML string with the form names.</summary>
		/// <returns>a string of name of forms in the form explorer</returns>
		public string	GetSmartFormInfoList()
		{
			Expression filter = new Equals(new PropertyExpression(FilterProperty.IsLabel), new ValueExpression(false));
			Criteria criteria = new Criteria(All: filter);
			criteria.Sorters.Add(new Sorter(SortProperty.DisplayName, SortDirection.Ascending));
			FormExplorer explorer = FormsManager.GetForms(criteria);
			return this.GetSmartFormInfoList(explorer);
		}

		
		/// <summary>
		/// Gets the SmartFormInfoList
		/// </summary>
		/// <param name="guids">The GUID for the SmartForm to filter the request</param>
		/// <param name="systemObjects">Return system object(s) if true</param>
		/// <returns>string of XML</returns>
		public string	GetSmartFormInfoList(System.Guid[] guids, bool systemObjects)
		{
			// A null or empty Guid array returns an empty string without querying.
			if (guids == null || guids.Length == 0)
            {
                return String.Empty;
            }

			// Builds one Equals per Guid, ORed together and ANDed with the non-label filter, so
			// only the requested forms come back; the ids go in one query without batching.
			List<LogicalExpression> guidExpressions = new List<LogicalExpression>(guids.Length);
			Expression filterNotLabel = new Equals(new PropertyExpression(FilterProperty.IsLabel), new ValueExpression(false));
			foreach (System.Guid guid in guids)
			{
				var valueExpression = new ValueExpression(guid);
				LogicalExpression guidExpression = new Equals(new PropertyExpression(FilterProperty.Guid), valueExpression);
				guidExpressions.Add(guidExpression);
			}
			
			Expression all = new Or(guidExpressions.ToArray());
			Criteria criteria = new Criteria(All: new And(filterNotLabel, all));
			criteria.Sorters.Add(new Sorter(SortProperty.DisplayName, SortDirection.Ascending));

			FormExplorer explorer = FormsManager.GetForms(criteria);
			return this.GetSmartFormInfoList(explorer, systemObjects);
		}


		/// <summary>Converts a FormExplorer object to an XML string with the form names.</summary>
		/// <returns>a string of name of forms in the form explorer</returns>
		public string GetSmartFormInfoList(FormExplorer explorer, bool systemObjects)
		{
			StringBuilder sb = new StringBuilder();

			// Writes a Forms root with one Form element per included form, holding counts,
			// identity, version, system flag, names, check-out status and created and modified
			// details.
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				writer.WriteStartElement("Forms");

				foreach (FormInfo formInfo in explorer.Forms)
				{
					// Equivalent to !IsSystem || systemObjects: non-system forms are always
					// written and system forms only when the flag is set.
					if (!formInfo.IsSystem || (formInfo.IsSystem && systemObjects))
					{
						
						writer.WriteStartElement("Form");
						writer.WriteAttributeString("ParameterCount", formInfo.Parameters.Count.ToString());
						writer.WriteAttributeString("StateCount", formInfo.States[0].States.Count.ToString()); // The first state collection is the root states collection, which only has one state, the parent of all other states in the form.
						writer.WriteAttributeString("Guid", formInfo.Guid.ToString().ToLower());
						// Formats the version with exactly one decimal place, so a version of 3 is
						// written as "3.0".
						writer.WriteAttributeString("Version", formInfo.Version.ToString("0.0"));
						writer.WriteAttributeString("IsSystem", formInfo.IsSystem.ToString().ToLower());

						writer.WriteElementString("Name", formInfo.Name);
						writer.WriteElementString("DisplayName", formInfo.DisplayName);
						writer.WriteElementString("Description", formInfo.Description);

						// The Status element is always written; its self attribute and CDATA text
						// appear only for checked-out forms, and CheckedOutByText is used as a
						// format string whose {0} receives the encoded display name of whoever
						// holds the form.
						writer.WriteStartElement("Status");
						if (formInfo.IsCheckedOut)
						{
							writer.WriteAttributeString("self", (String.Equals(CurrentUser, formInfo.CheckedOutBy, StringComparison.InvariantCultureIgnoreCase).ToString().ToLower()));
							writer.WriteCData(String.Format(Resources.CommonActions.CheckedOutByText, HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(formInfo.CheckedOutBy))));
						}
						writer.WriteEndElement();
						
						writer.WriteStartElement("Modified");
						writer.WriteAttributeString("Date", formInfo.ModifiedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", formInfo.ModifiedDate.ToString("o"));
						writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(formInfo.ModifiedBy)));
						writer.WriteEndElement();
						writer.WriteStartElement("Created");
						writer.WriteAttributeString("Date", formInfo.CreatedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", formInfo.CreatedDate.ToString("o"));
						writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(formInfo.CreatedBy)));
						writer.WriteEndElement();
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}

			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetSmartFormInfoList explorer systemObjects", String.Format("Return {0}", sb.ToString()), LogType.Debug);
			return sb.ToString();
		}

		/// <summary>
		/// Includes system forms by passing systemObjects = true.
		/// </summary>
		public string GetSmartFormInfoList(FormExplorer explorer)
		{
			return GetSmartFormInfoList(explorer, true);
		}

		/// <summary>
		/// A null or empty Guid array returns an empty string, even when includeNodes is set;
		/// otherwise it queries the listed non-label forms sorted by display name.
		/// </summary>
		public string GetSmartFormInfoTreeData(System.Guid[] guids, bool exposeViews, bool includeNodes, string menuContext)
		{
			if(guids == null || guids.Length == 0)
            {
                return String.Empty;
            }

			List<LogicalExpression> guidExpressions = new List<LogicalExpression>(0);

			Expression filterNotLabel = new Equals(new PropertyExpression(FilterProperty.IsLabel), new ValueExpression(false));
			foreach(System.Guid guid in guids)
			{
				var valueExpression = new ValueExpression(guid);
				LogicalExpression guidExpression = new Equals(new PropertyExpression(FilterProperty.Guid), valueExpression);
				guidExpressions.Add(guidExpression);
			}

			Expression all = new Or(guidExpressions.ToArray());
			Criteria criteria = new Criteria(All: new And(filterNotLabel, all));
			criteria.Sorters.Add(new Sorter(SortProperty.DisplayName, SortDirection.Ascending));

			FormExplorer explorer = FormsManager.GetForms(criteria);
			return this.GetSmartFormInfoTreeData(explorer, exposeViews, includeNodes, menuContext);
		}

		/// <summary>
		/// Writes one read-only tree node per form. When exposeViews is set, the views for all
		/// forms and the form-to-process links are each fetched once up front, and a node gets
		/// haschildren if it has bound views or at least one linked process.
		/// </summary>
		public string GetSmartFormInfoTreeData(FormExplorer explorer, bool exposeViews, bool includeNodes, string menuContext)
		{
			StringBuilder sb = new StringBuilder();

			//All views
			Dictionary<string, Dictionary<System.Guid, ViewInfo>> viewForForms = null;
			//Form and Process Link
			IDictionary<System.Guid, IEnumerable<string>> processForForms = null;

			if (exposeViews)
			{
				// Collects every form Guid first so that views and process links need one call
				// each rather than one per form.
				List<System.Guid> formGuids = new List<System.Guid>(explorer.Forms.Count);
				foreach (FormInfo formInfo in explorer.Forms)
				{
					formGuids.Add(formInfo.Guid);
				}
				viewForForms = GetViewsForForms(formGuids);
				processForForms = this.FormsManager.GetProcessesForForms(formGuids);
			}

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
                if (includeNodes)
                {
					writer.WriteStartElement("nodes");
                }

                foreach (FormInfo formInfo in explorer.Forms)
                {
					// output data for tree xml
					writer.WriteStartElement("node");
					writer.WriteAttributeString("id", formInfo.Guid.ToString().ToLower());
					writer.WriteAttributeString("text", formInfo.DisplayName);
					writer.WriteAttributeString("name", formInfo.Name);
					writer.WriteAttributeString("description", formInfo.Description);
					writer.WriteAttributeString("icon", "form");
					writer.WriteAttributeString("datatype", "form");
					writer.WriteAttributeString("type", "form");
					writer.WriteAttributeString("readonly", "true");
					writer.WriteAttributeString("menuContext", menuContext);

					//has views binded to the form
					bool hasChildren = false;
					if (exposeViews)
					{
						if (viewForForms != null)
						{
							Dictionary<Guid, ViewInfo> views = null;
							// The views dictionary has string keys, so the Guid is converted to
							// text; the dictionary compares keys case-insensitively, so letter
							// case in the Guid text does not matter.
							viewForForms.TryGetValue(formInfo.Guid.ToString(), out views);
							if (views != null && views.Count > 0)
							{
								hasChildren = true;
							}
						}

						//Check form to process link
						if (processForForms != null && processForForms.ContainsKey(formInfo.Guid))
						{
							hasChildren = true;
						}
					}

					if (hasChildren)
					{
						writer.WriteAttributeString("haschildren", "true");
					}

					if (formInfo.IsCheckedOut)
					{
						// Writes "self" when the current user holds the check-out
						// (case-insensitive), otherwise the raw account name rather than a display
						// name.
						writer.WriteAttributeString("checkout", String.Equals(CurrentUser, formInfo.CheckedOutBy, StringComparison.InvariantCultureIgnoreCase) ? "self" : formInfo.CheckedOutBy);
					}

					if (formInfo.IsSystem)
					{
						writer.WriteAttributeString("systemobject", "true");
					}

					writer.WriteEndElement();
				}
				
                if (includeNodes)
                {
					writer.WriteEndElement();
                }
			}
            
			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetSmartFormInfoTreeData explorer", String.Format("Return '{0}'", sb.ToString()), LogType.Debug);
			return sb.ToString();
		}

		#endregion

		#region Views

		/// <summary>
		/// Gets the Views assigned user.  Gets Views that the user owns, modified or created
		/// </summary>
		/// <returns>
		/// ViewExplorer object contain the Views as a MemberCollection
		/// </returns>
		public ViewExplorer GetUserViews(int count)
		{
			// A null user becomes CurrentUser in the two-argument overload.
			return GetUserViews(null, count);
		}

		/// <summary>
		/// Gets the Views assigned user.  Gets Views that the user owns, modified or created
		/// </summary>
		/// <param name="user"></param>
		/// <returns>
		/// ViewExplorer object contain the Views as a MemberCollection
		/// </returns>
		public ViewExplorer GetUserViews(string user)
		{
			// A count of 0 is passed straight into the criteria's page size.
			return GetUserViews(user, 0);
		}

		/// <summary>
		/// Gets the Views assigned user.  Gets Views that the user owns, modified or created
		/// </summary>
		/// <returns>
		/// ViewExplorer object contain the Views as a MemberCollection
		/// </returns>
		public ViewExplorer GetUserViews(string user, int count)
		{
			// Combines Hidden != true, IsLabel == false and, when a user is known, created by OR
			// modified by OR owned by the user; results are sorted by display name with count as
			// the page size.
			if (string.IsNullOrEmpty(user))
			{
				user = CurrentUser;
			}
			Expression filterNotLabel = new NotEquals(new PropertyExpression(ViewFilterProperty.Hidden), new ValueExpression(true));
			Expression filterChildControls = new Equals(new PropertyExpression(ViewFilterProperty.IsLabel), new ValueExpression(false));
			Criteria criteria = null;
			if (!String.IsNullOrEmpty(user))
			{
				ValueExpression value = new ValueExpression(user);
				Expression filterCreatedBy = new Equals(new PropertyExpression(ViewFilterProperty.CreateUser), value);
				Expression filterModifiedBy = new Equals(new PropertyExpression(ViewFilterProperty.ModifyUser), value);
				Expression filterOwner = new Equals(new PropertyExpression(ViewFilterProperty.Owner), value);
				Expression condition = new Or(filterCreatedBy, filterModifiedBy, filterOwner);
				Expression all = new And(filterChildControls, filterNotLabel, condition);
				criteria = new Criteria(All: all);
			}
			else
			{
				Expression all = new And(filterChildControls, filterNotLabel);
				criteria = new Criteria(All: all);
			}
			// Sorting and paging are applied by the forms manager, not reordered here.
			criteria.Sorters.Add(new Sorter(ViewSortProperty.DisplayName, SortDirection.Ascending));
			criteria.PageSize = count;

            ViewExplorer explorer = FormsManager.GetViews(criteria);
            Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetUserViews user count", String.Format("Return result.Views.Count:{0}", explorer?.Views?.Count), LogType.Trace);
            return explorer;
		}

		/// <summary>
		/// Gets the Views assigned user.  Gets Views that the user owns, modified or created
		/// </summary>
		/// <returns>
		/// ViewExplorer object contain the Views as a MemberCollection
		/// </returns>
		public ViewExplorer GetRecentUserViews(int count)
		{
			// A null user becomes CurrentUser in the two-argument overload.
			return GetRecentUserViews(null, count);
		}

		/// <summary>
		/// Gets the Views assigned user.  Gets Views that the user owns, modified or created
		/// </summary>
		/// <param name="user"></param>
		/// <returns>
		/// ViewExplorer object contain the Views as a MemberCollection
		/// </returns>
		public ViewExplorer GetRecentUserViews(string user)
		{
			// Requests at most RecentItemCount (20) views.
			return GetRecentUserViews(user, RecentItemCount);
		}

		/// <summary>
		/// Gets the Views assigned user.  Gets Views that the user owns, modified or created
		/// </summary>
		/// <returns>
		/// ViewExplorer object contain the Views as a MemberCollection
		/// </returns>
		public ViewExplorer GetRecentUserViews(string user, int count)
		{
			// Keeps only non-label views created or modified by the user (no owner clause), newest
			// opened first by LastOpenDate descending.
			if (string.IsNullOrEmpty(user))
			{
				user = CurrentUser;
			}
			Expression filterNotLabel = new Equals(new PropertyExpression(ViewFilterProperty.IsLabel), new ValueExpression(false));
			Criteria criteria = null;
			if (!string.IsNullOrEmpty(user))
			{
				ValueExpression value = new ValueExpression(user);
				Expression filterCreatedBy = new Equals(new PropertyExpression(ViewFilterProperty.CreateUser), value);
				Expression filterModifiedBy = new Equals(new PropertyExpression(ViewFilterProperty.ModifyUser), value);
				Expression condition = new Or(filterCreatedBy, filterModifiedBy);
				Expression all = new And(filterNotLabel, condition);
				criteria = new Criteria(count, 0, all);
			}
			else
			{
				criteria = new Criteria(count, 0, filterNotLabel);
			}
			criteria.Sorters.Add(new Sorter(ViewSortProperty.LastOpenDate, SortDirection.Descending));
			// Count is set as the page size as well as being passed to the constructor.
			criteria.PageSize = count;

            ViewExplorer explorer = FormsManager.GetViews(criteria);
            Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetRecentUserViews user count", String.Format("Return result.Views.Count:{0}", explorer?.Views?.Count), LogType.Trace);
            return explorer;
		}

		/// <summary>
		/// Converts a ViewExplorer object to an XML string with the view info.
		/// </summary>
		/// <param name="explorer">view Explorer.</param>
		/// <returns>a string of view data suitable for a grid, can be converted to JSON for client transport.</returns>
		public string GetSmartViewInfoList()
		{
			// Queries every non-label view sorted by display name; the single-argument overload
			// includes system views.
			Expression filterNotSystem = new Equals(new PropertyExpression(ViewFilterProperty.IsLabel), new ValueExpression(false));
			Criteria criteria = new Criteria(All: filterNotSystem);
			criteria.Sorters.Add(new Sorter(ViewSortProperty.DisplayName, SortDirection.Ascending));
			ViewExplorer explorer = FormsManager.GetViews(criteria);
			return this.GetSmartViewInfoList(explorer);
		}

		/// <summary>
		/// Converts a ViewExplorer object to an XML string with the view info.
		/// </summary>
		/// <param name="explorer">view Explorer.</param>
		/// <returns>a string of view data suitable for a grid, can be converted to JSON for client transport.</returns>
		public string GetSmartViewInfoList(System.Guid[] guids, bool systemObjects)
		{
			// A null or empty Guid array returns an empty string without querying.
			if(guids == null || guids.Length == 0)
            {
                return String.Empty;
            }

			// One Equals per Guid is ORed and ANDed with the non-label filter so only the
			// requested views return.
			List<LogicalExpression> guidExpressions = new List<LogicalExpression>(guids.Length);
			Expression filterNotLabel = new Equals(new PropertyExpression(ViewFilterProperty.IsLabel), new ValueExpression(false));
			foreach(System.Guid guid in guids)
			{
				ValueExpression valueExpression = new ValueExpression(guid);
				LogicalExpression guidExpression = new Equals(new PropertyExpression(ViewFilterProperty.Guid), valueExpression);
				guidExpressions.Add(guidExpression);
			}
			
			Expression all = new Or(guidExpressions.ToArray());
			Criteria criteria = new Criteria(All: new And(filterNotLabel, all));
			criteria.Sorters.Add(new Sorter(ViewSortProperty.DisplayName, SortDirection.Ascending));

			ViewExplorer explorer = FormsManager.GetViews(criteria);
			return GetSmartViewInfoList(explorer, systemObjects);
		}

		/// <summary>
		/// Converts a ViewExplorer object to an XML string with the view info.
		/// </summary>
		/// <param name="explorer">view Explorer.</param>
		/// <returns>a string of view data suitable for a grid, can be converted to JSON for client transport.</returns>
		public string GetSmartViewInfoList(System.Guid[] guids)
		{
			// Includes system views by passing systemObjects = true.
			return GetSmartViewInfoList(guids, true);
		}

		/// <summary>
		/// Converts a ViewExplorer object to an XML string with the view info.
		/// </summary>
		/// <param name="explorer">view Explorer.</param>
		/// <returns>a string of view data suitable for a grid, can be converted to JSON for client transport.</returns>
		public string GetSmartViewInfoList(ViewExplorer explorer, bool systemObjects)
		{
			// Writes a Views root with one View element per included view, holding identity,
			// version, system flag, parameter count, names, check-out status, created and modified
			// details and the lowercased view type.
			StringBuilder sb = new StringBuilder();

			// Re-orders by Name with the default string comparer, so the XML follows system name
			// order even when the query sorted by display name.
			IEnumerable<ViewInfo> views = explorer.Views.OrderBy(info => info.Name);
			
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				writer.WriteStartElement("Views");
				foreach (ViewInfo viewInfo in views)
				{
					// Non-system views are always written and system views only when systemObjects
					// is set.
					if (!viewInfo.IsSystem || (viewInfo.IsSystem && systemObjects))
					{
						writer.WriteStartElement("View");
						writer.WriteAttributeString("Guid", viewInfo.Guid.ToString().ToLower());
						writer.WriteAttributeString("Version", viewInfo.Version.ToString("0.0"));
						writer.WriteAttributeString("IsSystem", viewInfo.IsSystem.ToString().ToLower());
						writer.WriteAttributeString("ParameterCount", viewInfo.Parameters.Count.ToString());
						writer.WriteElementString("Name", viewInfo.Name);
						writer.WriteElementString("DisplayName", viewInfo.DisplayName);
						writer.WriteElementString("Description", viewInfo.Description);
						writer.WriteStartElement("Status");
						if (viewInfo.IsCheckedOut)
						{
							writer.WriteAttributeString("self", (String.Equals(CurrentUser, viewInfo.CheckedOutBy, StringComparison.InvariantCultureIgnoreCase).ToString().ToLower()));
							writer.WriteCData(String.Format(Resources.CommonActions.CheckedOutByText, HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(viewInfo.CheckedOutBy))));
						}
						writer.WriteEndElement();
						writer.WriteStartElement("Modified");
						writer.WriteAttributeString("Date", viewInfo.ModifiedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", viewInfo.ModifiedDate.ToString("o"));
						writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(viewInfo.ModifiedBy)));
						writer.WriteEndElement();
						writer.WriteStartElement("Created");
						writer.WriteAttributeString("Date", viewInfo.CreatedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", viewInfo.CreatedDate.ToString("o"));
						writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(viewInfo.CreatedBy)));
						writer.WriteEndElement();
						// The view type enum is written in lowercase, for example "capturelist".
						writer.WriteElementString("Type", viewInfo.Type.ToString().ToLower());
						writer.WriteEndElement();
					}
				}

				writer.WriteEndElement();
			}
			return sb.ToString();
		}
        
		/// <summary>
		/// Converts a ViewExplorer object to an XML string with the view info.
		/// </summary>
		/// <param name="explorer">view Explorer.</param>
		/// <returns>a string of view data suitable for a grid, can be converted to JSON for client transport.</returns>
		public string GetSmartViewInfoList(ViewExplorer explorer)
		{
			// Includes system views by passing systemObjects = true.
			return GetSmartViewInfoList(explorer, true);
		}

		/// <summary>
		/// A null or empty Guid array returns an empty string; otherwise the listed non-label views
		/// are queried in one call, sorted by display name.
		/// </summary>
		public string GetSmartViewInfoTreeData(System.Guid[] guids, bool exposeSOs, bool includeNodes, string menuContext)
		{
			if(guids == null || guids.Length == 0)
            {
                return String.Empty;
            }

			Expression filterNotLabel = new Equals(new PropertyExpression(ViewFilterProperty.IsLabel), new ValueExpression(false));
			List<LogicalExpression> guidExpressions = new List<LogicalExpression>(0);

			foreach (System.Guid guid in guids)
			{
				ValueExpression valueExpression = new ValueExpression(guid);
				LogicalExpression guidExpression = new Equals(new PropertyExpression(ViewFilterProperty.Guid), valueExpression);
				guidExpressions.Add(guidExpression);
			}

			Expression all = new Or(guidExpressions.ToArray());
			Criteria criteria = new Criteria(All: new And(filterNotLabel, all));
			criteria.Sorters.Add(new Sorter(ViewSortProperty.DisplayName, SortDirection.Ascending));

			ViewExplorer explorer = FormsManager.GetViews(criteria);
			return this.GetSmartViewInfoTreeData(explorer, exposeSOs, includeNodes, menuContext);
		}

		/// <summary>
		/// Writes one read-only tree node per view with an icon chosen from the view type. When
		/// exposeSOs is set, the SmartObjects bound to each view are fetched in one call and views
		/// with at least one get haschildren.
		/// </summary>
		public string GetSmartViewInfoTreeData(ViewExplorer explorer, bool exposeSOs, bool includeNodes, string menuContext)
		{
			StringBuilder sb = new StringBuilder();

            //get the smart object for views
			IDictionary<System.Guid, System.Guid[]> objectForViews = null;
			if (exposeSOs)
            {
                List<System.Guid> guids = new List<System.Guid>(explorer.Views.Count);
                foreach (ViewInfo viewInfo in explorer.Views) 
				{
                    guids.Add(viewInfo.Guid);
				}
                // One call returns a map from view Guid to the Guids of its bound objects for
                // every view in the explorer.
                objectForViews = FormsManager.GetObjectsForViews(guids.ToArray());
			}

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				if (includeNodes)
				{
					writer.WriteStartElement("nodes");
				}

				foreach (ViewInfo viewInfo in explorer.Views)
				{
					// output data for tree xml
					writer.WriteStartElement("node");
					writer.WriteAttributeString("id", viewInfo.Guid.ToString().ToLower());
					writer.WriteAttributeString("text", viewInfo.DisplayName);
					writer.WriteAttributeString("name", viewInfo.Name);
					writer.WriteAttributeString("description", viewInfo.Description);

					writer.WriteAttributeString("datatype", "view");
					writer.WriteAttributeString("type", "view");
					writer.WriteAttributeString("subtype", viewInfo.Type.ToString().ToLower());
					writer.WriteAttributeString("readonly", "true");
					writer.WriteAttributeString("menuContext", menuContext);

					// Icons follow the lowercased type: "capture" becomes "item-view", "list"
					// becomes "list-view", "capturelist" becomes "capturelist-view", "content"
					// becomes "content-view", and any other type falls back to "view".
					switch (viewInfo.Type.ToString().ToLower())
					{
						case "capture":
							writer.WriteAttributeString("icon", "item-view");
							break;

						case "list":
							writer.WriteAttributeString("icon", "list-view");
							break;

						case "capturelist":
							writer.WriteAttributeString("icon", "capturelist-view");
							break;

						case "content":
							writer.WriteAttributeString("icon", "content-view");
							break;

						default:
							writer.WriteAttributeString("icon", "view");
							break;
					}
					
					//has smart objects binded to the view
					System.Guid[] smartObjectArray;
					// The short-circuit only touches objectForViews when exposeSOs is set, which
					// is the only case in which it was filled; views with no entry or an empty
					// array get no haschildren.
					if (exposeSOs && objectForViews.TryGetValue(viewInfo.Guid, out smartObjectArray) && smartObjectArray.Length > 0)
					{
						writer.WriteAttributeString("haschildren", "true");
					}

					if(viewInfo.IsCheckedOut) 
					{
						// Writes "self" for the current user's check-out, otherwise the raw
						// account name.
						writer.WriteAttributeString("checkout", String.Equals(CurrentUser, viewInfo.CheckedOutBy, StringComparison.InvariantCultureIgnoreCase) ? "self" : viewInfo.CheckedOutBy);
					}

					if (viewInfo.IsSystem)
					{
						writer.WriteAttributeString("systemobject", "true");
					}

					writer.WriteEndElement();

				}
				if (includeNodes)
				{
					writer.WriteEndElement();
				}
			}
			
			return sb.ToString();
		}

		/// <summary>
		/// Gets views for a smart object. Will return a dictionary with the smartobject as key and a dictionary 
		/// with all available views as values.
		/// </summary>
		/// <param name="appGuid">Smartobject guid to get the list of views</param>
		/// <returns></returns>
		public Dictionary<string, Dictionary<System.Guid, ViewInfo>> GetViewsForObject(System.Guid objectGuid)
		{
			// Wraps the single Guid in an array; the result is keyed by the object Guid as text.
			return GetViewsForObjects(new Guid[] { objectGuid });
		}

		/// <summary>
		/// Gets views for a list of smart object. Will return a dictionary with the smartobject as key and a dictionary 
		/// with all available views as values.
		/// </summary>
		/// <param name="appGuid">Smartobject guid to get the list of views</param>
		/// <returns></returns>
		public Dictionary<string, Dictionary<System.Guid, ViewInfo>> GetViewsForObjects(IEnumerable<System.Guid> objectGuids)
		{
			// Queries views in batches of 1000 object Guids, filtering on the controls-object
			// property and grouping by it, then merges the groups into a case-insensitive
			// dictionary keyed by the group key with inner dictionaries keyed by view Guid. Empty
			// input makes no call; null is rejected.
			ThrowHelper.CheckNull(nameof(objectGuids), objectGuids);

			Dictionary<string, Dictionary<System.Guid, ViewInfo>> result = new Dictionary<string, Dictionary<Guid, ViewInfo>>(StringComparer.OrdinalIgnoreCase);
			var objectGuidsList = objectGuids.ToList();
			for (int i = 0; i * 1000 < objectGuidsList.Count; i++)
			{
				// Same batching arithmetic as GetFormsForProcesses: 1500 Guids give two queries,
				// with 1000 and 500.
				var currentForms = objectGuidsList.Skip(i * 1000).Take(1000);
				Or guidsCondition = new Or();
				foreach (var item in currentForms)
				{
					guidsCondition.Predicates.Add(new Equals(new PropertyExpression(FilterProperty.ControlsObjectGuid), new ValueExpression(item)));
				}

				Equals isNotLabel = new Equals(new PropertyExpression(ViewFilterProperty.IsLabel), new ValueExpression(false));
				Expression condition = new And(isNotLabel, guidsCondition);
				Criteria criteria = new Criteria(All: condition);
				criteria.Groupers.Add(new Grouper(GroupProperty.ControlsObjectGuid));
				foreach (var group in this.FormsManager.GetViews(criteria).Groups.ToArray())
				{
					foreach (var view in group.Members.ToArray())
					{
						// Groups sharing a key across batches merge into one inner dictionary, and
						// a repeated view Guid keeps the last ViewInfo seen.
						if (!result.ContainsKey(group.Key))
						{
							result[group.Key] = new Dictionary<Guid, ViewInfo> { { view.Guid, view } };
						}
						else
						{
							result[group.Key][view.Guid] = view;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets views for a form. Will return a dictionary with the form as key and a dictionary 
		/// with all available views as values.
		/// </summary>
		/// <param name="appGuid">Form guid to get the list of views</param>
		/// <returns></returns>
		public Dictionary<string, Dictionary<System.Guid, ViewInfo>> GetViewsForForm(System.Guid formGuid)
		{
			// Wraps the single Guid in an array and returns the dictionary built by
			// GetViewsForForms.
			return GetViewsForForms(new Guid[] { formGuid });
		}

		/// <summary>
		/// Gets views for a form. Will return a dictionary with the form as key and a dictionary 
		/// with all available views as values.
		/// </summary>
		/// <param name="appGuid">Form name to get the list of views</param>
		/// <returns></returns>
		public ViewExplorer GetViewsForForm(string formName)
		{
			// Wraps the single name in an array and returns the grouped ViewExplorer rather than a
			// dictionary.
			return GetViewsForForms(new string[] { formName });
		}

		/// <summary>
		/// Gets views for a list of forms. Will return a dictionary with the form as key and a dictionary 
		/// with all available views as values.
		/// </summary>
		/// <param name="appGuid">List of form guid to get the list of views</param>
		/// <returns></returns>
		public Dictionary<string, Dictionary<System.Guid, ViewInfo>> GetViewsForForms(IEnumerable<System.Guid> formGuids)
		{
			// Uses the same 1000-item batching and merge as GetViewsForObjects, but filters and
			// groups on the Guid property with the supplied form Guids as values, so keys are the
			// group keys returned for those Guids.
			ThrowHelper.CheckNull(nameof(formGuids), formGuids);

			Dictionary<string, Dictionary<System.Guid, ViewInfo>> result = new Dictionary<string, Dictionary<Guid, ViewInfo>>(StringComparer.OrdinalIgnoreCase);
			var formGuidList = formGuids.ToList();
			for (int i = 0; i * 1000 < formGuidList.Count; i++)
			{
				var currentForms = formGuidList.Skip(i * 1000).Take(1000);
				Or guidsCondition = new Or();
				foreach (var item in currentForms)
				{
					guidsCondition.Predicates.Add(new Equals(new PropertyExpression(FilterProperty.Guid), new ValueExpression(item)));
				}

				Equals isNotLabel = new Equals(new PropertyExpression(ViewFilterProperty.IsLabel), new ValueExpression(false));
				Expression condition = new And(isNotLabel, guidsCondition);
				Criteria criteria = new Criteria(All: condition);
				criteria.Groupers.Add(new Grouper(GroupProperty.Guid));
				foreach (var group in this.FormsManager.GetViews(criteria).Groups.ToArray())
				{
					foreach (var view in group.Members.ToArray())
					{
						if (!result.ContainsKey(group.Key))
						{
							result[group.Key] = new Dictionary<Guid, ViewInfo> { { view.Guid, view } };
						}
						else
						{
							result[group.Key][view.Guid] = view;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets views for a form. Will return a dictionary with the form as key and
		/// a ViewExplorer object with all available views as values.
		/// </summary>
		/// <param name="appGuid">View name to get the list of views</param>
		/// <returns></returns>
		public ViewExplorer GetViewsForForms(IEnumerable<string> formNames)
		{
			// Builds one Or of display-name matches for all names in a single query, with no
			// batching, and returns the explorer grouped by display name instead of merging into a
			// dictionary.
			ThrowHelper.CheckNull(nameof(formNames), formNames);

			Or namesCondition = new Or();
			foreach (string name in formNames)
			{
				namesCondition.Predicates.Add(new Equals(new PropertyExpression(FilterProperty.DisplayName), new ValueExpression(name)));
			}
			Equals isNotLabel = new Equals(new PropertyExpression(ViewFilterProperty.IsLabel), new ValueExpression(false));
			Expression condition = new And(isNotLabel, namesCondition);
			Criteria criteria = new Criteria(All: condition);
			criteria.Groupers.Add(new Grouper(GroupProperty.DisplayName));

			return FormsManager.GetViews(criteria);
		}

		#endregion
                
        #region Smart Objects

        /// <summary>Gets the SmartForm that belong to the current user.  Gets SmartObjects that the user owns, modified or created.</summary>
        /// <returns>FormExplorer object contain the SmartObjects as a MemberCollection</returns>
        public SmartObjectExplorer GetUserSmartObjects(int count)
        {
            // A null user becomes CurrentUser in the two-argument overload.
            return GetUserSmartObjects(null, count);
        }

        /// <summary>Gets the SmartForm that belong to the supplied user.  Gets SmartObjects that the user owns, modified or created.</summary>
        /// <param name="user">The User's account name including domain</param>
        /// <returns>FormExplorer object contain the SmartObjects as a MemberCollection</returns>
        public SmartObjectExplorer GetUserSmartObjects(string user)
        {
            // A count of 0 is passed through to the SmartObject manager.
            return GetUserSmartObjects(user, 0);
        }

        /// <summary>Gets the SmartForm that belong to the supplied user.  Gets SmartObjects that the user owns, modified or created.</summary>
        /// <param name="user">The User's account name including domain</param>
        /// <param name="count">The maxmum number of forms that need to be returned</param>
        /// <returns>FormExplorer object contain the SmartObjects as a MemberCollection</returns>
        public SmartObjectExplorer GetUserSmartObjects(string user, int count)
        {            
            // Fetches the user's SmartObjects, removes internal ones, and if any were removed
            // while a limit is set, fetches again with a larger limit and trims. The final list is
            // sorted with the collection's own Sort.
            if (string.IsNullOrEmpty(user))
            {
                user = CurrentUser;
            }

            SmartObjectExplorer explorer = SmartObjectManager.GetSmartObjects(user, user, count);
            int removedCount = 0;
            // The index only advances when nothing was removed, because RemoveAt shifts the next
            // item into position i; advancing after a removal would skip it.
            for (int i = 0; i < explorer.SmartObjects.Count; )
            {
                if (IsInternalSO(explorer.SmartObjects[i]))
                {
                    explorer.SmartObjects.RemoveAt(i);
                    removedCount++;
                }
                else
                {
                    i++;
                }
            }

            // Request more SmartObjects if any of them were internal
            if (removedCount > 0 && count > 0)
            {
                // Asks for count plus count for each removed internal object; with count 10 and 2
                // removed it requests 30 so enough non-internal objects remain after filtering.
                explorer = SmartObjectManager.GetSmartObjects(user, user, count + (removedCount * count));
                for (int i = 0; i < explorer.SmartObjects.Count; )
                {
					// On the second pass an entry is removed when it is internal or when its
					// current position is greater than count, which trims the larger result back
					// down.
					if (i > count || IsInternalSO(explorer.SmartObjects[i]))
                    {
                        explorer.SmartObjects.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            explorer.SmartObjects.Sort();
            Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetUserSmartObjects user count", String.Format("Return explorer.SmartObjects.Count:{0}", explorer?.SmartObjects?.Count), LogType.Trace);
			return explorer;
        }

        /// <summary>Gets the SmartForm that belong to the current user.  Gets SmartObjects that the user owns, modified or created.</summary>
        /// <returns>FormExplorer object contain the SmartObjects as a MemberCollection</returns>
        public SmartObjectExplorer GetRecentUserSmartObjects(int count)
        {
            return GetRecentUserSmartObjects(null, count);
        }

        /// <summary>Gets the SmartForm that belong to the supplied user.  Gets SmartObjects that the user owns, modified or created.</summary>
        /// <param name="user">The User's account name including domain</param>
        /// <returns>FormExplorer object contain the SmartObjects as a MemberCollection</returns>
        public SmartObjectExplorer GetRecentUserSmartObjects(string user)
        {
            return GetRecentUserSmartObjects(user, RecentItemCount);
        }

        /// <summary>Gets the SmartForm that belong to the supplied user.  Gets SmartObjects that the user owns, modified or created.</summary>
        /// <param name="user">The User's account name including domain</param>
        /// <param name="count">The maxmum number of forms that need to be returned</param>
        /// <returns>FormExplorer object contain the SmartObjects as a MemberCollection</returns>
        public SmartObjectExplorer GetRecentUserSmartObjects(string user, int count)
        {
            // Fetches up to count SmartObjects, orders them newest modified first, and copies
            // non-internal ones until count have been taken. Internal objects are dropped after
            // the limit was applied, so fewer than count can come back. With count 0 the stop test
            // never matches, so every non-internal object is kept.
            if (string.IsNullOrEmpty(user))
            {
                user = CurrentUser;
            }

            SmartObjectExplorer explorer = SmartObjectManager.GetSmartObjects(user, user, count);
            SmartObjectExplorer result = new SmartObjectExplorer();
            // The ordering is done here by ModifiedDate, not by the manager call.
            var sortedList = explorer.SmartObjectList.OrderByDescending(i => i.ModifiedDate);
            foreach (SmartObjectInfo smartObject in sortedList)
            {
                if (!IsInternalSO(smartObject))
                {
                    result.SmartObjects.Add(smartObject);

                    if (result.SmartObjects.Count == count)
                    {
                        break;
                    }
                }
            }

            Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetRecentUserSmartObjects", String.Format("returning {0} SmartObjects", result.SmartObjects.Count), LogType.Trace);
            return result;
        }

		/// <summary>Converts a SmartObjectExplorer object to an XML string.  Only used for the full list of smart objects</summary>
		/// <param name="explorer">SmartObjectExplorer object.</param>
		/// <returns>a XML string</returns>
		public string GetSmartObjectInfoList()
		{
			// Requests SmartObjects of the four listed types and writes them with system objects
			// included.
			SmartObjectExplorer explorer = SmartObjectManager.GetSmartObjects(SmartObjectInfoType.User, SmartObjectInfoType.Cloud, SmartObjectInfoType.OData, SmartObjectInfoType.Legacy);
			return this.GetSmartObjectInfoList(explorer);
		}

		/// <summary>
		/// Gets the SmartObjectInfoList.
		/// </summary>
		/// <param name="user">The GUID for the SmartForm to filter the request</param>
		/// <param name="systemObjects">Return system object(s) if true</param>
		/// <returns>string of XML</returns>
		public string GetSmartObjectInfoList(System.Guid[] guids, bool systemObjects)
		{
			if(guids == null || guids.Length == 0)
            {
                return String.Empty;
            }

			// Fetches only the listed Guids in one call; a null or empty array returns an empty
			// string first.
			SmartObjectExplorer explorer = SmartObjectManager.GetSmartObjects(guids);
			return this.GetSmartObjectInfoList(explorer, systemObjects);
		}


		/// <summary>
		/// Converts a SmartObjectExplorer object to an XML string.
		/// </summary>
		/// <param name="explorer">SmartObjectExplorer object.</param>
		/// <returns>a XML string</returns>
		public string GetSmartObjectInfoList(SmartObjectExplorer explorer, bool systemObjects)
		{
			// Writes a smartobjects root with one smartobject element per included object, holding
			// name, display metadata, created and modified details, Guid and version.
			StringBuilder sb = new StringBuilder();
			// Sorts the caller's collection in place, so the explorer passed in is reordered too.
			explorer.SmartObjects.Sort();

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				writer.WriteStartElement("smartobjects");
					
				foreach (SmartObjectInfo smartObject in explorer.SmartObjects)
				{
					// Internal objects are never written; system objects are written only when
					// systemObjects is set, and then carry systemobject="true".
					if (!IsInternalSO(smartObject))
					{
						bool isSystemSO = IsSystemSO(smartObject);
						if (!isSystemSO || (isSystemSO && systemObjects))
						{
							writer.WriteStartElement("smartobject");
							if (isSystemSO)
							{
								writer.WriteAttributeString("systemobject", "true");
							}
							writer.WriteElementString("name", smartObject.Name);
							writer.WriteStartElement("metadata");
							writer.WriteStartElement("display");
							writer.WriteElementString("displayname", smartObject.Metadata.DisplayName);
							writer.WriteElementString("description", smartObject.Metadata.Description);
							writer.WriteEndElement();
							writer.WriteEndElement();
							writer.WriteStartElement("Modified");
							writer.WriteAttributeString("Date", smartObject.ModifiedDate.ToString("g"));
							writer.WriteAttributeString("DateValue", smartObject.ModifiedDate.ToString("o"));
							// A modifier named "SYSTEM" in any letter case is shown as stored;
							// every other account is resolved to a display name. The value is
							// HTML-encoded either way.
							writer.WriteCData(HttpUtility.HtmlEncode(((smartObject.ModifiedBy.ToUpper() == "SYSTEM")?smartObject.ModifiedBy.ToString():ConnectionClass.GetUserDisplayName(smartObject.ModifiedBy))));
							writer.WriteEndElement();
							writer.WriteStartElement("Created");
							writer.WriteAttributeString("Date", smartObject.CreateDate.ToString("g"));
							writer.WriteAttributeString("DateValue", smartObject.CreateDate.ToString("o"));
							writer.WriteCData(HttpUtility.HtmlEncode(((smartObject.CreatedBy.ToUpper() == "SYSTEM") ? smartObject.CreatedBy.ToString() : ConnectionClass.GetUserDisplayName(smartObject.CreatedBy))));
							writer.WriteEndElement();
							// The Guid is written in its default format without the explicit
							// lowercasing used for other Guids in this class.
							writer.WriteElementString("guid", smartObject.Guid.ToString());
							writer.WriteElementString("version", smartObject.Version.ToString("0.0"));
							writer.WriteEndElement();
						}
					}
				}
				writer.WriteEndElement();
			}
			return sb.ToString();
		}
        
		/// <summary>
		/// Converts a SmartObjectExplorer object to an XML string.  Only used for the full list of smart objects
		/// </summary>
		/// <param name="explorer">SmartObjectExplorer object.</param>
		/// <returns>a XML string</returns>
		public string GetSmartObjectInfoList(SmartObjectExplorer explorer)
		{
			return this.GetSmartObjectInfoList(explorer, true);
		}

		public string GetSmartObjectInfoTreeData(System.Guid[] guids, bool exposeViews, bool includeNodes, string menuContext)
		{
			// A null or empty Guid array returns "<nodes />" when includeNodes is set, so the
			// caller still gets a root element; without includeNodes it returns an empty string.
			if(guids == null || guids.Length == 0)
			{
				if (!includeNodes)
					return String.Empty;
				else
					return "<nodes />";
			}
			SmartObjectExplorer explorer = SmartObjectManager.GetSmartObjects(guids);
			// Sorted here before writing, since the tree writer keeps the order it is given.
			explorer.SmartObjects.Sort();

			return this.GetSmartObjectInfoTreeData(explorer, exposeViews, includeNodes, menuContext);
		}

		/// <summary>
		/// Writes one read-only tree node per non-internal SmartObject. When exposeViews is set,
		/// the views bound to all objects are fetched in one call and objects with at least one get
		/// haschildren; system objects are flagged.
		/// </summary>
		public string GetSmartObjectInfoTreeData(SmartObjectExplorer explorer, bool exposeViews, bool includeNodes, string menuContext)
		{
			StringBuilder sb = new StringBuilder();

			Dictionary<string, Dictionary<System.Guid, ViewInfo>> viewForObjects = null;
			if (exposeViews)
			{
				List<System.Guid> guids = new List<System.Guid>(explorer.SmartObjects.Count);
				foreach (SmartObjectInfo smartObject in explorer.SmartObjects) 
				{
					guids.Add(smartObject.Guid);
				}
                // Returns a dictionary keyed by object Guid text, which is why the lookup below
                // uses so.Guid.ToString().
                viewForObjects = GetViewsForObjects(guids);
			}

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				if (includeNodes)
				{
					writer.WriteStartElement("nodes");
				}
				foreach (SmartObjectInfo so in explorer.SmartObjects)
				{
					// Internal objects are left out of the tree entirely.
					if (!IsInternalSO(so))
					{
						// output data for tree xml
						writer.WriteStartElement("node");
						writer.WriteAttributeString("id", so.Guid.ToString().ToLower());
						writer.WriteAttributeString("text", so.Metadata.DisplayName);
						writer.WriteAttributeString("name", so.Name);
						writer.WriteAttributeString("description", so.Metadata.Description);
						writer.WriteAttributeString("icon", "smartobject");
						writer.WriteAttributeString("datatype", "smartobject");
						writer.WriteAttributeString("type", "smartobject");
						writer.WriteAttributeString("readonly", "true");
						writer.WriteAttributeString("menuContext", menuContext);

						//has views binded to the smartobject
						if (exposeViews && viewForObjects != null)
						{
							Dictionary<Guid, ViewInfo> views = null;
							viewForObjects.TryGetValue(so.Guid.ToString(), out views);
							if (views != null && views.Count > 0)
							{
								writer.WriteAttributeString("haschildren", "true");
							}
						}

						if (IsSystemSO(so))
						{
							writer.WriteAttributeString("systemobject", "true");
						}

						writer.WriteEndElement();
					}
				}
				if (includeNodes)
				{
					writer.WriteEndElement();
				}
			}

			return sb.ToString();
		}

		#endregion

		#region Style Profiles

		/// <summary>Gets the StyleProfiles that belong to the current user.  Gets StyleProfiles that the user owns, modified or created.</summary>
		/// <returns>StyleProfileExplorer object contain the SmartForms as a MemberCollection</returns>
		public StyleProfileExplorer GetUserStyleProfiles(int count)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetUserStyleProfiles count", String.Format("count={0}", count), LogType.Trace);
			return GetUserStyleProfiles(null, count);
		}

		/// <summary>Gets the StyleProfiles that belong to the supplied user.  Gets StyleProfiles that the user owns, modified or created.</summary>
		/// <param name="user">The User's account name including domain</param>
		/// <returns>StyleProfileExplorer object contain the SmartForms as a MemberCollection</returns>
		public StyleProfileExplorer GetUserStyleProfiles(string user)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetUserStyleProfiles User", String.Format("count={0}", user), LogType.Trace);
			return GetUserStyleProfiles(user, 0);
		}

		/// <summary>Gets the StyleProfiles that belong to the supplied user.  Gets StyleProfiles that the user owns, modified or created.</summary>
		/// <param name="user">The User's account name including domain</param>
		/// <param name="count">The maxmum number of forms that need to be returned</param>
		/// <returns>StyleProfileExplorer object contain the SmartForms as a MemberCollection</returns>
		public StyleProfileExplorer GetUserStyleProfiles(string user, int count)
		{
			// Style profiles have no label filter, so the base term is an expression that always
			// compares true to true; it gives the And a first operand and stands alone when there
			// is no user. Results match creator, modifier or owner, are sorted by display name and
			// use count as the page size.
			if (string.IsNullOrEmpty(user))
			{
				user = CurrentUser;
			}

			// Include
			Expression excLabels = new Equals(new ValueExpression(true), new ValueExpression(true));

			// Filter
			Criteria criteria = null;
			if (!string.IsNullOrEmpty(user))
			{
				ValueExpression userFilterValue = new ValueExpression(user);
				Expression filterCreatedBy = new Equals(new PropertyExpression(StyleProfileFilterProperty.CreateUser), userFilterValue);
				Expression filterModifiedBy = new Equals(new PropertyExpression(StyleProfileFilterProperty.ModifyUser), userFilterValue);
				Expression filterOwner = new Equals(new PropertyExpression(StyleProfileFilterProperty.Owner), userFilterValue);
				Expression condition = new Or(filterCreatedBy, filterModifiedBy, filterOwner);
				Expression all = new And(excLabels, condition);
				criteria = new Criteria(All: all);
			}
			else
			{
				criteria = new Criteria(All: excLabels);
			}
			criteria.Sorters.Add(new Sorter(StyleProfileSortProperty.DisplayName, SortDirection.Ascending));

			// Paging
			criteria.PageSize = count;

			// The explorer is returned without further filtering.
			return FormsManager.GetStyleProfiles(criteria);
		}

		/// <summary>Gets the StyleProfiles that belong to the current user.  Gets StyleProfiles that the user owns, modified or created.</summary>
		/// <returns>FormExplorer object contain the SmartForms as a MemberCollection</returns>
		public StyleProfileExplorer GetRecentUserStyleProfiles(int count)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetRecentUserStyleProfiles count", String.Format("count={0}", count), LogType.Trace);
			// A null user becomes CurrentUser in the two-argument overload.
			return GetRecentUserStyleProfiles(null, count);
		}

		/// <summary>Gets the StyleProfiles that have been recently opened by the user. Obsolete SmartForms are not included.</summary>
		/// <param name="count">The maxmum number of forms that need to be returned</param>
		/// <returns>FormExplorer object contain the SmartForms as a MemberCollection</returns>
		public StyleProfileExplorer GetRecentUserStyleProfiles(string user)
		{
			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetRecentUserStyleProfiles user", String.Format("count={0}", user), LogType.Trace);
			// Requests at most RecentItemCount (20) style profiles.
			return GetRecentUserStyleProfiles(user, DesignerFramework.RecentItemCount);
		}

		/// <summary>Gets the StyleProfiles that have been recently opened by the user. Obsolete SmartForms are not included.</summary>
		/// <param name="user">The User's account name including domain</param>
		/// <param name="count">The maxmum number of forms that need to be returned</param>
		/// <returns>FormExplorer object contain the SmartForms as a MemberCollection</returns>
		public StyleProfileExplorer GetRecentUserStyleProfiles(string user, int count)
		{
			// Matches only profiles created or modified by the user (no owner clause), sorted by
			// LastOpenDate descending so the most recently opened come first.
			if (string.IsNullOrEmpty(user))
			{
				user = CurrentUser;
			}

			Criteria criteria = null;

			// Include
			Expression excLabels = new Equals(new ValueExpression(true), new ValueExpression(true));

			// Filter
			if (!string.IsNullOrEmpty(user))
			{
				ValueExpression userFilterValue = new ValueExpression(user);
				Expression filterCreatedBy = new Equals(new PropertyExpression(StyleProfileFilterProperty.CreateUser), userFilterValue);
				Expression filterModifiedBy = new Equals(new PropertyExpression(StyleProfileFilterProperty.ModifyUser), userFilterValue);
				Expression condition = new Or(filterCreatedBy, filterModifiedBy);
				Expression all = new And(excLabels, condition);
				criteria = new Criteria(count, 0, all);
			}
			else
			{
				criteria = new Criteria(count, 0, excLabels);
			}
			criteria.Sorters.Add(new Sorter(StyleProfileSortProperty.LastOpenDate, SortDirection.Descending));

			StyleProfileExplorer result = FormsManager.GetStyleProfiles(criteria);
			// Logs the profile count through null-conditional access so a null result still logs.
			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetRecentUserStyleProfiles user count", String.Format("Return result.Forms.Count:{0}", result?.StyleProfiles?.Count), LogType.Trace);
			return result;
		}

		/// <summary>Converts a StyleExplorer object to an XML string with the form names.</summary>
		/// <returns>a string of name of forms in the form explorer</returns>
		public string GetStyleProfileInfoList()
		{
			// Fetches every style profile using the always-true base expression, sorted by display
			// name.
			Expression excLabels = new Equals(new ValueExpression(true), new ValueExpression(true));
			Criteria criteria = new Criteria(All: excLabels);
			criteria.Sorters.Add(new Sorter(StyleProfileSortProperty.DisplayName, SortDirection.Ascending));
			StyleProfileExplorer explorer = FormsManager.GetStyleProfiles(criteria);
			return this.GetStyleProfileInfoList(explorer);
		}


		/// <summary>
		/// Gets the StyleProfileInfoList
		/// </summary>
		/// <param name="guids">The GUID for the SmartForm to filter the request</param>
		/// <param name="systemObjects">Return system object(s) if true</param>
		/// <returns>string of XML</returns>
		public string	GetStyleProfileInfoList(Guid[] guids, bool systemObjects)
		{
			// A null or empty Guid array returns an empty string without querying.
			if (guids == null || guids.Length == 0)
            {
                return String.Empty;
            }

			// One Equals per Guid is ORed and ANDed with the always-true base so only the
			// requested profiles return.
			List<LogicalExpression> guidExpressions = new List<LogicalExpression>(guids.Length);
			Expression excLabels = new Equals(new ValueExpression(true), new ValueExpression(true));
			foreach (System.Guid guid in guids)
			{
				var valueExpression = new ValueExpression(guid);
				LogicalExpression guidExpression = new Equals(new PropertyExpression(StyleProfileFilterProperty.Guid), valueExpression);
				guidExpressions.Add(guidExpression);
			}
			
			Expression all = new Or(guidExpressions.ToArray());
			Criteria criteria = new Criteria(All: new And(excLabels, all));
			criteria.Sorters.Add(new Sorter(StyleProfileSortProperty.DisplayName, SortDirection.Ascending));

			StyleProfileExplorer explorer = FormsManager.GetStyleProfiles(criteria);
			return this.GetStyleProfileInfoList(explorer, systemObjects);
		}


		/// <summary>Converts a StyleProfileExplorer object to an XML string with the form names.</summary>
		/// <returns>a string of name of forms in the form explorer</returns>
		public string GetStyleProfileInfoList(StyleProfileExplorer explorer, bool systemObjects)
		{
			// Writes a StyleProfiles root with one StyleProfile element per profile, carrying
			// Guid, one-decimal version, names, check-out status and created and modified details.
			StringBuilder sb = new StringBuilder();

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				writer.WriteStartElement("StyleProfiles");

				foreach (StyleProfileInfo profileInfo in explorer.StyleProfiles)
				{
					writer.WriteStartElement("StyleProfile");
					writer.WriteAttributeString("Guid", profileInfo.Guid.ToString().ToLower());
					writer.WriteAttributeString("Version", profileInfo.Version.ToString("0.0"));

					writer.WriteElementString("Name", profileInfo.Name);
					writer.WriteElementString("DisplayName", profileInfo.DisplayName);
					writer.WriteElementString("Description", profileInfo.Description);

					writer.WriteStartElement("Status");
					// The Status element is always written; self and the CheckedOutByText CDATA
					// are added only for checked-out profiles.
					if (profileInfo.IsCheckedOut)
					{
						writer.WriteAttributeString("self", (String.Equals(CurrentUser, profileInfo.CheckedOutBy, StringComparison.InvariantCultureIgnoreCase).ToString().ToLower()));
						writer.WriteCData(String.Format(Resources.CommonActions.CheckedOutByText, HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(profileInfo.CheckedOutBy))));
					}
					writer.WriteEndElement();

					writer.WriteStartElement("Modified");
					writer.WriteAttributeString("Date", profileInfo.ModifiedDate.ToString("g"));
					writer.WriteAttributeString("DateValue", profileInfo.ModifiedDate.ToString("o"));
					writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(profileInfo.ModifiedBy)));
					writer.WriteEndElement();
					writer.WriteStartElement("Created");
					writer.WriteAttributeString("Date", profileInfo.CreatedDate.ToString("g"));
					writer.WriteAttributeString("DateValue", profileInfo.CreatedDate.ToString("o"));
					writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(profileInfo.CreatedBy)));
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetStyleProfileInfoList explorer systemObjects", String.Format("Return {0}", sb.ToString()), LogType.Debug);
			return sb.ToString();
		}

		public string GetStyleProfileInfoList(StyleProfileExplorer explorer)
		{
			// Passes systemObjects = true to the two-argument overload.
			return GetStyleProfileInfoList(explorer, true);
		}

		/// <summary>
		/// A null or empty Guid array returns an empty string; otherwise the listed profiles are
		/// queried in one call, sorted by display name.
		/// </summary>
		public string GetStyleProfileInfoTreeData(Guid[] guids, bool exposeForms, bool includeNodes, string menuContext)
		{
			if (guids == null || guids.Length == 0)
            {
                return String.Empty;
            }

			List<LogicalExpression> guidExpressions = new List<LogicalExpression>(0);

			Expression excLabels = new Equals(new ValueExpression(true), new ValueExpression(true));
			foreach (System.Guid guid in guids)
			{
				var valueExpression = new ValueExpression(guid);
				LogicalExpression guidExpression = new Equals(new PropertyExpression(StyleProfileFilterProperty.Guid), valueExpression);
				guidExpressions.Add(guidExpression);
			}

			Expression all = new Or(guidExpressions.ToArray());
			Criteria criteria = new Criteria(All: new And(excLabels, all));
			criteria.Sorters.Add(new Sorter(StyleProfileSortProperty.DisplayName, SortDirection.Ascending));

			StyleProfileExplorer explorer = FormsManager.GetStyleProfiles(criteria);
			return this.GetStyleProfileInfoTreeData(explorer, exposeForms, includeNodes, menuContext);
		}

		/// <summary>
		/// Writes one read-only tree node per style profile with fixed icon, datatype and type of
		/// "styleprofile", wrapped in nodes when includeNodes is set; checked-out profiles get
		/// checkout with "self" or the raw account name.
		/// </summary>
		public string GetStyleProfileInfoTreeData(StyleProfileExplorer explorer, bool exposeForms, bool includeNodes, string menuContext)
		{
			StringBuilder sb = new StringBuilder();

			Dictionary<string, Dictionary<System.Guid, FormInfo>> formsForProcesses = null;
			if (exposeForms)
			{
				List<System.Guid> guids = new List<System.Guid>(explorer.StyleProfiles.Count);
				foreach (StyleProfileInfo profileInfo in explorer.StyleProfiles)
				{
					guids.Add(profileInfo.Guid);
				}
			}

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				if (includeNodes)
				{
					writer.WriteStartElement("nodes");
				}

				foreach (StyleProfileInfo profileInfo in explorer.StyleProfiles)
				{
					// output data for tree xml
					writer.WriteStartElement("node");
					writer.WriteAttributeString("id", profileInfo.Guid.ToString().ToLower());
					writer.WriteAttributeString("text", profileInfo.DisplayName);
					writer.WriteAttributeString("name", profileInfo.Name);
					writer.WriteAttributeString("description", profileInfo.Description);
					writer.WriteAttributeString("icon", "styleprofile");
					writer.WriteAttributeString("datatype", "styleprofile");
					writer.WriteAttributeString("type", "styleprofile");
					writer.WriteAttributeString("readonly", "true");
					writer.WriteAttributeString("menuContext", menuContext);

					bool hasChildren = false;
					if (exposeForms && formsForProcesses != null)
					{
						Dictionary<Guid, FormInfo> forms = null;
						formsForProcesses.TryGetValue(profileInfo.Guid.ToString(), out forms);
						if (forms != null && forms.Count > 0)
						{
							hasChildren = true;
						}
					}

					if (hasChildren)
					{
						writer.WriteAttributeString("haschildren", "true");
					}

					if (profileInfo.IsCheckedOut)
					{
						writer.WriteAttributeString("checkout", String.Equals(CurrentUser, profileInfo.CheckedOutBy, StringComparison.InvariantCultureIgnoreCase) ? "self" : profileInfo.CheckedOutBy);
					}
					writer.WriteEndElement();
				}

				if (includeNodes)
				{
					writer.WriteEndElement();
				}
			}

			Logging.Instance.WriteToLog(LoggingCategoryType.AppStudio, this.GetType().Name, "GetStyleProfileInfoTreeData explorer", String.Format("Return '{0}'", sb.ToString()), LogType.Debug);
			return sb.ToString();
		}
		#endregion

		#region Categories

		/// <summary>
		/// Gets the Recent categories for a user.  If no User specified, it will get it form the current logged in user
		/// </summary>
		/// <param name="count">The maxmum number of categories that need to be returned</param>
		/// <returns></returns>
		public List<CategoryHelper.Category> GetRecentUserCategories(int count)
		{
			// Reads the user's RecentCategories setting, a semicolon-separated list of category
			// ids stored most recent first by UpdateRecentUserCategories, resolves each id to a
			// category and trims the result to count. For example "7;3;12" with count 2, where
			// category 3 cannot be resolved, gives the categories for 7 and 12.
			List<CategoryHelper.Category> list = new List<CategoryHelper.Category>();

			List<int> catIDs = new List<int>();
			if (FormsManager.User.Settings["RecentCategories"].Value != null)
			{
				// Each entry is parsed as an int; the order in the setting is kept.
				catIDs = FormsManager.User.Settings["RecentCategories"].Value.Split(';').Select(int.Parse).ToList();
			}

			foreach (int catID in catIDs)
			{
				// Any error while resolving one category is swallowed, and null results are
				// skipped, so one deleted or unreadable category does not stop the rest of the
				// list.
				try
				{
					CategoryHelper.Category category = CategoryHelper.GetCategory(catID);
					if (category != null)
					{
						list.Add(category);
					}
				}
				catch
				{
				}
			}

			// Trims after resolving, so unresolvable ids do not use up slots: 25 resolved
			// categories with count 20 keep the first 20.
			if (count < list.Count)
			{
				list.RemoveRange(count, list.Count - count);
			}

			return list;
		}
		/// <summary>
		/// Gets the Recent categories for a user.  If no User specified, it will get it form the current logged in user.
		/// Default is 20
		/// </summary>
		/// <returns></returns>
		public List<CategoryHelper.Category> GetRecentUserCategories()
		{
			// Uses the default size of RecentItemCount (20).
			return GetRecentUserCategories(RecentItemCount);
		}

		/// <summary>
		/// Adds the Category ID to the list of recent Categories
		/// </summary>
		/// <param name="catID"></param>
		/// <returns></returns>
		public void UpdateRecentUserCategories(int catID)
		{
			// Get the list of categories
			List<int> catIDs = new List<int>();
			// Moves the id to the front of the stored list and keeps the list at RecentItemCount.
			// With 20 stored ids and a new id, the last one is dropped before inserting; if the id
			// was already stored, removing it leaves 19, so nothing else is dropped.
			if (FormsManager.User.Settings["RecentCategories"].Value != null)
			{
				catIDs = FormsManager.User.Settings["RecentCategories"].Value.Split(';').Select(int.Parse).ToList();
			}

			// remove it if it exists
			if (catIDs.Contains(catID))
			{
				catIDs.Remove(catID);
			}

			// The cap is checked after the removal, so re-adding an id that is already present
			// never pushes another id out.
			if (catIDs.Count == RecentItemCount)
			{
				catIDs.RemoveAt(RecentItemCount - 1);
			}

			// Add it back to the top of the recent list.
			catIDs.Insert(0, catID);

			// Written back as semicolon-joined text, the same format parsed above.
			FormsManager.User.Settings["RecentCategories"].Value = String.Join(";", catIDs);
		}

		/// <summary>
		/// Adds the Category to the list of recent Categories
		/// </summary>
		/// <param name="catID"></param>
		/// <returns></returns>
		public void UpdateRecentUserCategories(string categoryPath)
		{
			// A path that resolves to an id of 0 or less is treated as unknown and leaves the
			// recent list untouched.
			int catID = CategoryHelper.GetCategoryId(categoryPath);
			if (catID > 0)
			{
				UpdateRecentUserCategories(catID);
			}
		}

		/// <summary>
		/// Adds the Category to the list of recent Categories
		/// </summary>
		/// <param name="catID"></param>
		/// <returns></returns>
		public void UpdateRecentUserCategories(System.Guid guid, CategoryServer.dataType dataType)
		{
			// Resolves the category holding the item with this Guid and data type; ids of 0 or
			// less are ignored.
			int catID = CategoryHelper.GetCategoryId(guid, dataType);
			if (catID > 0)
			{
				UpdateRecentUserCategories(catID);
			}
		}

		/// <summary>
		/// Adds the Category to the list of recent Categories
		/// </summary>
		/// <param name="catID"></param>
		/// <returns></returns>
		public void UpdateRecentUserCategories(int id, CategoryServer.dataType dataType)
		{
			// Same as the Guid overload but for items identified by an integer id, such as
			// workflows.
			int catID = CategoryHelper.GetCategoryId(id, dataType);
			if (catID > 0)
			{
				UpdateRecentUserCategories(catID);
			}
		}

		/// <summary>
		/// Gets the Recent categories for a user.  If no User specified, it will get it form the current logged in user
		/// Will return the results in xml data format.
		/// </summary>
		/// <param name="count">The maxmum number of items that need to be returned</param>
		/// <returns></returns>
		public string GetRecentUserCategoryList(int count)
		{
			// Writes a categories root with one category element per recent category, carrying id,
			// lowercase system flag, name, path and full path.
			StringBuilder sb = new StringBuilder();
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				writer.WriteStartElement("categories");
				var categories = GetRecentUserCategories(count);
				foreach (CategoryHelper.Category category in categories)
				{
					writer.WriteStartElement("category");
					writer.WriteAttributeString("id", category.Id.ToString());
					writer.WriteAttributeString("systemobject", category.IsSystemCategory.ToString().ToLowerInvariant());
					writer.WriteElementString("Name", category.Name);
					writer.WriteElementString("Path", category.Path);
					writer.WriteElementString("FullPath", category.FullPath);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			return sb.ToString();
		}
        
		/// <summary>
		/// Gets the Recent categories for a user.  If no User specified, it will get it form the current logged in user
		/// Default is 20
		/// Will return the results in xml data format.
		/// </summary>
		/// <returns></returns>
		public string GetRecentUserCategoryList()
		{
			// Uses the default size of RecentItemCount (20).
			return GetRecentUserCategoryList(RecentItemCount);
		}
		#endregion
		
		#region Breadcrumbs

		public string[] GetCategoryBreadCrumbs(int catID)
		{
			// Loads the category manager and resolves the id before walking up the tree in the
			// Category overload.
			CategoryManager manager = CategoryClient.GetCategoryManager(1, false);
			Category category = manager.Categories.GetCategoryById(catID);
			return GetCategoryBreadCrumbs(category);
		}

		/// <summary>
		/// Walks upward from the category, collecting display names until the root is reached. It
		/// then appends the all-objects label and the module title and reverses, giving module,
		/// all-objects, then top level down to the category. For root &gt; A &gt; B starting at B:
		/// collected [B, A], result [module, all-objects, A, B].
		/// </summary>
		public string[] GetCategoryBreadCrumbs(Category category)
		{
			List<string> categoriesBreadcrumb = new List<string>(0);
			
			while (category != null && !category.IsRoot)
			{
				// A non-root category without a parent clears what was collected, so the result
				// falls back to the two fixed labels only.
				if (category.ParentCategory == null)
				{
					categoriesBreadcrumb = new List<string>(0);
					break;
				}
				else
				{
					categoriesBreadcrumb.Add(category.Metadata.DisplayName);
				}
				category = category.ParentCategory;

			}

			// A null or root category skips the loop and yields just these two labels.
			categoriesBreadcrumb.Add(Resources.AppStudio.AllObjectsNodeTextItemsPlural); 
			categoriesBreadcrumb.Add(Resources.AppStudio.ModuleTitle);
			categoriesBreadcrumb.Reverse();
			return categoriesBreadcrumb.ToArray();
		}
		
		public List<CategoryHelper.Category> GetBreadcrumbCategories(int catID)
		{
			// Loads the category manager and resolves the id before walking upward in the Category
			// overload.
			CategoryManager manager = CategoryClient.GetCategoryManager(1, false);
			Category category = manager.Categories.GetCategoryById(catID);

			return GetBreadcrumbCategories(category);
		}

		/// <summary>
		/// Same upward walk as GetCategoryBreadCrumbs, but collects CategoryHelper categories, adds
		/// no fixed labels and returns them top level first. A broken parent chain returns an empty
		/// list.
		/// </summary>
		public List<CategoryHelper.Category> GetBreadcrumbCategories(Category category)
		{
			List<CategoryHelper.Category> categoriesBreadcrumb = new List<CategoryHelper.Category>(0);

			while (category != null && !category.IsRoot)
			{
				if (category.ParentCategory == null)
				{
					return new List<CategoryHelper.Category>();
				}
				else
				{
					// Resolves each level through CategoryHelper, so the walk makes one lookup per
					// level.
					categoriesBreadcrumb.Add(CategoryHelper.GetCategory(category.Id));
				}
				category = category.ParentCategory;

			}

			categoriesBreadcrumb.Reverse();
			return categoriesBreadcrumb;
		}
		#endregion
		
		#region Mixed Objects
		/// <summary>
		/// Convenience overload that discards the resolved category.
		/// </summary>
		public List<object> GetCategoryItems(int categoryID, Types types, CategoryManager catManager = null)
		{
			Category category = null;
			return GetCategoryItems(categoryID, types, out category, catManager);
		}

		/// <summary>
		/// Loads the category and its direct children, then gathers items of each requested kind
		/// whose designer is switched on: child categories, SmartObjects, views, forms, style
		/// profiles and workflows. It sorts the mixed list by the user's tree sort settings. The
		/// category found is handed back through the out parameter, or null with an empty list when
		/// the id is unknown.
		/// </summary>
		public List<object> GetCategoryItems(int categoryID, Types types, out Category category, CategoryManager catManager = null)
		{
			List<object> list = new List<object>(0);
			// A manager passed in by the caller is reused; otherwise one is loaded here and used
			// for parent and child lookups.
			if(catManager == null)
			    catManager = CategoryClient.GetCategoryManager(1, false);

			var idsToUse = new List<int>();
			idsToUse.Add(categoryID);
			// Only categories whose parent id equals categoryID are added, so grandchildren are
			// not loaded.
			idsToUse.AddRange(catManager.Categories.Where(c => c.ParentCatId == categoryID).Select(c => c.Id));
			
			CategoryExplorer explorer = CategoryClient.GetCategoryExplorer(1, true, idsToUse);

			category = explorer.Categories.GetCategoryById(categoryID);

			// An unknown id returns the empty list and leaves category null.
			if (category == null)
			{
				return list;
			}

			int parentCatId =  category.ParentCatId;
			// The parent is attached from the manager's copy so that callers can walk upward from
			// the returned category, as the breadcrumb methods do.
			Category backCat = catManager.Categories.Where(c => c.Id == parentCatId).FirstOrDefault();
			if (backCat != null)
			{
				category.SetParentCategory(backCat);
			}

			if (types.HasFlag(Types.Category) == true)
			{
				// Every category in the explorer other than the requested one is a direct child,
				// because of how idsToUse was built.
				foreach (var childCategory in explorer.Categories.Where(c => c.Id != categoryID))
				{
					// Child id lists are copied from the manager's entry for the same category
					// when it has one.
					var catIds = catManager.Categories.Where(c => c.Id == childCategory.Id).Select(c => c.ChildCategoryIds).FirstOrDefault();
					if (catIds != null)
					{
						childCategory.ChildCategoryIds = catIds;
					}

					CategoryHelper.Category c = CategoryHelper.GetCategoryWithInfo(childCategory);
					// System categories are included only when the SystemObject flag is set.
					if (!c.IsSystemCategory || (c.IsSystemCategory && types.HasFlag(Types.SystemObject)))
					{
						// ParentGuid is filled from the manager's copy of the parent, which
						// ListToGridData later uses to decide whether a category can be moved.
						Category parentCategory = catManager.Categories.GetCategoryById(childCategory.ParentCatId);
						if (parentCategory != null)
						{
							c.ParentGuid = parentCategory.Guid;
						}
						list.Add(c);
					}
				}
			}

			// These queries run lazily, so Guid.Parse and Int32.Parse run again each time Any or
			// ToArray enumerates them, and a malformed entry throws at that point.
			IEnumerable<Guid> smartObjectGuids = category.DataList.Where(d => d.DataType == CategoryServer.dataType.SmartObject).Select(d => Guid.Parse(d.Data));
			IEnumerable<Guid> viewGuids = category.DataList.Where(d => d.DataType == CategoryServer.dataType.View).Select(d => Guid.Parse(d.Data));
			IEnumerable<Guid> formGuids = category.DataList.Where(d => d.DataType == CategoryServer.dataType.Form).Select(d => Guid.Parse(d.Data));
			IEnumerable<Guid> styleProfileGuids = category.DataList.Where(d => d.DataType == CategoryServer.dataType.StyleProfiles).Select(d => Guid.Parse(d.Data));
			IEnumerable<int>  workflowIds = category.DataList.Where(d => d.DataType == CategoryServer.dataType.K2Process).Select(d => Int32.Parse(d.Data));
			IEnumerable<string> workflowSystemNames = category.DataList.Where(d => d.DataType == CategoryServer.dataType.K2ProcessSystemName).Select(d => d.Data);

			NameValueCollection settings = System.Configuration.ConfigurationManager.AppSettings;

			// Each kind needs its type flag, its designer setting parsing as true and at least one
			// id; a missing setting converts to false.
			if (types.HasFlag(Types.SmartObject) == true && Convert.ToBoolean(settings["ObjectDesignerEnabled"]) && smartObjectGuids.Any())
			{
				var explorerSO = SmartObjectManager.GetSmartObjects(smartObjectGuids.ToArray());
				foreach (var smartObject in explorerSO.SmartObjects)
				{
					if (!IsInternalSO(smartObject))
					{
						// Internal SmartObjects are never added, and system ones only with the
						// SystemObject flag.
						if (!IsSystemSO(smartObject) || (IsSystemSO(smartObject) && types.HasFlag(Types.SystemObject)))
						{
							list.Add(smartObject);
						}
					}
				}
			}

			if (types.HasFlag(Types.View) == true && Convert.ToBoolean(settings["ViewDesignerEnabled"]) && viewGuids.Any())
			{
				var explorerViews = FormsManager.GetViews(viewGuids);
				// Internal views are dropped, and system views are kept only with the SystemObject
				// flag.
				list.AddRange(explorerViews.Views.Where(v => !v.IsInternal && (!v.IsSystem || (v.IsSystem && types.HasFlag(Types.SystemObject)))));
			}

			if (types.HasFlag(Types.Form) == true && Convert.ToBoolean(settings["FormDesignerEnabled"]) && formGuids.Any())
			{
				var explorerForms = FormsManager.GetForms(formGuids);
				list.AddRange(explorerForms.Forms.Where(f => !f.IsInternal && (!f.IsSystem || (f.IsSystem && types.HasFlag(Types.SystemObject)))));
			}

			// Style profiles are gated by the enabled-features list instead of an app setting, and
			// every profile returned is added without internal or system filtering.
			if (types.HasFlag(Types.StyleProfile) == true && Global.EnabledFeatures.Contains("styleProfileEnabled") && styleProfileGuids.Any())
			{
				var explorerForms = FormsManager.GetStyleProfiles(styleProfileGuids);
				list.AddRange(explorerForms.StyleProfiles.Where(f => true));
			}

			if (types.HasFlag(Types.Workflow) == true && Convert.ToBoolean(settings["WebWorkflowEnabled"]))
			{
				if (workflowIds.Any())
				{
					List<ProcessInfo> tmpList = new List<ProcessInfo>(0);
					// Workflows stored by id are fetched in one per-ids call and added as
					// ProcessInfo objects.
					object values = BeltaTiaManager.ExecuteFrameworkMethod(FrameworkMethodInfoConstants.Hosts.SmartForms, FrameworkMethodInfoConstants.Id.Process, FrameworkMethodInfoConstants.ClassId.Processdataservice, FrameworkMethodInfoConstants.Method.GetProcessesPerIds, "", new object[] { workflowIds.ToArray() });
					tmpList.AddRange(JsonConvert.DeserializeObject<List<ProcessInfo>>(values.ToString()));
					list.AddRange(tmpList);
				}
				if(workflowSystemNames.Any())
				{
					// Grab the names that have no matching process yet, then convert each deployed match to a ProcessInfo object
					List<string> nonLegacyNames = new List<string>(0);
					foreach (var procName in workflowSystemNames)
					{
						// A stored system name is skipped when a workflow already in the list has
						// the same name after trimming trailing whitespace; the comparison is
						// case-sensitive. With "Dept\Leave" already fetched by id, names
						// ["Dept\Leave ", "Dept\Travel"] leave only "Dept\Travel" to look up.
						var match = list.OfType<ProcessInfo>().FirstOrDefault(i => i.Name.TrimEnd() == procName.TrimEnd());
						if(match == null)
							nonLegacyNames.Add(procName);
					}

					if (nonLegacyNames.Any())
					{
						// The remaining names go to workflow management in one call; each process
						// set found is converted by ProcessInfoJSON, so those entries carry Id 0.
						foreach (ProcessSet process in WorkflowManager.GetProcSets(nonLegacyNames.ToArray(), new string[] { "ShapesView" }))
						{
							var procInfo = ProcessInfoJSON(process);
							if(procInfo != null)
								list.Add(procInfo);
						}
					}
				}
			}

			if (list.Any())
			{
				//Sort the list
				SettingCollection m_settings = FormsManager.User.Settings;
				// Missing settings default to sorting by name ascending; only "name" or
				// "sort-by-name" pick the name comparer and any other value picks the type
				// comparer.
				string sortBy = m_settings["AppStudioTreeSortBy"].Value != null ? m_settings["AppStudioTreeSortBy"].Value : "name";
				string sortDir = m_settings["AppStudioTreeSortDirection"].Value != null ? m_settings["AppStudioTreeSortDirection"].Value : "asc";
				if (sortBy == "name" || sortBy == "sort-by-name")
				{
					// Only the exact text "desc" reverses the order; every other direction value
					// sorts ascending.
					list.Sort(new ItemNameComparer(sortDir == "desc" ? true : false));
				}
				else
				{
					list.Sort(new ItemTypeComparer(sortDir == "desc" ? true : false));
				}
			}
			
			return list;
		}

		/// <summary>
		/// Gathers the user's items of each requested, enabled kind, passing count to every query.
		/// With count 0 it sorts by the user's tree settings. With a positive count it sorts by
		/// modified date and keeps the first count, so up to four times count items can be fetched
		/// before trimming; count 5 gathers at most 20 and returns 5.
		/// </summary>
		public List<object> GetUserObjects(string user, Types types, int count = 0)
		{
			if(string.IsNullOrEmpty(user))
			{
				user = CurrentUser;
			}
			List<object> list = new List<object>(0);
			NameValueCollection settings = System.Configuration.ConfigurationManager.AppSettings;
			if (types.HasFlag(Types.SmartObject) == true && Convert.ToBoolean(settings["ObjectDesignerEnabled"]))
			{
				// GetUserSmartObjects has already removed internal objects; this loop only applies
				// the system-object flag.
				foreach (var smartObject in GetUserSmartObjects(user, count).SmartObjects)
				{
					if (!IsSystemSO(smartObject) || (IsSystemSO(smartObject) && types.HasFlag(Types.SystemObject)))
					{
						list.Add(smartObject);
					}
				}
			}

			if (types.HasFlag(Types.View) == true && Convert.ToBoolean(settings["ViewDesignerEnabled"]))
			{
				ViewExplorer explorer = GetUserViews(user, count);
				list.AddRange(explorer.Views.Where(v => !v.IsInternal && (!v.IsSystem || (v.IsSystem && types.HasFlag(Types.SystemObject)))));
			}

			if (types.HasFlag(Types.Form) == true && Convert.ToBoolean(settings["FormDesignerEnabled"]))
			{
				FormExplorer explorer = GetUserForms(user, count);
				list.AddRange(explorer.Forms.Where(f => !f.IsInternal && (!f.IsSystem || (f.IsSystem && types.HasFlag(Types.SystemObject)))));
			}

			if(types.HasFlag(Types.Workflow) == true && Convert.ToBoolean(settings["WebWorkflowEnabled"]))
			{
				// Uses the private overload, which picks the per-limit or per-user service method
				// from count.
				List<ProcessInfo> list2 = GetUserProcesses(user, count);
				list.AddRange(list2);
			}

			if(list.Any())
			{
				//If count is 0 then we want to sort it today and not when the count > 0
				if(count == 0)
				{
					//Sort the list
					SettingCollection m_settings = FormsManager.User.Settings;
					string sortBy = m_settings["AppStudioTreeSortBy"].Value != null ? m_settings["AppStudioTreeSortBy"].Value : "name";
					string sortDir = m_settings["AppStudioTreeSortDirection"].Value != null ? m_settings["AppStudioTreeSortDirection"].Value : "asc";
					if (sortBy == "name" || sortBy == "sort-by-name")
					{
						list.Sort(new ItemNameComparer(sortDir == "desc" ? true : false));
					}
					else
					{
						list.Sort(new ItemTypeComparer(sortDir == "desc" ? true : false));
					}
				}
				else
				{
					//Sort it by modified and only keep the top # of items.
					//Items are kept internally in UTC format not the Client.
					list.Sort(new ItemModifiedDateComparer());
					// The trim keeps the first count items of the modified-date order.
					if (list.Count > count)
					{
						list = list.GetRange(0, count);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Gathers the recent items of every enabled kind, with style profiles gated by the
		/// enabled-features list, passing user and count to each. It then sorts the mixed list by
		/// modified date and keeps the first count. Each source can return up to count, so five
		/// kinds at count 20 gather up to 100 before trimming; count 0 returns an empty list once
		/// anything is found.
		/// </summary>
		public List<object> GetRecentUserObjects(string user, int count)
		{
			List<object> list = new List<object>(0);
			NameValueCollection settings = System.Configuration.ConfigurationManager.AppSettings;

			if (Convert.ToBoolean(settings["ObjectDesignerEnabled"]))
			{
				foreach (var smartObject in GetRecentUserSmartObjects(user, count).SmartObjects)
				{
					list.Add(smartObject);
				}
			}

			if (Convert.ToBoolean(settings["ViewDesignerEnabled"]))
			{
				foreach (var view in GetRecentUserViews(user, count).Views)
				{
					list.Add(view);
				}
			}

			if (Convert.ToBoolean(settings["FormDesignerEnabled"]))
			{
				foreach (var form in GetRecentUserForms(user, count).Forms)
				{
					list.Add(form);
				}
			}

			if (Global.EnabledFeatures.Contains("styleProfileEnabled"))
			{
				foreach (var styleProfile in GetRecentUserStyleProfiles(user, count).StyleProfiles)
				{
					list.Add(styleProfile);
				}
			}

			if (Convert.ToBoolean(settings["WebWorkflowEnabled"]))
			{
				foreach(var process in GetRecentUserProcesses(user, count))
				{
					list.Add(process);
				}
			}

			//Sort it by modified and only keep the top # of items.
			//Items are kept internally in UTC format not the Client.
			list.Sort(new ItemModifiedDateComparer());
			// GetRange keeps the leading items, which are the first ones in
			// ItemModifiedDateComparer order.
			if (list.Count > count)
			{
				list = list.GetRange(0, count);
			}
			return list;
		}

		/// <summary>
		/// Dispatches on the lowercased data type ("all", "smartobject", "form", "view" or
		/// "workflow") and returns the matching tree XML with menuContext "recent"; any other value
		/// returns an empty string.
		/// </summary>
		public string GetRecentUserObjectsTreeData(string user, string dataType, bool expose)
		{
			string rtn = "";

			switch (dataType.ToLower())
			{
				case "all":
					rtn = GetAllRecentObjectInfoTreeData(user, expose);
					break;

				case "smartobject":
					// Uses the single-argument recent overloads, so each kind is limited to
					// RecentItemCount items.
					rtn = GetSmartObjectInfoTreeData(GetRecentUserSmartObjects(user), expose, true, "recent");
					break;

				case "form":
					rtn = GetSmartFormInfoTreeData(GetRecentUserForms(user), expose, true, "recent");
					break;

				case "view":
					rtn = GetSmartViewInfoTreeData(GetRecentUserViews(user), expose, true, "recent");
					break;
                
				case "workflow":
					// Workflows always get expose = true here, whatever the caller passed.
					rtn = GetProcessInfoTreeData(GetRecentUserProcesses(user), true, true, "recent");
					break;
			}

			return rtn;
		}

		public string GetAllRecentObjectInfoTreeData(string user, bool expose)
		{
			// Builds the mixed recent list with RecentItemCount and writes it wrapped in nodes
			// with menuContext "recent".
			return GetObjectsTreeData(this.GetRecentUserObjects(user, RecentItemCount), expose, true, "recent");
		}

		/// <summary>
		/// Works in two passes: the first sorts item ids into one list per kind, then five batched
		/// lookups fetch the child relationships, and the second pass writes one node per item in
		/// input order. Keeping the lookups batched avoids one query per node.
		/// </summary>
		public string GetObjectsTreeData(List<Object> items, bool expose, bool includeNodes, string menuContext)
		{
			StringBuilder sb = new StringBuilder();
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				if (includeNodes)
				{
					writer.WriteStartElement("nodes");
				}

				List<System.Guid> guidsSO = new List<System.Guid>();
				List<System.Guid> guidsViews = new List<System.Guid>();
				List<System.Guid> guidsForms = new List<System.Guid>();
				List<System.Guid> guidsStyleProfiles = new List<System.Guid>();
				List<string> procNames = new List<string>();

				// The type tests run in a fixed order and each item lands in at most one list;
				// other item types, such as categories, add nothing here.
				foreach (object item in items)
				{
					SmartObjectInfo so = item as SmartObjectInfo;
					if (so != null)
					{
						guidsSO.Add(so.Guid);
					}
					else
					{
						ViewInfo view = item as ViewInfo;
						if (view != null)
						{
							guidsViews.Add(view.Guid);
						}
						else
						{
							FormInfo form = item as FormInfo;
							if (form != null)
							{
								guidsForms.Add(form.Guid);
							}
							else
							{
								StyleProfileInfo styleProfileInfo = item as StyleProfileInfo;
								if (styleProfileInfo != null)
								{
									guidsStyleProfiles.Add(styleProfileInfo.Guid);
								}
								else
								{
									ProcessInfo process = item as ProcessInfo;
									if (process != null)
									{
										procNames.Add(process.Name);
									}
								}
							}
						}
					}
				}

				// These lookups run for every call, and their results are only read when expose is
				// set.
				Dictionary<string, Dictionary<System.Guid, ViewInfo>> viewsForObjects = this.GetViewsForObjects(guidsSO);
				IDictionary<System.Guid, System.Guid[]> objectsForViews = FormsManager.GetObjectsForViews(guidsViews.ToArray());
				Dictionary<string, Dictionary<System.Guid, ViewInfo>> viewsForForms = GetViewsForForms(guidsForms);
				Dictionary<string, Dictionary<System.Guid, FormInfo>> formsForProcesses = GetFormsForProcesses(procNames);
				IDictionary<System.Guid, IEnumerable<string>> processForForms = FormsManager.GetProcessesForForms(guidsForms);

				#region List Loop
				foreach (object item in items)
				{
					// readonlyNode is not changed below, so every node is written with
					// readonly="false".
					String guid, displayName, name, description, icon, datatype, type, subtype, checkOut;
					checkOut = String.Empty;
					bool readonlyNode = false, hasChildren = false, systemObject = false;

					SmartObjectInfo so = item as SmartObjectInfo;
					if (so != null)
					{
						guid = so.Guid.ToString().ToLower();
						displayName = so.Metadata.DisplayName;
						name = so.Name;
						description = so.Metadata.Description;
						// The chained assignment gives icon, subtype, datatype and type the same
						// value.
						icon = subtype = datatype = type = "smartobject";
						systemObject = IsSystemSO(so);
						if (expose)
						{
							//has views binded to the smartobject
                            Dictionary<System.Guid, ViewInfo> views;
							viewsForObjects.TryGetValue(so.Guid.ToString(), out views);
							// An object counts as having children only when its entry exists and
							// holds at least one view.
							hasChildren = (views != null && views.Count > 0);
						}
					}
					else
					{
						ViewInfo view = item as ViewInfo;
						if (view != null) 
						{
							guid = view.Guid.ToString().ToLower();
							displayName = view.DisplayName;
							name = view.Name;
							description = view.Description;
							icon = datatype = type = "view";
							subtype = view.Type.ToString().ToLower();
							if (view.IsCheckedOut)
							{
								checkOut = view.CheckedOutBy;
							}
							// Same icon mapping as GetSmartViewInfoTreeData; with no matching case
							// the icon keeps the "view" value assigned above.
							switch (view.Type.ToString().ToLower())
							{
								case "capture":
									icon = "item-view";
									break;
								case "list":
									icon = "list-view";
									break;
								case "capturelist":
									icon = "capturelist-view";
									break;
								case "content":
									icon = "content-view";
									break;
							}
							systemObject = view.IsSystem;
                            System.Guid[] smartObjects;
                            // hasChildren is only set when the view has an entry in the map, and
                            // then only if its array is non-empty.
                            if (expose && objectsForViews.TryGetValue(view.Guid, out smartObjects))
							{
								hasChildren = (smartObjects != null && smartObjects.Length > 0);
							}
						}
						else
						{
							FormInfo form = item as FormInfo;
							if (form != null)
							{
								guid = form.Guid.ToString().ToLower();
								displayName = form.DisplayName;
								name = form.Name;
								description = form.Description;
								icon = subtype = datatype = type = "form";
								if (form.IsCheckedOut)
								{
									checkOut = form.CheckedOutBy;
								}
								
                                if (expose)
                                {
                                    //has views binded to the form
                                    Dictionary<System.Guid, ViewInfo> views;
                                    viewsForForms.TryGetValue(form.Guid.ToString(), out views);
                                    hasChildren = (views != null && views.Count > 0);

									//Check form to process link
									if (processForForms != null && processForForms.ContainsKey(form.Guid))
									{
										hasChildren = true;
									}
                                }
								systemObject = form.IsSystem;
							}
							else
							{
								StyleProfileInfo styleProfileInfo = item as StyleProfileInfo;
								if (styleProfileInfo != null)
								{
									guid = styleProfileInfo.Guid.ToString().ToLower();
									displayName = styleProfileInfo.DisplayName;
									name = styleProfileInfo.Name;
									description = styleProfileInfo.Description;
									icon = subtype = datatype = type = "styleprofile";
									if (styleProfileInfo.IsCheckedOut)
									{
										checkOut = styleProfileInfo.CheckedOutBy;
									}
									systemObject = styleProfileInfo.IsSystem;
								}
								else
								{
									ProcessInfo process = item as ProcessInfo;
									if (process != null)
									{
										// Workflow nodes use the numeric process id as their id,
										// which is 0 for entries built by ProcessInfoJSON.
										guid = process.Id.ToString();
										name = process.Name;
										// Display text is the part after the last backslash, as in
										// GetProcessInfoList.
										displayName = name.Substring(name.LastIndexOf(@"\") + 1);
										description = process.Description;
										icon = type = subtype = datatype = type = "workflow";
										if (expose)
										{
											Dictionary<Guid, FormInfo> forms = null;
											formsForProcesses.TryGetValue(process.Name, out forms);
											hasChildren = (forms != null && forms.Count > 0);
										}
									}
									else
									{
										// Categories from CategoryHelper become nodes with
										// datatype "all" and icon, type and subtype "category";
										// their children and system flags come from the category
										// itself.
										Utilities.CategoryHelper.Category category = item as Utilities.CategoryHelper.Category;
										if (category != null)
										{
											guid = category.Id.ToString();
											name = category.Name;
											displayName = category.Name;
											description = category.Description;
											datatype = "all";
											icon = type = subtype = "category";
											
											hasChildren = category.HasChildren;
											systemObject = category.IsSystemCategory;
										}
										else
										{
											// Items of any other type still produce a node, with
											// every attribute empty, rather than being skipped.
											string tmp = "";
											description = tmp;
											icon = tmp;
											checkOut = tmp;
											subtype = tmp;
											type = tmp;
											datatype = tmp;
											name = tmp;
											displayName = tmp;
											guid = tmp;
										}
									}
								}
							}
						}
					}

					writer.WriteStartElement("node");
					writer.WriteAttributeString("id", guid);
					writer.WriteAttributeString("text", displayName);
					writer.WriteAttributeString("name", name);
					writer.WriteAttributeString("description", description);
					writer.WriteAttributeString("type", type);
					writer.WriteAttributeString("icon", icon);
					writer.WriteAttributeString("subtype", subtype);
					writer.WriteAttributeString("readonly", readonlyNode.ToString().ToLower());
					writer.WriteAttributeString("menuContext", menuContext);

					// Workflow nodes also get sharetype, systemname and lockedby; lockedby is
					// "self" (ordinal, case-insensitive match), the holder's encoded display name,
					// or empty when unlocked.
					if (item is ProcessInfo)
					{
						string tmpLockedBy = "";
						if (((ProcessInfo)item).IsLocked)
						{
							tmpLockedBy = ((ProcessInfo)item).LockedBy;
							if (String.Equals(CurrentUser, tmpLockedBy, StringComparison.OrdinalIgnoreCase))
								tmpLockedBy = "self";
							else
								tmpLockedBy = HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(tmpLockedBy));
						}
						writer.WriteAttributeString("sharetype", ((ProcessInfo)item).ShareType.GetHashCode().ToString());
						writer.WriteAttributeString("systemname", name);
						writer.WriteAttributeString("lockedby", tmpLockedBy);
					}
					
					// Category nodes repeat their id as catid and always use datatype "all".
					if (type == "category")
					{
						writer.WriteAttributeString("catid", guid);
						writer.WriteAttributeString("datatype", "all");
					}
					else
					{
						writer.WriteAttributeString("datatype", datatype);
					}
					
					// checkout is only written when someone holds the item, with "self" for the
					// current user and otherwise the raw account name.
					if (!String.IsNullOrEmpty(checkOut))
						writer.WriteAttributeString("checkout", (String.Equals(CurrentUser, checkOut, StringComparison.OrdinalIgnoreCase) ? "self" : checkOut));
					
					if (hasChildren)
						writer.WriteAttributeString("haschildren", "true");

					if (systemObject)
						writer.WriteAttributeString("systemobject", "true");

					writer.WriteEndElement();
				}
				#endregion

				if (includeNodes)
				{
					writer.WriteEndElement();
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Dispatches like GetRecentUserObjectsTreeData but over the user's own items with
		/// menuContext "user"; any other data type returns an empty string.
		/// </summary>
		public string GetUserObjectsTreeData(string user, string dataType, bool expose)
		{
			string rtn = "";

			switch (dataType.ToLower())
			{
				case "all":
					rtn = GetAllUsersObjectsInfoTreeData(user, expose);
					break;

				case "smartobject":
					// Uses the single-argument user overloads, which pass a count of 0 to each
					// query.
					rtn = GetSmartObjectInfoTreeData(GetUserSmartObjects(user), expose, true, "user");
					break;

				case "form":
					rtn = GetSmartFormInfoTreeData(GetUserForms(user), expose, true, "user");
					break;

				case "view":
					rtn = GetSmartViewInfoTreeData(GetUserViews(user), expose, true, "user");
					break;
                
				case "workflow":
					// Workflows always get expose = true here.
					rtn = GetProcessInfoTreeData(GetUserProcesses(user),  true, true, "user");
					break;
			}

			return rtn;
		}

		/// <summary>
		/// Gathers every SmartObject, view, form and workflow of the user whose designer is
		/// enabled, with no count limit and no style profiles. It sorts them by the user's tree
		/// settings and writes a wrapped tree with an empty menuContext.
		/// </summary>
		private string GetAllUsersObjectsInfoTreeData(string user, bool expose)
		{
			NameValueCollection settings = System.Configuration.ConfigurationManager.AppSettings;
			List<Object> items = new List<Object>(0);

			if (Convert.ToBoolean(settings["ObjectDesignerEnabled"]))
			{
				IEnumerable<SmartObjectInfo> soList = this.GetUserSmartObjects(user).SmartObjectList.ToList();
				foreach (var smartObject in soList)
				{
					items.Add(smartObject);
				}
			}

			if (Convert.ToBoolean(settings["ViewDesignerEnabled"]))
			{
				ViewExplorer explorer = GetUserViews(user);
				foreach (var view in explorer.Views)
				{
					items.Add(view);
				}
			}

			if (Convert.ToBoolean(settings["FormDesignerEnabled"]))
			{
				FormExplorer explorer = GetUserForms(user);
				foreach (var form in explorer.Forms)
				{
					items.Add(form);
				}
			}

			if (Convert.ToBoolean(settings["WebWorkflowEnabled"]))
			{
				List<ProcessInfo> list = GetUserProcesses(user);
				foreach(var process in list)
				{
					items.Add(process);
				}
			}
            
			//Sort the list
			SettingCollection m_settings = FormsManager.User.Settings;
			// Defaults to name ascending when the user has no stored preference, as in
			// GetCategoryItems.
			string sortBy = m_settings["AppStudioTreeSortBy"].Value != null ? m_settings["AppStudioTreeSortBy"].Value : "name";
			string sortDir = m_settings["AppStudioTreeSortDirection"].Value != null ? m_settings["AppStudioTreeSortDirection"].Value : "asc";
			if (sortBy == "name" || sortBy == "sort-by-name")
			{
				items.Sort(new ItemNameComparer(sortDir == "desc" ? true : false));
			}
			else
			{
				items.Sort(new ItemTypeComparer(sortDir == "desc" ? true : false));
			}

			return this.GetObjectsTreeData(items, expose, true, string.Empty);
		}
        
		/// <summary>
		/// Checks rights for the account returned by ConnectionClass.GetCurrentUser rather than the
		/// cached CurrentUser.
		/// </summary>
		public string ListToGridData(List<Object> items, string[] breadcrumbs = null, List<Utilities.CategoryHelper.Category> breadcrumbCategories = null)
		{
			return ListToGridData(items, breadcrumbs, breadcrumbCategories, ConnectionClass.GetCurrentUser());
		}

		internal string ListToGridData(List<Object> items, string[] breadcrumbs, List<Utilities.CategoryHelper.Category> breadcrumbCategories, string asUserFqn)
		{
			string rtn = "";
			StringBuilder sb = new StringBuilder();
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				writer.WriteStartElement("all");

				if (breadcrumbs != null && breadcrumbs.Any())
				{
					// Breadcrumbs are joined with the resource separator; when they come from
					// GetCategoryBreadCrumbs, index 1 is the all-objects label, which is written
					// as sectionname.
					writer.WriteElementString("breadcrumbs", String.Join(Resources.AppStudio.BreadcrumbSeperatorText, breadcrumbs));
					if (breadcrumbs.Count() >= 2)
					{
						writer.WriteElementString("sectionname", breadcrumbs[1]);
					}
				}

				if(breadcrumbCategories != null && breadcrumbCategories.Any())
				{
					writer.WriteStartElement("breadcrumbcategories");
					foreach (Utilities.CategoryHelper.Category category in breadcrumbCategories)
					{
						AppStudio.BreadcrumbHelper.WriteCategoryItemXML(writer, category);
					}
					writer.WriteEndElement();
				}

				var asUserAuthClient = ConnectionClass.GetAuthorizationClient();
				List<Utilities.CategoryHelper.Category> categories = items.OfType<Utilities.CategoryHelper.Category>().ToList();
				List<SmartObjectInfo> smartObjects = items.OfType<SmartObjectInfo>().ToList();
				List<ViewInfo> views = items.OfType<ViewInfo>().ToList();
				List<FormInfo> forms = items.OfType<FormInfo>().ToList();
				List<StyleProfileInfo> styleprofiles = items.OfType<StyleProfileInfo>().ToList();
				
				// Keys have the form name, underscore, class id, formatted with the invariant
				// culture; the form "Orders" gives "Orders_" followed by ClassId_Form in default
				// Guid format. The request and every lookup below build keys through this helper,
				// so they match.
				Func<string,System.Guid, string> getObjectInfoKey = (string name, System.Guid classId) => 
				{
					return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_{1}", name, classId);
				};

				// One rights call covers every item by name and class id, plus each item's
				// category path and, for categories, the parent path, so CanMove can be worked out
				// without further calls. The returned entries are made distinct and keyed with
				// getObjectInfoKey.
				Dictionary<string, IAuthorizationObjectInfo> objAuthRights = asUserAuthClient.GetObjectsRights(asUserFqn, IdentityType.User, 
					(from c in categories select new AuthorizationObjectInfo(c.Path, ClassId_Category)).Union(from c in categories select new AuthorizationObjectInfo(c.ParentPath, ClassId_Category)).Union(
					from c in smartObjects select new AuthorizationObjectInfo(c.Name, ClassId_SmartObject)).Union(
					from c in smartObjects select new AuthorizationObjectInfo(c.CategoryPath, ClassId_Category)).Union(
					from c in views select new AuthorizationObjectInfo(c.Name, ClassId_View)).Union(
					from c in views select new AuthorizationObjectInfo(c.CategoryPath, ClassId_Category)).Union(
					from c in forms select new AuthorizationObjectInfo(c.Name, ClassId_Form)).Union(
					from c in forms select new AuthorizationObjectInfo(c.CategoryPath, ClassId_Category)).Union(
					from c in styleprofiles select new AuthorizationObjectInfo(c.Name, ClassId_StyleProfile)).Union(
					from c in styleprofiles select new AuthorizationObjectInfo(c.CategoryPath, ClassId_Category)).ToList())
					.Distinct().ToDictionary(o => getObjectInfoKey.Invoke(o.Name, o.ClassId));

				if (categories.Any())
				{
					writer.WriteStartElement("categories");
					foreach (Utilities.CategoryHelper.Category category in categories)
					{
						bool hasSecurityRights = false;
						bool canModifyCategory = false;
						bool canMoveCategory = false;
						bool canDeleteCategory = false;
						string key = getObjectInfoKey.Invoke(category.Path, ClassId_Category);
						string keyParent = getObjectInfoKey.Invoke(category.ParentPath, ClassId_Category);
						// When the category has no rights entry, every flag stays false; each flag
						// below is true only when all bits of its mask are set in Rights.
						if (objAuthRights.ContainsKey(key))
						{
							hasSecurityRights = ((objAuthRights[key].Rights & 0x1000000000000) == 281474976710656L); //AccessClaimRights.ReadCategory
							canModifyCategory = ((objAuthRights[key].Rights & 0x10000000) == 268435456L); //AccessClaimRights.ModifyCategory
							canDeleteCategory = ((objAuthRights[key].Rights & 0x8000000) == 134217728L); //AccessClaimRights.DeleteCategory

							// A category with an empty ParentGuid never gets CanMove; otherwise
							// moving needs the category's own first flag and the modify mask on
							// the parent path.
							if (category.ParentGuid != System.Guid.Empty && objAuthRights.ContainsKey(keyParent))
							{
								bool canModifyCategoryParent = ((objAuthRights[keyParent].Rights & 0x10000000) == 268435456L); //AccessClaimRights.ModifyCategory
								canMoveCategory = hasSecurityRights && canModifyCategoryParent;
							}
						}

						writer.WriteStartElement("Category");
						writer.WriteAttributeString("ID", category.Id.ToString());
						writer.WriteAttributeString("IsSystem", category.IsSystemCategory.ToString().ToLowerInvariant());
						writer.WriteAttributeString("HasSecurityRights", hasSecurityRights.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanModify", canModifyCategory.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanMove", canMoveCategory.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanDelete", canDeleteCategory.ToString().ToLowerInvariant());
						writer.WriteElementString("Name", category.Name);
						writer.WriteElementString("SystemName", category.Name);
						writer.WriteElementString("Description", category.Description);
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
				}

				if (smartObjects.Any())
				{
					writer.WriteStartElement("smartobjects");
					foreach (SmartObjectInfo smartObject in smartObjects)
					{
						string key = getObjectInfoKey.Invoke(smartObject.Name, ClassId_SmartObject);
						bool hasSecurityRights = false;
						bool canModify = false;
						bool canMove = false;
						bool canDelete = false;
						// Same rule as for categories: without a rights entry for the object every
						// flag stays false.
						if (objAuthRights.ContainsKey(key))
						{
							hasSecurityRights = ((objAuthRights[key].Rights & 0x1000000000000) == 281474976710656L); //AccessClaimRights.ReadCategory
							canModify = ((objAuthRights[key].Rights & 0x10000000) == 268435456L); //AccessClaimRights.ModifyCategory
							canDelete = ((objAuthRights[key].Rights & 0x8000000) == 134217728L); //AccessClaimRights.DeleteCategory

							// CanMove needs the object's first flag and the modify mask on its
							// category path; a missing category entry leaves it false.
							string keyCat = getObjectInfoKey.Invoke(smartObject.CategoryPath, ClassId_Category);
							if (objAuthRights.ContainsKey(keyCat))
							{
								bool canMoveParent = ((objAuthRights[keyCat].Rights & 0x10000000) == 268435456L); //AccessClaimRights.ModifyCategory
								canMove = hasSecurityRights && canMoveParent;
							}
						}

						writer.WriteStartElement("smartobject");
						if (IsSystemSO(smartObject))
						{
							writer.WriteAttributeString("systemobject", "true");
						}
						writer.WriteAttributeString("HasSecurityRights", hasSecurityRights.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanModify", canModify.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanMove", canMove.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanDelete", canDelete.ToString().ToLowerInvariant());
						writer.WriteElementString("name", smartObject.Name);
						writer.WriteStartElement("metadata");
						writer.WriteStartElement("display");
						writer.WriteElementString("displayname", smartObject.Metadata.DisplayName);
						writer.WriteElementString("description", smartObject.Metadata.Description);
						writer.WriteEndElement();
						writer.WriteEndElement();
						writer.WriteStartElement("Modified");
						writer.WriteAttributeString("Date", smartObject.ModifiedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", smartObject.ModifiedDate.ToString("o"));
						writer.WriteCData(HttpUtility.HtmlEncode(((smartObject.ModifiedBy.ToUpper() == "SYSTEM") ? smartObject.ModifiedBy.ToString() : ConnectionClass.GetUserDisplayName(smartObject.ModifiedBy))));
						writer.WriteEndElement();
						writer.WriteStartElement("Created");
						writer.WriteAttributeString("Date", smartObject.CreateDate.ToString("g"));
						writer.WriteAttributeString("DateValue", smartObject.CreateDate.ToString("o"));
						writer.WriteCData(HttpUtility.HtmlEncode(((smartObject.CreatedBy.ToUpper() == "SYSTEM") ? smartObject.CreatedBy.ToString() : ConnectionClass.GetUserDisplayName(smartObject.CreatedBy))));
						writer.WriteEndElement();
						writer.WriteElementString("guid", smartObject.Guid.ToString());
						writer.WriteElementString("version", smartObject.Version.ToString("0.0"));
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}

				if (views.Any())
				{
					writer.WriteStartElement("views");

					foreach (ViewInfo viewInfo in views)
					{
						string key = getObjectInfoKey.Invoke(viewInfo.Name, ClassId_View);
						bool hasSecurityRights = false;
						bool canModify = false;
						bool canMove = false;
						bool canDelete = false;
						bool canRun = false;
						if (objAuthRights.ContainsKey(key))
						{
							hasSecurityRights = ((objAuthRights[key].Rights & 0x1000000000000) == 281474976710656L); //AccessClaimRights.ReadCategory
							canModify = ((objAuthRights[key].Rights & 0x10000000) == 268435456L); //AccessClaimRights.ModifyCategory
							canDelete = ((objAuthRights[key].Rights & 0x8000000) == 134217728L); //AccessClaimRights.DeleteCategory
							// Views and forms also report CanRun, true only when every bit of
							// DesignerRunEvents is set.
							canRun = ((objAuthRights[key].Rights & (long)AccessClaimRights.DesignerRunEvents) == (long)AccessClaimRights.DesignerRunEvents);

							string keyCat = getObjectInfoKey.Invoke(viewInfo.CategoryPath, ClassId_Category);
							if (objAuthRights.ContainsKey(keyCat))
							{
								bool canMoveParent = ((objAuthRights[keyCat].Rights & 0x10000000) == 268435456L); //AccessClaimRights.ModifyCategory
								canMove = hasSecurityRights && canMoveParent;
							}
						}
						writer.WriteStartElement("View");
						writer.WriteAttributeString("Guid", viewInfo.Guid.ToString().ToLower());
						writer.WriteAttributeString("Version", viewInfo.Version.ToString("0.0"));
						writer.WriteAttributeString("IsSystem", viewInfo.IsSystem.ToString().ToLower());
						writer.WriteAttributeString("ParameterCount", viewInfo.Parameters.Count.ToString());
						writer.WriteAttributeString("HasSecurityRights", hasSecurityRights.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanModify", canModify.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanMove", canMove.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanDelete", canDelete.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanRun", canRun.ToString().ToLowerInvariant());
						writer.WriteElementString("Name", viewInfo.Name);
						writer.WriteElementString("DisplayName", viewInfo.DisplayName);
						writer.WriteElementString("Description", viewInfo.Description);
						writer.WriteStartElement("Status");
						if (viewInfo.IsCheckedOut)
						{
							writer.WriteAttributeString("self", (String.Equals(CurrentUser, viewInfo.CheckedOutBy, StringComparison.InvariantCultureIgnoreCase).ToString().ToLower()));
							// This fills {0} by text replacement instead of string.Format, so any
							// other braces in the resource text are kept as they are.
							writer.WriteCData(Resources.CommonActions.CheckedOutByText.Replace("{0}", HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(viewInfo.CheckedOutBy))));
						}
						writer.WriteEndElement();
						writer.WriteStartElement("Modified");
						writer.WriteAttributeString("Date", viewInfo.ModifiedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", viewInfo.ModifiedDate.ToString("o"));
						writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(viewInfo.ModifiedBy)));
						writer.WriteEndElement();
						writer.WriteStartElement("Created");
						writer.WriteAttributeString("Date", viewInfo.CreatedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", viewInfo.CreatedDate.ToString("o"));
						writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(viewInfo.CreatedBy)));
						writer.WriteEndElement();
						writer.WriteElementString("Type", viewInfo.Type.ToString().ToLower());
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
				}

				if (forms.Any())
				{
					writer.WriteStartElement("forms");

					foreach (FormInfo formInfo in forms)
					{
						string key = getObjectInfoKey.Invoke(formInfo.Name, ClassId_Form);
						bool hasSecurityRights = false;
						bool canModify = false;
						bool canMove = false;
						bool canDelete = false;
						bool canRun = false;
						if (objAuthRights.ContainsKey(key))
						{
							hasSecurityRights = ((objAuthRights[key].Rights & 0x1000000000000) == 281474976710656L); //AccessClaimRights.ReadCategory
							canModify = ((objAuthRights[key].Rights & 0x10000000) == 268435456L); //AccessClaimRights.ModifyCategory
							canRun = ((objAuthRights[key].Rights & (long)AccessClaimRights.DesignerRunEvents) == (long)AccessClaimRights.DesignerRunEvents);
							canDelete = ((objAuthRights[key].Rights & 0x8000000) == 134217728L); //AccessClaimRights.DeleteCategory

							string keyCat = getObjectInfoKey.Invoke(formInfo.CategoryPath, ClassId_Category);
							if (objAuthRights.ContainsKey(keyCat))
							{
								bool canMoveParent = ((objAuthRights[keyCat].Rights & 0x10000000) == 268435456L); //AccessClaimRights.ModifyCategory
								canMove = hasSecurityRights && canMoveParent;
							}
						}

						writer.WriteStartElement("Form");
						writer.WriteAttributeString("ParameterCount", formInfo.Parameters.Count.ToString());
						// Forms need at least one entry in States, since the first entry is read
						// directly.
						writer.WriteAttributeString("StateCount", formInfo.States[0].States.Count.ToString()); // The first state collection is the root states collection, which only has one state, the parent of all other states in the form.
						writer.WriteAttributeString("Guid", formInfo.Guid.ToString().ToLower());
						writer.WriteAttributeString("Version", formInfo.Version.ToString("0.0"));
						writer.WriteAttributeString("IsSystem", formInfo.IsSystem.ToString().ToLower());
						writer.WriteAttributeString("HasSecurityRights", hasSecurityRights.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanModify", canModify.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanMove", canMove.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanRun", canRun.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanDelete", canDelete.ToString().ToLowerInvariant());

						writer.WriteElementString("Name", formInfo.Name);
						writer.WriteElementString("DisplayName", formInfo.DisplayName);
						writer.WriteElementString("Description", formInfo.Description);

						writer.WriteStartElement("Status");
						if (formInfo.IsCheckedOut)
						{
							writer.WriteAttributeString("self", (String.Equals(CurrentUser, formInfo.CheckedOutBy, StringComparison.InvariantCultureIgnoreCase).ToString().ToLower()));
							writer.WriteCData(Resources.CommonActions.CheckedOutByText.Replace("{0}", HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(formInfo.CheckedOutBy))));
						}
						writer.WriteEndElement();

						writer.WriteStartElement("Modified");
						writer.WriteAttributeString("Date", formInfo.ModifiedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", formInfo.ModifiedDate.ToString("o"));
						writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(formInfo.ModifiedBy)));
						writer.WriteEndElement();
						writer.WriteStartElement("Created");
						writer.WriteAttributeString("Date", formInfo.CreatedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", formInfo.CreatedDate.ToString("o"));
						writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(formInfo.CreatedBy)));
						writer.WriteEndElement();
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
				}

				if (styleprofiles.Any())
				{
					writer.WriteStartElement("styleprofiles");

					foreach (StyleProfileInfo styleInfo in styleprofiles)
					{
						string key = getObjectInfoKey.Invoke(styleInfo.Name, ClassId_StyleProfile);
						bool hasSecurityRights = false;
						bool canModify = false;
						bool canMove = false;
						bool canDelete = false;
						bool canRun = false;
						if (objAuthRights.ContainsKey(key))
						{
							hasSecurityRights = ((objAuthRights[key].Rights & 0x1000000000000) == 281474976710656L); //AccessClaimRights.ReadCategory
							canModify = ((objAuthRights[key].Rights & 0x10000000) == 268435456L); //AccessClaimRights.ModifyCategory
							canRun = ((objAuthRights[key].Rights & (long)AccessClaimRights.DesignerRunEvents) == (long)AccessClaimRights.DesignerRunEvents);
							canDelete = ((objAuthRights[key].Rights & 0x8000000) == 134217728L); //AccessClaimRights.DeleteCategory

							string keyCat = getObjectInfoKey.Invoke(styleInfo.CategoryPath, ClassId_Category);
							if (objAuthRights.ContainsKey(keyCat))
							{
								bool canMoveParent = ((objAuthRights[keyCat].Rights & 0x10000000) == 268435456L); //AccessClaimRights.ModifyCategory
								canMove = hasSecurityRights && canMoveParent;
							}
						}

						writer.WriteStartElement("StyleProfile");
						writer.WriteAttributeString("Guid", styleInfo.Guid.ToString().ToLower());
						writer.WriteAttributeString("Version", styleInfo.Version.ToString("0.0"));
						writer.WriteAttributeString("HasSecurityRights", hasSecurityRights.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanModify", canModify.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanMove", canMove.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanRun", canRun.ToString().ToLowerInvariant());
						writer.WriteAttributeString("CanDelete", canDelete.ToString().ToLowerInvariant());

						writer.WriteElementString("Name", styleInfo.Name);
						writer.WriteElementString("DisplayName", styleInfo.DisplayName);
						writer.WriteElementString("Description", styleInfo.Description);

						writer.WriteStartElement("Status");
						if (styleInfo.IsCheckedOut)
						{
							writer.WriteAttributeString("self", (String.Equals(CurrentUser, styleInfo.CheckedOutBy, StringComparison.InvariantCultureIgnoreCase).ToString().ToLower()));
							writer.WriteCData(Resources.CommonActions.CheckedOutByText.Replace("{0}", HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(styleInfo.CheckedOutBy))));
						}
						writer.WriteEndElement();

						writer.WriteStartElement("Modified");
						writer.WriteAttributeString("Date", styleInfo.ModifiedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", styleInfo.ModifiedDate.ToString("o"));
						writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(styleInfo.ModifiedBy)));
						writer.WriteEndElement();
						writer.WriteStartElement("Created");
						writer.WriteAttributeString("Date", styleInfo.CreatedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", styleInfo.CreatedDate.ToString("o"));
						writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(styleInfo.CreatedBy)));
						writer.WriteEndElement();
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
				}

				// Workflows are written with the same fields as GetProcessInfoList, except that
				// Legacy and rights flags are not included.
				List<ProcessInfo> processes = items.OfType<ProcessInfo>().ToList();
				if(processes.Any())
				{
					writer.WriteStartElement("workflows");
					foreach (ProcessInfo workflow in processes)
					{
						writer.WriteStartElement("Workflow");
						writer.WriteAttributeString("ID", workflow.Id.ToString());
						writer.WriteAttributeString("Version", workflow.Version);
						writer.WriteAttributeString("IsSystem", false.ToString().ToLowerInvariant());
						writer.WriteElementString("Name", workflow.Name.Substring(workflow.Name.LastIndexOf(@"\") + 1));
						writer.WriteElementString("SystemName", workflow.Name);
						writer.WriteElementString("Description", workflow.Description);
						writer.WriteElementString("Status", workflow.Status);
						writer.WriteStartElement("Modified");
						writer.WriteAttributeString("Date", workflow.ModifiedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", workflow.ModifiedDate.ToString("o"));
						string modifiedBy = ConnectionClass.GetUserDisplayName(workflow.ModifiedBy);
						writer.WriteCData(HttpUtility.HtmlEncode((modifiedBy != null ? modifiedBy : workflow.ModifiedBy)));
						writer.WriteEndElement();
						writer.WriteStartElement("Created");
						writer.WriteAttributeString("Date", workflow.CreatedDate.ToString("g"));
						writer.WriteAttributeString("DateValue", workflow.CreatedDate.ToString("o"));
						string createdBy = ConnectionClass.GetUserDisplayName(workflow.CreatedBy);
						writer.WriteCData(HttpUtility.HtmlEncode((createdBy != null ? createdBy : workflow.CreatedBy)));
						writer.WriteEndElement();
						writer.WriteElementString("ShareType", workflow.ShareType.GetHashCode().ToString());

						if (workflow.IsLocked)
						{
							writer.WriteStartElement("LockedBy");
							writer.WriteAttributeString("self", String.Equals(CurrentUser, workflow.LockedBy, StringComparison.InvariantCultureIgnoreCase).ToString().ToLower());
							writer.WriteCData(HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(workflow.LockedBy)));
							writer.WriteEndElement();
						}
						else
							writer.WriteElementString("LockedBy", string.Empty);

						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}

			rtn = sb.ToString();

			if (rtn == "" || rtn == "<all></all>")
				rtn = "<none />";

			return rtn;
		}
        #endregion

		#region "Static Utility Methods"

		/// <summary>
		/// Loads all versions of the process set; the first element is used as the current process
		/// and the last as the first process. Returns null when there are no versions.
		/// </summary>
		public WebDesigner.Management.ProcessInfo ProcessInfoJSON(int procSetID)
		{
			WorkflowManagementServer wms = this.WorkflowManager;
			Processes processList = wms.GetProcessVersions(procSetID);
			if (processList == null || processList.Count == 0)
			{
				return null;
			}
			return ProcessInfoJSON(processList[0], processList[processList.Count - 1]);
		}
		/// <summary>
		/// Builds a JSON object text and deserializes it, so ProcessInfo is filled through its JSON
		/// mapping. Created user, date and description come from firstProcess; modified user and
		/// date, full name and version come from currentProcess. Id and ShareType are 0, Type is 1,
		/// the lock and legacy flags are false and LockedBy is empty.
		/// </summary>
		public static ProcessInfo ProcessInfoJSON(SourceCode.Workflow.Management.Process currentProcess, SourceCode.Workflow.Management.Process firstProcess)
		{
			// Both processes are required, since fields are read from each.
			if (currentProcess == null)
			{
				throw new ArgumentNullException("currentProcess");
			}
			if (firstProcess == null)
			{
				throw new ArgumentNullException("firstProcess");
			}

			string props = @"""CreatedBy"": {0},
""CreatedDate"": {1},
""Description"": {2},
""Id"": {3},
""IsLocked"": {4},
""Legacy"": {5},
""LockedBy"": {6},
""ModifiedBy"": {7},
""ModifiedDate"": {8},
""Name"": {9},
""ShareType"": {10},
""Type"": {11},
""Version"": {12}";
			// JsonConvert.ToString quotes and escapes each string, so the full name Dept\Leave
			// becomes the JSON literal "Dept\\Leave". Dates use the sortable "s" format and
			// versions "0.0", so version 4 becomes "4.0".
			props = string.Format(props, 
				JsonConvert.ToString(firstProcess.ExportUser),					//string	The process owner
				JsonConvert.ToString(firstProcess.VersionDate.ToString("s")),	//date		The created date
				JsonConvert.ToString(firstProcess.VersionDesc),					//string	The description for the process
				0,																//integer	Id
				false.ToString().ToLowerInvariant(),							//bool		Is it locked
				false.ToString().ToLowerInvariant(),							//bool		Is it legacy
				JsonConvert.ToString(""),										//string	Who owns the lock
				JsonConvert.ToString(currentProcess.ExportUser),				//string	The process owner
				JsonConvert.ToString(currentProcess.VersionDate.ToString("s")),	//date		The modified date
				JsonConvert.ToString(currentProcess.FullName),					//string	The process full name + path
				0.ToString(),													//integer	Share Id
				1.ToString(),													//integer	Type Id?  We can only design Workflows right now
				JsonConvert.ToString(currentProcess.VersionNumber.ToString("0.0"))//string	The process version
				);

			// The surrounding braces are added here rather than in the template because literal
			// braces in a string.Format template would have to be escaped.
			ProcessInfo processInfo = JsonConvert.DeserializeObject<ProcessInfo>("{" + props + "}");
			
			return processInfo;
		}
        
		/// <summary>
		/// Same JSON construction as the two-process overload, taking created and modified details,
		/// description, full name and version all from one ProcessSet; Id and ShareType are 0, Type
		/// is 1, and the result is never locked or legacy.
		/// </summary>
		public static ProcessInfo ProcessInfoJSON(ProcessSet procSet)
		{
			string props = @"""CreatedBy"": {0},
""CreatedDate"": {1},
""Description"": {2},
""Id"": {3},
""IsLocked"": {4},
""Legacy"": {5},
""LockedBy"": {6},
""ModifiedBy"": {7},
""ModifiedDate"": {8},
""Name"": {9},
""ShareType"": {10},
""Type"": {11},
""Version"": {12}";
			props = string.Format(props,
				JsonConvert.ToString(procSet.CreatedBy),					//string	The process owner
				JsonConvert.ToString(procSet.CreatedDate.ToString("s")),	//date		The created date
				JsonConvert.ToString(procSet.Description),                  //string	The description for the process
				0,															//integer	Id
				false.ToString().ToLowerInvariant(),						//bool		Is it locked
				false.ToString().ToLowerInvariant(),						//bool		Is it legacy
				JsonConvert.ToString(""),									//string	Who owns the lock
				JsonConvert.ToString(procSet.ModifiedBy),					//string	The process owner
				JsonConvert.ToString(procSet.ModifiedDate.ToString("s")),	//date		The modified date
				JsonConvert.ToString(procSet.FullName),						//string	The process full name + path
				0.ToString(),												//integer	Share Id
				1.ToString(),												//integer	Type Id?  We can only design Workflows right now
				JsonConvert.ToString(procSet.ProcVersion.ToString("0.0"))   //string	The process version
				);

			ProcessInfo processInfo = JsonConvert.DeserializeObject<ProcessInfo>("{" + props + "}");
			
			return processInfo;
		}

		/// <summary>
		/// Splits the text on the delimiter, dropping empty pieces, parses each piece
		/// case-insensitively as a Types name and ORs the flags together. Pieces that fail to parse
		/// are skipped. With delimiter ";", "form;View;;bogus" gives Form | View, and an empty
		/// string gives Types.None.
		/// </summary>
		public Types GetTypeFlags(string types, string delimiter)
		{
			Types typeFlags = Types.None;
			string[] individualTypes = types.Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string type in individualTypes)
			{
				try
				{
					// Enum.Parse also accepts numeric text and comma-separated names, so such
					// pieces add their flags as well.
					typeFlags |= (Types)Enum.Parse(typeof(Types), type, true);
				}
				catch
				{
					//ignore bad types and continue checking for valid ones
				}
			}
			return typeFlags;
		}

		#endregion
	}
}
