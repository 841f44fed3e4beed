using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Security;
using UserAccounts = SourceCode.Install.Common.Classes.UserAccounts;

namespace SourceCode.Install.Common
{
	public class Permissions
	{
		public static DirectoryEntry GetGroup(SecurityIdentifier group)
		{
			try {
				// A domain lookup that returns null or throws falls back to the local machine, so
				// the result is a domain or a local entry, or null.
				return GetDomainGroup(group) ?? GetLocalGroup(group);
			} catch { /* we don't want to fail if domain call fails */ }

			return GetLocalGroup(group);
		}

		public static DirectoryEntry GetLocalGroup(SecurityIdentifier group)
		{
			DirectoryEntry localMachine = new DirectoryEntry("WinNT://" + Environment.MachineName);

			if (localMachine != null)
				return GetGroup(group, localMachine);

			return null;
		}

		public static DirectoryEntry GetDomainGroup(SecurityIdentifier group)
		{
			return UserAccounts.GetDomainAdItem(group);
		}

		private static DirectoryEntry GetGroup(SecurityIdentifier group, DirectoryEntry localMachine)
		{
			DirectoryEntry found = null;

			// Walks every child of the container and compares SIDs as strings; the first match
			// wins.
			foreach (DirectoryEntry child in localMachine.Children) {
				byte[] sidBytes = (byte[])child.Properties["objectSid"].Value;
				if (sidBytes != null) {
					SecurityIdentifier childSid = new SecurityIdentifier(sidBytes, 0);
					if (group.ToString() == childSid.ToString()) {
						found = child;
						break;
					}
				}
			}

			return found;
		}

		public static DirectoryEntry GetUser(SecurityIdentifier user)
		{
			try {
				return GetDomainUser(user) ?? GetLocalUser(user);
			} catch { /* we don't want to fail if domain call fails */ }

			return GetLocalUser(user);
		}

		public static DirectoryEntry GetLocalUser(SecurityIdentifier user)
		{
			DirectoryEntry localMachine = new DirectoryEntry("WinNT://" + Environment.MachineName);

			if (localMachine != null)
				return GetUser(user, localMachine);

			return null;
		}

		public static DirectoryEntry GetDomainUser(SecurityIdentifier user)
		{
			return UserAccounts.GetDomainAdItem(user);
		}

		private static DirectoryEntry GetUser(SecurityIdentifier user, DirectoryEntry localMachine)
		{
			DirectoryEntry found = null;

			foreach (DirectoryEntry child in localMachine.Children) {
				byte[] sidBytes = (byte[])child.Properties["objectSid"].Value;
				if (sidBytes != null) {
					SecurityIdentifier childSid = new SecurityIdentifier(sidBytes, 0);
					if (user.ToString() == childSid.ToString()) {
						found = child;
						break;
					}
				}
			}

			return found;
		}

