/*
 * Wraps SharePoint client object model calls for reading, creating, updating and deleting site
 * groups and for resolving group membership. Execution-plan methods read their inputs from a
 * dynamic PlanData bag and either run the queued request right away when the step is terminal, or
 * leave it queued and put the result back into PlanData for a later step. The other methods use
 * the stored Context and run their own ExecuteQuery round trips. Query fields become either a LINQ
 * Where clause sent with the request or a client-side CsomFilters pass over the groups already
 * fetched.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using SourceCode.Logging.Extension;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Properties;
using SourceCode.SharePoint15.Client.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq; 
using System.Linq.Expressions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class GroupFunctions
    {
        /// <summary>
        /// Used only by the methods that do not take an IClientExecutionPlanContext. It stays null
        /// when the parameterless constructor is used, so only the execution-plan methods can be
        /// called on such an instance.
        /// </summary>
        private readonly Context _context;

        /// <summary>
        /// Shared lambda parameter for group predicates. GetGroupsQuery wraps the body from
        /// BuildGroupBinaryExpressionForQueryFields in a lambda over this same instance. That
        /// matters because Expression.Lambda only binds a body to the exact ParameterExpression
        /// object that the body references.
        /// </summary>
        private static readonly ParameterExpression GroupParameter =
            Expression.Parameter(typeof(Microsoft.SharePoint.Client.Group), "Parameter Expression");

        public Context Context
        {
            get { return _context; }
        }

        public GroupFunctions(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Leaves _context unset, so this constructor suits callers that only use the
        /// execution-plan methods, which take their client context from the plan.
        /// </summary>
        public GroupFunctions() { }

        #region ExecutionPlan Functions

        /// <summary>
        /// Loads the site groups from the query stored in PlanData.GroupsQuery. On a terminal step
        /// it executes the request and filters the result on the client against
        /// PlanData.QueryFields. Otherwise it returns the registered but not yet populated result
        /// and also stores it in PlanData.UserCollection.
        /// </summary>
        public IEnumerable<Microsoft.SharePoint.Client.Group> GetGroups(IClientExecutionPlanContext clientExecutionPlanContext)
        {   
            dynamic vPlanData = clientExecutionPlanContext.PlanData;
            IList<QueryField> queryFields = vPlanData.QueryFields;
            

            var queryable = vPlanData.GroupsQuery;

            // LoadQuery only registers the query on the client context. The returned enumerable
            // stays empty until some ExecuteQuery call runs the batch.
            var user = clientExecutionPlanContext.Context.ClientContext.LoadQuery((IQueryable<Microsoft.SharePoint.Client.Group>)queryable);
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                // Reuses the sequence when LoadQuery already handed back an array, so that the
                // result is not enumerated twice.
                var Groups = user as Microsoft.SharePoint.Client.Group[] ?? user.ToArray();

                // When there are no query fields or no groups, the groups are returned unfiltered
                // and CsomFilters is not created.
                if (queryFields == null || queryFields.Count == 0 || !Groups.Any())
                {
                    return Groups;
                }

                var filter = new CsomFilters();
                return filter.FilterGroups(Groups, queryFields).ToArray();

            } 
            // Non-terminal path: the request is still queued, and the caller or a later step must
            // run ExecuteQuery before reading these groups.
            vPlanData.UserCollection = user;
            return user;
        }

        /// <summary>
        /// Queues the creation of a site group from PlanData.GroupTitle and PlanData.Description,
        /// plus a load of the properties listed in PlanData.GroupRetrievals. The group is created
        /// on the server only once ExecuteQuery runs, which happens here only on a terminal step.
        /// </summary>
        public Microsoft.SharePoint.Client.Group CreateGroup(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic vPlanData = clientExecutionPlanContext.PlanData;

            var groupTitle = (string)vPlanData.GroupTitle;
            var groupDescription = (string)vPlanData.Description;

            var groupCreationInfo = new GroupCreationInformation()
            {
                Description = groupDescription,
                Title = groupTitle
            };

            var group = clientExecutionPlanContext.Context.ClientContext.Web.SiteGroups.Add(groupCreationInfo);

            // GroupRetrievals must hold an array of property selector expressions. The cast from
            // the dynamic value fails at run time if PlanData holds any other type.
            var getMemberships = (Expression<Func<Microsoft.SharePoint.Client.Group, object>>[]) vPlanData.GroupRetrievals;

            clientExecutionPlanContext.Context.ClientContext.Load(group, getMemberships);
            // When the step is not terminal, the returned group is a client-side proxy whose
            // properties stay unloaded until a later ExecuteQuery.
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }


            return group;
        }

        /// <summary>
        /// Queues removal of the group found in PlanData.Group. GetGroupById, and GetGroupByName on
        /// a non-terminal step, store a group there, so one of them can supply this step.
        /// </summary>
        public void DeleteGroup(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic vPlanData = clientExecutionPlanContext.PlanData;

            Microsoft.SharePoint.Client.Group group = vPlanData.Group;
            
            // The removal is only queued on the client context. Nothing is sent to the server
            // until ExecuteQuery runs.
            clientExecutionPlanContext.Context.ClientContext.Web.SiteGroups.Remove(group);


            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// Copies the supplied values onto the group from PlanData.Group, then queues Update. Each
        /// input acts as an optional patch: a null or empty string, or a null flag, leaves that
        /// property as it is. So a description or title cannot be cleared to an empty value through
        /// this method.
        /// </summary>
        public Microsoft.SharePoint.Client.Group UpdateGroup(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic vPlanData = clientExecutionPlanContext.PlanData;
            // The cast requires the concrete ClientExecutionPlanContext implementation. Any other
            // IClientExecutionPlanContext raises an InvalidCastException here, before the group
            // check.
            ClientExecutionPlanContext ctx = (ClientExecutionPlanContext)clientExecutionPlanContext;

            var groupTitle = (string)vPlanData.Title;
            var groupDescription = (string)vPlanData.Description;
            bool? groupAllowMembersEditMembership = vPlanData.AllowMembersEditMembership;
            bool? groupAllowRequestToJoin = vPlanData.AllowRequestToJoin;
            bool? groupAutoAcceptRequestToJoin  = vPlanData.AutoAcceptRequestToJoin;
            bool? groupOnlyAllowMembersViewMembership = vPlanData.OnlyAllowMembersViewMembership;
            User groupUser = vPlanData.User;
            var requestToJoinLeaveEmailSetting = (string)vPlanData.RequestToJoinLeaveEmailSetting;
            Microsoft.SharePoint.Client.Group @group = vPlanData.Group;
            
            var getMemberships = (Expression<Func<Microsoft.SharePoint.Client.Group, object>>[])vPlanData.GroupRetrievals;

            // Fails before any property is changed or anything is queued. The dynamic PlanData
            // values have already been read and cast by this point.
            if (@group == null)
            {
                throw new ArgumentNullException("group");
            }

            // String.IsNullOrEmpty treats "" the same as a missing value. For example, Title ""
            // with Description "Ops" changes only the description.
            if (!String.IsNullOrEmpty(groupTitle))
            {
                @group.Title = groupTitle;
            }
            if (!String.IsNullOrEmpty(groupDescription))
            {
                @group.Description = groupDescription;
            }
            // Only a supplied true or false is written. For example, AllowMembersEditMembership
            // null with AllowRequestToJoin false sets only AllowRequestToJoinLeave to false.
            if (groupAllowMembersEditMembership.HasValue)
            {
                @group.AllowMembersEditMembership = (bool)groupAllowMembersEditMembership;
            }

            if (groupAllowRequestToJoin.HasValue)
            {
                @group.AllowRequestToJoinLeave = (bool)groupAllowRequestToJoin;
            }

            if (groupAutoAcceptRequestToJoin.HasValue)
            {
                @group.AutoAcceptRequestToJoinLeave = (bool)groupAutoAcceptRequestToJoin;
            }

            if (groupOnlyAllowMembersViewMembership.HasValue)
            {
                @group.OnlyAllowMembersViewMembership = (bool) groupOnlyAllowMembersViewMembership;
            }

            // A supplied user replaces the group owner. A null user keeps the current owner.
            if (groupUser != null)
            {
                @group.Owner = groupUser;
            }

            if (!String.IsNullOrEmpty(requestToJoinLeaveEmailSetting))
            {
                @group.RequestToJoinLeaveEmailSetting = requestToJoinLeaveEmailSetting;
            }



            // The load and Update are queued together, so one ExecuteQuery both saves the changes
            // and returns the requested properties.
            clientExecutionPlanContext.Context.ClientContext.Load(@group, getMemberships);
            @group.Update();

            // On a terminal step the retrieval list is loaded again and the whole batch is
            // executed. Otherwise the caller gets the group with its changes still queued.
            if (ctx.IsTerminal)
            {
                dynamic vPlanData1 = vPlanData.GroupRetrievals;
                clientExecutionPlanContext.Context.ClientContext.Load(@group, vPlanData1);
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            return @group;
        }

        /// <summary>
        /// Looks up a site group by its title from PlanData.GroupName and queues a load of the
        /// GroupRetrievals properties. On a non-terminal step the proxy goes into PlanData.Group
        /// for a later step such as UpdateGroup or DeleteGroup.
        /// </summary>
        public Microsoft.SharePoint.Client.Group GetGroupByName(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic vPlanData = clientExecutionPlanContext.PlanData;

            var groupName = (string)vPlanData.GroupName;

            var getMemberships = (Expression<Func<Microsoft.SharePoint.Client.Group, object>>[]) vPlanData.GroupRetrievals;

            var group = clientExecutionPlanContext.Context.ClientContext.Web.SiteGroups.GetByName(groupName);
                    
            clientExecutionPlanContext.Context.ClientContext.Load(group, getMemberships);

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
            else
            {
                // Only non-terminal steps publish the group into PlanData, because a terminal step
                // has already executed and just returns it.
                vPlanData.Group = group;
            }

            return group;
        }

        /// <summary>
        /// Resolves a group by title with its own round trip through LoadGroup. When throwException
        /// is false, a failed lookup such as an unknown name gives null instead of an exception.
        /// </summary>
        public Microsoft.SharePoint.Client.Group GetGroup(string name, bool throwException)
        {
            var group = _context.ClientContext.Web.SiteGroups.GetByName(name);
            return LoadGroup(group, throwException);
        }

        /// <summary>
        /// Looks up a site group by numeric id from PlanData.GroupId and queues the GroupRetrievals
        /// load. Unlike GetGroupByName, it stores the group in PlanData.Group whether or not the
        /// step is terminal.
        /// </summary>
        public Microsoft.SharePoint.Client.Group GetGroupById(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic vPlanData = clientExecutionPlanContext.PlanData;

            // The dynamic PlanData.GroupId is converted to int here, so a missing or non-numeric
            // value fails at run time.
            int groupId = vPlanData.GroupId;

            var getMemberships = (Expression<Func<Microsoft.SharePoint.Client.Group, object>>[])vPlanData.GroupRetrievals;

            Microsoft.SharePoint.Client.Group group = clientExecutionPlanContext.Context.ClientContext.Web.SiteGroups.GetById(groupId);
                        
            clientExecutionPlanContext.Context.ClientContext.Load(group, getMemberships);
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
            // Stored on every path, so a following DeleteGroup or UpdateGroup step can reuse the
            // same proxy.
            vPlanData.Group = group;
            return group;
        }

        public Microsoft.SharePoint.Client.Group GetGroup(int groupId, bool throwException)
        {
            var group = _context.ClientContext.Web.SiteGroups.GetById(groupId);
            return LoadGroup(group, throwException);
        }

        /// <summary>
        /// Builds, but does not execute, a query over the site groups with default properties plus
        /// the GroupRetrievals properties. When PlanData.QueryFields is not empty, it adds a Where
        /// clause that the client library sends to the server with the query.
        /// </summary>
        public IQueryable<Microsoft.SharePoint.Client.Group> GetGroupsQuery(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic vPlanData = ((ClientExecutionPlanContext)clientExecutionPlanContext).PlanData;

            var getMemberships = (Expression<Func<Microsoft.SharePoint.Client.Group, object>>[])vPlanData.GroupRetrievals;
            // IncludeWithDefaultProperties adds the listed properties on top of the default group
            // properties, so callers only list the extra ones.
            var query = clientExecutionPlanContext.Context.ClientContext.Web.SiteGroups.IncludeWithDefaultProperties(getMemberships);
            IList<QueryField> queryFields = vPlanData.QueryFields;
            // A null or empty field list skips filtering entirely, and the query returns all site
            // groups.
            if (queryFields != null && queryFields.Any())
            {
                var expr = BuildGroupBinaryExpressionForQueryFields(queryFields.ToList());
                if (expr != null)
                {
                    // The lambda must use the same parameter instance that
                    // BuildGroupBinaryExpressionForQueryFields used in the body. A fresh parameter
                    // would fail when the lambda is built.
                    var param = GroupParameter;
                    // Builds the call Queryable.Where(source, predicate) by hand because the
                    // predicate exists only as an expression tree. For example, fields Id=5 and
                    // AllowRequestToJoin=true become Where(p => p.Id == 5 &&
                    // p.AllowRequestToJoinLeave == true).
                    var filterExpr =
                        Expression.Call(typeof(Queryable), "Where", new[] { query.ElementType },
                            new[] {query.Expression, Expression.Lambda<Func<Microsoft.SharePoint.Client.Group, bool>>(expr, new[] {param})});
                    // Asking the original provider to create the query keeps it a client object
                    // model query, so the filter goes to the server and is not run in memory.
                    query = query.Provider.CreateQuery<Microsoft.SharePoint.Client.Group>(filterExpr);
                }
            }

            return query.AsQueryable(); 
        }

        #endregion

        /// <summary>
        /// Returns, for each requested group title, the users of the site group with that title,
        /// matched without regard to case. A title with no matching group maps to an empty list.
        /// All site groups are fetched once with their users, and no per-name request is made.
        /// </summary>
        public IDictionary<string, ICollection<User>> GetMembers(IEnumerable<string> identities)
        {
            // Keys ignore case, so two identities that differ only in case count as the same key.
            IDictionary<string, ICollection<User>> returnValue = new Dictionary<string, ICollection<User>>(StringComparer.OrdinalIgnoreCase);
            // An empty search dictionary means no filtering, so every site group is loaded
            // together with its users.
            var spGroups = GetGroupsWithUsers(new Dictionary<string, string>(), true);
            var targetSPGroups = new List<Microsoft.SharePoint.Client.Group>();

            // Narrows the loaded groups to those whose titles match any requested name, so the
            // second loop searches a smaller set.
            foreach (var name in identities)
            {
                targetSPGroups.AddRange
                (
                    spGroups.Where
                    (
                        group =>
                            group.Title.Equals(name, StringComparison.OrdinalIgnoreCase)
                    )
                );
            }

            foreach (var name in identities)
            {
                // Dictionary.Add throws ArgumentException for a repeated identity, including one
                // that differs only in case.
                returnValue.Add(name, new List<User>());
                foreach (var user in GetSPGroupUsersForName(name, targetSPGroups.ToArray()))
                {
                    returnValue[name].Add(user);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Runs one round trip for the groups selected by the GetGroupsQuery overload that takes
        /// the search properties and the users flag. It then applies the same properties again on
        /// the client through CsomFilters. An empty dictionary returns every group the query
        /// yields.
        /// </summary>
        private Microsoft.SharePoint.Client.Group[] GetGroupsWithUsers(Dictionary<string, string> searchProps, bool includeUsers)
        {
            var query = _context.ClientContext.LoadQuery<Microsoft.SharePoint.Client.Group>(GetGroupsQuery(searchProps, includeUsers));

            // Turns each search pair into a QueryField so the client-side filter can use the same
            // criteria as the query.
            IList<QueryField> queryFields = new List<QueryField>();
            foreach (var sProp in searchProps)
            {
                queryFields.Add(new QueryField(sProp.Key, sProp.Value));
            }

            _context.ClientContext.ExecuteQuery();
            var Groups = query as Microsoft.SharePoint.Client.Group[] ?? query.ToArray();

            // Skips the client-side filter when there are no criteria or no groups to filter.
            if (searchProps == null || searchProps.Count == 0 || Groups.Length == 0)
            {
                return Groups;
            }

            var filter = new CsomFilters();
            return filter.FilterGroups(Groups, queryFields).ToArray();
        }


        /// <summary>
        /// Collects the users of the first group in the array whose title equals the name, ignoring
        /// case. No match gives an empty list. The groups must already have their Users collection
        /// loaded.
        /// </summary>
        public IEnumerable<User> GetSPGroupUsersForName(string name, Microsoft.SharePoint.Client.Group[] spgroups)
        {
            var spUsers = new List<User>();         
            foreach(var spGroup in spgroups)
            {
                if(string.Equals(spGroup.Title, name, StringComparison.OrdinalIgnoreCase))
                {
                    foreach(var sPUser in spGroup.Users)
                    {
                        spUsers.Add(sPUser);
                    }
                    // Stops at the first matching title, so later groups with the same title add
                    // no users.
                    break;
                }
            }
            return spUsers;
        }


        /// <summary>
        /// Accepts a list of query fields (group field name and value to match).
        /// Returns a Linq Expression that compares each property with its value as "Equal"
        /// and joins the comparisons with AndAlso.
        /// </summary>
        public static BinaryExpression BuildGroupBinaryExpressionForQueryFields(
            IList<QueryField> queryFields)
        {
            // An empty list returns null, and callers such as GetGroupsQuery treat null as no
            // filter. A null list throws ArgumentNullException from Any.
            if (!queryFields.Any()) { return null; }

            //group param
            var param = GroupParameter;

            // expr holds the conjunction built so far and be holds the latest result. Each pass
            // ANDs the new comparison onto expr, which builds a left-nested chain.
            Expression expr = null;
            BinaryExpression be = null;
            Expression right = null;

            foreach (var key in queryFields)
            {
                Expression left = null;
                switch (key.PropertyName)
                {
                    // Id values are parsed with the invariant culture. For example, "42" becomes
                    // the int 42, and "4x" throws FormatException.
                    case "Id":
                        left = Expression.Property(param, "Id");
                        right = Expression.Constant(int.Parse(key.PropertyValue.ToString(), CultureInfo.InvariantCulture));
                        break;
                    case "PrincipalType":
                        left = Expression.Property(param, "PrincipalType");
                        // Upper-casing makes the principal-type match ignore case, so
                        // "SharePointGroup" and "sharepointgroup" both map to
                        // PrincipalType.SharePointGroup. Any other value throws.
                        var val = key.PropertyValue.ToString().ToUpper(CultureInfo.InvariantCulture);
                        switch (val)
                         {
                            case "USER":
                                right = Expression.Constant(PrincipalType.User);
                                break;
                            case "SHAREPOINTGROUP":
                                right = Expression.Constant(PrincipalType.SharePointGroup);
                                break;
                            case "SECURITYGROUP":
                                right = Expression.Constant(PrincipalType.SecurityGroup);
                                break;
                            case "DISTRIBUTIONLIST":
                                right = Expression.Constant(PrincipalType.DistributionList);
                                break;
                            case "NONE":
                                right = Expression.Constant(PrincipalType.None);
                                break;
                            case "ALL":
                                right = Expression.Constant(PrincipalType.All);
                                break;
                            default:
                                throw new Exception(string.Format(CultureInfo.InvariantCulture,Resources.error_PrincipalTypeNotExists,key.PropertyName));
                        }
                        break;
                    case "AllowMembersEditMembership":
                        left = Expression.Property(param, "AllowMembersEditMembership");
                        // bool.Parse accepts "true" or "false" in any case, with surrounding
                        // whitespace, and throws FormatException on anything else, such as "1" or
                        // "yes".
                        right = Expression.Constant(bool.Parse(key.PropertyValue.ToString()));
                        break;
                    case "AllowRequestToJoin":
                        // The field name AllowRequestToJoin maps to the Group property
                        // AllowRequestToJoinLeave. AutoAcceptRequestToJoin likewise maps to
                        // AutoAcceptRequestToJoinLeave.
                        left = Expression.Property(param, "AllowRequestToJoinLeave");
                        right = Expression.Constant(bool.Parse(key.PropertyValue.ToString()));
                        break;
                    case "AutoAcceptRequestToJoin":
                        left = Expression.Property(param, "AutoAcceptRequestToJoinLeave");
                        right = Expression.Constant(bool.Parse(key.PropertyValue.ToString()));
                        break;
                    case "CanCurrentUserEditMembership":
                        left = Expression.Property(param, "CanCurrentUserEditMembership");
                        right = Expression.Constant(bool.Parse(key.PropertyValue.ToString()));
                        break;
                    case "CanCurrentUserManageGroup":
                        left = Expression.Property(param, "CanCurrentUserManageGroup");
                        right = Expression.Constant(bool.Parse(key.PropertyValue.ToString()));
                        break;
                    case "CanCurrentUserViewMembership":
                        left = Expression.Property(param, "CanCurrentUserViewMembership");
                        right = Expression.Constant(bool.Parse(key.PropertyValue.ToString()));
                        break;
                    case "OnlyAllowMembersViewMembership":
                        left = Expression.Property(param, "OnlyAllowMembersViewMembership");
                        right = Expression.Constant(bool.Parse(key.PropertyValue.ToString()));
                        break;
                    case "RequestToJoinLeaveEmailSetting":
                        left = Expression.Property(param, "RequestToJoinLeaveEmailSetting");
                        right = Expression.Constant(key.PropertyValue.ToString());
                        break;
                }

                // A comparison is built only when both sides were set for this field.
                if (right != null && left != null)
                {
                    be = Expression.Equal(left, right);
                }

                //make multiple conditions between evaluations
                if (expr != null)
                {
                    // For three fields A, B and C this yields ((A AndAlso B) AndAlso C).
                    be = Expression.AndAlso(expr, be);
                }

                expr = be;
            }

            // Returns the full conjunction, or the single comparison when only one field was
            // given.
            return be;
        }

       /// <summary>
       /// Queues a fixed set of group properties, including the owner's login name and the current
       /// user's permission flags, then executes. On failure it either throws a new Exception that
       /// carries only the original message, or returns null, depending on throwException.
       /// </summary>
       internal Microsoft.SharePoint.Client.Group LoadGroup(Microsoft.SharePoint.Client.Group group, bool throwException)
        {

           // These selectors decide which properties are available on the returned group. Reading
           // any other property afterwards needs another load.
           _context.ClientContext.Load(group, g => g.Id, g => g.Title, g => g.Description,
                g => g.AllowMembersEditMembership, g => g.AllowRequestToJoinLeave, g => g.AutoAcceptRequestToJoinLeave,
                g => g.CanCurrentUserEditMembership, g => g.CanCurrentUserManageGroup, g => g.CanCurrentUserViewMembership,
                g => g.Owner.LoginName, g => g.OwnerTitle, g => g.OnlyAllowMembersViewMembership, g => g.PrincipalType, g => g.RequestToJoinLeaveEmailSetting);
            try
            {
               _context.ClientContext.ExecuteQuery();
                return group;
            }
            catch (Exception argumentOutOfRangeException)
            {


                // The new exception keeps the message but not the original exception type or inner
                // exception.
                if (throwException)
                {
                    throw new Exception(argumentOutOfRangeException.Message);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Fetches every site group with default properties plus the three current-user permission
        /// flags and the owner's login name, in one round trip.
        /// </summary>
        public Microsoft.SharePoint.Client.Group[] GetGroups() {
            var query = _context.ClientContext.LoadQuery(_context.ClientContext.Web.SiteGroups.IncludeWithDefaultProperties(group => group.CanCurrentUserEditMembership, group => group.CanCurrentUserManageGroup, group => group.CanCurrentUserViewMembership, group => group.Owner.LoginName));
            _context.ClientContext.ExecuteQuery();
            return query.ToArray();
        }

        /// <summary>
        /// Returns the site groups that match all the given property values. It runs the
        /// GetGroupsQuery overload without users, then filters the result on the client through
        /// CsomFilters. An empty dictionary returns all groups from that query.
        /// </summary>
        public Microsoft.SharePoint.Client.Group[] GetGroups(Dictionary<string, string> searchProps)
        {
            IList<QueryField> queryFields = new List<QueryField>();
            foreach (var sProp in searchProps)
            {
                var qf = new QueryField {PropertyName = sProp.Key, PropertyValue = sProp.Value};
                queryFields.Add(qf);
            }

            var query = _context.ClientContext.LoadQuery(GetGroupsQuery(searchProps, false));
            _context.ClientContext.ExecuteQuery();
            var Groups = query as Microsoft.SharePoint.Client.Group[] ?? query.ToArray();

            // Skips client filtering when there are no criteria or the query returned nothing.
            if (searchProps == null || searchProps.Count == 0 || Groups.Length == 0)
            {
                return Groups;
            }

            var filter = new CsomFilters();
            return filter.FilterGroups(Groups, queryFields).ToArray();
        }

        /// <summary>
        /// Builds the same AND-of-equalities predicate as BuildGroupBinaryExpressionForQueryFields,
        /// but from a string dictionary and with property lookups done through reflection. An empty
        /// dictionary returns null.
        /// </summary>
        private static Expression BuildGroupExpression(Dictionary<string, string> searchFields)
        {
            // The parameter is created fresh on each call, so a lambda built from the returned
            // body must bind to this same instance.
            ParameterExpression param =
                Expression.Parameter(typeof(Microsoft.SharePoint.Client.Group), "Parameter Expression");
            Expression expr = null;
            Expression be = null;
            Expression right = null;
            foreach (KeyValuePair<string, string> qf in searchFields)
            {
                Expression left = null;
                switch (qf.Key)
                {
                    case "Id":
                        // Looks up the property by the key's own name. Keys that differ from the
                        // Group property name are mapped explicitly in their own cases below.
                        left = Expression.Property(param, typeof (Microsoft.SharePoint.Client.Group).GetProperty(qf.Key));
                        right = Expression.Constant(int.Parse(qf.Value, CultureInfo.InvariantCulture));
                        break;
                    case "PrincipalType":
                        // PrincipalType is looked up on Principal, so the expression reads the
                        // property through the Group parameter as an inherited member.
                        left = Expression.Property(param, typeof (Microsoft.SharePoint.Client.Principal).GetProperty(qf.Key));
                        switch (qf.Value.ToUpper(CultureInfo.InvariantCulture))
                        {
                            case "USER":
                                right = Expression.Constant(PrincipalType.User);
                                break;
                            case "SHAREPOINTGROUP":
                                right = Expression.Constant(PrincipalType.SharePointGroup);
                                break;
                            case "SECURITYGROUP":
                                right = Expression.Constant(PrincipalType.SecurityGroup);
                                break;
                            case "DISTRIBUTIONLIST":
                                right = Expression.Constant(PrincipalType.DistributionList);
                                break;
                            case "NONE":
                                right = Expression.Constant(PrincipalType.None);
                                break;
                            case "ALL":
                                right = Expression.Constant(PrincipalType.All);
                                break;
                            default:
                                throw new Exception(
                                    string.Format(CultureInfo.InvariantCulture, Resources.error_PrincipalTypeNotExists, qf.Value));
                        }
                        break;
                    case "AllowMembersEditMembership":
                        left = Expression.Property(param, typeof (Microsoft.SharePoint.Client.Group).GetProperty(qf.Key));
                        right = Expression.Constant(bool.Parse(qf.Value));
                        break;
                    case "AllowRequestToJoin":
                        left = Expression.Property(param, typeof (Microsoft.SharePoint.Client.Group).GetProperty("AllowRequestToJoinLeave"));
                        right = Expression.Constant(bool.Parse(qf.Value));
                        break;
                    case "AutoAcceptRequestToJoin":
                        left = Expression.Property(param, typeof (Microsoft.SharePoint.Client.Group).GetProperty("AutoAcceptRequestToJoinLeave"));
                        right = Expression.Constant(bool.Parse(qf.Value));
                        break;
                    case "CanCurrentUserEditMembership":
                        left = Expression.Property(param, typeof (Microsoft.SharePoint.Client.Group).GetProperty(qf.Key));
                        right = Expression.Constant(bool.Parse(qf.Value));
                        break;
                    case "CanCurrentUserManageGroup":
                        left = Expression.Property(param, typeof (Microsoft.SharePoint.Client.Group).GetProperty(qf.Key));
                        right = Expression.Constant(bool.Parse(qf.Value));
                        break;
                    case "CanCurrentUserViewMembership":
                        left = Expression.Property(param, typeof (Microsoft.SharePoint.Client.Group).GetProperty(qf.Key));
                        right = Expression.Constant(bool.Parse(qf.Value));
                        break;                    
                    case "OnlyAllowMembersViewMembership":
                        left = Expression.Property(param, typeof (Microsoft.SharePoint.Client.Group).GetProperty(qf.Key));
                        right = Expression.Constant(bool.Parse(qf.Value));
                        break;
                    case "RequestToJoinLeaveEmailSetting":
                        left = Expression.Property(param, typeof (Microsoft.SharePoint.Client.Group).GetProperty(qf.Key));
                        right = Expression.Constant(qf.Value);
                        break;
                }
                // Unlike the other builder, only right is checked here before the comparison is
                // built.
                if (right != null)
                {
                    be = Expression.Equal(left, right);
                }
                //make multiple conditions between evaluations
                if (expr != null)
                {
                    be = Expression.AndAlso(expr, be);
                }
                expr = be;
            }
            return be;
        }

        /// <summary>
        /// Finds the site groups that contain the principal resolved from the given name, comparing
        /// login names without regard to case. Only groups whose membership the current user can
        /// view are examined. The method makes one round trip to resolve the principal, one for the
        /// group list, and one per group for its users.
        /// </summary>
        public List<Microsoft.SharePoint.Client.Group> GetGroupContainers(string groupName, bool throwException)
        {
            List<Microsoft.SharePoint.Client.Group> groups = new List<Microsoft.SharePoint.Client.Group>();
            // EnsureUser only queues resolution of the name. LoadPrincipal then executes the
            // request, so an unresolvable name fails there.
            Principal user = _context.ClientContext.Web.EnsureUser(groupName);
            // With throwException false, resolution failure yields null, and the method then
            // returns an empty list instead of raising an error.
            user = LoadPrincipal(user, false);

            try
            {
                if (user != null)
                {
                    // The Where clause becomes part of the server query, so groups whose
                    // membership the current user cannot view are never returned.
                    IEnumerable<Microsoft.SharePoint.Client.Group> spGroups = _context.ClientContext.LoadQuery(_context.ClientContext.Web.SiteGroups.IncludeWithDefaultProperties(group => group.CanCurrentUserEditMembership, group => group.CanCurrentUserManageGroup, group => group.CanCurrentUserViewMembership, group => group.Owner.LoginName).Where(group => group.CanCurrentUserViewMembership));
                    _context.ClientContext.ExecuteQuery();

                    foreach (var spGroup in spGroups)
                    {
                        // Each group needs its own ExecuteQuery, so the cost grows linearly with
                        // the number of visible groups.
                        IEnumerable<User> spUser = _context.ClientContext.LoadQuery(_context.ClientContext.Web.SiteGroups.GetById(spGroup.Id).Users.IncludeWithDefaultProperties(u => u.Id, u => u.Title, u => u.Email, u => u.LoginName, u => u.PrincipalType));
                        _context.ClientContext.ExecuteQuery();
                        foreach (User ciu in spUser)
                        {
                            if (string.Equals(ciu.LoginName, user.LoginName, StringComparison.OrdinalIgnoreCase))
                            {
                                // Checks titles already collected, ignoring case, so a group is
                                // added at most once even if the principal's login appears more
                                // than once in its users.
                                bool duplicateFound = false;
                                foreach (Microsoft.SharePoint.Client.Group group in groups)
                                {
                                    if (string.Equals(spGroup.Title, group.Title, StringComparison.OrdinalIgnoreCase))
                                    {
                                        duplicateFound = true;
                                    }
                                }
                                if (!duplicateFound)
                                {
                                    groups.Add(spGroup);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Errors after the principal lookup either propagate with the original stack or
                // make the method return null, not an empty list.
                if (throwException)
                {
                    throw;
                }
                return null;
            }
            return groups;
        }

        /// <summary>
        /// Loads the Id, Title and LoginName of a principal in one round trip. On failure it throws
        /// a new Exception with only the original message, or returns null when throwException is
        /// false.
        /// </summary>
        private Principal LoadPrincipal(Principal principal, bool throwException)
        {
            _context.ClientContext.Load(principal, g=>g.Id, g=>g.Title, g=>g.LoginName);
            try
            {
                _context.ClientContext.ExecuteQuery();
                return principal;
            }
            catch (Exception argumentOutOfRangeException)
            {


                if (throwException)
                {
                    throw new Exception(argumentOutOfRangeException.Message);
                            }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Resolves the group by title, throwing if it cannot be found, then returns its users.
        /// GetGroup already runs LoadGroup, so the group's properties are loaded twice before the
        /// users are fetched.
        /// </summary>
        public User[] GetUsersForGroup(string name)
        {
            return GetUsersForGroup(LoadGroup(GetGroup(name, true), true));
        }

        /// <summary>
        /// Fetches the group's users with default properties plus PrincipalType in one round trip,
        /// so callers can tell people from other principal kinds.
        /// </summary>
        public User[] GetUsersForGroup(Microsoft.SharePoint.Client.Group group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            // The group must be a proxy tied to this same client context for its Users collection
            // to be queried here.
            var query = _context.ClientContext.LoadQuery(group.Users.IncludeWithDefaultProperties(user => user.PrincipalType));
            _context.ClientContext.ExecuteQuery();
            return query.ToArray();
        }
    }
}
