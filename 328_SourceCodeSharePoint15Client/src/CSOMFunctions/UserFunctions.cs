/*
 * Provides user lookups and group membership changes against a SharePoint site through the client
 * object model, in two styles. Plan-driven methods take an IClientExecutionPlanContext, read their
 * inputs from the dynamic PlanData bag and queue Load, AddUser or Remove calls on the shared
 * ClientContext. They call ExecuteQuery only when the step is terminal, and they write results
 * back into PlanData for later steps. Overloads taking plain ids or login names use the _context
 * field instead and run a round trip per call, through LoadUser. GetUsersQuery and
 * BuildUserExpressionForQueryFields turn PlanData.QueryFields into a server-side Where filter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Properties;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class UserFunctions
    {
        /// <summary>
        /// Used only by the overloads that take plain ids or login names. The parameterless
        /// constructor leaves it null, so those overloads fail with a NullReferenceException on an
        /// instance built that way.
        /// </summary>
        private readonly Context _context;

        /// <summary>
        /// Shared between BuildUserExpressionForQueryFields and GetUsersQuery. The filter body and
        /// the lambda wrapping it must reference this same ParameterExpression instance, or the
        /// lambda would contain an unbound parameter and the query could not be built.
        /// </summary>
        private static readonly ParameterExpression UserParameter = Expression.Parameter(typeof(User), "Parameter Expression");

        public UserFunctions() { }

        public UserFunctions(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Queues one GetUserById plus Load per id, so every user travels in a single batch.
        /// Duplicate ids give duplicate entries. When the step is not terminal, the returned User
        /// objects stay unpopulated until a later step executes the context.
        /// </summary>
        public List<User> GetUsersByIds(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            List<int> idCollection = planData.IdCollection;
            Expression<Func<User, object>>[] userRetrievals = planData.UserRetrievals;

            var userCollection = new List<User>();
            foreach (var id in idCollection)
            {
                User user = clientExecutionPlanContext.Context.ClientContext.Web.GetUserById(id);
                clientExecutionPlanContext.Context.ClientContext.Load(user, userRetrievals);
                userCollection.Add(user);
            }

            // Non-terminal steps leave the batch pending so that later steps can add to the same
            // round trip.
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            planData.UserCollection = userCollection;

            return userCollection;
        }

        /// <summary>
        /// EnsureUser resolves each login name and, as the client object model documents, adds the
        /// user to the site when absent. All loads are batched and executed once, and only on a
        /// terminal step.
        /// </summary>
        public List<User> GetUsersByLoginNames(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            List<string> loginNames = planData.UsersLoginNames;
            Expression<Func<User, object>>[] userRetrievals = planData.UserRetrievals;

            var userCollection = new List<User>();
            foreach (var loginName in loginNames)
            {
                User user = clientExecutionPlanContext.Context.ClientContext.Web.EnsureUser(loginName);
                clientExecutionPlanContext.Context.ClientContext.Load(user, userRetrievals);
                userCollection.Add(user);
            }

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            planData.UserCollection = userCollection;

            return userCollection;
        }

        /// <summary>
        /// On a terminal step the users are materialized to an array and returned directly, without
        /// being stored as UserCollection. Otherwise the pending LoadQuery result is stored in
        /// PlanData.UserCollection and fills in when a later step executes.
        /// </summary>
        public IEnumerable<User> GetUsers(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            IList<QueryField> queryFields = planData.QueryFields;

            IQueryable<User> list = GetUsersQuery(clientExecutionPlanContext);

            // The unexecuted query itself is kept in PlanData so later steps can reuse it.
            planData.UsersQuery = list;

            var query = clientExecutionPlanContext.Context.ClientContext.LoadQuery(list.AsQueryable());
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                // Reuses the result when it is already an array and copies it otherwise.
                User[] items = (query as User[]) ?? query.ToArray();

                return items;
            }

            planData.UserCollection = query;

            return query;
        }

        /// <summary>
        /// Picks the list items whose ContentTypeId starts with the given prefix and parses their
        /// ID field to integers. Int32.Parse throws on any ID that is not an integer.
        /// </summary>
        public IEnumerable<Group> GetUsersForSPGroupPrincipals(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            ListItemCollection spPeople = planData.ListItems;

            // GroupIds must be written before the call below, because the same plan context, with
            // this PlanData, is handed on to GroupFunctions.
            planData.GroupIds = spPeople.ToList().Where(li => ((Object)li["ContentTypeId"]).ToString().StartsWith("0x010B")).Select(li => Int32.Parse(((Object)li["ID"]).ToString())).ToList();
            GroupFunctions groupFunctions = new GroupFunctions();
            // The cast throws InvalidCastException if the returned value is not a List<Group>.
            List<Group> returnGroups = (List<Group>)groupFunctions.GetGroupsByIds(clientExecutionPlanContext);
            planData.GroupCollection = returnGroups;

            return returnGroups;
        }

        public List<User> GetUser(string userLoginName)
        {
            return GetUser(userLoginName, true);
        }

        /// <summary>
        /// On a terminal step, PlanData.LoginName is overwritten with the login name the server
        /// returned. The LOGINNAME case in BuildUserExpressionForQueryFields prefers that value
        /// over the query field's own value.
        /// </summary>
        public User GetUserByLoginName(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            string userLoginName = planData.LoginName;
            Expression<Func<User, object>>[] userRetrievals = planData.UserRetrievals;

            User user = clientExecutionPlanContext.Context.ClientContext.Web.EnsureUser(userLoginName);

            clientExecutionPlanContext.Context.ClientContext.Load(user, userRetrievals);

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                planData.LoginName = user.LoginName;
            }

            planData.User = user;

            return user;
        }

        /// <summary>
        /// Unlike GetUserByLoginName, the user found here is returned but not stored in PlanData.
        /// </summary>
        public User GetUserById(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            int userId = planData.Id;
            Expression<Func<User, object>>[] userRetrievals = planData.UserRetrievals;

            User user = clientExecutionPlanContext.Context.ClientContext.Web.GetUserById(userId);

            clientExecutionPlanContext.Context.ClientContext.Load(user, userRetrievals);

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            return user;
        }
        
        /// <summary>
        /// LoadUser turns any failure of the round trip, including an unknown login name, into
        /// null. With throwException false the caller gets an empty list instead of an exception.
        /// On success the list holds exactly one user.
        /// </summary>
        public List<User> GetUser(string userLoginName, bool throwException)
        {
            var userCollection = new List<User>();

            User user = _context.ClientContext.Web.EnsureUser(userLoginName);

            user = LoadUser(user);

            if (user == null)
            {
                if (throwException)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture,
                        Resources.error_UserNotFound, userLoginName));
                }

                return userCollection;
            }

            userCollection.Add(user);

            return userCollection;
        }

        public List<User> GetUser(int userId)
        {
            return GetUser(userId, true);
        }

        /// <summary>
        /// Same contract as the login-name overload: an empty list or an error_UserNotFound
        /// exception when the id cannot be loaded.
        /// </summary>
        public List<User> GetUser(int userId, bool throwException)
        {
            var userCollection = new List<User>();

            User user = _context.ClientContext.Web.GetUserById(userId);

            user = LoadUser(user);

            if (user == null)
            {
                if (throwException)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture,
                                                      Resources.error_UserNotFound, userId));
                }
                return userCollection;
            }

            userCollection.Add(user);
            return userCollection;
        }

        /// <summary>
        /// No Load is issued for user.Groups here, so its contents can be read only if an earlier
        /// step in the plan requested them. This step just executes the pending batch when
        /// terminal.
        /// </summary>
        public GroupCollection GetGroupsForUser(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            User user = planData.User;

            var groupsForUser = user.Groups;

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            return groupsForUser;
        }

        /// <summary>
        /// Reads User and Group from PlanData, which earlier steps must have set. The removal is
        /// only queued until a terminal step executes it.
        /// </summary>
        public void RemoveUserFromGroup(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            User user = planData.User;
            Group group = planData.Group;

            group.Users.Remove(user);

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// Null or empty input throws ArgumentNullException. The names are split on semicolons with
        /// empty entries dropped, so "a;;b;" yields "a" and "b". Each name costs two round trips:
        /// one in LoadUser and one for the removal. Names that fail to load are skipped silently.
        /// </summary>
        public void RemoveUserFromGroup(int groupId, string userLoginNames)
        {
            if (string.IsNullOrEmpty(userLoginNames))
            {
                throw new ArgumentNullException("userLoginNames");
            }

            var users = userLoginNames.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string userLoginName in users)
            {
                User user = _context.ClientContext.Web.EnsureUser(userLoginName);

                user = LoadUser(user);

                // The group proxy is fetched again on each pass, and LoadUser has already executed
                // the context before this point.
                Group group = _context.ClientContext.Web.SiteGroups.GetById(groupId);

                if (user != null)
                {
                    group.Users.Remove(user);
                    _context.ClientContext.ExecuteQuery();
                }
            }
        }

        /// <summary>
        /// Queues one removal per user in PlanData.UserCollection, which must be a
        /// List&lt;User&gt;. An empty list queues nothing.
        /// </summary>
        public void RemoveUsersFromGroup(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            List<User> users = planData.UserCollection;
            Group group = planData.Group;

            foreach (var user in users)
            {
                group.Users.Remove(user);
            }


            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// Queues one AddUser per user and returns the same list, written back unchanged to
        /// PlanData.UserCollection for the next step.
        /// </summary>
        public IEnumerable<User> AddUsersToGroup(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            List<User> users = planData.UserCollection;
            Group group = planData.Group;

            foreach (var user in users)
            {
                group.Users.AddUser(user);
            }

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            planData.UserCollection = users;
            return users;
        }

        /// <summary>
        /// Adds the single PlanData.User to PlanData.Group. Both must already be present, and the
        /// change only reaches the server on a terminal step.
        /// </summary>
        public User AddUserToGroup(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            User user = planData.User;
            Group group = planData.Group;

            group.Users.AddUser(user);
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            planData.User = user;
            return user;
        }

        /// <summary>
        /// Unlike AddUsersToGroup, an unresolvable login name throws here instead of being skipped.
        /// On success the result is a one-element list with the loaded user.
        /// </summary>
        public List<User> AddUserToGroup(int groupId, string userLoginName)
        {
            var userCollection = new List<User>();

            User user = _context.ClientContext.Web.EnsureUser(userLoginName);

            user = LoadUser(user);

            Group group = _context.ClientContext.Web.SiteGroups.GetById(groupId);

            if (user != null)
            {
                group.Users.AddUser(user);
                _context.ClientContext.ExecuteQuery();
            }
            else
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_UserNotFound, userLoginName));
            }


            userCollection.Add(user);

            return userCollection;
        }

        /// <summary>
        /// Same splitting and skipping rules as RemoveUserFromGroup(int, string). Each resolved
        /// user is added in its own round trip.
        /// </summary>
        public void AddUsersToGroup(int groupId, string userLoginNames)
        {
            if (string.IsNullOrEmpty(userLoginNames))
            {
                throw new ArgumentNullException("userLoginNames");
            }
            var users = userLoginNames.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string userLoginName in users)
            {
                User user = _context.ClientContext.Web.EnsureUser(userLoginName);

                user = LoadUser(user);

                Group group = _context.ClientContext.Web.SiteGroups.GetById(groupId);

                if (user != null)
                {
                    group.Users.AddUser(user);
                    _context.ClientContext.ExecuteQuery();
                }
            }
        }

        /// <summary>
        /// Must be the terminal step. Otherwise it throws before reading anything, because the
        /// membership comparison needs executed data.
        /// </summary>
        public bool IsUserInAnyGroups(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            User user = planData.User;
            List<Group> groups = planData.Groups;

            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
            else
            {
                throw new InvalidOperationException(string.Format(Resources.error_CommandTerminalOperationError, "IsUserInAnyGroups"));
            }

            // Compares group ids pairwise and returns true at the first match. An empty
            // PlanData.Groups, or a user with no groups, gives false.
            foreach (var g in groups)
            {
                // user.Groups must have been loaded by an earlier step in the plan, since this
                // method queues no Load for it.
                foreach (var el in user.Groups)
                {
                    if (el.Id == g.Id)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The cast to the concrete ClientExecutionPlanContext, needed for
        /// PropertyExistsInPlanData, throws InvalidCastException for any other implementation. The
        /// source is a single group's users when the GroupUsersQuery flag exists, and all site
        /// users otherwise. Include restricts the loaded properties to PlanData.UserRetrievals.
        /// </summary>
        public IQueryable<User> GetUsersQuery(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var context = (ClientExecutionPlanContext)clientExecutionPlanContext;
            dynamic planData = context.PlanData;

            Expression<Func<User, object>>[] userRetrievals = planData.UserRetrievals;

            IQueryable<User> users;
            if (context.PropertyExistsInPlanData("GroupUsersQuery"))
            {
                // read only from group
                Group group;
                // The presence of the GroupByName flag, not its value, selects lookup by
                // PlanData.GroupName over PlanData.GroupId.
                if (context.PropertyExistsInPlanData("GroupByName"))
                {
                    string groupName = planData.GroupName;
                    group = clientExecutionPlanContext.Context.ClientContext.Web.SiteGroups.GetByName(groupName);
                }
                else
                {
                    int groupId = planData.GroupId;
                    group = clientExecutionPlanContext.Context.ClientContext.Web.SiteGroups.GetById(groupId);
                }

                users = group.Users.Include(userRetrievals);
            }
            else
            {
                // read from whole environment
                users = clientExecutionPlanContext.Context.ClientContext.Web.SiteUsers.Include(userRetrievals);
            }


            IEnumerable<QueryField> queryFields = planData.QueryFields;
            if (queryFields != null && queryFields.Any() )
            {
                // A null result, meaning no usable field, leaves the query unfiltered.
                Expression expression = BuildUserExpressionForQueryFields(clientExecutionPlanContext);

                if (expression != null)
                {
                    ParameterExpression pe = UserParameter;

                    // Builds Queryable.Where(users, pe => expression) by hand so the filter
                    // becomes part of the query the server evaluates, rather than being applied in
                    // memory.
                    var whereMethodCallExpression = Expression.Call(typeof(Queryable),
                                                                    "Where",
                                                                    new Type[] { users.ElementType },
                                                                    users.Expression,
                                                                    Expression.Lambda<Func<User, bool>>(expression, new ParameterExpression[] { pe }));

                    users = users.Provider.CreateQuery<User>(whereMethodCallExpression);
                }
            }

            return users.AsQueryable() as IQueryable<User>;
        }

        public List<Group> GetGroupsForUser(string loginName)
        {
            return GetGroupsForUser(loginName, true);
        }

        /// <summary>
        /// Keys are matched ignoring case, so two identities that differ only in case make Add
        /// throw ArgumentException. For "User" identities the decoded login name is searched, but
        /// the result is still filed under the original key. Every identity gets an entry, empty
        /// when nothing matches.
        /// </summary>
        public IDictionary<string, ICollection<Group>> GetContainers(IEnumerable<KeyValuePair<string, string>> identities)
        {
            IDictionary<string, ICollection<Group>> returnDict = new Dictionary<string, ICollection<Group>>(StringComparer.OrdinalIgnoreCase);
            // Loaded once and reused for every identity.
            var groups = GetContainers().ToList();
            foreach (var idr in identities)
            {
                returnDict.Add(idr.Key, new List<Group>());
                IEnumerable<Group> searchResult = null;

                if (string.Equals(idr.Value, "User", StringComparison.OrdinalIgnoreCase))
                {
                    searchResult = GetSPGroupForName(DecodeLoginName(idr.Key), idr.Value, groups);
                }
                else
                {
                    searchResult = GetSPGroupForName(idr.Key, idr.Value, groups);
                }
                foreach (var searchObj in searchResult)
                {
                    returnDict[idr.Key].Add(searchObj);
                }
            }

            return returnDict;
        }

        /// <summary>
        /// Adds each group at most once: the inner loop breaks at the first matching member. For
        /// identity type "User" the decoded LoginName is compared, and for any other type the
        /// decoded Title. Both comparisons ignore case.
        /// </summary>
        public IEnumerable<Group> GetSPGroupForName(string name, String identitytype, List<Group> spgroups) {
            var processResult = new List<Group>();

            foreach (var group in spgroups)
            {
                foreach (var member in group.Users)
                {
                    if (string.Equals(identitytype, "User", StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.Equals(DecodeLoginName(member.LoginName), name, StringComparison.OrdinalIgnoreCase))
                        {
                            processResult.Add(group);
                            break;
                        }
                    }
                    else
                    {
                        if (string.Equals(DecodeLoginName(member.Title), name, StringComparison.OrdinalIgnoreCase))
                        {
                            processResult.Add(group);
                            break;
                        }
                    }
                }
            }

            return processResult;
        }

        /// <summary>
        /// Each QueryField with a non-null value becomes an equality test on a User property, and
        /// the tests are joined with AndAlso in input order. For example, fields ID = "5" and EMAIL
        /// = "x" give (Id == 5) AndAlso (Email == "x"). Fields with a null value add no new test.
        /// </summary>
        private Expression BuildUserExpressionForQueryFields(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            IEnumerable<QueryField> queryFields = planData.QueryFields;

            // Construct the Lambda Parameter
            ParameterExpression pe = UserParameter;

            // Define an expression that will store an Expression<Func<TEntity, bool>> in it
            Expression finalExpression = null;

            // Expression that stores the comparison
            Expression binaryExpression = null;

            // Expression that  stores the constant value to compare with
            Expression constantExpression = null;

            foreach (QueryField queryField in queryFields)
            {
                // Define a property access expression
                Expression propertyAccessExpression = null;

                // Property names are matched after upper-casing, so "userId" and "USERID" select
                // the same case.
                if (queryField.PropertyValue != null)
                {
                    switch (queryField.PropertyName.ToUpperInvariant())
                    {
                        case "ID":
                            propertyAccessExpression = Expression.Property(pe, "Id");
                            // This parse uses the current culture, while the USERID case below
                            // parses with the invariant culture.
                            constantExpression = Expression.Constant(Int32.Parse(queryField.PropertyValue.ToString()));
                            break;

                        case "USERID":
                            propertyAccessExpression = Expression.Property(pe, "Id");
                            constantExpression = Expression.Constant(Int32.Parse(queryField.PropertyValue.ToString(), CultureInfo.InvariantCulture));
                            break;

                        case "USERLOGINNAME":
                            propertyAccessExpression = Expression.Property(pe, "LoginName");
                            constantExpression = Expression.Constant(queryField.PropertyValue.ToString());
                            break;

                        // bool.Parse accepts only "True" or "False", in any case, and throws on
                        // other text.
                        case "ISSITEADMIN":
                            propertyAccessExpression = Expression.Property(pe, "IsSiteAdmin");
                            constantExpression = Expression.Constant(bool.Parse(queryField.PropertyValue.ToString()));
                            break;

                        case "USEREMAIL":
                        case "EMAIL":
                            propertyAccessExpression = Expression.Property(pe, "Email");
                            constantExpression = Expression.Constant(queryField.PropertyValue.ToString());
                            break;

                        case "TITLE":
                        case "USERTITLE":
                            propertyAccessExpression = Expression.Property(pe, "Title");
                            constantExpression = Expression.Constant(queryField.PropertyValue.ToString());
                            break;

                        case "LOGINNAME":
                            propertyAccessExpression = Expression.Property(pe, "LoginName");
                            // A non-empty PlanData.LoginName, such as one stored by
                            // GetUserByLoginName, takes precedence over the field's own value.
                            constantExpression = Expression.Constant(String.IsNullOrEmpty(planData.LoginName) ? queryField.PropertyValue.ToString() : planData.LoginName);
                            break;

                        case "PRINCIPALTYPE":
                            propertyAccessExpression = Expression.Property(pe, "PrincipalType");
                            // Values are matched ignoring case against the PrincipalType names,
                            // and an unknown name throws with error_PrincipalTypeNotExists.
                            switch (queryField.PropertyValue.ToString().ToUpper(CultureInfo.InvariantCulture))
                            {
                                case "USER":
                                    constantExpression = Expression.Constant(PrincipalType.User);
                                    break;
                                case "SHAREPOINTGROUP":
                                    constantExpression = Expression.Constant(PrincipalType.SharePointGroup);
                                    break;
                                case "SECURITYGROUP":
                                    constantExpression = Expression.Constant(PrincipalType.SecurityGroup);
                                    break;
                                case "DISTRIBUTIONLIST":
                                    constantExpression = Expression.Constant(PrincipalType.DistributionList);
                                    break;
                                case "NONE":
                                    constantExpression = Expression.Constant(PrincipalType.None);
                                    break;
                                case "ALL":
                                    constantExpression = Expression.Constant(PrincipalType.All);
                                    break;
                                default:
                                    throw new Exception(string.Format(CultureInfo.InvariantCulture,
                                        Resources.error_PrincipalTypeNotExists,
                                        queryField.PropertyValue));
                            }
                            break;
                    }
                }

                // A comparison is built only when both a property and a constant are available.
                if (constantExpression != null && propertyAccessExpression != null)
                {
                    binaryExpression = Expression.Equal(propertyAccessExpression,
                            constantExpression);
                }

                // Check if the final expression is null
                if (finalExpression != null)
                {
                    // Add the Binary expression to the  

                    // expression tree
                    binaryExpression = Expression.AndAlso(
                            finalExpression,
                            binaryExpression
                        );
                }

                // Carries the running conjunction into the next iteration.
                finalExpression = binaryExpression;
            }


            // After the loop this holds the same conjunction as finalExpression, or null if no
            // field produced a test.
            return binaryExpression;
        }

        /// <summary>
        /// Requests a fixed set of properties and executes the context right away, so any
        /// operations already queued on it also run in this round trip. Any exception, such as an
        /// unresolvable login name, is swallowed and reported as null.
        /// </summary>
        private User LoadUser(User user)
        {
            _context.ClientContext.Load(user, u => u.Id, u => u.Title, u => u.Email, u => u.LoginName, u => u.IsSiteAdmin, u => u.PrincipalType, u => u.UserId);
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
        /// Returns the text after the last '|' when that text is longer than one character, and the
        /// input otherwise. For example, "a|bc" gives "bc", while "a|b" and "abc|" are returned
        /// unchanged. A null login name throws on Contains.
        /// </summary>
        private string DecodeLoginName(string loginName)
        {
            if (loginName.Contains("|"))
            {
                var returnString = loginName.Split('|').Last();

                if (returnString.Length > 1)
                {
                    return returnString;
                }

                return loginName;
            }

            return loginName;
        }

    }
}