		public static bool AddUserToGroup(SecurityIdentifier user, SecurityIdentifier group, out string msg)
		{
			bool success = false;
			msg = string.Empty;

			DirectoryEntry grp = GetGroup(group);
			if (grp != null) {
				// An LDAP path marks a domain object; local objects use WinNT paths.
				bool groupIsDomainGroup = new Uri(grp.Path).Scheme.ToUpperInvariant() == "LDAP";

				DirectoryEntry usr = GetUser(user);
				if (usr != null) {
					bool userIsDomainUser = new Uri(usr.Path).Scheme.ToUpperInvariant() == "LDAP";

					// A local user cannot be added to a domain group; this returns false with an
					// empty msg.
					if (groupIsDomainGroup && !userIsDomainUser) {
						success = false;
					} else {
						if (!groupIsDomainGroup && userIsDomainUser) {
							string accountName = user.Translate(typeof(NTAccount)).Value;
							usr = new DirectoryEntry("WinNT://" + accountName.Replace(@"\", "/"));
						}

						if (usr != null) {
							try {
								// Remove first so that re-adding an existing member does not fail;
								// an error here, for example when the user is not a member yet, is
								// ignored.
								grp.Invoke("Remove", new object[] {usr.Path.ToString()});
							} catch { }

							try {
								grp.Invoke("Add", new object[] {usr.Path.ToString()});
								success = true;
								grp.CommitChanges();
							} catch (Exception ex) {

								msg = "Exc: " + ex.Message + " Stack: " + ex.StackTrace;

								success = false;
							}
						} else {
							success = false;
						}
					}
				} else {
					success = false;
				}
			}
			return success;
		}

		public static bool UserIsDomainUser(string userName)
		{
			try {
				// Looks only in the current user's domain; any error, for example with no domain
				// reachable, counts as not a domain user.
				using (var puser = UserPrincipal.FindByIdentity(new PrincipalContext(ContextType.Domain, Environment.UserDomainName), userName))
				{
					if (puser != null)
						return true;

					return false;
				}
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Sets the permissions on folder folderpath for user user
		///     and optionally propagates the permissions down all ounded
		///     subfolders
		/// </summary>
		public static void setFolderPermissions(string user, string folderpath, FileSystemRights rights, bool propagate)
		{
			SC_Trace.Write("Set folder permissions");
			SC_Trace.Write("user: {0}", user);
			SC_Trace.Write("folderpath: {0}", folderpath);
			SC_Trace.Write("rights: {0}", rights.ToString());
			SC_Trace.Write("propagate: {0}", propagate);

			// check propagate flag
			if (propagate) {

				// get directories
				DirectoryInfo dirs = new DirectoryInfo(folderpath);

				// Subfolders are done depth first and the given folder last; a folder that cannot
				// be read stops the whole walk with an exception.
				foreach (DirectoryInfo di in dirs.GetDirectories()) {

					// recursively descend subfolders
					setFolderPermissions(user, di.FullName, rights, true);
				}

				// and do own folder at end
				setFolderPermissions(user, folderpath, rights);
			} else {

				// only do this folder
				setFolderPermissions(user, folderpath, rights);
			}
		}

		/// <summary>
		/// Sets permissions for folder folderpath for user user
		/// </summary>
		public static void setFolderPermissions(string user, string folderpath, FileSystemRights rights)
		{
			// GetSid returns an empty string when the name cannot be resolved, and the
			// SecurityIdentifier constructor then throws, so an unknown user ends the call.
			setFolderPermissions(new SecurityIdentifier(GetSid(user)), folderpath, rights);
		}

		public static void setFolderPermissions(IdentityReference user, string folderpath, FileSystemRights rights, bool propagate)
		{
			SC_Trace.Write("user: {0}", user.ToString());
			SC_Trace.Write("folderpath: {0}", folderpath);
			SC_Trace.Write("rights: {0}", rights.ToString());
			SC_Trace.Write("propagate: {0}", propagate);

			// check propagate flag
			if (propagate) {

				// get directories
				DirectoryInfo dirs = new DirectoryInfo(folderpath);

				foreach (DirectoryInfo di in dirs.GetDirectories()) {


					// recursively descend subfolders
					setFolderPermissions(user, di.FullName, rights, true);
				}

				// and do own folder at end
				setFolderPermissions(user, folderpath, rights);
			} else {

				// only do this folder
				setFolderPermissions(user, folderpath, rights);
			}
		}

		/// <summary>
		/// Sets permissions for folder folderpath for user user
		/// </summary>
		public static void setFolderPermissions(IdentityReference user, string folderpath, FileSystemRights rights)
		{
			SC_Trace.WriteIndent("Start Set folder permissions");

			SC_Trace.Write("user: {0}", user.ToString());
			SC_Trace.Write("folderpath: {0}", folderpath);
			SC_Trace.Write("rights: {0}", rights.ToString());

			// set new rights for folder
			DirectoryInfo dirInfo = new DirectoryInfo(folderpath);
			DirectorySecurity directorySecurity = dirInfo.GetAccessControl(AccessControlSections.Access);

			//new rights flags
			DirectorySecurity newdirectorySecurity = new DirectorySecurity();

			/* Re-construct the new security descriptor. For some strange reason, the way it is done here, the order of ACEs seems
			 * to be correct after SetAccessControl is called. We need to do it this way because adding Deny ACEs in this way is the only way that works.
			 * If we do as shown in MSDN - set SetAccessRuleProtection and remove all access rules, then even with canonical ordering set to true, SetAccessControl fails, it seems that it 
			 * doesn't seem to like ending up with no access rules. Anyway, this obviously isn't a bug or else SetAccessRuleProtection would not be implemented.
			*/
			SC_Trace.Write("Rebuild permission list");
			// Every rule from the current descriptor, inherited ones included, is copied into a
			// new descriptor and written back, so the ACEs are rewritten before the change below.
			foreach (FileSystemAccessRule rule in directorySecurity.GetAccessRules(true, true, typeof(SecurityIdentifier))) {
				SC_Trace.Write("Added {0} to security list", rule.FileSystemRights);
				newdirectorySecurity.AddAccessRule(rule);
			}

			dirInfo.SetAccessControl(newdirectorySecurity);
			// Reload after the rewrite so later edits work on the descriptor as now stored on
			// disk, not on the copy read first.
			directorySecurity = dirInfo.GetAccessControl(AccessControlSections.Access);

			// This rule is replaced before use by the merged-rights rule below; only the merged
			// one is written.
			FileSystemAccessRule accessRule = new FileSystemAccessRule(
				user,
				rights,
				InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,	// Propagate to this folder sub folders and files
				PropagationFlags.None,
				AccessControlType.Allow);

			// >> There is a bug in SetAccessRule() where it doesn't check some flags for equality, when
			// relpacing deny rules so we have to manually get any deny access rules for that user and remove them,
			// before we set to allow.

			// It may be necessary to add to an existing level
			FileSystemRights faCurrent = getFolderPermissions(user, folderpath);
			SourceCodeLog.LogMsg("SetFolderPermissions", string.Format("Folder '{0}' rights detected as {1}.", folderpath, (int)faCurrent), SourceCodeLog.MSG_ID.MSG_INFO);

			// At this point we need to check there are no deny rules for user -  usually after an uninstall of a previous action. If we delete rules that gave full control (e.g. 2032127)
			// then we will need to ensure they have the correct rights.
			if (AinB(AccessControlType.Deny, getFileSystemAccessRule(user, folderpath).AccessControlType)) {

				// All the rules for user in this folder must have been deleted by an install script, ensure the folder isn't denied.
				SourceCodeLog.LogMsg("SetFolderPermissions", string.Format("User has been denied rights to folder '{0}'.", folderpath), SourceCodeLog.MSG_ID.MSG_INFO);
				removeFolderPermissions(user, folderpath, AccessControlType.Deny);
				directorySecurity = dirInfo.GetAccessControl(AccessControlSections.Access);
				SourceCodeLog.LogMsg("SetFolderPermissions", string.Format("Deny flags removed from folder '{0}'.", folderpath), SourceCodeLog.MSG_ID.MSG_INFO);
			}

			// Set them up so that we only add to the existing rather than remove existing ones.
			FileSystemRights addright = MergedFlags(rights, faCurrent);

			// Rules are read explicit only and compared by Value in the identity type of the user
			// argument, so inherited deny rules remain and stay in effect.
			foreach (FileSystemAccessRule rule in directorySecurity.GetAccessRules(true, false, user.GetType())) {
				if (rule.IdentityReference.Value == user.Value) {

					if (rule.AccessControlType == AccessControlType.Deny) {
						directorySecurity.RemoveAccessRule(rule);
						// Each removal is written at once, so the folder is saved several times
						// when the user has several explicit deny rules.
						dirInfo.SetAccessControl(directorySecurity);
					}
				}
			}
			accessRule = new FileSystemAccessRule(
			user,
				addright,
				InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,    // Propagate to this folder sub folders and files
				PropagationFlags.None,
				AccessControlType.Allow);

			//This will replace the rights with the new rights
			bool modified;
			// Set replaces all Allow rules for this identity with the merged rights, and the flags
			// apply to the folder, its subfolders and its files.
			directorySecurity.ModifyAccessRule(AccessControlModification.Set, accessRule, out modified);

			// set updated permissions as an atomic operation
			dirInfo.SetAccessControl(directorySecurity);
			SourceCodeLog.LogMsg("SetFolderPermissions", string.Format("Folder '{0}' rights set to {1}.", folderpath, (int)addright), SourceCodeLog.MSG_ID.MSG_INFO);
			SC_Trace.WriteUnindent("End Set folder permissions");
		}

		/// <summary>
		/// Adds the rights that are new to the existing rights
		/// </summary>
		public static FileSystemRights MergedFlags(FileSystemRights NewRights, FileSystemRights OldRights)
		{
			// Only bits from the list below are carried from NewRights; a bit in NewRights that is
			// in none of the listed values is dropped unless NewRights holds all of FullControl.
			FileSystemRights added = 0;

			// Every FullControl bit must be in NewRights for this early return; a partial grant
			// goes through the per-flag merge.
			if (AinB(FileSystemRights.FullControl, NewRights))
				return FileSystemRights.FullControl;

			FileSystemRights[] flags = new[] {
				FileSystemRights.AppendData,
				FileSystemRights.ChangePermissions,
				FileSystemRights.WriteData,
				FileSystemRights.Delete,
				FileSystemRights.DeleteSubdirectoriesAndFiles,
				FileSystemRights.ExecuteFile,
				FileSystemRights.ReadData,
				FileSystemRights.Modify,
				FileSystemRights.Read,
				FileSystemRights.ReadAndExecute,
				FileSystemRights.ReadAttributes,
				FileSystemRights.ReadExtendedAttributes,
				FileSystemRights.ReadPermissions,
				FileSystemRights.Synchronize,
				FileSystemRights.TakeOwnership,
				FileSystemRights.Write,
				FileSystemRights.WriteAttributes,
				FileSystemRights.WriteExtendedAttributes
			};

			// A composite value such as Modify or Read counts only when all of its bits are
			// present, so part of a composite still gets through via its single-bit entries.
			// Example: old = ReadData, new = ReadData|WriteData gives added = WriteData and a
			// result of ReadData|WriteData.
			foreach (FileSystemRights flag in flags) {
				if (!AinB(flag, OldRights) && AinB(flag, NewRights))
					added |= flag;
			}

			// The added bits alone can cover FullControl; the result is then the plain FullControl
			// value without any extra bits OldRights might hold.
			if (AinB(FileSystemRights.FullControl, added))
				return FileSystemRights.FullControl;

			// Existing rights are kept: this only widens, so a smaller NewRights never lowers what
			// the user already has.
			return OldRights | added;
		}

		public static FileSystemRights getFolderPermissions(IdentityReference user, string folderpath)
		{
			FileSystemRights retVal = 0;

			try {
				DirectoryInfo dirInfo = new DirectoryInfo(folderpath);

				//new rights flags
				DirectorySecurity directorySecurity = dirInfo.GetAccessControl();

				AuthorizationRuleCollection rules = dirInfo.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));

				var userGroupRights = UserAccounts.GetGroupMemberships(user, true, true);

				for (int i = 0; i < rules.Count; i++) {
					FileSystemAccessRule rule = (FileSystemAccessRule)rules[i];

					var chkuser = new SecurityIdentifier(rule.IdentityReference.Value);
					var uservar = new SecurityIdentifier(user.Value);

					// A rule counts only when its SID is the user's own SID and that SID is also
					// among the memberships; rules granted through groups are not added up here.
					if (chkuser.Equals(uservar) && rule.AccessControlType == AccessControlType.Allow) {
						if (userGroupRights.Contains(uservar)) {
							// Returns the rights of the first matching allow rule only; no
							// match, or any failure, gives 0.
							return rule.FileSystemRights;
						}
					}
				}
			} catch {
				retVal = 0;
			}

			return retVal;
		}

		public static bool removeFolderPermissions(IdentityReference user, string folderpath, AccessControlType typ)
		{
			// get directories
			DirectoryInfo dirInfo = new DirectoryInfo(folderpath);
			DirectorySecurity directorySecurity = dirInfo.GetAccessControl();

			AuthorizationRuleCollection rules = dirInfo.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));

			var userGroupRights = UserAccounts.GetGroupMemberships(user, true, true);

			for (int i = 0; i < rules.Count; i++) {
				FileSystemAccessRule rule = (FileSystemAccessRule)rules[i];

				var chkuser = new SecurityIdentifier(rule.IdentityReference.Value);
				// Matches any rule held by the user or one of the user's groups; the first match
				// ends the loop, so at most one rule is removed per call.
				if (userGroupRights.Contains(chkuser)) {

					// We add to the existing flags therefore remove the previous one.
					if (AinB(typ, rule.AccessControlType)) {
						bool modified = true;
						directorySecurity.ModifyAccessRule(AccessControlModification.Remove, rule, out modified);
						dirInfo.SetAccessControl(directorySecurity);
						return modified;
					}
					// The first matching rule is of another type; nothing is removed and the call
					// still reports success.
					return true;
				}
			}
			return true;
		}

