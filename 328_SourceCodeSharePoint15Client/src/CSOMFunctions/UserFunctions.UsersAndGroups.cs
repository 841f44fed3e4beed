using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using Microsoft.SharePoint.Client;
using Utils = Microsoft.SharePoint.Client.Utilities;
using System.Xml.Serialization;
using System.Linq.Expressions;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Properties;
using System.Web.Services.Description;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    /// <summary>
    ///     This class manages sharepoint groups and users 
    /// </summary>
    /// <devdoc>
    ///     Manage sharepoint users and group memberships
    /// </devdoc>
    public partial class UserFunctions
    {
        /// <summary>
        /// Null when the parameterless constructor is used. Only the overloads taking a login name
        /// or id read it; the plan-based methods use clientExecutionPlanContext.Context instead.
        /// </summary>
        private readonly Context _context;

        private static readonly ParameterExpression UserParameter = Expression.Parameter(typeof(User), "Parameter Expression");

        /// <summary>
        /// Constructor for UserFunctions
        /// </summary>
        public UserFunctions()
        {
        }
        /// <summary>
        /// Constructor for UserFunctions
        /// </summary>
        /// <param name="context"></param>
        public UserFunctions(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Get the users by the user IDs
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        public List<User> GetUsersByIds(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            List<int> ids = planData.IdCollection;

            Expression<Func<User, object>>[] expressions = planData.UserRetrievals;

            List<User> users = new List<User>();

            // GetUserById and Load only queue requests. A single ExecuteQuery on the terminal step
            // then fills every user in one round trip.
            foreach (int id in ids)
            {
                User user = clientExecutionPlanContext.Context.ClientContext.Web.GetUserById(id);
                clientExecutionPlanContext.Context.ClientContext.Load(user, expressions);
                users.Add(user);
            }

            // execute query to retrieve property values in the expressions:
            if (clientExecutionPlanContext.IsTerminal)
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            // AddUsersToGroup and RemoveUsersFromGroup read UserCollection, so this step can feed
            // them.
            planData.UserCollection = users;

            return users;
        }

        /// <summary>
        /// Get the users by the login names
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        public List<User> GetUsersByLoginNames(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            List<string> loginNames = planData.UsersLoginNames;

            Expression<Func<User, object>>[] expressions = planData.UserRetrievals;

            List<User> users = new List<User>();

            foreach (string loginName in loginNames)
            {
                // EnsureUser resolves the login name and adds the user to the site if it is not
                // already there. An unresolvable name fails the whole batch at ExecuteQuery.
                User user = clientExecutionPlanContext.Context.ClientContext.Web.EnsureUser(loginName);
                clientExecutionPlanContext.Context.ClientContext.Load(user, expressions);
                users.Add(user);
            }

            // execute query to retrieve property values in the expressions:
            if (clientExecutionPlanContext.IsTerminal)
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            planData.UserCollection = users;

            return users;
        }

        /// <summary>
        /// Get users from site collection by list of fields.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public IEnumerable<User> GetUsers(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            IList<QueryField> queryFields = planData.QueryFields;

            IQueryable<User> query = GetUsersQuery(clientExecutionPlanContext);

            // Stored so later steps can combine more filters with this query before it executes.
            planData.UsersQuery = query;

            // LoadQuery returns an enumerable that is filled only when ExecuteQuery runs.
            var users = clientExecutionPlanContext.Context.ClientContext.LoadQuery(query.AsQueryable());

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                // On a terminal step the results are already filled, so they are handed back as an
                // array.
                var usersArray = users as User[] ?? users.ToArray();
                return usersArray;
            }
            else
            {
                // Non-terminal steps pass on the still-empty enumerable, which the terminal step's
                // ExecuteQuery fills.
                planData.UserCollection = users;
            }
            return users;
        }

        /// <summary>
        /// Get all groups for principals using SharePoint objects
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public IEnumerable<Group> GetUsersForSPGroupPrincipals(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            // all items from SharePoint:Group list

            ListItemCollection listItems = planData.ListItems;
            // Keeps only items whose ContentTypeId starts with 0x010B and passes their ID values
            // through planData.GroupIds to GetGroupsByIds. int.Parse throws on a non-numeric ID.
            planData.GroupIds = listItems.ToList().Where(li => li["ContentTypeId"].ToString().StartsWith("0x010B")).Select(li => int.Parse(li["ID"].ToString())).ToList();

            GroupFunctions groupFunctions = new GroupFunctions();
            List<Group> groups = groupFunctions.GetGroupsByIds(clientExecutionPlanContext);


            planData.GroupCollection = groups;

            return groups;
        }

        /// <summary>
        /// Gets user by login name
        /// </summary>
        /// <param name="userLoginName">Login name of user</param>
        /// <returns>List with the user. Throws if the user doesn't exist.</returns>
        public List<User> GetUser(string userLoginName)
        {
            return GetUser(userLoginName, true);
        }

        /// <summary>
        /// Gets user by login name
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns>user. If user doesn't exist it will return null.</returns>
        public User GetUserByLoginName(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            //Initiate variables
            dynamic planData = clientExecutionPlanContext.PlanData;            
            string userLoginName = planData.LoginName;
            Expression<Func<User, object>>[] expressions = planData.UserRetrievals;
            
            //Getting user
            User user = clientExecutionPlanContext.Context.ClientContext.Web.EnsureUser(userLoginName);
            clientExecutionPlanContext.Context.ClientContext.Load(user, expressions);

            //Execute query to retrieve property values in the expressions:
            if (clientExecutionPlanContext.IsTerminal)
            {
                // LoginName is readable only after execution; it replaces the input with the form
                // the server stores.
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                //Update environment with user's login name
                planData.LoginName = user.LoginName;
            }

            //Update environment with result user
            planData.User = user;
            
            return user;
        }
        /// <summary>
        /// Gets a user by user Id
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns>user. If user doesn't exist it will return null.</returns>
        public User GetUserById(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            //Initiate variables
            dynamic planData = clientExecutionPlanContext.PlanData;
            int userId = planData.Id;
            Expression<Func<User, object>>[] expressions = planData.UserRetrievals;
            
            //Getting user
            User user = clientExecutionPlanContext.Context.ClientContext.Web.GetUserById(userId);
            clientExecutionPlanContext.Context.ClientContext.Load(user, expressions);

            //Execute query to retrieve property values in the expressions:
            if (clientExecutionPlanContext.IsTerminal)
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            
            return user;
        }

        /// <summary>
        /// Gets user by login name
        /// </summary>
        /// <param name="userLoginName">Login name of user</param>
        /// <param name="throwException">Set to true to throw exception if user doesn't exist.</param>
        /// <returns>List with the user. If user doesn't exist it will return an empty list.</returns>
        public List<User> GetUser(string userLoginName, bool throwException)
        {
            var users = new List<User>();

            var user = _context.ClientContext.Web.EnsureUser(userLoginName);
            user = LoadUser(user);

            // LoadUser returns null on any ExecuteQuery failure, so "not found" here also covers
            // connection or permission errors.
            if (user == null)
            {
                if (throwException)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture,
                        Properties.Resources.error_UserNotFound, userLoginName));
                }

                return users;
            }

            users.Add(user);
            return users;
        }

        /// <summary>
        /// Gets user by ID
        /// </summary>
        /// <param name="userId">Id of user</param>
        /// <returns>List with the user. Throws if the user doesn't exist.</returns>
        public List<User> GetUser(int userId)
        {
            return GetUser(userId, true);
        }

        /// <summary>
        /// Gets user by ID
        /// </summary>
        /// <param name="userId">Id of user</param>
        /// <param name="throwException">Set to true to throw exception if user doesn't exist.</param>
        /// <returns>List with the user. If user doesn't exist it will return an empty list.</returns>
        public List<User> GetUser(int userId, bool throwException)
        {
            var users = new List<User>();

            var user = _context.ClientContext.Web.GetUserById(userId);
            user = LoadUser(user);

            if (user == null)
            {
                if (throwException)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture,
                        Properties.Resources.error_UserNotFound, userId));
                }

                return users;
            }

            users.Add(user);

            return users;
        }

        /// <summary>
        ///  Gets the users groups.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns> all Groups for the user</returns>
        public GroupCollection GetGroupsForUser(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            User user = planData.User;

            if (clientExecutionPlanContext.IsTerminal)
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            // Reading Groups throws unless an earlier step in the executed batch requested it.
            return user.Groups;
        }

        /// <summary>
        /// Removes User From a SharePoint Group.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public void RemoveUserFromGroup(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            User user = planData.User;

            Group group = planData.Group;

            group.Users.Remove(user);

            if (clientExecutionPlanContext.IsTerminal)
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Removes User From a SharePoint Group.
        /// </summary>
        /// <param name="groupId">Group ID</param>
        /// <param name="userLoginNames">Semi-colon delimited user names</param>
        public void RemoveUserFromGroup(int groupId, string userLoginNames)
        {
            // An empty string is rejected with ArgumentNullException, the same as null.
            if (string.IsNullOrEmpty(userLoginNames))
                throw new ArgumentNullException("userLoginNames");

            // Empty segments are dropped, so "a;;b;" yields "a" and "b"; whitespace around names
            // is kept.
            string[] logins = userLoginNames.Split(new string[] {";"}, StringSplitOptions.RemoveEmptyEntries);

            foreach (string login in logins)
            {
                var user = _context.ClientContext.Web.EnsureUser(login);
                // Each login costs two round trips, one in LoadUser and one for the removal.
                // Logins that cannot be loaded are skipped without an error.
                user = LoadUser(user);

                var group = _context.ClientContext.Web.SiteGroups.GetById(groupId);

                if (user != null)
                {
                    // The remove request is queued and sent by the following ExecuteQuery.
                    group.Users.Remove(user);

                    _context.ClientContext.ExecuteQuery();
                }
            }
        }

        /// <summary>
        /// Removes Users From a SharePoint Group.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public void RemoveUsersFromGroup(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            List<User> users = planData.UserCollection;

            Group group = planData.Group;

            // Removals are only queued; an empty collection leaves the group unchanged.
            foreach (User user in users)
                group.Users.Remove(user);

            if (clientExecutionPlanContext.IsTerminal)
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Adds Users to a SharePoint Group.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public IEnumerable<User> AddUsersToGroup(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            List<User> users = planData.UserCollection;

            Group group = planData.Group;

            // Additions are only queued until the terminal step executes them.
            foreach (User user in users)
                group.Users.AddUser(user);

            if (clientExecutionPlanContext.IsTerminal)
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            planData.UserCollection = users;

            return users;
        }

        /// <summary>
        /// Adds User to a SharePoint Group.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public User AddUserToGroup(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            User user = planData.User;

            Group group = planData.Group;

            group.Users.AddUser(user);

            if (clientExecutionPlanContext.IsTerminal)
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            planData.User = user;

            return user;
        }

        /// <summary>
        /// Adds user to a SharePoint Group.
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="userLoginName">Login Name of User</param>
        public List<User> AddUserToGroup(
            int groupId,
            string userLoginName)
        {
            var users = new List<User>();

            var user = _context.ClientContext.Web.EnsureUser(userLoginName);

            user = LoadUser(user);

            var group = _context.ClientContext.Web.SiteGroups.GetById(groupId);

            // Unlike AddUsersToGroup, a single unresolvable login throws here instead of being
            // skipped.
            if (user != null)
            {
                group.Users.AddUser(user);

                _context.ClientContext.ExecuteQuery();
            }
            else
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture,
                    Properties.Resources.error_UserNotFound, userLoginName));
            }
            
            users.Add(user);
            return users;
        }

        /// <summary>
        /// Adds Users to a SharePoint Group.
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="userLoginNames">Semi-colon delimited user names</param>
        public void AddUsersToGroup(
            int groupId,
            string userLoginNames)
        {
            if (string.IsNullOrEmpty(userLoginNames))
                throw new ArgumentNullException("userLoginNames");

            string[] logins = userLoginNames.Split(new string[] {";"}, StringSplitOptions.RemoveEmptyEntries);

            foreach (string login in logins)
            {
                var user = _context.ClientContext.Web.EnsureUser(login);

                // Each login costs two round trips, one in LoadUser and one for the add. Logins
                // that cannot be loaded are skipped without an error.
                user = LoadUser(user);

                var group = _context.ClientContext.Web.SiteGroups.GetById(groupId);

                if (user != null)
                {
                    group.Users.AddUser(user);

                    _context.ClientContext.ExecuteQuery();
                }
            }
        }

        /// <summary>
        /// Determines if current user is member in any of groups ( selected in datasource).
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        public bool IsUserInAnyGroups(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            User user = planData.User;

            List<Group> groups = planData.Groups;

            // execute query to retrieve property values in the expressions:
            if (clientExecutionPlanContext.IsTerminal)
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            else
                throw new InvalidOperationException(string.Format(Resources.error_CommandTerminalOperationError, "IsUserInAnyGroups"));

            // check to see if the user is a member of any of the groups
            foreach (Group group in groups)
            {
                foreach (Group userGroup in user.Groups)
                {
                    if (userGroup.Id == group.Id)
                        return true;
                }
            }

            return false;
        }

        #region Helper Methods

        /// <summary>
        /// Gets Users collection based on the query context
        /// </summary>
        /// <param name="clientExecutionPlanContext">ClientExecution context</param>
        /// <returns>IQueryable<!--<User>--></returns>
        /// <remarks>this allows other methods to combine filters of the Users entity then execute the query</remarks>
        public IQueryable<User> GetUsersQuery(IClientExecutionPlanContext clientExecutionPlanContext)
        {

            // The cast is needed for PropertyExistsInPlanData and throws InvalidCastException for
            // any other IClientExecutionPlanContext implementation.
            ClientExecutionPlanContext ctx = (ClientExecutionPlanContext)clientExecutionPlanContext;
            dynamic planData = ctx.PlanData;
            Expression<Func<User, object>>[] expressions = planData.UserRetrievals;

            IQueryable<User> usersQuery;

            // With GroupUsersQuery set, the query is limited to one site group's users; otherwise
            // it covers all site users.
            if (ctx.PropertyExistsInPlanData("GroupUsersQuery"))
            {
                Group group;

                // GroupByName selects lookup by planData.GroupName; otherwise planData.GroupId
                // must be present.
                if (ctx.PropertyExistsInPlanData("GroupByName"))
                {
                    string groupName = planData.GroupName;
                    group = clientExecutionPlanContext.Context.ClientContext.Web.SiteGroups.GetByName(groupName);
                }
                else
                {
                    int groupId = planData.GroupId;
                    group = clientExecutionPlanContext.Context.ClientContext.Web.SiteGroups.GetById(groupId);
                }

                // Include limits the loaded properties to those in UserRetrievals, and reading any
                // other property later throws.
                usersQuery = group.Users.Include(expressions);
            }
            else
            {

                usersQuery =
                    clientExecutionPlanContext.Context.ClientContext.Web.SiteUsers.Include(expressions);
            }

            IEnumerable<QueryField> queryFields = planData.QueryFields;

            if ((queryFields != null) && queryFields.Any())
            {

                Expression ex = BuildUserExpressionForQueryFields(clientExecutionPlanContext);

                if (ex != null)
                {
                    var param = UserParameter;

                    // Appends a Queryable.Where call to the existing expression tree, so the
                    // filter travels with the query. Nothing runs until LoadQuery and
                    // ExecuteQuery.
                    var call = Expression.Call(
                        typeof (Queryable),
                        "Where",
                        new Type[] {usersQuery.ElementType},
                        usersQuery.Expression,
                        Expression.Lambda<Func<User, bool>>(ex, param)
                        );
                    usersQuery = usersQuery.Provider.CreateQuery<User>(call);
                }


            }

            return usersQuery.AsQueryable();
        }

        /// <summary>
        /// Gets the users groups.
        /// </summary>
        /// <param name="loginName">User's login Name.</param>
        /// <returns>List<!--<Group> all Groups for the user-->List<!--</Group>-->.</returns>
        public List<Group> GetGroupsForUser(string loginName)
        {
            return GetGroupsForUser(loginName, true);
        }

        /// <summary>
        /// Gets the containers.
        /// </summary>
        /// <param name="identities">The identities.</param>
        /// <returns></returns>
        public IDictionary<string, ICollection<Group>> GetContainers(
            IEnumerable<KeyValuePair<string, string>> identities)
        {
            //Create Return Group

            IDictionary<string, ICollection<Group>> returnGroups = new Dictionary<string, ICollection<Group>>(StringComparer.OrdinalIgnoreCase);

            // Materialised once so every identity is matched against the same group list.
            List<Group> spgroups = GetContainers().ToList();

            //Add each Identity
            foreach (KeyValuePair<string, string> item in identities)
            {
                returnGroups.Add(item.Key, new List<Group>());

                IEnumerable<Group> groups = null;
                // "User" identities are compared by decoded login name; any other type is compared
                // against member titles.
                if (string.Equals(item.Value, "User", StringComparison.OrdinalIgnoreCase))
                {
                    groups = GetSPGroupForName(DecodeLoginName(item.Key), item.Value, spgroups);
                }
                else
                {
                    groups = GetSPGroupForName(item.Key, item.Value, spgroups);
                }

                foreach (Group group in groups)
                {
                    returnGroups[item.Key].Add(group); 
                }


            }

            return returnGroups;
        }

        /// <summary>
        /// Gets the SP group for a username, trys to match on the title if it is not a user.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="identitytype">The type of identity.</param>
        /// <param name="spgroups">The groups.</param>
        /// <returns></returns>
        public IEnumerable<Group> GetSPGroupForName(
        string name,
        string identitytype, 
        List<Group> spgroups)
        {
            var groups = new List<Group>();

            foreach (var group in spgroups)
            {
                // group.Users must already be loaded with LoginName and Title for these
                // comparisons.
                foreach (var user in group.Users)
                {
                    // "User" identities match on the decoded LoginName; anything else matches on
                    // the decoded Title of the group's members.
                    if (string.Equals(identitytype, "User", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!(string.Equals(DecodeLoginName(user.LoginName), name, StringComparison.OrdinalIgnoreCase)))
                        {
                            continue;
                        }
                         
                        groups.Add(group);
                        // Stops scanning the group at the first match, so each group is added at
                        // most once per name.
                        break;

                    }
                    else
                    {
                        if (string.Equals(DecodeLoginName(user.Title), name, StringComparison.OrdinalIgnoreCase))
                        {

                            groups.Add(group);
                            break;
                        }
                    }

                }
            }

            return groups;
        }


        /// <summary>
        /// Builds the user expression for query fields.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        private Expression BuildUserExpressionForQueryFields(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            IEnumerable<QueryField> queryFields = planData.QueryFields;

            var paramExpression = UserParameter;

            Expression expression = null;
            Expression result = null;

            foreach (QueryField q in queryFields)
            {
                Expression exp = null;
                Expression val = null;

                if (q.PropertyValue != null)
                {
                    // Property names are matched after ToUpperInvariant, so "userEmail" and
                    // "USEREMAIL" select the same case.
                    switch (q.PropertyName.ToUpperInvariant())
                    {
                        case "ID":
                            exp = Expression.Property(paramExpression, "Id");
                            // int.Parse throws on a non-numeric value and, unlike USERID, uses the
                            // current culture.
                            val = Expression.Constant(int.Parse(q.PropertyValue.ToString()));
                            break;
                        case "USERID":
                            exp = Expression.Property(paramExpression, "Id");
                            val =
                                Expression.Constant(int.Parse(q.PropertyValue.ToString(), CultureInfo.InvariantCulture));
                            break;
                        case "USERLOGINNAME":
                            exp = Expression.Property(paramExpression, "LoginName");
                            val = Expression.Constant(q.PropertyValue.ToString());
                            break;
                        case "ISSITEADMIN":
                            exp = Expression.Property(paramExpression, "IsSiteAdmin");
                            // bool.Parse accepts only "True" or "False" in any letter case;
                            // anything else throws.
                            val = Expression.Constant(bool.Parse(q.PropertyValue.ToString()));
                            break;
                        case "USEREMAIL":
                        case "EMAIL":
                            exp = Expression.Property(paramExpression, "Email");
                            val = Expression.Constant(q.PropertyValue.ToString());
                            break;
                        case "TITLE":
                        case "USERTITLE":
                            exp = Expression.Property(paramExpression, "Title");
                            val = Expression.Constant(q.PropertyValue.ToString());
                            break;
                        case "LOGINNAME":
                            exp = Expression.Property(paramExpression, "LoginName");
                            // A non-empty planData.LoginName wins over the field's own value.
                            // GetUserByLoginName writes the server's stored login name there after
                            // a terminal run.
                            val =
                                Expression.Constant(
                                    string.IsNullOrEmpty(planData.LoginName) ? q.PropertyValue.ToString() : planData.LoginName);
                            break;
                        case "PRINCIPALTYPE":
                            exp = Expression.Property(paramExpression, "PrincipalType");
                            // Matching is case-insensitive; a value outside the six listed names
                            // throws instead of being ignored.
                            switch (q.PropertyValue.ToString().ToUpper(CultureInfo.InvariantCulture))
                            {
                                case "USER":
                                    val = Expression.Constant(Utils.PrincipalType.User);
                                    break;
                                case "SHAREPOINTGROUP":
                                    val = Expression.Constant(Utils.PrincipalType.SharePointGroup);
                                    break;
                                case "SECURITYGROUP":
                                    val = Expression.Constant(Utils.PrincipalType.SecurityGroup);
                                    break;
                                case "DISTRIBUTIONLIST":
                                    val = Expression.Constant(Utils.PrincipalType.DistributionList);
                                    break;
                                case "NONE":
                                    val = Expression.Constant(Utils.PrincipalType.None);
                                    break;
                                case "ALL":
                                    val = Expression.Constant(Utils.PrincipalType.All);
                                    break;
                                default:
                                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_PrincipalTypeNotExists, q.PropertyValue));
                            }
                            break;
                    }
                }

                //Check if the property name and values found
                if (val != null && exp != null)
                {
                    result = Expression.Equal(exp, val);
                }
                // Conditions are chained with AndAlso, so every recognised field must match; the
                // first condition has no earlier expression to join.
                if (expression != null)
                {
                    result = Expression.AndAlso(expression, result);
                }
                expression = result;
            }

            // Null when no field produced a condition; GetUsersQuery then adds no Where clause.
            return result;
        }

        /// <summary>
        /// Loads the user's properties.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>The loaded user, or null if it could not be loaded.</returns>
        private User LoadUser(User user)
        {
            // These seven properties are all that callers of GetUser and the add and remove
            // helpers read from the returned user.
            _context.ClientContext.Load(user, u => u.Id,
                u => u.Title,
                u => u.Email,
                u => u.LoginName,
                u => u.IsSiteAdmin, 
                u => u.PrincipalType,
                u => u.UserId);

            // Any exception from the round trip, not only a missing user, turns into a null
            // result.
            try
            {
                _context.ClientContext.ExecuteQuery();
            }
            catch (Exception)
            {
                return null;
            }

            return user;
        }

        /// <summary>
        /// Decodes the name of the login.
        /// </summary>
        /// <param name="loginName">Name of the login.</param>
        /// <returns>The part after the last claims separator, or the login name itself.</returns>
        private string DecodeLoginName(string loginName)
        {

            // "a|b|carol" yields "carol"; a name without "|" is returned unchanged. A null name
            // throws here.
            if (loginName.Contains("|"))
            {
                string decodedLoginName = loginName.Split('|').Last();
                // A last segment of zero or one character, as in "x|" or "x|y", is not treated as
                // a name, so the full input is returned.
                if (decodedLoginName.Length > 1)
                {
                    return decodedLoginName;
                }
                return loginName;
            }

            return loginName;
        }


        #endregion
    }
}
