/*
 * Looks up Windows users and groups by security identifier, adds a user to a group, and tests
 * whether a user belongs to a group. Lookups return a DirectoryEntry or null: GetUser and GetGroup
 * first search the computer's Active Directory domain through GetAdItem, then fall back to
 * scanning the local machine's WinNT children. AddUserToGroup combines the two lookups and rebinds
 * a domain user through the WinNT provider when the group is local. IsUserInGroup does not use the
 * lookups; it tries three membership checks in turn, logging each step, and stops at the first
 * that returns true.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Linq;
using System.Management;

namespace SourceCode.Install.Security
{
    public static class DirectoryServices
    {
        /// <summary>
        /// Resolves both identifiers to directory entries and returns true only when the Add call
        /// and the commit both succeed. If either the group or the user cannot be found, it returns
        /// false and makes no change.
        /// </summary>
        public static bool AddUserToGroup(SecurityIdentifier user, SecurityIdentifier group)
        {
            bool returnValue = false;

            DirectoryEntry groupObj = DirectoryServices.GetGroup(group);
            if (groupObj != null)
            {
                bool groupObjIsAD = new Uri(groupObj.Path).Scheme.ToUpperInvariant() == "LDAP";
                DirectoryEntry user2Obj = DirectoryServices.GetUser(user);

                if (user2Obj != null)
                {
                    bool user2ObjIsAD = new Uri(user2Obj.Path).Scheme.ToUpperInvariant() == "LDAP";
                    if (!groupObjIsAD && user2ObjIsAD)
                    {
                        string name = user.Translate(typeof(NTAccount)).Value;
                        user2Obj = new DirectoryEntry("WinNT://" + name.Replace("\\", "/"));
                    }

                    #region Remove user from group
                    try
                    {
                        groupObj.Invoke("Remove", new object[] { user2Obj.Path });
                    }
                    catch
                    {
            //Do nothing - We're trying to remove in case it already exists (so we don;t add it twice)
                    }
                    #endregion

                    try
                    {
                        // Invoke calls the named ADSI method on the underlying object. returnValue
                        // is set as soon as Add returns, but a failing CommitChanges still falls
                        // into the catch and resets it to false.
                        groupObj.Invoke("Add", new object[] { user2Obj.Path });
                        returnValue = true;
                        groupObj.CommitChanges();
                    }
                    catch (Exception)
                    {
                        returnValue = false;
                    }

                }
            }

            return returnValue;
        }

        /// <summary>
        /// Converts both names to SID strings with SecurityIdentity.GetSid and delegates to the SID
        /// overload. A string that is not a valid SID makes the SecurityIdentifier constructor
        /// throw, and that exception is not caught here.
        /// </summary>
        public static bool AddUserToGroup(string userName, string group)
        {
            string strUser = SecurityIdentity.GetSid(userName);
            string strGroup = SecurityIdentity.GetSid(group);

            return DirectoryServices.AddUserToGroup(new SecurityIdentifier(strUser), new SecurityIdentifier(strGroup));
        }

        /// <summary>
        /// Searches the domain the computer is joined to for the object carrying this SID. Any
        /// failure, including GetComputerDomain throwing on a machine outside a domain, returns
        /// null so that callers fall back to the local machine.
        /// </summary>
        public static DirectoryEntry GetDomainAdItem(SecurityIdentifier group)
        {
            try
            {
                var localMachine = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().GetDirectoryEntry();
                return GetAdItem(group, localMachine);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The search matches on objectSid alone, so the group and user variants behave
        /// identically; either returns whatever object carries the SID.
        /// </summary>
        public static DirectoryEntry GetDomainGroup(SecurityIdentifier group)
        {
            return GetDomainAdItem(group);
        }

        public static DirectoryEntry GetDomainUser(SecurityIdentifier user)
        {
            return GetDomainAdItem(user);
        }

        /// <summary>
        /// The domain comes first and the local machine second: the local scan runs only when the
        /// domain search returns null, for example on a workgroup machine or for a local account's
        /// SID.
        /// </summary>
        public static DirectoryEntry GetGroup(SecurityIdentifier group)
        {
            return GetDomainGroup(group) ?? GetLocalGroup(group);
        }

        public static DirectoryEntry GetLocalGroup(SecurityIdentifier group)
        {
            // Binds to the local computer through the WinNT provider; its Children include the
            // machine's users and groups, which the private overload scans.
            DirectoryEntry localMachine = new DirectoryEntry("WinNT://" + Environment.MachineName);
            return GetGroup(group, localMachine);
        }

        public static DirectoryEntry GetLocalUser(SecurityIdentifier user)
        {
            DirectoryEntry localMachine = new DirectoryEntry("WinNT://" + Environment.MachineName);
            return GetUser(user, localMachine);
        }

        public static DirectoryEntry GetUser(SecurityIdentifier user)
        {
            return GetDomainUser(user) ?? GetLocalUser(user);
        }

        /// <summary>
        /// Builds a filter such as (objectSid=S-1-5-21-...) from the SID's string form and searches
        /// under the given root. FindOne returns null when nothing matches, so the chained
        /// GetDirectoryEntry throws, and the catch turns that case into null as well.
        /// </summary>
        private static DirectoryEntry GetAdItem(SecurityIdentifier group, DirectoryEntry localMachine)
        {
            var searcher = new DirectorySearcher(localMachine, string.Format("(objectSid={0})", group.Value));
            try
            {
                return searcher.FindOne().GetDirectoryEntry();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Scans every child of the machine entry in a linear pass, comparing SID strings, and
        /// returns the first match or null. Children that have no objectSid value are skipped, so
        /// entries without a SID never match.
        /// </summary>
        private static DirectoryEntry GetGroup(SecurityIdentifier group, DirectoryEntry localMachine)
        {
            DirectoryEntry grp = null;
            foreach (DirectoryEntry childEntry in localMachine.Children)
            {
                // WinNT entries expose objectSid as a binary SID, which is parsed here starting at
                // offset 0.
                var sid = (byte[])childEntry.Properties["objectSid"].Value;
                if (sid != null && new SecurityIdentifier(sid, 0) is SecurityIdentifier objectSid)
                {
                    if (group.ToString() == objectSid.ToString())
                    {
                        grp = childEntry;
                        break;
                    }
                }
            }
            return grp;
        }

        /// <summary>
        /// Runs exactly the same scan as the group overload. Despite the variable name grp, it
        /// returns whichever child carries the SID, whether that child is a user or a group.
        /// </summary>
        private static DirectoryEntry GetUser(SecurityIdentifier user, DirectoryEntry localMachine)
        {
            DirectoryEntry grp = null;
            foreach (DirectoryEntry childEntry in localMachine.Children)
            {
                var sid = (byte[])childEntry.Properties["objectSid"].Value;
                if (sid != null && new SecurityIdentifier(sid, 0) is SecurityIdentifier objectSid)
                {
                    if (user.ToString() == objectSid.ToString())
                    {
                        grp = childEntry;
                        break;
                    }
                }
            }
            return grp;
        }

        /// <summary>
        /// Returns true if any of three checks confirms membership, and moves to the next check
        /// only while the result is still false. The checks are a SID match among the user's
        /// groups, IsMemberOf against a group principal looked up by name, and a role check on a
        /// Windows token. Each check's exceptions are logged and treated as false. With a non-null
        /// group, the method therefore reports failures as false instead of throwing.
        /// </summary>
        public static bool IsUserInGroup(Principal userPrincipal, Principal groupPrincipal)
        {
            if (groupPrincipal == null)
            {
                Logging.Log.Write("The group principal object is null. Cannot determine if the user is in the group.");
                return false;
            }

            Logging.Log.Write("Determine if {0} is in group {1}", userPrincipal.Name, groupPrincipal.Name);
            Logging.Log.Write("Group Principal SID: {0}", groupPrincipal.Sid.Value);

            var result = false;
            try
            {
                Logging.Log.Write("Approach #1 - Searching for SIDs that match in the groups that the principal belongs to.");
                Logging.Log.Write("\tGetting groups this Principal belongs to...");
                // The returned set is enumerated twice: once by Count() for the log message and
                // once by the loop below.
                var groups = userPrincipal.GetGroups();
                Logging.Log.Write("\t{0} belongs to {1} groups.", userPrincipal.Name, groups.Count());

                Logging.Log.Write("\tSearching through groups for a SID that mathces the specified group's SID.");
                foreach (var group in groups)
                {
                    Logging.Log.Write("\t\tGroup: {0}", group.Name);

                    SecurityIdentifier securityIdentifier;
                    try
                    {
                        Logging.Log.Write("\t\tCreating SecurityIdentifier object from the group's SID: {0}", group.Sid.Value);
                        // A group whose SID cannot be parsed is logged and skipped, rather than
                        // ending the whole first approach.
                        securityIdentifier = new SecurityIdentifier(group.Sid.Value);
                    }
                    catch (Exception exception)
                    {
                        Logging.Log.Write("\t\tCould not create a SecurityIdentifier object from the group's SID. Exception: {0}", exception.Message);
                        securityIdentifier = null;
                    }

                    if (securityIdentifier != null)
                    {
                        // CompareTo returns 0 for equal SIDs, and the first match ends the loop.
                        if (groupPrincipal.Sid.CompareTo(securityIdentifier) == 0)
                        {
                            Logging.Log.Write("\t\t\t**** SIDs MATCH! ****");
                            result = true;
                            break;
                        }
                        else
                        {
                            Logging.Log.Write("\t\t\tSIDs do not match.");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logging.Log.Write("An exception occurred while trying approach #1: {0}", exception.Message);
                result = false;
            }

            if (!result)
            {
                Logging.Log.Write("Could not get a matching SID with approach #1. \nTrying approach #2 - Determine if Principal \"IsMemberOf\" a GroupPricipal.");
                string groupName;
                try
                {
                    Logging.Log.Write("\tGetting group name.");
                    // Translating the SID to an NTAccount gives a DOMAIN\name string. If the
                    // translation fails, the name stays empty and the second approach is skipped
                    // entirely.
                    groupName = groupPrincipal.Sid.Translate(typeof(NTAccount)).Value;
                    Logging.Log.Write("\tThe retrieved group name is: {0}", groupName);
                }
                catch (Exception exception)
                {
                    Logging.Log.Write("\tAn exception occurred while getting the group name: {0}", exception.Message);
                    groupName = string.Empty;
                }

                if (!string.IsNullOrEmpty(groupName))
                {
                    // The parameter is replaced by the principal found by name. The third approach
                    // reads its Sid from this replacement, not from the caller's object; if the
                    // lookup gives null, that read throws and is caught as false.
                    groupPrincipal = SecurityIdentity.GetPrincipal(groupName); //THis gets us the Group Principal!!
                    Logging.Log.Write("\tCreating GroupPrincipal from group name and group sid.");

                    try
                    {
                        result = userPrincipal.IsMemberOf(groupPrincipal as GroupPrincipal);
                        Logging.Log.Write("\tthis.Principal.IsMemberOf(groupPI.Principal as GroupPrincipal) : {0}", result);
                    }
                    catch (Exception exception)
                    {
                        Logging.Log.Write("\tException occurred while calling method IsMemberOf: {0}", exception.Message);
                        result = false;
                    }
                }
            }

            if (!result)
            {
                Logging.Log.Write("Could not determine if Principal \"IsMemberOf\" a GroupPricipal approach #2. \nTrying approach #3 - Using WindowsIdentity and WindowsPricipal to check for \"IsInRole\".");
                try
                {
                    Logging.Log.Write("\tCreating WindowsIdentity from UPN: {0}", userPrincipal.UserPrincipalName);
                    // Builds a Windows identity, which holds a logon token, from the user's UPN,
                    // for example user@domain. A null UPN makes the constructor throw, and the
                    // catch returns false. The using block disposes the identity.
                    using (System.Security.Principal.WindowsIdentity wi = new System.Security.Principal.WindowsIdentity(userPrincipal.UserPrincipalName))
                    {
                        Logging.Log.Write("\tObject created. \n\tCreating WindowsPrincipal from WindowsIdentity object.");
                        var wp = new System.Security.Principal.WindowsPrincipal(wi);
                        Logging.Log.Write("\tObject created.");

                        // With a SID argument, IsInRole checks the groups listed in the token, so
                        // indirect memberships through nested groups also count.
                        result = wp.IsInRole(groupPrincipal.Sid);
                        Logging.Log.Write("\twp.IsInRole(groupPrincipal.Sid) : {0}", result);
                    }
                }
                catch (Exception exception)
                {
                    Logging.Log.Write("Exception occurred while trying approach #3: {0}", exception.Message);
                    result = false;
                }
            }

            Logging.Log.Write("Done determining if Principal is in Group. Result: {0}", result);

            return result;
        }
    }
}