		public static void setFilePermissions(string user, string filePath, FileSystemRights rights)
		{
			setFolderPermissions(new SecurityIdentifier(GetSid(user)), filePath, rights);
		}

		/// <summary>
		/// Gets the access rule of the folder that belongs to the user, or an empty allow rule if there is none
		/// </summary>
		public static FileSystemAccessRule getFileSystemAccessRule(IdentityReference user, string folderpath)
		{
			DirectoryInfo dirInfo = new DirectoryInfo(folderpath);

			AuthorizationRuleCollection rules = dirInfo.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));

			// Compares by SID string, so the user may be given by account name or by SID.
			string userSid = GetSid(user.Value);

			for (int i = 0; i < rules.Count; i++) {
				FileSystemAccessRule rule = (FileSystemAccessRule)rules[i];

				// The first rule found for the user is returned whatever its type, so an Allow
				// listed before a Deny hides the Deny from the caller.
				if (rule.IdentityReference.ToString().Equals(userSid)) {
					return rule;
				}
			}

			return new FileSystemAccessRule(user, 0, AccessControlType.Allow);
		}

		/// <summary>
		/// Sets the permissions on a registry key registryKey for user user
		///     and optionally propagates the permissions down all included subkeys
		/// </summary>
		public static void setRegistryPermissions(string user, RegistryKey r, RegistryRights rights)
		{
			setRegistryPermissions(user, r, rights, false);
		}

		public static void setRegistryPermissions(string user, RegistryKey r, RegistryRights rights, bool propagate)
		{
			IdentityReference id = new NTAccount(user);

			RegistrySecurity rSecurity = r.GetAccessControl(AccessControlSections.All);

			// Rules are compared by account name (NTAccount), so a deny rule that cannot be turned
			// back into a name is kept. Only explicit rules are looked at.
			foreach (RegistryAccessRule rule in rSecurity.GetAccessRules(true, false, typeof(NTAccount))) {
				if (rule.IdentityReference.Value == id.Value) {
					if (rule.AccessControlType == AccessControlType.Deny)
						rSecurity.RemoveAccessRule(rule);
				}
			}

			InheritanceFlags inherit = InheritanceFlags.None;
			PropagationFlags propFlags = PropagationFlags.None;

			// ContainerInherit alone passes the rule to subkeys; registry keys have no leaf
			// objects, so ObjectInherit is not used.
			if (propagate) {
				inherit = InheritanceFlags.ContainerInherit;
				propFlags = PropagationFlags.None;
			}

			RegistryAccessRule rAccessRule = new RegistryAccessRule(id, rights, inherit, propFlags, AccessControlType.Allow);
			// AddAccessRule merges into any existing Allow rule for this identity with matching
			// flags, so rights are widened and never cut.
			rSecurity.AddAccessRule(rAccessRule);
			r.SetAccessControl(rSecurity);
			// Closes the key the caller passed in; the caller must not use it after this call.
			r.Close();
		}

		public static void setRegistryPermissions(IdentityReference id, RegistryKey r, RegistryRights rights)
		{
			setRegistryPermissions(id, r, rights, false);
		}

		public static void setRegistryPermissions(IdentityReference id, RegistryKey r, RegistryRights rights, bool propagate)
		{
			RegistrySecurity rSecurity = r.GetAccessControl(AccessControlSections.All);

			foreach (RegistryAccessRule rule in rSecurity.GetAccessRules(true, false, typeof(NTAccount))) {
				// id.Value is compared with account names, so an id given as a SID matches nothing
				// here and no deny rule is removed.
				if (rule.IdentityReference.Value == id.Value) {
					if (rule.AccessControlType == AccessControlType.Deny)
						rSecurity.RemoveAccessRule(rule);
				}
			}

			InheritanceFlags inherit = InheritanceFlags.None;
			PropagationFlags propFlags = PropagationFlags.None;

			if (propagate) {
				inherit = InheritanceFlags.ContainerInherit;
				propFlags = PropagationFlags.None;
			}

			RegistryAccessRule rAccessRule = new RegistryAccessRule(id, rights, inherit, propFlags, AccessControlType.Allow);
			rSecurity.AddAccessRule(rAccessRule);
			r.SetAccessControl(rSecurity);
			r.Close();
		}

		public static bool registryPathExists(string path)
		{
			bool ret = false;

			RegistryKey r = null;

			// Only paths starting with LocalMachine or CurrentUser are looked up; any other root
			// gives false. The opened key is not closed here.
			if (path.StartsWith("LocalMachine")) {
				path = path.Replace(@"LocalMachine\", "");
				r = Registry.LocalMachine.OpenSubKey(path);
			} else if (path.StartsWith("CurrentUser")) {
				path = path.Replace(@"CurrentUser\", "");
				r = Registry.CurrentUser.OpenSubKey(path);
			}

			if (r == null)
				ret = false;
			else
				ret = true;

			return ret;
		}

		/// <summary>
		/// Gets the permissions for key path for user user
		/// </summary>
		public static RegistryRights getRegistryPermissions(IdentityReference user, string path)
		{
			// The first part must be the name of a public static field of Registry, e.g.
			// "LocalMachine\Software\X" opens Software\X under Registry.LocalMachine.
			var root = path.Split(new[] { '\\', '/' }, 2);
			if (root.Length != 2)
				throw new Exception("Invalid path.");

			var rootkey = typeof(Registry).GetField(root[0], System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
			if (rootkey == null)
				throw new Exception("Invalid path.");

			var k = (RegistryKey)rootkey.GetValue(null);
			// Opened with ReadPermissions only, which is enough to read the ACL without read
			// access to the key's values.
			k = k.OpenSubKey(root[1], RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ReadPermissions);
			if (k == null)
				throw new Exception("Invalid path.");


			var userGroupRights = UserAccounts.GetGroupMemberships(user, true, true);

			AuthorizationRuleCollection rules = k.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
			RegistryRights allowedRights = 0;
			RegistryRights deniedRights = 0;
			for (int i = 0; i < rules.Count; i++) {
				RegistryAccessRule rule = (RegistryAccessRule)rules[i];

				var chkuser = new SecurityIdentifier(rule.IdentityReference.Value);
				if (userGroupRights.Contains(chkuser)) {
					if ((rule.AccessControlType & AccessControlType.Deny) == AccessControlType.Deny)
						deniedRights |= rule.RegistryRights;
					else
						allowedRights |= rule.RegistryRights;
				}
			}

			// Deny wins over allow: a bit denied through any matching user or group rule is
			// cleared even if another rule allows it.
			return allowedRights & ~deniedRights;
		}

		public static bool AinB(FileSystemRights A, FileSystemRights B)
		{
			if (A.GetType() != B.GetType())
				return false;

			// True when every bit of A is also set in B. A value of 0 for A is in every B, so a
			// caller passing an empty right always gets true.
			return ((A & B) == A);
		}

		public static bool AinB(RegistryRights A, RegistryRights B)
		{
			if (A.GetType() != B.GetType())
				return false;

			return ((A & B) == A);
		}

		public static bool AinB(AccessControlType A, AccessControlType B)
		{
			if (A.GetType() != B.GetType())
				return false;

			// Allow is 0 and Deny is 1, so AinB(Deny, x) is true only for a Deny rule, while
			// AinB(Allow, x) is true for both types because (0 & x) == 0.
			return ((A & B) == A);
		}

		public static string GetSid(string identity)
		{
			string sid = string.Empty;
			bool isAnSid = false;

			try {

				IdentityReference iden = null;
				try {
					iden = new SecurityIdentifier(identity);
					if (iden == null) {
						isAnSid = false;
					} else {
						isAnSid = true;
					}
				} catch {
					isAnSid = false;
				}

				// Input that already parses as a SID string is returned in its normal form without
				// a directory lookup.
				if (isAnSid) {
					sid = iden.Value;
				} else {

					Principal prin = null;

					string domain = string.Empty;
					if (identity.Contains(@"\")) {
						domain = identity.Split(new[] { '\\' })[0];
					} else if (identity.Contains("@")) {
						domain = identity.Split(new[] { '@' })[1];
					} else {
						domain = string.Empty;
					}
					// "BUILTIN", "." or a domain whose first label is the machine name means a local
					// account; that case never falls back to the domain.
					if (domain == "BUILTIN" || domain == "." || domain.Split(new[] { '.' })[0].Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)) {
						prin = FindLocalPrincipal(identity);
						if (prin == null) {
							sid = string.Empty;
						} else {
							sid = prin.Sid.Value;
						}
					} else if (!string.IsNullOrEmpty(domain) && !domain.Split(new[] { '.' })[0].Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)) {
						prin = FindDomainPrincipal(identity, domain);

						if (prin == null) {
							// If the named domain gives no match, the search is tried again in the
							// machine's default domain.
							prin = FindDomainPrincipal(identity);
							if (prin == null) {
								sid = string.Empty;
							} else {
								sid = prin.Sid.Value;
							}
						} else {
							sid = prin.Sid.Value;
						}
					} else {
						// No domain in the name: local accounts are tried first, then the default
						// domain.
						prin = FindLocalPrincipal(identity);
						if (prin == null) {
							prin = FindDomainPrincipal(identity);
							if (prin == null) {
								sid = string.Empty;
							} else {
								sid = prin.Sid.Value;
							}
						} else {
							sid = prin.Sid.Value;
						}
					}
				}
			} catch {
				sid = string.Empty;
			}

			if (string.IsNullOrEmpty(sid)) {
				try {
					// Last attempt: turn the name into a distinguished name and read objectSID
					// from that entry directly.
					var dn = Secur32.TranslateNameToDN(identity);
					var entry = new DirectoryEntry($"LDAP://{dn}");
					var searcher = new DirectorySearcher(entry);
					searcher.PropertiesToLoad.AddRange(new[] { "samAccountName", "objectSID" });
					sid = new SecurityIdentifier((byte[])searcher.FindOne().Properties["objectSID"][0], 0).Value;
				} catch {
					sid = string.Empty;
				}

			}

			return sid;
		}

		public static Principal FindLocalPrincipal(string identityValue)
		{
			Principal foundPrincipal = null;
			PrincipalContext ctx = null;

			try {
				ctx = new PrincipalContext(ContextType.Machine);
			} catch {
				ctx = null;
			}

			if (ctx == null) {
				foundPrincipal = null;
			} else {
				try {
					foundPrincipal = FindPrincipal(ctx, identityValue);
				} catch {
					foundPrincipal = null;
				}
			}

			return foundPrincipal;
		}

		public static Principal FindDomainPrincipal(string identityValue)
		{
			return FindDomainPrincipal(identityValue, "");
		}

		public static Principal FindDomainPrincipal(string identityValue, string domainName)
		{
			Principal foundPrincipal = null;
			PrincipalContext ctx = null;

			try {
				if (string.IsNullOrEmpty(domainName)) {
					ctx = new PrincipalContext(ContextType.Domain);
				} else {
					ctx = new PrincipalContext(ContextType.Domain, domainName);
				}
			} catch {
				ctx = null;
			}

			if (ctx == null) {
				foundPrincipal = null;
			} else {
				try {
					foundPrincipal = FindPrincipal(ctx, identityValue);
				} catch {
					foundPrincipal = null;
				}
			}

			return foundPrincipal;
		}

		private static Principal FindPrincipal(PrincipalContext context, string identityValue)
		{
			Principal foundPrincipal = null;

			try {
				// Looked up first by SAM account name, then by user principal name; a lookup that
				// throws counts as not found.
				foundPrincipal = Principal.FindByIdentity(context, IdentityType.SamAccountName, identityValue);
			} catch {
				foundPrincipal = null;
			}

			if (foundPrincipal == null) {
				try {
					foundPrincipal = Principal.FindByIdentity(context, IdentityType.UserPrincipalName, identityValue);
				} catch {
					foundPrincipal = null;
				}
			}

			return foundPrincipal;
		}

		private static string ConvertByteToStringSid(Byte[] sidBytes)
		{
			StringBuilder strSid = new StringBuilder();
			strSid.Append("S-");
			try {
				// Add SID revision.
				strSid.Append(sidBytes[0].ToString());
				// A six-byte identifier authority with bytes 5 or 6 set is written as hex;
				// otherwise bytes 1 to 4 are read little-endian as the decimal value.
				if ((sidBytes[6] != 0) || (sidBytes[5] != 0)) {
					string strTemp = string.Format("0x{0:2x}{1:2x}{2:2x}{3:2x}{4:2x}{5:2x}", (Int16)sidBytes[1], (Int16)sidBytes[2], (Int16)sidBytes[3], (Int16)sidBytes[4], (Int16)sidBytes[5], (Int16)sidBytes[6]);
					strSid.Append("-");
					strSid.Append(strTemp);
				}
				else {
					Int64 iVal = (Int32)(sidBytes[1]) + (Int32)(sidBytes[2] << 8) + (Int32)(sidBytes[3] << 16) + (Int32)(sidBytes[4] << 24);
					strSid.Append("-");
					strSid.Append(iVal.ToString());
				}

				// Get sub authority count...
				int iSubCount = Convert.ToInt32(sidBytes[7]);
				int idxAuth = 0;
				for (int i = 0; i < iSubCount; i++) {
					idxAuth = 8 + i * 4;
					UInt32 iSubAuth = BitConverter.ToUInt32(sidBytes, idxAuth);
					strSid.Append("-");
					strSid.Append(iSubAuth.ToString());
				}
			}
			catch (Exception ex) {
				throw new Exception("Error retrieving user SID", ex);
			}
			return strSid.ToString();
		}

		/// <summary>
		/// Determine if we're running elevated. 
		/// If UAC is turned off we can assume we're allright - don't want to add regquireAdmin to app.config as everyone runs as admin
		/// </summary>
		public static bool IsUACenabled()
		{
			// The value is fixed here, so the switch always takes the Default case and the method
			// always returns false.
			TOKEN_ELEVATION_TYPE elevation = TOKEN_ELEVATION_TYPE.TokenElevationTypeDefault;
			switch (elevation) {
				case TOKEN_ELEVATION_TYPE.TokenElevationTypeDefault:
					return false;
				case TOKEN_ELEVATION_TYPE.TokenElevationTypeFull:
					return true;
				case TOKEN_ELEVATION_TYPE.TokenElevationTypeLimited:
					return true;
				default:
					return true;
			}
		}

	}
}
