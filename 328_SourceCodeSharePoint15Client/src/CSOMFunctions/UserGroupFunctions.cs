/*
 * Wraps SharePoint client object model calls for the site users and site groups of a web. It
 * resolves users by login or display name, tests whether a user is in any of a set of groups,
 * lists, searches, creates and fetches groups, loads the web's associated groups, and reads the
 * site user information list through a CAML query. GetUserFromLoginName, FindUserFromDisplayName,
 * IsUserInAnyOneGroup, GetGroupById and GetGroupByName open their own Context from the shared
 * one's site URL and dispose it when done. The other methods queue loads on the shared
 * ClientContext and run ExecuteQuery on it. GetPrincipals also reads the Filter property, which
 * callers set beforehand.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SourceCode.SharePoint15.Client.Extensions;
using SourceCode.SharePoint15.Client.Shared;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public class UserGroupFunctions
    {
        /// <summary>
        /// Shared context. Methods that don't open their own Context queue loads on its
        /// ClientContext, so their ExecuteQuery also sends any requests the caller left pending on
        /// it.
        /// </summary>
        private Context _context;
        public Context Context
        {
            get
            {
                return _context;
            }
        }
        /// <summary>
        /// Extra CAML filter passed into the query that GetPrincipals builds; it stays null unless
        /// a caller sets it.
        /// </summary>
        public CAMLLogicalFilter Filter { get; set; }

        /// <summary>
        /// Only GetGroupById copes with a null context, by falling back to the execution-plan
        /// context it is given.
        /// </summary>
        public UserGroupFunctions(Context context)
        {
            this._context = context;
        }

        /// <summary>
        /// EnsureUser resolves the login and adds the user to the site's users if needed. The five
        /// listed properties are fetched in a single round trip, and no other User properties are
        /// loaded by this call.
        /// </summary>
        public User GetUserFromLoginName(string loginName)
        {
            using (var newContext = new Context(_context.SiteUrl, _context))
            {
                var user = newContext.ClientContext.Web.EnsureUser(loginName);
                newContext.ClientContext.Load(user,
                    usr => usr.Id, usr => usr.Email, usr => usr.LoginName, usr => usr.PrincipalType, usr => usr.Title);
                newContext.ClientContext.ExecuteQuery();
                return user;
            }
        }

        /// <summary>
        /// The site user whose display name is displayName, or null when there is none.
        /// </summary>
        public User FindUserFromDisplayName(string displayName)
        {
            using (var newContext = new Context(_context.SiteUrl, _context))
            {
                // The Where clause is sent to the server, and Include limits the fetched
                // properties to the same five that GetUserFromLoginName loads. If several users
                // share the display name, FirstOrDefault returns the first one in the server's
                // order; with no match it returns null.
                var users = newContext.ClientContext.LoadQuery(newContext.ClientContext.Web.SiteUsers.Where(usr => usr.Title == displayName)
                    .Include(usr => usr.Id, usr => usr.Email, usr => usr.LoginName, usr => usr.PrincipalType, usr => usr.Title));
                newContext.ClientContext.ExecuteQuery();
                return users.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns false for a null or empty groupIds. Otherwise it resolves the user once and then
        /// checks each id in order with InGroup on the same context, returning true at the first
        /// group that matches, so later ids are not checked.
        /// </summary>
        public bool IsUserInAnyOneGroup(string loginName, IEnumerable<int> groupIds)
        {
            if (groupIds == null)
            {
                return false;
            }
            User user = null;
            Context context = null;
            try
            {

                if (!String.IsNullOrEmpty(_context.OAuthToken))
                {
                    //Adding 120 secs timeout for fetching large number of profiles, default time out is 30 secs
                    context = new Context(_context.SiteUrl, _context.OAuthToken,120000);

                }
                else
                {
                    // Without an OAuth token, the Context is built from the site URL and the
                    // 120000 ms timeout only, rather than from the shared context as the other
                    // methods do.
                    context = new Context(_context.SiteUrl, 120000);
                }

                user = context.ClientContext.Web.EnsureUser(loginName);
                
                context.ClientContext.Load(user,
                    usr => usr.Id, usr => usr.Email, usr => usr.LoginName, usr => usr.PrincipalType, usr => usr.Title);
                context.ClientContext.ExecuteQuery();
                foreach (var id in groupIds)
                {
                    if (user.InGroup(id, context))
                    {
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                // context is still null here if the Context constructor threw. Otherwise it is
                // disposed on every exit path, including the early return true and exceptions from
                // ExecuteQuery or InGroup.
                if (context != null)
                {
                    context.Dispose();
                }
                
            }
        }

        /// <summary>
        /// Fetches every site group with its default properties plus the current user's three
        /// permission flags and the owner's login name, all in one ExecuteQuery on the shared
        /// context.
        /// </summary>
        public Group[] GetGroups()
        {
            var retVal = _context.ClientContext.LoadQuery(_context.ClientContext.Web.SiteGroups
                .IncludeWithDefaultProperties(group =>
                    group.CanCurrentUserEditMembership, group => group.CanCurrentUserManageGroup,
                    group => group.CanCurrentUserViewMembership, group => group.Owner.LoginName));
            _context.ClientContext.ExecuteQuery();
            return retVal.ToArray();
        }

            /// <summary>
            /// Only the first recognised key in searchProps becomes a filter. An empty dictionary,
            /// or one with no recognised key, returns all site groups.
            /// </summary>
            public Group[] GetGroups(Dictionary<string, string> searchProps)
        {            
            var retVal = _context.ClientContext.LoadQuery(getGroupsQuery(searchProps));
            _context.ClientContext.ExecuteQuery();
            return retVal.ToArray();
        }

        /// <summary>
        /// Any server error from ExecuteQuery reaches the caller. On success the returned group has
        /// its default properties loaded.
        /// </summary>
        public Group CreateGroup(string groupTitle, string groupDescription)
        {
            var groupInfo = new GroupCreationInformation
            {
                Description = groupDescription,
                Title = groupTitle
            };
            var retVal = _context.ClientContext.Web.SiteGroups.Add(groupInfo);
            _context.ClientContext.Load(retVal);
            _context.ClientContext.ExecuteQuery();
            return retVal;
        }

        public Group GetGroupById(IClientExecutionPlanContext clientExecutionPlanContext, int groupId)
        {            
            // The instance context wins, and the execution-plan context is used only when it is
            // null.
            var currentContext = _context ?? clientExecutionPlanContext.Context;            
            using (var newContext = new Context(currentContext.SiteUrl, currentContext))
            {
                // GetById only builds a deferred reference. Nothing is fetched until ExecuteQuery,
                // which is why a missing id surfaces as an exception there rather than here.
                var group = newContext.ClientContext.Web.SiteGroups.GetById(groupId);
                newContext.ClientContext.Load(group, g => g.Id, g => g.Title, g => g.LoginName,
                g => g.AllowMembersEditMembership, g => g.AllowRequestToJoinLeave, g => g.AutoAcceptRequestToJoinLeave,
                g => g.CanCurrentUserEditMembership, g => g.CanCurrentUserManageGroup, g => g.CanCurrentUserViewMembership, g => g.Owner.LoginName, g => g.OwnerTitle,
                g => g.OnlyAllowMembersViewMembership, g => g.RequestToJoinLeaveEmailSetting);
                try
                {
                    // we need to catch the error if groupId has no related group, in that case return null instead of error
                    newContext.ClientContext.ExecuteQuery();
                }
                catch
                {
                    // in this way we know that not exist a group with that Id and we can return null
                    return null;
                }                
                return group;
            } 

        }

        public Group GetGroupByName(string groupName)
        {
            using (var newContext = new Context(_context.SiteUrl, _context))
            {
                Group retVal = null;
                // Servers with a major version above 14 are asked for the group directly with
                // GetByName. Older servers get the whole group collection loaded, and titles are
                // compared on the client.
                if (newContext.ClientContext.ServerVersion.Major > 14)
                {
                    retVal = newContext.ClientContext.Web.SiteGroups.GetByName(groupName);
                    newContext.ClientContext.Load(retVal, g => g.Id, g => g.Title, g => g.Description,
                        g => g.AllowMembersEditMembership, g => g.AllowRequestToJoinLeave, g => g.AutoAcceptRequestToJoinLeave,
                        g => g.CanCurrentUserEditMembership, g => g.CanCurrentUserManageGroup, g => g.CanCurrentUserViewMembership, 
                        g => g.Owner.LoginName, g => g.OwnerTitle, g => g.OnlyAllowMembersViewMembership, g => g.PrincipalType, 
                        g => g.RequestToJoinLeaveEmailSetting);
                    try
                    {
                        // we need to catch the error if groupName has no related group, in that case return null instead of error
                        newContext.ClientContext.ExecuteQuery();
                    }
                    catch
                    {
                        // in this way we know that not exist a group with that Name and we can return null
                        return null;
                    }
                }
                else
                {
                    var groups = newContext.ClientContext.Web.SiteGroups;
                    // Loading the collection brings the default group properties, which include
                    // Title, used in the comparison below.
                    newContext.ClientContext.Load(newContext.ClientContext.Web.SiteGroups);
                    newContext.ClientContext.ExecuteQuery();
                    foreach (var group in groups)
                    {
                        // string.Equals here is ordinal and case-sensitive. For example, "members"
                        // does not match a group titled "Members". If no title matches, the method
                        // falls through and returns the still-null retVal.
                        if (group.Title.Equals(groupName))
                        {
                            return group;
                        }
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Loads the web's associated owner and member groups on the shared context in one round
        /// trip. It then assigns each one back onto the Web object, or null when ServerObjectIsNull
        /// reports that the web has no such group.
        /// </summary>
        public void SetAssociatedOwnerMemberGroups()
        {
            var ownerGroup = _context.ClientContext.Web.AssociatedOwnerGroup;
            var memberGroup = _context.ClientContext.Web.AssociatedMemberGroup;
            if (ownerGroup != null || memberGroup != null)
            {
                _context.ClientContext.Load(ownerGroup);
                _context.ClientContext.Load(memberGroup);
                _context.ClientContext.ExecuteQuery();

                _context.ClientContext.Web.AssociatedOwnerGroup = ownerGroup.ServerObjectIsNull.Value ? null : ownerGroup;
                _context.ClientContext.Web.AssociatedMemberGroup = memberGroup.ServerObjectIsNull.Value ? null : memberGroup;
            }
        }

        /// <summary>
        /// With execute false, the load is only queued. It runs at the caller's next ExecuteQuery
        /// on the shared context, or at one made by another method here, which lets callers batch
        /// it with other requests.
        /// </summary>
        public void LoadtAssociatedOwnerMemberGroupsString(bool execute)
        {
            _context.ClientContext.Load(_context.ClientContext.Web, w => w.AssociatedOwnerGroup, w => w.AssociatedMemberGroup, w => w.AssociatedVisitorGroup);
            if (execute)
            {
                _context.ClientContext.ExecuteQuery();
            }
        }

        public ListItemCollection GetPrincipals(RuntimeField[] fields)
        {
            // The first round trip loads the user information list's fields, base type and root
            // folder URL before CamlQueryFunctions builds the query from that list.
            Context.ClientContext.Load(_context.ClientContext.Web.SiteUserInfoList, l => l.Fields, l => l.BaseType, l => l.RootFolder.ServerRelativeUrl);
            Context.ClientContext.ExecuteQuery();

            // Only these four columns are requested for each returned item.
            var viewFields = new string[4]
            {
                "ID", "Title", "Name", "ContentTypeId"
            };

            var query = CamlQueryFunctions.CreateCamlQuery(100, fields, "Eq", _context.ClientContext.Web.SiteUserInfoList, string.Empty, false, Filter, null, viewFields);

            // Running the query is a second round trip. The returned collection is already loaded.
            var listItems = _context.ClientContext.Web.SiteUserInfoList.GetItems(query);
            _context.ClientContext.Load(listItems);
            _context.ClientContext.ExecuteQuery();            
            return listItems;
        }


        /// <summary>
        /// Builds, but does not run, a site-group query with the listed properties included.
        /// Entries are read in the dictionary's enumeration order, and unrecognised keys are
        /// skipped. The first recognised key adds a single Where and the loop stops. For example,
        /// {"Foo":"x","Title":"Admins","Id":"3"} filters only on Title == "Admins". Parse errors
        /// from int.Parse or bool.Parse reach the caller.
        /// </summary>
        internal IQueryable<Group> getGroupsQuery(Dictionary<string, string> searchFields)
        {
            var finalQuery = _context.ClientContext.Web.SiteGroups.IncludeWithDefaultProperties(g=>g.AllowMembersEditMembership, g => g.AllowRequestToJoinLeave,
                                                                                                g => g.AutoAcceptRequestToJoinLeave, g => g.CanCurrentUserEditMembership,
                                                                                                g => g.CanCurrentUserManageGroup, g => g.CanCurrentUserViewMembership,
                                                                                                g => g.Owner, g => g.Owner.LoginName, g=>g.OwnerTitle);         
            var queryAdded = false;
            foreach (KeyValuePair<string, string> entry in searchFields)
            {
                var searchFieldValue = entry.Value;
                // These defaults are never used as filter values: each case that needs a parsed
                // value assigns it before building its Where.
                var searchFieldBoolean = false;
                var searchFieldInteger = 1;
                switch (entry.Key)
                {
                    case "Title":
                        finalQuery = finalQuery.Where(g => (g).Title == searchFieldValue);
                        queryAdded = true;
                        break;

                    case "Description":
                        finalQuery = finalQuery.Where(g => (g).Description == searchFieldValue);
                        queryAdded = true;
                        break;

                    case "Id":
                        // Parsed with the invariant culture. A value such as "abc" throws
                        // FormatException instead of being skipped.
                        searchFieldInteger = int.Parse(searchFieldValue, CultureInfo.InvariantCulture);
                        finalQuery = finalQuery.Where(g => (g).Id == searchFieldInteger);
                        queryAdded = true;
                        break;

                    case "Owner":
                        finalQuery = finalQuery.Where(g => (g).Owner.LoginName == searchFieldValue);
                        queryAdded = true;
                        break;

                    case "OwnerTitle":
                        finalQuery = finalQuery.Where(g => (g).OwnerTitle == searchFieldValue);
                        queryAdded = true;
                        break;

                    case "AllowMembersEditMembership":
                        // bool.Parse accepts "true" or "false" in any letter case, ignoring
                        // surrounding whitespace, and throws FormatException for anything else,
                        // such as "1" or "yes".
                        searchFieldBoolean = bool.Parse(searchFieldValue);
                        finalQuery = finalQuery.Where(g => (g).AllowMembersEditMembership == searchFieldBoolean);
                        queryAdded = true;
                        break;

                    // The search key names differ from the property names here:
                    // "AllowRequestToJoin" filters on AllowRequestToJoinLeave, and
                    // "AutoAcceptRequestToJoin" below filters on AutoAcceptRequestToJoinLeave.
                    case "AllowRequestToJoin":
                        searchFieldBoolean = bool.Parse(searchFieldValue);
                        finalQuery = finalQuery.Where(g => (g).AllowRequestToJoinLeave == searchFieldBoolean);
                        queryAdded = true;
                        break;

                    case "AutoAcceptRequestToJoin":
                        searchFieldBoolean = bool.Parse(searchFieldValue);
                        finalQuery = finalQuery.Where(g => (g).AutoAcceptRequestToJoinLeave == searchFieldBoolean);
                        queryAdded = true;
                        break;
                    case "CanCurrentUserEditMembership":
                        searchFieldBoolean = bool.Parse(searchFieldValue);
                        finalQuery = finalQuery.Where(g => (g).CanCurrentUserEditMembership == searchFieldBoolean);
                        queryAdded = true;
                        break;

                    case "CanCurrentUserManageGroup":
                        searchFieldBoolean = bool.Parse(searchFieldValue);
                        finalQuery = finalQuery.Where(g => (g).CanCurrentUserManageGroup == searchFieldBoolean);
                        queryAdded = true;
                        break;

                    case "CanCurrentUserViewMembership":
                        searchFieldBoolean = bool.Parse(searchFieldValue);
                        finalQuery = finalQuery.Where(g => (g).CanCurrentUserViewMembership == searchFieldBoolean);
                        queryAdded = true;
                        break;

                    case "OnlyAllowMembersViewMembership":
                        searchFieldBoolean = bool.Parse(searchFieldValue);
                        finalQuery = finalQuery.Where(g => (g).OnlyAllowMembersViewMembership == searchFieldBoolean);
                        queryAdded = true;
                        break;

                    case "RequestToJoinLeaveEmailSetting":
                        // RequestToJoinLeaveEmailSetting is a string property, so the raw value is
                        // compared without parsing.
                        finalQuery = finalQuery.Where(g => (g).RequestToJoinLeaveEmailSetting == searchFieldValue);
                        queryAdded = true;
                        break;
                }
                // queryAdded only becomes true after a recognised key has added its filter, so
                // unrecognised keys let the loop go on to the next entry.
                if (queryAdded)
                {
                    // We only need one condition at least on the query
                    break;
                }
            }

            // The query runs only when GetGroups(searchProps) passes it to LoadQuery and calls
            // ExecuteQuery.
            return finalQuery.AsQueryable();
        }
    }
}
