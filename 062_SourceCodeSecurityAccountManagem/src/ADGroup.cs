/*
 * Extends GroupPrincipal with string-friendly scope and type, manager handling, mail, renaming and
 * membership helpers for user and group members. Save runs base.Save and then raises AfterSave.
 * ManagerCanUpdateMembershipList uses that event to change the group's access list after the group
 * is saved. A handler can cancel, and then OnAfterSave deletes the group if it had no underlying
 * directory object.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using SourceCode.Security.AccountManagement.Extensions;

namespace SourceCode.Security.AccountManagement
{
	[DirectoryObjectClass("group")]
	[DirectoryRdnPrefix("CN")]
	public class ADGroup : GroupPrincipal, IADGroup
	{
		/// <summary>
		/// Read by the AfterSave handler when it runs, not when it is subscribed, so the value at
		/// save time decides whether the rule is added or removed.
		/// </summary>
		private bool _managerCanUpdateMembershipList;

		public ADGroup(PrincipalContext context) : base(context)
		{
			
		}

		public ADGroup(PrincipalContext principalContext, string name)
			: base(principalContext, name)
		{ }

		public string LegacyName
		{
			get { return SamAccountName; }
			set { SamAccountName = value; }
		}

		public string NewName
		{
			set
			{
				// Renaming needs a stored directory entry, so for a group that has not been saved
				// yet this setter does nothing.
				if (GetUnderlyingObject() != null)
					(GetUnderlyingObject() as DirectoryEntry).Rename(string.Format("CN={0}", value));
			}
		}
		[DirectoryProperty("managedBy")]
		public string ManagedBy
		{
			get { return ExtensionGet<String>("managedBy"); }
			set
			{
				PrincipalContext pcManager = null;
				try
				{
					string domain = string.Empty;
					// Takes everything before the last backslash as the domain, so "CORP\ann"
					// yields "CORP".
					if (!String.IsNullOrEmpty(value) && value.IndexOf(@"\") >= 0)
					{
						domain = value.Substring(0, value.LastIndexOf(@"\")).Trim();
					}

					// A separate context is opened only when the domain differs from the group's
					// own context name, compared case-insensitively.
					if (!String.IsNullOrEmpty(domain) && !String.Equals(domain, Context.Name, StringComparison.InvariantCultureIgnoreCase))
					{
						pcManager = new PrincipalContext(ContextType.Domain, domain);
					}

					// The identity is looked up using the full input string. If no user matches,
					// managedBy is left unchanged and no error is raised.
					using (
						var user =
							UserPrincipal.FindByIdentity(
								pcManager == null ? Context : pcManager, value))
					{
						if (user != null)
						{
							ExtensionSet("managedBy", user.DistinguishedName);
						}
					}
				}
				finally
				{
					// The temporary cross-domain context is disposed here even if the lookup
					// throws.
					if (pcManager != null)
					{
						pcManager.Dispose();
					}
				}
				
			}
		}

		public bool ManagerCanUpdateMembershipList
		{
			get { return _managerCanUpdateMembershipList; }
			set
			{
				_managerCanUpdateMembershipList = value;

				// Each assignment subscribes another handler, and all of them run on every later
				// Save.
				AfterSave += ((o, cancelArgs) =>
				              {
				              	DirectoryEntry de = GetUnderlyingObject() as DirectoryEntry;
								// With no manager stored, there is no one to grant or revoke the
								// right for, so the handler stops here.
								if (de.Properties["managedBy"].Value == null) return;
								string managedByValue = de.Properties["managedBy"].Value.ToString();

				              	var fqdn = GetFqdn(managedByValue);

				              	// build domain context
                                var mc = new PrincipalContext(ContextType.Domain, fqdn);

				              	// Resolves the manager by distinguished name in the manager's own
				              	// domain, then reads the binary objectSid from that entry to build
				              	// the SID the rule applies to.
				              	var managerSid = new SecurityIdentifier((byte[])(Principal.FindByIdentity(mc, IdentityType.DistinguishedName, de.Properties["managedBy"].Value.ToString()).GetUnderlyingObject() as DirectoryEntry).Properties["objectSid"][0], 0);
				              	var member = ActiveDirectorySchema.GetCurrentSchema().FindProperty("member");
				              	// The rule allows or denies writing only the schema's "member"
				              	// attribute, which is identified by its schema GUID, so it
				              	// controls membership edits and nothing else.
				              	var accessRule = new PropertyAccessRule(managerSid, AccessControlType.Allow,
				              	                                            PropertyAccess.Write, member.SchemaGuid,
				              	                                            ActiveDirectorySecurityInheritance.None);

				              	if (_managerCanUpdateMembershipList)
				              	{
				              		de.ObjectSecurity.AddAccessRule(accessRule);
				              	}
				              	else
				              	{
				              		de.ObjectSecurity.RemoveAccessRule(accessRule);
				              	}
				              	// Limits the commit to the DACL, so the owner and other security
				              	// parts are not written back.
				              	de.Options.SecurityMasks = SecurityMasks.Dacl;
				              	de.CommitChanges();
				              });
			}
		}

		public string Scope
		{
			get
			{
				// An unset scope reads as the name of the enum's zero value.
				return GroupScope.GetValueOrDefault().ToString();
			}

			set
			{
				// Enum.Parse here is case-sensitive and throws on any name that GroupScope does
				// not define.
				GroupScope = (GroupScope)Enum.Parse(typeof(GroupScope), value);
			}
		}

		public string Type
		{
			get { return IsSecurityGroup.GetValueOrDefault() ? "Security" : "Distribution"; }
			// Any value other than exactly "Security" makes the group a distribution group.
			set { IsSecurityGroup = (value == "Security"); }
		}

		[DirectoryProperty("mail")]
		public string Email
		{
			get { return ExtensionGet<string>("mail"); }
			set { ExtensionSet("mail", value); }
		}

		protected event EventHandler<CancelEventArgs> AfterSave;

		[SecurityCritical]
		public void Save()
		{
			try
			{
                // AfterSave handlers run only after base.Save succeeds, because they need the
                // committed entry.
                base.Save();
				OnAfterSave();
			}
			catch (UnauthorizedAccessException ex)
			{
				// Only access-denied failures are rewrapped with a resource message, keeping the
				// original as the inner exception.
				throw new UnauthorizedAccessException(
					Properties.Resources.ErrorUnauthorized, ex);
			}
		}

		private void OnAfterSave()
		{
			bool isNew = GetUnderlyingObject() == null ? true : false;
			if (AfterSave != null)
			{
				var eventArgs = new CancelEventArgs();
				AfterSave(this, eventArgs);
				// Deletion on cancel is limited to groups for which GetUnderlyingObject returned
				// null.
				if (eventArgs.Cancel & isNew)
					Delete();
			}
		}

		public void AddMember(IADUser ADUser)
		{
			// Relies on the runtime object deriving from UserPrincipal, because the member
			// collection works with principals.
			Members.Add(ADUser as UserPrincipal);
		}

		public void RemoveMember(IADUser ADUser)
		{
			Members.Remove(ADUser as UserPrincipal);
		}

		public bool HasMember(IADUser ADUser)
		{
			return Members.Contains(ADUser as UserPrincipal);
		}

		public static new ADGroup FindByIdentity(PrincipalContext principalContext, string samAccountName)
		{
			return (ADGroup) FindByIdentityWithType(principalContext, typeof (ADGroup), samAccountName);
		}

		public void MapProperties(ADProperties properties)
		{
			// Exclude "Name", "OrganizationalUnit", "Domain" from the mapping
			var excluded = new System.Collections.Generic.List<string> {"Name", "OrganizationalUnit", "Domain"};
			// Name, OrganizationalUnit and Domain are left out so that mapping does not touch the
			// identity the group was created or found with.
			properties.MapProperties(this, excluded.ToArray());
		}

		protected new T ExtensionGet<T>(String name)
		{
			var result = base.ExtensionGet(name);
			if (result != null && result.Length > 0) return (T)result[0];

			return default(T);
		}

		public bool HasCustomProperty(string propName)
		{
			return false;
		}

		public bool HasMember(IADGroup ADGroup)
		{
			return Members.Contains(ADGroup as GroupPrincipal);
		}

		public void AddMember(IADGroup ADGroup)
		{
			Members.Add(ADGroup as GroupPrincipal);
		}

		public void RemoveMember(IADGroup ADGroup)
		{
			Members.Remove(ADGroup as GroupPrincipal);
		}

		public void SetCustomProperty(string propertyName, Object value)
		{
			ExtensionSet(propertyName, value);
		}
		
		void IADGroup.Delete()
		{
			Delete();
		}

		internal string GetFqdn(string userDistinguished)
		{
			if (String.IsNullOrEmpty(userDistinguished))
				return String.Empty;

			// Keeps only the DC= components and joins them with dots. For example,
			// "CN=Ann,OU=Staff,DC=corp,DC=local" gives "corp.local", which is used as the
			// manager's domain.
			var result = from x in userDistinguished.Split(',')
						 where x.StartsWith("DC=")
						 select x.Replace("DC=", "");

			return String.Join(".", result.ToArray());
		}

		#region IADObject members

		public new IActiveDirectoryObjectProvider ObjectProvider { get; set; }
		string IADObject.DistinguishedName
		{
			get { return DistinguishedName; }
		}

		#endregion
	}
}
