/*
 * Turns a serialized mapping into concrete input values for an event policy. For each input it
 * resolves every source-field part through a ResolverManager, whose resolvers are created on
 * demand from the configured resolver list, and then concatenates, formats or converts the
 * results. Parts that carry event destinations are expanded from user, group and role XML into a
 * semicolon-separated email list. When out-of-office notifications are on, the forwarding users of
 * absent recipients are queued for a notification. All state is static and shared by every call:
 * the data service, the notification flag and the cached resolver table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using SourceCode.EventBus.Authoring;
using SourceCode.EventBus.Common;
using SourceCode.EventBus.Configuration;
using SourceCode.EventBus.Mapping.Common;
using SourceCode.EventBus.Mapping.OutOfOffice;
using static SourceCode.EventBus.Utils.Config;
using SourceCode.EventBus.Utils.Reflection;
using SourceCode.Framework.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.KO.Eventing;
using SourceCode.Logging;
using SourceCode.MessageBus.Configuration;

namespace SourceCode.EventBus.Mapping
{
    public class Resolver
    {
        #region Public properties
        /// <summary>
        /// Returns null until the first resolver request has loaded the table.
        /// </summary>
        public static Hashtable Resolvers
        {
            get { return _resolvers; }
        }
        #endregion

        #region Private members and constants
        private static Hashtable _resolvers = null;

        /// <summary>
        /// Guards the load of _resolvers across threads.
        /// </summary>
        private static object _loadLock = new object();

        private static string className = "SourceCode.EventBus.Mapping.Resolver";

        private static IDataService _dataService = null;
        private static bool _sendOutOfOfficeNotifications = false;
        #endregion

        #region Initialization
        /// <summary>
        /// Sets the data service and the notification flag. EnsureContext reassigns the flag from
        /// configuration on every resolve call, so only the data service set here persists.
        /// </summary>
        internal static void Init(IDataService dataService, bool sendOutOfOfficeNotifications)
        {
            _dataService = dataService;
            _sendOutOfOfficeNotifications = sendOutOfOfficeNotifications;
        }

        /// <summary>
        /// Creates a default DataService only when none was supplied, and rereads the notification
        /// setting each time.
        /// </summary>
        private static void EnsureContext()
        {
            if (_dataService == null)
            {
                _dataService = new DataService();
            }
            _sendOutOfOfficeNotifications = EventBusConfiguration.OutOfOffice.NotificationsEnabled;
        }
        #endregion

        #region Resolving

        /// <summary>
        /// Resolves every input of the mapper in order and returns them in a ResolvedPolicyMapping.
        /// The data-service connection stays open for the whole call, and the ResolverManager is
        /// committed in the finally block whether resolution succeeds or throws. Any part that
        /// fails to resolve aborts the whole call with an exception naming that part, except in a
        /// text-valued attachments input.
        /// </summary>
        public static ResolvedPolicyMapping ResolveEventPolicy(ref object context, Mapper mapper, EventPolicyMapping eventPolicyMapping)
        {
            EnsureContext();
            using (_dataService.OpenConnection())
            {
                ResolvedPolicyMapping result = null;
                ResolvedInput i = null;
                object resolvedValue = null;
                string fieldValue = "";
                List<object> formatParams = null;
                string combineFieldValue = "";
                ParametersInfo param = null;
                ParameterInfo paramInfo = null;

                try
                {
                    formatParams = new List<object>();
                    using (var resolver = new ResolverManager(context))
                    {
                        try
                        {
                            // Resolver ids met during GetValue are looked up through
                            // ConfigResolver, which builds the resolver from configuration.
                            resolver.RequestResolver += ResolverRegistry.DefaultLookup(ConfigResolver);
                            result = new ResolvedPolicyMapping(true);

                            foreach (InputMapping m in mapper.Inputs)
                            {
                                i = new ResolvedInput(m.PolicyField.Name, m.PolicyField.PolicyType, m.PolicyField.IsList, m.PolicyField.IsRequired);


                                combineFieldValue = "";
                                // Value types and strings are built as text; every other type
                                // keeps the resolved object.
                                if ((m.PolicyField.IsValueType) || (m.PolicyField.PolicyType.ToLower() == "system.string"))
                                {
                                    foreach (SourceField sourceField in m.SourceFields)
                                    {
                                        fieldValue = "";
                                        // formatParams is reused for each source field, so it is
                                        // cleared before that field's parts are collected.
                                        formatParams.Clear();
                                        foreach (SourceFieldPart sfp in sourceField.SourceFieldParts)
                                        {
                                            try
                                            {
                                                resolvedValue = resolver.GetValue(sfp.RuntimeData).ToString();


                                                // Destination parts hold recipient XML, which is
                                                // replaced by the resolved email list. The XML is
                                                // kept as it is when no email was found.
                                                if (CheckIfDestinations(sfp.RuntimeData))
                                                {
                                                    string resolvedUsersAndRoles = string.Empty;
                                                    if (_sendOutOfOfficeNotifications)
                                                    {
                                                        // With notifications on, a workflow resolver is
                                                        // passed so that absent users' forwarding users can
                                                        // be notified.
                                                        resolvedUsersAndRoles = ResolveUsersAndRoles(resolvedValue.ToString(), new WorkflowPolicyMappingsResolver(resolver));
                                                    }
                                                    else
                                                    {
                                                        resolvedUsersAndRoles = ResolveUsersAndRoles(resolvedValue.ToString());
                                                    }
                                                    if (!string.IsNullOrEmpty(resolvedUsersAndRoles))
                                                        resolvedValue = resolvedUsersAndRoles;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A missing attachment is only logged, with item
                                                // details when the context is a worklist item, and
                                                // it contributes an empty string. Any other failure
                                                // is rethrown with the part's name and provider.
                                                if (i.Name.Equals("attachments"))
                                                {
                                                    resolvedValue = string.Empty;
                                                    var ctx = context as WorklistItemInstanceContext;
                                                    if (ctx != null)
                                                        LogErrorMessage("ResolveEventPolicy", String.Format("ProcInstID '{0}' ProcessFullName '{1}' ActivityName '{2}' EventName '{3}' Error : {4} : Mail Attachment not found",
                                                                                                            ctx.ProcInstID, ctx.ProcessFullName, ctx.ActName, ctx.EventName, ex.Message));
                                                    else
                                                        LogErrorMessage("ResolveEventPolicy", ex.Message + " : Mail Attachment not found");
                                                }
                                                else
                                                {
                                                    throw new Exception(
                                                        String.Format(SourceCode_EventBus_Mapping.UnableToResolveErrorText, sfp.DisplayName, sfp.DataProvider,
                                                                      sfp.DataProviderData, ex.ToString()));
                                                }
                                            }

                                            formatParams.Add(resolvedValue);
                                            // Without a design format the parts are concatenated,
                                            // so parts "Jo" and "Smith" give "JoSmith".
                                            if (sourceField.DesignFormating == "")
                                            {
                                                fieldValue += resolvedValue.ToString();
                                            }
                                        }

                                        if (sourceField.DesignFormating != "")
                                        {
                                            // With a format, the parts become its arguments in
                                            // order: "{1}, {0}" with the same parts gives "Smith,
                                            // Jo".
                                            fieldValue = string.Format(sourceField.DesignFormating, formatParams.ToArray());
                                        }

                                        // The source fields of one input are joined with no
                                        // separator.
                                        combineFieldValue += fieldValue;
                                    }
                                    i.Value = combineFieldValue;
                                }
                                else
                                {
                                    formatParams.Clear();
                                    // For a single non-text value, each part overwrites
                                    // resolvedValue, so the input takes the value of the last part
                                    // resolved.
                                    if (m.PolicyField.IsList == false)
                                    {
                                        foreach (SourceField sourceField in m.SourceFields)
                                        {
                                            foreach (SourceFieldPart sfp in sourceField.SourceFieldParts)
                                            {
                                                try
                                                {
                                                    resolvedValue = resolver.GetValue(sfp.RuntimeData);
                                                }
                                                catch (Exception exc)
                                                {
                                                    throw new Exception(
                                                        String.Format(SourceCode_EventBus_Mapping.UnableToResolveErrorText, sfp.DisplayName, sfp.DataProvider,
                                                                      sfp.DataProviderData, exc.ToString()), exc);
                                                }
                                            }
                                        }
                                        i.Value = resolvedValue;
                                    }
                                    else
                                    {
                                        // Parameter metadata of the target method is read once per
                                        // list input, from the assembly, type and signature stored
                                        // on the mapping.
                                        param = ReflectionUtils.GetParameters(eventPolicyMapping.AssemblyFullName, eventPolicyMapping.AssemblyTypeName, eventPolicyMapping.MethodSignature);
                                        foreach (SourceField sourceField in m.SourceFields)
                                        {
                                            foreach (SourceFieldPart sfp in sourceField.SourceFieldParts)
                                            {
                                                try
                                                {
                                                    resolvedValue = resolver.GetValue(sfp.RuntimeData);

                                                    // When ExecutableTypeID is 2, the list is converted
                                                    // to the element type of the method parameter whose
                                                    // name matches the policy field. For example,
                                                    // "System.Int32[]" gives System.Int32, and object[]
                                                    // {"1", "2"} becomes int[] {1, 2}.
                                                    if (eventPolicyMapping.ExecutableTypeID == 2)
                                                    {
                                                        foreach (ParameterInfo p in param)
                                                        {
                                                            if (p.Name == m.PolicyField.Name)
                                                            {
                                                                paramInfo = p;
                                                                break;
                                                            }
                                                        }
                                                        System.Type objType = System.Type.GetType(paramInfo.TypeFullName.Replace("[]", ""));
                                                        ArrayList resolvedList = new ArrayList();

                                                        // The resolved value must be an object[] for this
                                                        // cast, which is what SOXMLDataResolver returns for
                                                        // several matches.
                                                        foreach (object obj in ((object[]) resolvedValue))
                                                        {
                                                            resolvedList.Add(Convert.ChangeType(obj, objType));
                                                        }
                                                        resolvedValue = resolvedList.ToArray(objType);
                                                    }
                                                }
                                                catch (Exception exc)
                                                {
                                                    throw new Exception(
                                                        String.Format(SourceCode_EventBus_Mapping.UnableToResolveErrorText, sfp.DisplayName, sfp.DataProvider,
                                                                      sfp.DataProviderData, exc.ToString()), exc);
                                                }
                                            }
                                        }
                                        i.Value = resolvedValue;
                                    }
                                }

                                // Inputs are added in mapper order, one per InputMapping.
                                result.ResolvedInputs.Add(i);
                            }
                            return result;
                        }
                        finally
                        {
                            // Commit runs even when an input fails, before the manager is
                            // disposed.
                            resolver.Commit();
                        }
                    }
                }
                finally
                {
                    i = null;
                    result = null;
                }
            }
        }

        /// <summary>
        /// Logging goes through the host's ILogger, and with no host server context the message is
        /// dropped.
        /// </summary>
        private static void LogErrorMessage(string methodName, string errorMessage)
        {
            if (HostServerContext.Current != null)
            {
                var logger = (ILogger)HostServerContext.Current.GetService(typeof(ILogger));
                logger.LogErrorMessage(className + "." + methodName, errorMessage);
            }
        }

        /// <summary>
        /// This overload passes no resolver, so with notifications on the other overload throws.
        /// </summary>
        internal static string ResolveUsersAndRoles(string destXml)
        {
            return ResolveUsersAndRoles(destXml, null);
        }

        /// <summary>
        /// Returns the semicolon-joined emails of all users named in the destination XML and skips
        /// users without an email. For example, users with emails e1 and e2 plus one with none
        /// yield e1 and e2 joined by ";". Forwarding users are not added to the returned list.
        /// </summary>
        internal static string ResolveUsersAndRoles(string destXml, IPolicyMappingsResolver resolver)
        {
            Dictionary<string, IUser> users = ResolveXml(destXml);

            #region OOOu resolution
            if (_sendOutOfOfficeNotifications)
            {
                // Notifications need a resolver to read the process and activity that select
                // forwarding users.
                if (resolver == null)
                    throw new ArgumentNullException("resolver");

                string processFullName = resolver.GetProcessFullName();
                string activityName = resolver.GetActivityName();

                Stack<string> userIds = new Stack<string>(users.Keys);

                List<IUser> delegateUsers = new List<IUser>();
                while (userIds.Count > 0)
                {
                    string userId = userIds.Pop();
                    IUser user = users[userId];
                    // Every resolved user must carry a boolean OutOfOffice property for this cast.
                    if ((bool)user.Properties["OutOfOffice"])
                    {
                        foreach (var delegateUser in _dataService.GetForwardingUsers(user.UserID, processFullName, activityName))
                        {
                            // The shared user is the absent user whose work is forwarded; a value
                            // already set by the data service is kept.
                            if (!delegateUser.Properties.ContainsKey("SharedUser"))
                                delegateUser.Properties["SharedUser"] = user.UserID;

                            delegateUsers.Add(delegateUser);
                        }
                    }
                }
                NotifyOutOfOfficeUsers(delegateUsers, resolver);
            }
            #endregion

            return string.Join(";", (from o in users.Values select o.Properties.ContainsKey("Email") ? o.Properties["Email"].ToString() : string.Empty).Where(o => !string.IsNullOrEmpty(o)).ToArray());
        }

        /// <summary>
        /// Groups recipient emails by the shared user id they stand in for, then queues one
        /// notification per shared user. For example, two delegates of user A with emails e1 and e2
        /// produce one call with "e1;e2" and "A". Users with no SharedUser entry or an empty email
        /// are skipped, and repeated emails are kept.
        /// </summary>
        internal static void NotifyOutOfOfficeUsers(IEnumerable<IUser> users, IPolicyMappingsResolver resolver)
        {
            Dictionary<string, List<string>> recipients = new Dictionary<string, List<string>>();

            foreach (IUser user in users)
            {
                if (user.Properties.ContainsKey("SharedUser"))
                {
                    string sharedUserId = Convert.ToString(user.Properties["SharedUser"]);
                    if (user.Properties.ContainsKey("Email"))
                    {
                        string email;
                        if (!string.IsNullOrEmpty(email = Convert.ToString(user.Properties["Email"])))
                        {
                            if (!recipients.ContainsKey(sharedUserId))
                                recipients[sharedUserId] = new List<string>();
                            recipients[sharedUserId].Add(email);
                        }
                    }
                }
            }

            foreach (var kvp in recipients)
            {
                _dataService.QueueOutOfOfficeNotification(string.Join(";", kvp.Value.ToArray()), kvp.Key, resolver);
            }
        }

        /// <summary>
        /// Builds a case-insensitive map from user id to user, using child elements named user,
        /// queue or group, each with a name attribute. Queues expand to role members and groups to
        /// group members, and those members replace any entry with the same id. A second user
        /// element for an id already present fails, as does an element of any other name; each
        /// failing node is logged and skipped, so the result holds whatever resolved.
        /// </summary>
        private static Dictionary<string, IUser> ResolveXml(string destXml)
        {
            Dictionary<string, IUser> users = new Dictionary<string, IUser>(StringComparer.OrdinalIgnoreCase);
            // Text that is not valid XML throws here, outside the per-node catch.
            XDocument doc = XDocument.Parse(destXml);
            var root = doc.Root;
            foreach (XElement node in root.Nodes())
            {
                try
                {
                    string mappedValue = node.Attribute("name").Value;
                    if (node.Name == "user")
                    {
                        IUser userItem = _dataService.GetUser(mappedValue);
                        users.Add(userItem.UserID, userItem);
                    }
                    else
                    {
                        IEnumerable<IUser> mappedUsers = null;
                        if (node.Name == "queue")
                        {
                            mappedUsers = _dataService.GetRoleMembers(mappedValue);
                        }
                        else if (node.Name == "group")
                        {
                            mappedUsers = _dataService.GetGroupMembers(mappedValue);
                        }
                        foreach (IUser user in mappedUsers)
                        {
                            users[user.UserID] = user;
                        }
                    }
                }
                catch (Exception e)
                {
                    LogErrorMessage("ResolveXml", e.ToString());
                }
            }
            return users;
        }

        /// <summary>
        /// Answers the manager's request for a resolver id. An id not in configuration leaves
        /// e.Resolver unset; otherwise reflection creates a new instance of the configured type on
        /// every request.
        /// </summary>
        private static void ConfigResolver(object sender, RequestResolverEventArgs e)
        {
            LoadResolvers();
            ResolverInfo resolverInfo = (ResolverInfo)_resolvers[e.ResolverId];

            if (resolverInfo == null)
                return;

            e.Resolver = (IRuntimeDataResolver)ReflectionUtils.GetAssemblyTypeInstance(resolverInfo.Assembly, resolverInfo.AssemblyType);
        }

        /// <summary>
        /// Builds the id-to-ResolverInfo table from configuration when it is missing or empty, and
        /// the first entry for a repeated id wins. An empty configuration makes every call rebuild
        /// the table.
        /// </summary>
        private static void LoadResolvers()
        {
            lock (_loadLock)
            {
                if ((_resolvers == null) || (_resolvers.Count == 0))
                {
                    _resolvers = new Hashtable();
                    foreach (ResolverConfigurationElement resolver in EventBusConfiguration.Resolvers)
                    {
                        if (!_resolvers.ContainsKey(resolver.ID))
                        {
                            _resolvers.Add(resolver.ID, new ResolverInfo(resolver.ID, resolver.Assembly, resolver.AssemblyType));
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns the folder of the calling assembly by cutting its location at the last
        /// backslash, so "C:\app\bin\x.dll" gives "C:\app\bin".
        /// </summary>
        private static string GetCallingExecutionFolderPath()
        {
            string dir = System.Reflection.Assembly.GetCallingAssembly().Location;
            dir = dir.Substring(0, dir.LastIndexOf('\\'));
            return dir;
        }

        #region Private methods

        /// <summary>
        /// Returns true only when the runtime data parses as XML whose root id equals the id in
        /// WorkflowPolicyMappingsResolver's template and whose inner XML is exactly
        /// WorkFlowItemContextEventDestinations. Text that is not XML gives false.
        /// </summary>
        private static bool CheckIfDestinations(string runtimeData)
        {
            XmlDocument doc = new XmlDocument();
            // With no XmlResolver set, loading resolves no external entities or DTDs.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(runtimeData);
                if (doc.DocumentElement.GetAttribute("id") == "2EF2EECE-C347-480a-BAC4-81ADF8872B26" && doc.DocumentElement.InnerXml == "WorkFlowItemContextEventDestinations")
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                doc = null;
            }
        }
        #endregion
        #endregion
    }
}
