/*
 * Turns the current row of SQL and DataTable readers into workflow management objects: activities,
 * process versions and sets, process instances, data fields, worklist items, permissions, action
 * rights and error profiles. It also writes a few result sets into ArchiveX archives. Most mappers
 * are static and read only the row the caller has already advanced to, while
 * GetArchiveXWorkTypesFromSql drives its reader itself. Several mappers come in pairs that build
 * the same object from different column names, such as prefixed columns from a joined query and
 * plain ones from a single table. Instance state from the constructor is used only by
 * PopulateWorklistItems, which calls GetWorklistUsers to run a second stored-procedure query for
 * each group or role item.
 */
using System;
using System.Data;
using SourceCode.Workflow.Runtime.Management.Extensions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Serialization;
using SourceCode.Workflow.Management;
using System.Collections;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace SourceCode.Workflow.Runtime.Management
{
    // The archives here go to the management client, which reads them as SourceCode.Serialization archives.
    using ArchiveX = SourceCode.Serialization.ArchiveX;

    /// <summary>
    /// Row mappers are static, so they need no instance; an instance exists only so that worklist
    /// population can reach the connection, integration and session settings needed for the member
    /// lookup.
    /// </summary>
    internal class WorkflowManagementUtils
    {
        /// <summary>
        /// Initialize a instance with default settings.
        /// </summary>
        public WorkflowManagementUtils()
        {
        }

        /// <summary>
        /// Initialize an instance with a connection string.
        /// </summary>
        /// <param name="connString">To connect to</param>
        /// <param name="useIntegrated">Is this a integrated setting</param>
        /// <param name="secManager">Which security manager to use, if any.</param>
        /// <param name="sessionID">Session ID to use, if any.</param>
        public WorkflowManagementUtils(string connString, bool useIntegrated, ISecurityManager secManager, string sessionID)
        {
            // These four values are read only by GetWorklistUsers, so an instance made with the
            // default constructor keeps an empty connection string and a null security manager.
            _connString = connString;
            _useIntegrated = useIntegrated;
            _securityManager = secManager;
            _sessionID = sessionID;
        }

        /// <summary>
        /// Used only on the integrated path and only when the session ID is non-empty, where it
        /// brackets the member query with RevertSessionUserToSelf and ImpersonateSessionUser.
        /// </summary>
        private ISecurityManager _securityManager;
        //connection string
        string _connString = "";
        /// <summary>
        /// Defaults to true, so the default constructor takes the integrated branch; there the
        /// empty session ID means neither security manager call is made.
        /// </summary>
        bool _useIntegrated = true;
        /// <summary>
        /// An empty value skips both security manager calls in GetWorklistUsers.
        /// </summary>
        string _sessionID = "";

        /// <summary>
        /// Gets the activity instance associated with the reader. Similar to PopulateActivity, but with more properties
        /// </summary>
        internal static Activity PopulateActivityAll(SqlDataReader dr)
        {
            // Reads the Act-prefixed columns of a joined result set; PopulateActivity maps the
            // same object from unprefixed columns.
            Activity newActivity = new Activity();

            newActivity.ID = Convert.ToInt32(dr["ActID"]);
            newActivity.ProcID = Convert.ToInt32(dr["ProcID"]);
            newActivity.Name = dr["ActName"].ToString();
            newActivity.Description = dr["ActDescr"].ToString();
            newActivity.MetaData = dr["ActMetaData"].ToString();
            newActivity.Priority = Convert.ToInt32(dr["ActPriority"]);
            newActivity.ExpectedDuration = Convert.ToInt32(dr["ActExpectedDuration"]);
            // GetString does not turn a NULL into an empty string the way ToString on the indexer
            // does, so the display name column must be non-null here.
            newActivity.DisplayName = dr.GetString(dr.GetOrdinal("ActDisplayName"));

            // IsStart is set to true only when the slot count is 0. A NULL value makes
            // Convert.ToInt32 throw, and the catch then records false. A non-zero count such as 3
            // leaves IsStart at whatever the Activity constructor gave it.
            try
            {
                if (Convert.ToInt32(dr["ActSlots"]) == 0)
                    newActivity.IsStart = true;
            }
            catch
            {
                newActivity.IsStart = false;
            }

            return newActivity;
        }

		internal static Activity PopulateActivity(SqlDataReader dr)
		{
			// Same mapping as PopulateActivityAll but for a result set whose columns carry no Act
			// prefix and whose key column is ID.
			Activity newActivity = new Activity();

			newActivity.ID = Convert.ToInt32(dr["ID"]);
			newActivity.ProcID = Convert.ToInt32(dr["ProcID"]);
			newActivity.Name = dr["Name"].ToString();
			newActivity.Description = dr["Descr"].ToString();
			newActivity.MetaData = dr["MetaData"].ToString();
			newActivity.Priority = Convert.ToInt32(dr["Priority"]);
			newActivity.ExpectedDuration = Convert.ToInt32(dr["ExpectedDuration"]);
			newActivity.DisplayName = dr.GetString(dr.GetOrdinal("DisplayName"));
      
            // As in PopulateActivityAll: a Slots value of 0 marks a start activity, and an
            // unconvertible or NULL value falls to false.
            try
            {
                if (Convert.ToInt32(dr["Slots"]) == 0)
                    newActivity.IsStart = true;
            }
            catch
            {
                newActivity.IsStart = false;
            }

            return newActivity;
		}

		internal static EventAction PopulateEventAction(SqlDataReader dr)
		{
			// Plain column-to-property copy; NULL strings become empty through ToString, while a
			// NULL in either ID column makes Convert.ToInt32 throw.
			EventAction ea = new EventAction();
			ea.ProcID = Convert.ToInt32(dr["ProcID"]);
			ea.EventID = Convert.ToInt32(dr["EventID"]);
			ea.Name = dr["Name"].ToString();
			ea.MetaData = dr["MetaData"].ToString();
			ea.Code = dr["Code"].ToString();
			return ea;
		}

		/// <summary>
		/// Gets the process instance associated with the reader.  Similar to PopulateProcess but will more properties.
		/// </summary>
		internal static Process PopulateProcessAll(SqlDataReader dr)
		{
			// Reads Proc- and Export-prefixed columns from a joined result set; every text field
			// except the label is trimmed.
			Process newProcess = new Process();

			newProcess.MetaData = dr["ProcMetaData"].ToString().Trim();
			newProcess.Priority = Convert.ToInt32(dr["ProcPriority"]);
			newProcess.BusinessOwner = dr["ProcBusinessOwner"].ToString().Trim();
			newProcess.TechnicalOwner = dr["ProcTechnicalOwner"].ToString().Trim();
			newProcess.ExpectedDuration = Convert.ToInt32(dr["ProcExpectedDuration"]);
			newProcess.ExportUser = dr["ExportUser"].ToString().Trim();
			newProcess.VersionNumber = Convert.ToInt32(dr["ProcVer"]);
			newProcess.VersionDate = Convert.ToDateTime(dr["ExportDate"]);
			newProcess.ProcID = Convert.ToInt32(dr["ProcID"]);
			// A direct cast, so the column must hold a non-null uniqueidentifier.
			newProcess.ProcGuid = (Guid) dr["ProcGuid"];
			newProcess.VersionLabel = dr["ExportLabel"].ToString();
			newProcess.VersionDesc = dr["ExportDesc"].ToString().Trim();
			newProcess.FullName = dr["ProcSetFullName"].ToString().Trim();

			// This mapper never loads project bytes, so Source is left null whatever the row
			// holds.
			newProcess.Source = null;
			// ExportID goes through its trimmed string form, so a NULL column gives an empty
			// string and the conversion yields 0.
			newProcess.ExportID = Convert.ToInt32(dr["ExportID"].ToString().Trim());

			// A version is the default when its own ID equals the version ID the process set
			// points to, e.g. ProcID 42 with ProcSetProcVerID 42 gives true, and 41 gives false.
			if (newProcess.ProcID == Convert.ToInt32(dr["ProcSetProcVerID"]))
				newProcess.DefaultVersion = true;
			else
				newProcess.DefaultVersion = false;

			newProcess.ProcSetID = Convert.ToInt32(dr["ProcSetID"]);

			return newProcess;
		}

		internal static ProcessSet PopulateProcessSetAll(SqlDataReader dr)
		{
		    // ProcID here is the set's current version ID, not the ID of any particular version
		    // row.
		    return new ProcessSet
		    {
		        Name = dr["ProcSetName"].ToString().Trim(),
		        FullName = dr["ProcSetFullName"].ToString().Trim(),
		        Folder = dr["ProcSetFolder"].ToString().Trim(),
		        Description = dr["ProcSetDescr"].ToString().Trim(),
		        ProcSetID = Convert.ToInt32(dr["ProcSetID"]),
		        ProcID = Convert.ToInt32(dr["ProcSetProcVerID"]),
		        StringTable = dr["ProcSetStringTable"].ToString()
		    };
		}

        /// <summary>
        /// Gets the process set associated with the reader.  Similar to PopulateProcessSetAll but fewer properties.
        /// </summary>
		internal static ProcessSet PopulateProcessSet(SqlDataReader dr)
		{
			// The first seven columns read here form the base shape shared by every caller's
			// result set.
			ProcessSet ps = new ProcessSet();

			ps.Name = dr["Name"].ToString().Trim();
			ps.FullName = dr["FullName"].ToString().Trim();
			ps.Folder = dr["Folder"].ToString().Trim();
			ps.Description = dr["Descr"].ToString().Trim();
			ps.ProcSetID = Convert.ToInt32(dr["ID"]);
			ps.ProcID = Convert.ToInt32(dr["ProcVerID"]);
			ps.StringTable = dr["StringTable"].ToString();

			// Result sets wider than those seven columns are taken to carry the version and audit
			// columns too. For example, 13 columns fill the extra properties while exactly 7 leave
			// them unset. The direct casts need non-null values.
			if (dr.FieldCount > 7)
			{
				ps.ProcVersion = (int)dr["ProcVer"];
				ps.DisplayName = dr["DisplayName"].ToString();
				ps.CreatedBy = dr["CreatedBy"].ToString();
				ps.CreatedDate = (DateTime)dr["CreatedDate"];
				ps.ModifiedBy = dr["ModifiedBy"].ToString();
				ps.ModifiedDate = (DateTime)dr["ModifiedDate"];
			}

			return ps;
		}

		internal static ProcessFolder PopulateProcessFolder(SqlDataReader dr)
		{
			ProcessFolder pf = new ProcessFolder();
			// Only the first column is read, by ordinal, so the column's name does not matter;
			// every folder built here is flagged primary.
			pf.FolderName = dr[0].ToString().Trim();
			pf.PrimaryFolder = true;
			return pf;
		}

        internal static ProcessInstance PopulateProcessInstance(IDataReader dr)
        {
            // Takes IDataReader, so any reader type works; values go through their string form and
            // are parsed, which makes DateTime.Parse depend on the current culture.
            try
            {
                ProcessInstance newProcessInstance = new ProcessInstance();

                // int.Parse of a NULL column's empty string throws, so ID, ExpectedDuration,
                // Priority and ProcID must be non-null.
                newProcessInstance.ID = int.Parse(dr["ID"].ToString());
	            newProcessInstance.ExpectedDuration = int.Parse(dr["ExpectedDuration"].ToString());
	            newProcessInstance.Folio = dr["Folio"].ToString();
	            newProcessInstance.Originator = dr["Originator"].ToString();
	            newProcessInstance.Priority = int.Parse(dr["Priority"].ToString());
	            newProcessInstance.ProcID = int.Parse(dr["ProcID"].ToString());
	            newProcessInstance.StartDate = DateTime.Parse(dr["StartDate"].ToString());
	            newProcessInstance.Status = dr["Status"].ToString();
                newProcessInstance.ProcGuid = (Guid) dr["ProcGuid"];
                
                //Versioning Items
                newProcessInstance.ExecutingProcID = dr.GetValueOrDefault<int>("ExecutingProcID", 0);
	            newProcessInstance.ProcSetID = dr.GetValueOrDefault<int>("ProcSetID", -1);
	            newProcessInstance.ProcSetFullName = dr.GetValueOrDefault<string>("FullName", string.Empty);
                // -1 is the fallback passed for ProcVer, so only a real version number builds the
                // stub Process; the stub carries nothing but VersionNumber.
                var procVer = dr.GetValueOrDefault<int>("ProcVer", -1);
                if (procVer > -1)
                {
                    newProcessInstance.Process = new Process
                    {
                        VersionNumber = procVer
                    };
                }

                return newProcessInstance;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

		internal static Process PopulateProcess(DataTableReader dr)
		{
			// DataTable counterpart of the SqlDataReader PopulateProcess; its columns are named
			// User, Ver, Date, ID and Guid rather than ExportUser, ExportDate and so on.
			Process newProcess = new Process();

			newProcess.MetaData = dr["MetaData"].ToString().Trim();
			newProcess.Priority = Convert.ToInt32(dr["Priority"]);
			newProcess.BusinessOwner = dr["BusinessOwner"].ToString().Trim();
			newProcess.TechnicalOwner = dr["TechnicalOwner"].ToString().Trim();
			newProcess.ExpectedDuration = Convert.ToInt32(dr["ExpectedDuration"]);
			newProcess.ExportUser = dr["User"].ToString().Trim();
			newProcess.VersionNumber = Convert.ToInt32(dr["Ver"]);
			newProcess.VersionDate = Convert.ToDateTime(dr["Date"]);
			newProcess.ProcID = Convert.ToInt32(dr["ID"]);
			newProcess.ProcGuid = (Guid)dr["Guid"];
			newProcess.VersionLabel = dr["Label"].ToString();
			newProcess.VersionDesc = dr["Desc"].ToString().Trim();
			newProcess.FullName = dr["FullName"].ToString().Trim();

			// Source only records whether project source exists and never copies the bytes. A
			// non-empty byte array gives a zero-length array, and an empty one gives null. A NULL
			// column makes the byte[] cast throw, and the catch sets null.
			try
			{
				if (((byte[]) dr["ProjectSource"]).Length == 0 || (byte[]) dr["ProjectSource"] == null)
					newProcess.Source =	null;
				else
					newProcess.Source = new byte[0];
			}
			catch
			{
				newProcess.Source = null;
			}

			// Going through the trimmed string, a NULL ExportID becomes an empty string, which
			// Convert.ToInt32 turns into 0.
			newProcess.ExportID = Convert.ToInt32(dr["ExportID"].ToString().Trim());
			
			// bool.Parse accepts only the text True or False (any case), which is what a boolean
			// DataTable column prints; a NULL gives an empty string and throws.
			if (bool.Parse(dr["isDefault"].ToString()))
				newProcess.DefaultVersion = true;
			else
				newProcess.DefaultVersion = false;

			newProcess.ProcSetID = Convert.ToInt32(dr["ProcSetID"]);

			return newProcess;
		}

        internal static ProcSetPermissions PopulateProcSetPermissions(DataTableReader dr, bool showProcessData, bool isGroup)
        {
            // Maps one permission row in which the caller says whether the principal is a user or
            // a group; the SqlDataReader overload with the same parameters does the same for live
            // readers.
            ProcSetPermissions procSetPermissions = new ProcSetPermissions();
            procSetPermissions.ProcSetID = Convert.ToInt32(dr["ProcSetID"]);
            // User rows read the User column and leave Type at its default, while group rows read
            // the Group column and set Type to 1, which is what marks the entry as a group.
            if (isGroup == false)
            {
                procSetPermissions.UserName = dr["User"].ToString();                
            }
            else
            {
                procSetPermissions.GroupName = dr["Group"].ToString();
                procSetPermissions.Type = 1;
            }
            
            // FullName and Name are read only on request, so result sets without process columns
            // map fine when showProcessData is false.
            if (showProcessData == true)
            {
                procSetPermissions.ProcessFullName = dr["FullName"].ToString();
                procSetPermissions.ProcessName = dr["Name"].ToString();
            }
            
            procSetPermissions.Admin = Convert.ToBoolean(dr["Admin"]);            
            procSetPermissions.Start = Convert.ToBoolean(dr["Start"]);
            procSetPermissions.View = Convert.ToBoolean(dr["View"]);
            procSetPermissions.ViewPart = Convert.ToBoolean(dr["ViewPart"]);
            procSetPermissions.ServerEvent = Convert.ToBoolean(dr["ServerEvent"]);
            
            return procSetPermissions;
        }

        /// <summary>
        /// Unlike the overload above, the row itself says whether the principal is a user: the User
        /// column holds the name either way and UserType picks which property receives it.
        /// </summary>
        internal static ProcSetPermissions PopulateProcSetPermissions(DataTableReader dr, bool showProcessData)
        {
            ProcSetPermissions procSetPermissions = new ProcSetPermissions();
            // The flag is parsed from its text, so it must read True or False. For example,
            // UserType False with User "Sales" gives GroupName "Sales" and Type 1.
            bool type = Convert.ToBoolean(dr["UserType"].ToString());
            procSetPermissions.ProcSetID = Convert.ToInt32(dr["ProcSetID"]);
            if (type == true)
            {
                procSetPermissions.UserName = dr["User"].ToString();                
            }
            else
            {
                procSetPermissions.GroupName = dr["User"].ToString();
                procSetPermissions.Type = 1;
            }
            
            if (showProcessData == true)
            {
                procSetPermissions.ProcessFullName = dr["FullName"].ToString();
                procSetPermissions.ProcessName = dr["Name"].ToString();
            }
            
            procSetPermissions.Admin = Convert.ToBoolean(dr["Admin"]);
            procSetPermissions.Start = Convert.ToBoolean(dr["Start"]);
            procSetPermissions.View = Convert.ToBoolean(dr["View"]);
            procSetPermissions.ViewPart = Convert.ToBoolean(dr["ViewPart"]);
            procSetPermissions.ServerEvent = Convert.ToBoolean(dr["ServerEvent"]);
            
            return procSetPermissions;
        }

		internal static Process PopulateProcess(SqlDataReader dr)
		{
			// Live-reader counterpart of the DataTable PopulateProcess. It reads ExportUser and
			// ExportDate instead of User and Date. DefaultVersion is found by comparing IDs rather
			// than from an isDefault column.
			Process newProcess = new Process();

			newProcess.MetaData = dr["MetaData"].ToString().Trim();
			newProcess.Priority = Convert.ToInt32(dr["Priority"]);
			newProcess.BusinessOwner = dr["BusinessOwner"].ToString().Trim();
			newProcess.TechnicalOwner = dr["TechnicalOwner"].ToString().Trim();
			newProcess.ExpectedDuration = Convert.ToInt32(dr["ExpectedDuration"]);
			newProcess.ExportUser = dr["ExportUser"].ToString().Trim();
			newProcess.VersionNumber = Convert.ToInt32(dr["Ver"]);
			newProcess.VersionDate = Convert.ToDateTime(dr["ExportDate"]);
			newProcess.ProcID = Convert.ToInt32(dr["ID"]);
			newProcess.ProcGuid = (Guid) dr["Guid"];
			newProcess.VersionLabel = dr["Label"].ToString();
			newProcess.VersionDesc = dr["Desc"].ToString().Trim();
			newProcess.FullName = dr["FullName"].ToString().Trim();
            try
            {
                // A result set without a ProjectSource column makes the indexer throw, and the
                // catch leaves Source null.
                if (dr["ProjectSource"] != null)
                {
                    // DBNull is tested first, so a NULL column yields null without reaching the
                    // byte[] cast. Only a non-empty array yields the zero-length marker.
                    if (dr["ProjectSource"] == DBNull.Value || ((byte[])dr["ProjectSource"]).Length == 0 || (byte[])dr["ProjectSource"] == null)
                        newProcess.Source = null;
                    else
                        newProcess.Source = new byte[0];
                }
            }
            catch
            {
                newProcess.Source = null;
            }

			newProcess.ExportID = Convert.ToInt32(dr["ExportID"].ToString().Trim());
			
			// Default when this version's ID matches the set's ProcVerID, the same rule
			// PopulateProcessAll applies to its prefixed columns.
			if (newProcess.ProcID == Convert.ToInt32(dr["ProcVerID"]))
				newProcess.DefaultVersion = true;
			else
				newProcess.DefaultVersion = false;

			newProcess.ProcSetID = Convert.ToInt32(dr["ProcSetID"]);

			return newProcess;
		}

        internal static ProcessDataField PopulateProcessDataField(SqlDataReader dr)
        {
            ProcessDataField pdf = new ProcessDataField();

            // The reader's column name is procID in lower camel case; SQL Server name lookup is
            // usually case-insensitive, but the text here must still match the result set.
            pdf.ProcID = Convert.ToInt32(dr["procID"]);
            pdf.Name = dr["Name"].ToString();
            pdf.Hidden = Convert.ToBoolean(dr["Hidden"]);
            pdf.Audit = Convert.ToBoolean(dr["Audit"]);
            pdf.OnDemand = Convert.ToBoolean(dr["OnDemand"]);
            pdf.Type = Convert.ToInt32(dr["Type"]);
            // InitialValue keeps the raw column object, so a NULL arrives as DBNull.Value rather
            // than null, and its type follows the column.
            pdf.InitialValue = dr["Value"];
            pdf.MetaData = dr["MetaData"].ToString();
            pdf.Category = dr["Category"].ToString();
            return pdf;
        }

		internal static ProcessXMLField PopulateProcessXMLField(SqlDataReader dr)
		{
			// Same shape as PopulateProcessDataField without a Type column, plus Schema and Xsl
			// text.
			ProcessXMLField pxf = new ProcessXMLField();

			pxf.ProcID = Convert.ToInt32(dr["procID"]);
			pxf.Name = dr["Name"].ToString();
			pxf.Hidden = Convert.ToBoolean(dr["Hidden"]);
			pxf.Audit = Convert.ToBoolean(dr["Audit"]);
			pxf.OnDemand = Convert.ToBoolean(dr["OnDemand"]);
			pxf.InitialValue = dr["Value"];
			pxf.MetaData = dr["MetaData"].ToString();
			pxf.Schema = dr["Schema"].ToString();
			pxf.XSL = dr["Xsl"].ToString();
			pxf.Category = dr["Category"].ToString();
			return pxf;
		}

        /// <summary>
        /// Populates a worklist item and, for group or role destinations, the users it has been assigned to.
        /// </summary>
		/// <param name="resolveMembership"> true to resolve role membership; otherwise, false.</param>
		internal WorklistItem PopulateWorklistItems(IDataReader dr, bool resolveMembership = true)
        {
	        // Reads the fixed worklist columns first. Status is stored as a small number that is
	        // cast through byte to the enum.
	        var newWorkListItem = new WorklistItem
	        {
		        ID = Convert.ToInt32(dr["ID"]),
		        ProcName = dr["ProcName"].ToString(),
		        ActivityName = dr["ActivityName"].ToString(),
		        ActivityDisplayName = dr["ActivityDisplayName"].ToString(),
		        EventName = dr["EventName"].ToString(),
		        Folio = dr["Folio"].ToString(),
		        StartDate = Convert.ToDateTime(dr["StartDate"]),
		        Destination = dr["Destination"].ToString(),
		        Status = (WorklistItem.WorklistStatus) Convert.ToByte(dr["Status"]),
		        ProcInstID = Convert.ToInt32(dr["ProcInstID"]),
		        ActID = Convert.ToInt32(dr["ActID"]),
		        ActInstID = Convert.ToInt32(dr["ActInstID"]),
		        ActInstDestID = Convert.ToInt32(dr["ActInstDestID"]),
		        EventID = Convert.ToInt32(dr["EventID"])
	        };

	        // The actioner name is the same Destination text, so the later member lookup and the
	        // actioner refer to the same principal.
	        newWorkListItem.Actioner.Name = dr["Destination"].ToString();
            // Enum.Parse takes either a member name or its numeric text; any other text throws and
            // fails the whole item.
            newWorkListItem.Actioner.ActionerType = (ActionerType)Enum.Parse(typeof(ActionerType), dr["ActionerType"].ToString());

            // Only group and role destinations need their members listed. Each such row costs one
            // extra stored-procedure call. With resolveMembership false, or for user destinations,
            // Users stays null.
            if (newWorkListItem.Actioner.ActionerType == ActionerType.Group || newWorkListItem.Actioner.ActionerType == ActionerType.Role)
            {
	            if (resolveMembership)
	            {
		            newWorkListItem.Users = GetWorklistUsers(newWorkListItem.ProcInstID, newWorkListItem.ActInstID,
			            newWorkListItem.Destination);
	            }
	            else
	            {
		            newWorkListItem.Users = null;
	            }
            }
            else
            {
                newWorkListItem.Users = null;
            }

            try
            {
                // A missing or unparseable instance status becomes Undefined instead of failing the
                // item.
                newWorkListItem.ProcessInstanceStatus = (ProcessInstanceStatus) Enum.Parse(typeof (ProcessInstanceStatus), dr["ProcInstStatus"].ToString().Trim());
            }
            catch
            {
                newWorkListItem.ProcessInstanceStatus = ProcessInstanceStatus.Undefined;
            }
			//Workflow custom instruction field
			newWorkListItem.InstructionField = dr.GetString(dr.GetOrdinal("InstructionField"));
			// The due date is stored in UTC. SpecifyKind marks it as UTC so that ToLocalTime
			// converts it, e.g. 12:00 stored on a server at UTC+2 becomes 14:00. A NULL leaves
			// DueDate at its default.
			var dueDateUtcIdx = dr.GetOrdinal("DueDateUtc");
			if (!dr.IsDBNull(dueDateUtcIdx))
			{
				newWorkListItem.DueDate = DateTime.SpecifyKind(dr.GetDateTime(dueDateUtcIdx), DateTimeKind.Utc).ToLocalTime();
			}

			return newWorkListItem;
        }

		internal WorklistUsers GetWorklistUsers(int procInstID, int actInstID, string roleName)
		{
            // Opens its own data layer on the stored connection string and returns the members for
            // one worklist destination. It is called from PopulateWorklistItems while that reader
            // is still positioned on its row.
            WorkflowManagementDataLayer dl = new WorkflowManagementDataLayer();
            SqlDataReader dr = null;
            try
            {
                WorklistUsers users = new WorklistUsers();
                // IDs of 0 or less are not sent at all, so a caller without an activity instance
                // passes 0 and the procedure runs without that parameter.
                if (procInstID > 0)
                {
                    dl.Parameters.Add("@ProcInstID", procInstID);
                }
                if (actInstID > 0)
                {
                    dl.Parameters.Add("@ActInstID", actInstID);
                }
                // The role name is sent in every case; PopulateWorklistItems passes the item's
                // Destination.
                dl.Parameters.Add("@RoleName", roleName);

                dl.ConnectionString = _connString;

                if (_useIntegrated)
                {
                    // The security manager is called only when there is a session. The revert and
                    // the impersonation are paired, so a session user reverted here is
                    // impersonated again after the query.
                    if (!String.IsNullOrEmpty(_sessionID))
                    {
                        _securityManager.RevertSessionUserToSelf(_sessionID);
                    }
                    // If the query throws here, the session user is still impersonated again
                    // before the exception is rethrown.
                    try
                    {
                        dr = dl.ExecuteSQLCommand("[Server].[mWorkListItemsGetUsers]", dl.Parameters);
                    }
                    finally
                    {
                        if (!String.IsNullOrEmpty(_sessionID))
                        {
                            _securityManager.ImpersonateSessionUser(_sessionID);
                        }
                    }
                }
                else
                {
                    dr = dl.ExecuteSQLCommand("[Server].[mWorkListItemsGetUsers]", dl.Parameters);
                }
                
                // Each row is one member slot; rows are copied out while the reader is open,
                // before the finally block closes it.
                while(dr.Read())
                {
                    WorklistUser wlUser = new WorklistUser();
                    // SlotID becomes the item ID, and ProcInstID comes from the argument rather
                    // than the row.
                    wlUser.WorklistItemID = Int32.Parse(dr["SlotID"].ToString());
                    wlUser.UserName = dr["User"].ToString();
                    wlUser.ProcInstID = procInstID;
                    // A NULL ActInstID prints as an empty string, so the caller's activity
                    // instance is used instead. For example, passing 0 with a NULL column gives 0.
                    if (dr["ActInstID"].ToString() == "")
                    {
                        wlUser.ActInstID = actInstID;
                    }
                    else
                    {
                        wlUser.ActInstID = Int32.Parse(dr["ActInstID"].ToString());	
                    }
                    // Status is parsed from name or numeric text, unlike PopulateWorklistItems,
                    // which casts a number through byte.
                    wlUser.Status = (WorklistItem.WorklistStatus)Enum.Parse(typeof(WorklistItem.WorklistStatus), dr["Status"].ToString());
                    users.Add(wlUser);
                }

                return users;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success and on failure: the reader is disposed before the data layer
                // that produced it.
                if (dr != null)
                {
                    dr.Dispose();
                }
                if (dl != null)
                {
                    dl.Dispose();
                }  
            }
		}

		/// <summary>
		/// Populates the above configuration information to an error profile object.
		/// </summary>
		internal static ErrorProfile PopulateErrorProfile(IDataReader dr)
		{
			// Each rule column uses -1 to mean the error kind is not covered by the profile; any
			// other value, including 0, turns its flag on.
			ErrorProfile ep = new ErrorProfile();
			
			ep.ID = Convert.ToInt32(dr["ID"]);
			ep.Name = dr["Name"].ToString();
            ep.ProcessSetID = Convert.ToInt32(dr["ProcSetID"]??0);

            // DBNull prints as an empty string, so a NULL FromDate clears UseFromDate and parks
            // FromDate at DateTime.MinValue; ToDate below follows the same rule.
            if (!String.IsNullOrEmpty(dr["FromDate"].ToString()))
            {
                ep.UseFromDate = true;
                ep.FromDate = Convert.ToDateTime(dr["FromDate"]);
            }
            else
            {
                ep.UseFromDate = false;
                ep.FromDate = DateTime.MinValue;
            }
            
            if (!String.IsNullOrEmpty(dr["ToDate"].ToString()))
            {
                ep.UseToDate = true;
                ep.ToDate = Convert.ToDateTime(dr["ToDate"]);
            }
            else
            {
                ep.UseToDate = false;
                ep.ToDate = DateTime.MinValue;
            }

            // For example, LineRule -1 gives false, while 0 or 5 gives true; the following rule
            // columns repeat this test one by one.
            if (Convert.ToInt32(dr["LineRule"]) == -1)
                ep.UseProcessLineRuleErrors = false;
            else
                ep.UseProcessLineRuleErrors = true;

            if (Convert.ToInt32(dr["PrecedingRule"]) == -1)
                ep.UsePrecedingRuleErrors = false;
            else
                ep.UsePrecedingRuleErrors = true;

            if (Convert.ToInt32(dr["StartRule"]) == -1)
                ep.UseStartRuleErrors = false;
            else
                ep.UseStartRuleErrors = true;
            
            if (Convert.ToInt32(dr["DestinationRule"]) == -1)
                ep.UseDestinationRuleErrors = false;
            else
                ep.UseDestinationRuleErrors = true;
            
            if (Convert.ToInt32(dr["SucceedingRule"]) == -1)
                ep.UseSucceedingRuleErrors = false;
            else
                ep.UseSucceedingRuleErrors = true;
            
            
            if (Convert.ToInt32(dr["EscalationRule"]) == -1)
                ep.UseEscalationRuleErrors = false;
            else
                ep.UseEscalationRuleErrors = true;
            
            if (Convert.ToInt32(dr["EscalationAction"]) == -1)
                ep.UseEscalationActionErrors = false;
            else
                ep.UseEscalationActionErrors = true;

            if (Convert.ToInt32(dr["ServerEvent"]) == -1)
                ep.UseServerEventCodeErrors = false;
            else
                ep.UseServerEventCodeErrors = true;

            if (Convert.ToInt32(dr["ClientEvent"]) == -1)
                ep.UseClientEventCodeErrors = false;
            else
                ep.UseClientEventCodeErrors = true;

            if (Convert.ToInt32(dr["IPC"]) == -1)
                ep.UseIPCErrors = false;
            else
                ep.UseIPCErrors = true;

            // A profile not tied to a process set has a NULL name here, which is stored as an
            // empty string.
            if (DBNull.Value == dr["ProcSetName"])
                ep.ProcessSetName = "";
            else
                ep.ProcessSetName = dr["ProcSetName"].ToString();

            if (Convert.ToInt32(dr["ProcessEscalationRule"]) == -1)
                ep.UseProcessEscalationRule = false;
            else
                ep.UseProcessEscalationRule = true;

            if (Convert.ToInt32(dr["ProcessEscalationAction"]) == -1)
                ep.UseProcessEscalationAction = false;
            else
                ep.UseProcessEscalationAction = true;

            if (Convert.ToInt32(dr["ProcessStartRule"]) == -1)
                ep.UseProcessStartRule = false;
            else
                ep.UseProcessStartRule = true;

            if (Convert.ToInt32(dr["ProcessFinishRule"]) == -1)
                ep.UseProcessFinishRule = false;
            else
                ep.UseProcessFinishRule = true;

            if (Convert.ToInt32(dr["EventEscalationRule"]) == -1)
                ep.UseEventEscalationRule = false;
            else
                ep.UseEventEscalationRule = true;

            if (Convert.ToInt32(dr["EventEscalationAction"]) == -1)
                ep.UseEventEscalationAction = false;
            else
                ep.UseEventEscalationAction = true;

            // Same -1 test written as a conditional; all rule columns must be non-null because
            // Convert.ToInt32 on DBNull throws.
            ep.UseFinishRuleErrors = Convert.ToInt32(dr["FinishRule"]) == -1 ? false : true;
            ep.UseThresholdRuleErrors = Convert.ToInt32(dr["ThresholdRule"]) == -1 ? false : true;
			
			
			return ep;
		}

		/// <summary>
		/// Populates the process set permissions for each user or group assigned to the process set.
		/// </summary>
		/// <param name="showProcessData">If ture, populates the process name and fullname for each row.</param>
		/// <param name="isGroup">If true process set permissions are for a group; otherwise, for a user.</param>
        internal static ProcSetPermissions PopulateProcSetPermissions(SqlDataReader dr, bool showProcessData, bool isGroup)
        {
            try
            {
                // Same mapping as the DataTableReader overload with the same parameters: isGroup
                // chooses between the User and Group columns and sets Type to 1 for groups.
                ProcSetPermissions procSetPermissions = new ProcSetPermissions();
                procSetPermissions.ProcSetID = Convert.ToInt32(dr["ProcSetID"]);
                if (isGroup == false)
                {
                    procSetPermissions.UserName = dr["User"].ToString();
                }
                else
                {
                    procSetPermissions.GroupName = dr["Group"].ToString();
                    procSetPermissions.Type = 1;
                }
            
                if (showProcessData == true)
                {
                    procSetPermissions.ProcessFullName = dr["FullName"].ToString();
                    procSetPermissions.ProcessName = dr["Name"].ToString();
                }
            
                procSetPermissions.Admin = Convert.ToBoolean(dr["Admin"]);
                procSetPermissions.Start = Convert.ToBoolean(dr["Start"]);
                procSetPermissions.View = Convert.ToBoolean(dr["View"]);
                procSetPermissions.ViewPart = Convert.ToBoolean(dr["ViewPart"]);
                procSetPermissions.ServerEvent = Convert.ToBoolean(dr["ServerEvent"]);
            
                return procSetPermissions;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

		/// <summary>
		/// Populates actions rights into an action rights object.
		/// </summary>
        internal static ActionRight PopulateActionRight(SqlDataReader dr)
        {
            try
            {
                // Every value is read as trimmed text, and numbers and flags are converted from
                // that text, so the flags must read True or False.
                ActionRight ar = new ActionRight();
                ar.Name = dr["ActionName"].ToString().Trim();
                ar.ProcSetID = Convert.ToInt32(dr["ProcSetID"].ToString().Trim());
                ar.ProcessName = dr["ProcName"].ToString().Trim();
                ar.ProcessFolder = dr["ProcFolder"].ToString().Trim();
                ar.ActivityName = dr["ActName"].ToString().Trim();
                ar.EventName = dr["EventName"].ToString().Trim();
                
                Actioner actioner = new Actioner();
                actioner.Name = dr["ActionerName"].ToString().Trim();
                // Only 1 maps to User. Any other number falls through to Group, e.g. 2 gives
                // Group, so this mapper never produces other actioner types.
                if (Convert.ToInt32(dr["ActionerType"].ToString().Trim()) == 1)
                    actioner.ActionerType = ActionerType.User;
                else
                    actioner.ActionerType = ActionerType.Group;
                
                ar.Actioner = actioner;
                ar.Execute = Convert.ToBoolean(dr["Execute"].ToString().Trim());
                ar.Denied = Convert.ToBoolean(dr["Denied"].ToString().Trim());

                return ar;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        internal static ActionInstanceRight PopulateActionInstanceRight(SqlDataReader dr)
        {
            try
            {
                // Maps one instance-level action right; every ID is converted from trimmed text,
                // so NULL IDs become 0.
                ActionInstanceRight aiRight = new ActionInstanceRight();
                
                aiRight.Name = dr["ActionName"].ToString().Trim();
                aiRight.ProcInstID = Convert.ToInt32(dr["ProcInstID"].ToString().Trim());
                aiRight.ActID = Convert.ToInt32(dr["ActID"].ToString().Trim());
                aiRight.ActInstDestID = Convert.ToInt32(dr["ActInstDestID"].ToString().Trim());
                aiRight.ActInstID = Convert.ToInt32(dr["ActInstID"].ToString().Trim());
                aiRight.EventID = Convert.ToInt32(dr["EventID"].ToString().Trim());

                aiRight.Execute = Convert.ToBoolean(dr["Execute"].ToString());

                // Actioner is not created here, so this line relies on ActionInstanceRight already
                // holding one.
                aiRight.Actioner.Name = dr["ActionerName"].ToString().Trim();
                string type = dr["ActionerType"].ToString().Trim();
                
                // Unlike PopulateActionRight, the type is parsed by name or number, so any member
                // of ActionerType can come back.
                aiRight.Actioner.ActionerType = (ActionerType) Enum.Parse(typeof(ActionerType), type);

                return aiRight;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region Versioning Methods and Functions
        internal static void GetArchiveXUserStatusFromSql(SqlDataReader dr, ArchiveX ar)
        {
            // Reads column 0 of the row the caller has already advanced to; a NULL is written as
            // 0, so the archive holds exactly one Int32 either way.
            if (dr.GetValue(0) == DBNull.Value)
            {
                ar.AddInt32(0);
            }
            else
            {
                ar.AddInt32(dr.GetInt32(0));
            }
        }

        internal static void GetArchiveXWorkTypesFromSql(SqlDataReader dr, ArchiveX ar)
        {
            // Loops the reader itself and folds rows into work types. Column 0 is the work type ID
            // and 1 its name. Columns 6 to 8 describe one destination, and columns 2 to 5 are not
            // read.
            WorkTypes workTypes = new WorkTypes();
            // Maps each work type ID to its WorkType, so repeated IDs add destinations to the
            // first one seen. For example, rows for ID 1 with destinations 10 and 11, then ID 2,
            // give two work types, the first holding two destinations.
            Hashtable man_id = new Hashtable();
            while (dr.Read())
            {
                int id = dr.GetInt32(0);
                if (!man_id.ContainsKey(id))
                {
                    WorkType wt = new WorkType();

                    wt._id = id;
                    wt.Name = dr.GetString(1);
                    man_id.Add(id, wt);
                    workTypes.Add(wt);
                }
                Destination de = new Destination();
                de._id = dr.GetInt32(6);
                de.Name = dr.GetString(7);
                // Column 8 holds the destination type as enum text; unknown text throws and aborts
                // the whole archive.
                de.DestinationType = (DestinationType) Enum.Parse(typeof (DestinationType), dr.GetString(8));
                ((List<Destination>)(man_id[id] as WorkType).Destinations).Add(de);
            }
            // The collection is saved once after all rows are read, so a partial read never
            // reaches the archive.
            workTypes.Save(ar);
        }

        internal static void GetArchiveXCurrentSharingSettingsFromSql(SqlDataReader dr, ArchiveX ar)
        {
        }

        internal static void GetArchiveXUsersFromSql(SqlDataReader dr, ArchiveX ar)
        {
        }

        internal static void FindArchiveXUsersFromSql(SqlDataReader dr, ArchiveX ar)
        {
        }

        /// <summary>
        /// Takes an exception and stores it in a new ArchiveX and returns the instance.
        /// </summary>
        /// <param name="ex">Exception to add.</param>
        /// <returns>Resulting ArchiveX of the Exception.</returns>
        internal static ArchiveX GetArchiveXException(Exception ex)
        {
            // A false flag is written before the exception, so a reader of the archive reads that
            // flag first and then the exception object.
            SourceCode.Serialization.ArchiveX ar = new ArchiveX();
            ar.AddBool(false);
            ar.AddObject(ex);
            return ar;
        }
        #endregion

    }
}
