/*
 * Looks up Active Directory users and groups by SAM account name, using a domain context and the
 * local machine context that are both opened in the constructor. SID and UPN lookups query the
 * domain only. The membership check tries the domain group first and then a local machine group.
 * The group listing takes the user's authorization groups and walks their parent groups
 * recursively until no new names appear. Both contexts belong to the instance and are released by
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices.AccountManagement;

namespace SourceCode.SharePoint.Utilities
    {
    public class AccountManagement : IDisposable
        {
        #region Instance Variables
        private PrincipalContext _domainContext = null;
        private PrincipalContext _machineContext = null;
        #endregion Instance Variables

        #region Constructors
        public AccountManagement()
            {
            // The domain context binds to the domain of the current machine or user. Construction
            // fails if no domain can be reached.
            _domainContext = new PrincipalContext(ContextType.Domain);
            _machineContext = new PrincipalContext(ContextType.Machine);
            }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// FindByIdentity returns null when no account matches, so an unknown name throws a
        /// NullReferenceException here rather than returning null.
        /// </summary>
        public string GetSid(string userName)
            {
            UserPrincipal user;

            user = UserPrincipal.FindByIdentity(_domainContext, IdentityType.SamAccountName, userName);

            return user.Sid.Value;
            }
        public string GetUserPrincipalName(string userName)
            {
            UserPrincipal user;

            user = UserPrincipal.FindByIdentity(_domainContext, IdentityType.SamAccountName, userName);

            // The exception is thrown only for a missing UPN. An unknown user throws a
            // NullReferenceException on the line above.
            if (user.UserPrincipalName == null)
                throw new Exception("The UserPrincipalName is empty. Please check the attribute in Active Directory.");

            return user.UserPrincipalName;
            }

        /// <summary>
        /// Any failure returns false, such as an unknown user (a null principal) or an unreachable
        /// directory.
        /// </summary>
        public bool IsUserPartOfGroup(string groupName, string userName)
            {
            bool isMember = false;

            try
            {
                Principal user;

                user = Principal.FindByIdentity(_domainContext, IdentityType.SamAccountName, userName);

                isMember = user.IsMemberOf(_domainContext, IdentityType.SamAccountName, groupName);

                if (!isMember)
                    isMember = user.IsMemberOf(_machineContext, IdentityType.SamAccountName, groupName);
            }
            catch (Exception)
            {
                return false;
            }
                return isMember;
            }

        
        /// <summary>
        /// Any exception is swallowed, so an unknown user or a lookup failure yields an empty
        /// array.
        /// </summary>
        public string[] GetUserGroups(string userName)
            {
            List<string> myItems = new List<string>();

            try
                {
                // GetAuthorizationGroups returns the security groups that apply to the user.
                // Groups without a SAM account name are skipped.
                List<string> WindowsIdentityGroups = (from grp in UserPrincipal.FindByIdentity(_domainContext, IdentityType.SamAccountName, userName).GetAuthorizationGroups()
                where grp.SamAccountName != null 
                select grp.SamAccountName).ToList<string>();

                // The list is copied before the loop because RecurseGroup appends to
                // WindowsIdentityGroups, and enumerating a list while it grows would throw.
                foreach (string group in WindowsIdentityGroups.ToList())
                    {
                    RecurseGroup(_domainContext, group, WindowsIdentityGroups);
                    }
                myItems.AddRange(WindowsIdentityGroups.ToArray());
                }
            catch { }

            return myItems.ToArray();
            }

        /// <summary>
        /// Adds the parents of the group to the groups list and descends only into names not seen
        /// before. Because the list is shared, this terminates even when groups nest in a cycle.
        /// </summary>
        private void RecurseGroup(PrincipalContext context, string group, List<string> groups)
            {
            var userToLookFor = GroupPrincipal.FindByIdentity(context, IdentityType.SamAccountName, group);

            // An unknown group name just ends this branch.
            if (userToLookFor == null)
                {
                return;
                }

            // Parents are added by SAM account name, the same name they are looked up by.
            List<string> addedGroups =
                (from adgrp in userToLookFor
                        .GetGroups()
                        .ToList()
                                    where adgrp.SamAccountName != null
                                    select adgrp.SamAccountName)
                        .ToList();

            // Except removes names already collected and also removes duplicates, so each group
            // appears in the list once.
            List<string> newGroups = addedGroups.Except(groups).ToList();
            groups.AddRange(newGroups);

            foreach (string item in newGroups)
                {
                RecurseGroup(context, item, groups);
                }
            }


        /// <summary>
        /// Releases both contexts. Don't use the instance after this call.
        /// </summary>
        public void Dispose()
            {
            if (_domainContext != null)
                _domainContext.Dispose();

            if (_machineContext != null)
                _machineContext.Dispose();
            }
        #endregion Methods
        }
    }
