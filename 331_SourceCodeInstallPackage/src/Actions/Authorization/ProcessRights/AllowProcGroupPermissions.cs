/*
 * Grants a named group permissions on one workflow process through the workflow management API.
 * Execute opens a connection from ConnectionString and finds the process set by folder and process
 * name. It reads the current group permission list and sets flags on the matching group, or on a
 * new entry, through SetPermissions. It then writes the whole list back with
 * UpdateProcPermissions.
 */
using System;
using System.Linq;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;
using SourceCode.Workflow.Management;
using CommonAttribute = SourceCode.Install.Logging.CommonAttribute;

namespace SourceCode.Install.Package.Actions.Authorization.ProcessRights
{
	/// <summary>
	/// Add Group permissions to K2 process 
	/// </summary>
	class AllowProcGroupPermissions : ActionBase
	{
		private string _connectionString;

		/// <summary>
		/// Sets the connectionstring.
		/// </summary>
		[ActionProperty(true, DesiredValueType = DesiredValueType.K2ConnectionString)]
		public string ConnectionString
		{
			// The stored value is first tried as a variable-store key; when the store gives null
			// or empty, the value itself is used, so it can hold either a variable name or a
			// literal connection string.
			get
			{
				var cs = Store.GetVariable(this._connectionString);
				if (string.IsNullOrEmpty(cs))
				{
					cs = this._connectionString;
				}

				return cs;
			}
			set
			{
				this._connectionString = value;
			}
		}

		/// <summary>
		/// Sets the target parameters.
		/// </summary>
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("Name", true)
			{
				 Required = true,
				 DesiredvalueType = DesiredValueType.String,
			},
			new TargetParameter("Folder", true)
			{
				 Required = true,
				 DesiredvalueType = DesiredValueType.String,
			},
			new TargetParameter("GroupFQN", true)
			{
				  Required = true,
				  DesiredvalueType = DesiredValueType.String,
			},
			new TargetParameter("Permissions", true)
			{
				  Required = true,
				  DesiredvalueType = DesiredValueType.String,
			}
		};

		/// <summary>
		/// Executes the target.
		/// </summary>
		/// <returns></returns>
		public override bool Execute(Target target)
		{
			var processName = target.GetValue(this.TargetParameters["Name"]);
			var processFolder = target.GetValue(this.TargetParameters["Folder"]);
			var groupFQN = target.GetValue(this.TargetParameters["GroupFQN"]);
			var permissions = target.GetValue(this.TargetParameters["Permissions"]);

			using (var context = new ConnectionHelper.ConnectionContext(this.ConnectionString))
			{
				var manager = ConnectionHelper.GetServerInstance<WorkflowManagementServer>(context);

				var fqn = processFolder + "\\" + processName;
				Log.Write(string.Format("Retrieve process '{0}'.", fqn));

				ProcessSet processSet = null;
				// Folder and process names compare case-insensitively and the first match wins; a
				// missing folder leaves processSet null, which leads to the same exception as a
				// missing process.
				var folder = manager.GetProcessFolders().Cast<ProcessFolder>().Where(f => f.FolderName.Equals(processFolder, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
				if (folder != null)
				{
					processSet = folder.ProcessSets.Cast<ProcessSet>().Where(s => s.Name.Equals(processName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
				}

				if (processSet == null)
				{
					throw new Exception(string.Format("Process does not exists - {0}.", fqn));
				}

				Log.Write(string.Format("Retrieve process group permissions for procSetId - '{0}'.", processSet.ProcSetID));
				var groups = manager.GetProcessGroupPermissions(processSet.ProcSetID);

				ProcSetPermissions permissionGroup = null;
				// Group names also match case-insensitively; the loop stops at the first match,
				// and that object is changed in place inside groups.
				foreach (ProcSetPermissions group in groups)
				{
					if (group.GroupName.Equals(groupFQN, StringComparison.InvariantCultureIgnoreCase))
					{
						Log.Write(string.Format("Target group found - '{0}', set required permissions.", group.GroupName));

						permissionGroup = this.SetPermissions(group, permissions);
						break;
					}
				}

				if (permissionGroup == null)
				{
					Log.Write(string.Format("Target group not found create new permission set for '{0}' and set required permissions.", groupFQN));

					// A group not yet in the list gets a new entry with Type 1, which is added to
					// groups so the update below includes it.
					permissionGroup = new ProcSetPermissions();
					permissionGroup.GroupName = groupFQN;
					permissionGroup = this.SetPermissions(permissionGroup, permissions);
					permissionGroup.Type = 1;

					groups.Add(permissionGroup);
				}

				Log.Write("Update process with required group permissions.");
				// The full list is sent back for the process set, including the groups this action
				// did not touch.
				manager.UpdateProcPermissions(processSet.ProcSetID, groups);
			}

			// Returns true whenever no exception escapes; errors from the lookup or from the
			// server are not caught here.
			return true;
		}

		/// <summary>
		/// Sets the permissions.
		/// </summary>
		private ProcSetPermissions SetPermissions(ProcSetPermissions group, string permissions)
		{
			Log.Write(string.Format("Try set permissions '{0}' for group - '{1}'.", permissions, group.GroupName));

			// Tokens are split on '|' and upper-cased, so "admin|View" sets Admin and View, while
			// unknown tokens are only logged. Flags are only ever set to true, so any permission
			// the group already has stays on.
			var items = permissions.Split('|');
			foreach (var permission in items)
			{
				switch (permission.ToUpperInvariant())
				{
					case "ADMIN":
						group.Admin = true;
						break;
					case "START":
						group.Start = true;
						break;
					case "VIEW":
						group.View = true;
						break;
					case "VIEWPART":
						group.ViewPart = true;
						break;
					case "SERVEREVENT":
						group.ServerEvent = true;
						break;
					default:
						Log.Write(string.Format("Specified permission '{0}' not found.", permission));
						break;
				}
			}

			return group;
		}
	}
}
