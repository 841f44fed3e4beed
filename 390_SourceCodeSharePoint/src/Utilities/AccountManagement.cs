using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace SourceCode.SharePoint.Utilities
{
    public class AccountManagement : IDisposable
    {
        PrincipalContext _domainContext = null;
        PrincipalContext _machineContext = null;

        public AccountManagement()
        {
            // Both contexts are created at construction, so the machine must be joined to a domain
            // or this constructor throws.
            _domainContext = new PrincipalContext(ContextType.Domain);
            _machineContext = new PrincipalContext(ContextType.Machine);
        }

        /// <summary>
        /// Gets the sid.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
        public string GetSid(string userName)
        {
            string userSid = string.Empty;
            UserPrincipal user = UserPrincipal.FindByIdentity(_domainContext, IdentityType.SamAccountName, userName);
            // FindByIdentity returns null for an unknown name, so this line throws for an unknown
            // user.
            userSid = user.Sid.Value;
            return userSid;
        }

        /// <summary>
        /// Gets the user principal name given a user login.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
        public string GetUserPrincipalName(string userName)
        {
            string upn = string.Empty;
            UserPrincipal user = UserPrincipal.FindByIdentity(_domainContext, IdentityType.SamAccountName, userName);
            if (user.UserPrincipalName == null)
            {
                throw new Exception("The UserPrincipalName is empty. Please check the attribute in Active Directory.");
            }
            upn = user.UserPrincipalName;
            return upn;
        }

        /// <summary>
        /// Determines whether a user is part of a given group, does not navigate subgroups.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="userName">Name of the user.</param>
        /// <returns>
        /// 	<c>true</c> if [is user part of group] [the specified group name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUserPartOfGroup(string groupName, string userName)
        {
            bool isBelongtoGroup = false;
            try
            {
                Principal obUser = Principal.FindByIdentity(_domainContext,
                IdentityType.SamAccountName, userName);
                // Direct membership is checked in the domain first; a local machine group of the
                // same name is checked only when that fails.
                isBelongtoGroup = obUser.IsMemberOf(_domainContext, IdentityType.SamAccountName, groupName);
                if (!isBelongtoGroup)
                {
                    isBelongtoGroup = obUser.IsMemberOf(_machineContext, IdentityType.SamAccountName, groupName);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return isBelongtoGroup;
        }

        /// <summary>
        /// Gets the user groups.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
        public string[] GetUserGroups(string userName)
        {
            List<string> groups = new List<string>();

            try
            {
                UserPrincipal user = UserPrincipal
                .FindByIdentity(_domainContext, IdentityType.SamAccountName, userName);

                var search = user.GetAuthorizationGroups();

                // Groups without a SAM account name are dropped.
                var groupList = search.Where(grp => grp.SamAccountName != null)
                    .Select(grp => grp.SamAccountName)
                    .ToList();

                // The loop goes over a copy, because RecurseGroup adds to groupList while it runs.
                foreach (var group in new List<string>(groupList))
                {
                    RecurseGroup(_domainContext, group, groupList);
                }

                groups.AddRange(groupList.ToArray());
            }
            catch
            {
            }

            return groups.ToArray();
        }

        /// <summary>
        /// Recurses the group.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="group">The group.</param>
        /// <param name="groups">The groups.</param>
        private void RecurseGroup(PrincipalContext context, string group, List<string> groups)
        {
            var groupPrincple = GroupPrincipal
                .FindByIdentity(context, IdentityType.SamAccountName, group);

            if (groupPrincple == null)
                return;

            // Parent groups are collected by SAM account name, the same identity used to look
            // them up again.
            var grpList = groupPrincple.GetGroups().ToList().Where(grp => grp.SamAccountName != null)
                .Select(grp => grp.SamAccountName).ToList();

            // Except also removes duplicates within grpList, so each name is added only once.
            var newGroups = grpList.Except(groups).ToList();
            groups.AddRange(newGroups);

            foreach (var grp in newGroups)
            {
                // Only parents not already in the list are recursed, so cyclic group nesting
                // terminates.
                RecurseGroup(context, grp, groups);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (_domainContext != null)
            {
                _domainContext.Dispose();
            }
            if (_machineContext != null)
            {
                _machineContext.Dispose();
            }
        }

        #endregion
    }
}
